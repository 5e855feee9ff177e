using SelmeZa.Domain.Entities.DB;

namespace SelmeZa.Common.Models;

/// <summary>
/// Feedback typed by the user; MustBeSent stays true until the middleware has taken it.
/// </summary>
public class FeedbackForm : DBEntity
{
    public string Name { get; set; }

    public string Email { get; set; }

    public string Message { get; set; }

    public bool MustBeSent { get; set; }
}
