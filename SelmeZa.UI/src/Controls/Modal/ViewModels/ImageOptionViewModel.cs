/*
 * Holds the digest choice for an image option popup as four mutually exclusive flags and exposes
 * it as a single DigestType. When a flag turns true, its change handler clears the other three, so
 * assigning SelectedHashType only needs to raise one flag. Each flag change also notifies
 * SelectedHashType.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.Domain.Entities;

namespace SelmeZa.UI.Controls.Modal.ViewModels;

public partial class ImageOptionViewModel : BaseOptionPopupViewModel
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedHashType))]
    private bool _isMd5Selected;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedHashType))]
    private bool _isSha1Selected;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedHashType))]
    private bool _isSha256Selected;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedHashType))]
    private bool _isSha512Selected;

    /// <summary>
    /// Read order breaks ties: MD5 is checked first, then SHA1, SHA256 and SHA512, and with no flag
    /// set the result is DigestType.None.
    /// </summary>
    public DigestType SelectedHashType
    {
        get
        {
            if (IsMd5Selected)
                return DigestType.MD5;
            if (IsSha1Selected)
                return DigestType.SHA1;
            if (IsSha256Selected)
                return DigestType.SHA256;
            if (IsSha512Selected)
                return DigestType.SHA512;
            return DigestType.None;
        }
        set
        {
            // Setting a flag true relies on that flag's change handler to clear the others, while
            // any other value, including None, clears all four directly.
            switch (value)
            {
                case DigestType.MD5:
                    IsMd5Selected = true;
                    break;
                case DigestType.SHA1:
                    IsSha1Selected = true;
                    break;
                case DigestType.SHA256:
                    IsSha256Selected = true;
                    break;
                case DigestType.SHA512:
                    IsSha512Selected = true;
                    break;
                default:
                    IsMd5Selected = false;
                    IsSha1Selected = false;
                    IsSha256Selected = false;
                    IsSha512Selected = false;
                    break;
            }
        }
    }

    /// <summary>
    /// Builds a new instance with the same flags and base option values; because at most one flag
    /// is true, the false assignments in the initializer leave it set.
    /// </summary>
    public override ImageOptionViewModel Clone() =>
        new()
        {
            BytesStart = BytesStart,
            BytesEnd = BytesEnd,
            IsMd5Selected = IsMd5Selected, IsSha1Selected = IsSha1Selected,
            IsSha256Selected = IsSha256Selected, IsSha512Selected = IsSha512Selected,
            IsMountTarget = IsMountTarget,
            IsDiskRangedChanged = IsDiskRangedChanged, SaveRange = SaveRange
        };


    /// <summary>
    /// Clearing the other flags runs their handlers with false, which clear nothing further, so the
    /// cascade stops after one level; turning MD5 on while SHA256 is set turns SHA256 off and makes
    /// SelectedHashType MD5.
    /// </summary>
    partial void OnIsMd5SelectedChanged(bool value)
    {
        if (value)
        {
            IsSha256Selected = false;
            IsSha512Selected = false;
            IsSha1Selected = false;
        }

        IsMd5Selected = value;
    }
    partial void OnIsSha1SelectedChanged(bool value)
    {
        if (value)
        {
            IsSha256Selected = false;
            IsSha512Selected = false;
            IsMd5Selected = false;
        }

        IsSha1Selected = value;
    }
    partial void OnIsSha256SelectedChanged(bool value)
    {
        if (value)
        {
            IsSha1Selected = false;
            IsSha512Selected = false;
            IsMd5Selected = false;
        }

        IsSha256Selected = value;
    }
    /// <summary>
    /// Follows the same pattern as the MD5 handler, for SHA512.
    /// </summary>
    partial void OnIsSha512SelectedChanged(bool value)
    {
        if (value)
        {
            IsSha256Selected = false;
            IsSha1Selected = false;
            IsMd5Selected = false;
        }

        IsSha512Selected = value;
    }
}
