/*
 * Records every CanConfirmChanged value. The expected values are false after OnInitialized, false
 * for a malformed address and true once a valid email is set.
 */
using SelmeZa.UI.Controls.Modal.ViewModels;
using Xunit;

namespace SelmeZa.Tests.UI;

public class FeedbackFormTests
{
    [Fact]
    public void TheFeedbackForm_OffersSending_OnlyForAValidEmail()
    {
        using var host = new UiHost();
        var form = host.Get<FeedbackViewModel>();
        var offered = new List<bool>();
        form.CanConfirmChanged += (_, canSend) => offered.Add(canSend);

        form.OnInitialized();
        form.Email = "not-an-email";
        form.Email = "user@example.com";

        Assert.Equal([false, false, true], offered);
    }
}
