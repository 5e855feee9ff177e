using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Common.Interfaces;
using SelmeZa.Common.Validators;

namespace SelmeZa.UI.Controls.Modal.ViewModels;

/// <summary>
/// The feedback form: name, email and message, prefilled with the last draft or the remembered
/// contact details. Sending is offered only while the email is valid. Closing without sending keeps
/// the draft.
/// </summary>
public partial class FeedbackViewModel(IFeedbackService feedbackService, EmailValidator emailValidator) : ObservableObject, ICanConfirm
{
    private Guid __Id;

    [ObservableProperty]
    private string __Name = "";

    [ObservableProperty]
    private string __Email = "";

    [ObservableProperty]
    private string __Message = "";

    public event EventHandler<bool>? CanConfirmChanged;

    public void OnCanConfirmChanged(bool canConfirm) => CanConfirmChanged?.Invoke(this, canConfirm);

    public void OnInitialized()
    {
        var form = feedbackService.GetInitialContent();
        __Id = form.Id;
        Name = form.Name;
        Email = form.Email;
        Message = form.Message;
        OnCanConfirmChanged(IsEmailValid(Email));
    }

    partial void OnEmailChanged(string value) => OnCanConfirmChanged(IsEmailValid(value));

    private bool IsEmailValid(string email) => emailValidator.Validate(email ?? string.Empty).IsValid;

    public Task<TelemetrySendResult> SendFeedback() => feedbackService.SendFeedback(__Id, Name, Email, Message);

    public void Close() => feedbackService.SaveFeedback(__Id, Name, Email, Message);

    public void SendStoredFeedback() => feedbackService.SendStoredFeedback();
}
