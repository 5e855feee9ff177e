/*
 * One animation moment: stage, per-cell kind and level, tag kind and position, block count, erase
 * percent.
 */
namespace SelmeZa.UI.Controls.EraseVerify;

public readonly record struct EraseVerifyCell(EraseVerifyCellKind Kind, double Level = 0);

public sealed record EraseVerifyFrame(
    EraseVerifyStage Stage,
    EraseVerifyCell[] Cells,
    EraseVerifyTagKind Tag,
    int TagMarker,
    int BlocksDone,
    double ErasePercent);
