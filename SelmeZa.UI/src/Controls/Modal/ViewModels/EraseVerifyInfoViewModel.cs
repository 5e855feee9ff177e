/*
 * Supplies the localized text shown before erase verification, choosing the variant that also
 * cites the block size only when the given block size is positive.
 */
using SelmeZa.BL.Erase.Check;
using SelmeZa.Common;

namespace SelmeZa.UI.Controls.Modal.ViewModels;

public class EraseVerifyInfoViewModel
{
    private readonly int blockSize;

    public EraseVerifyInfoViewModel(int blockSize)
    {
        this.blockSize = blockSize;
    }

    public string BeforeText => blockSize > 0
        ? Str.Get("EraseVerifyInfo_TextBeforeWithBlockSize", EraseSignature.HexText, nameof(SelmeZa), 10, blockSize)
        : Str.Get("EraseVerifyInfo_TextBefore", EraseSignature.HexText, nameof(SelmeZa), 10);
}
