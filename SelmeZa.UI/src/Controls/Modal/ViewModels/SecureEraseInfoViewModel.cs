/*
 * Supplies the read-only text for a secure-erase information modal: an intro, a password label and
 * value, an unlock note and four numbered guide steps.
 */
namespace SelmeZa.UI.Controls.Modal.ViewModels;

public class SecureEraseInfoViewModel
{
    public string Intro => SelmeZa.Common.Properties.StringConstants.SecureEraseInfo_Intro;
    public string PasswordLabel => SelmeZa.Common.Properties.StringConstants.AtaUnlock_PasswordLabel;
    /// <summary>
    /// Unlike the other texts, this value is a fixed literal in code rather than a StringConstants
    /// lookup.
    /// </summary>
    public string Password => "AutoATAWindowsString12345678901";
    public string UnlockNote => SelmeZa.Common.Properties.StringConstants.SecureEraseInfo_UnlockNote;

    /// <summary>
    /// Built once per instance. Each step's number is passed explicitly, so reordering entries
    /// won't renumber them. The last two GuideStep arguments stay null.
    /// </summary>
    public IReadOnlyList<GuideStep> Steps { get; } =
    [
        new(1, SelmeZa.Common.Properties.StringConstants.SecureEraseInfo_Step1, null, null),
        new(2, SelmeZa.Common.Properties.StringConstants.SecureEraseInfo_Step2, null, null),
        new(3, SelmeZa.Common.Properties.StringConstants.SecureEraseInfo_Step3, null, null),
        new(4, SelmeZa.Common.Properties.StringConstants.SecureEraseInfo_Step4, null, null),
    ];
}
