/*
 * Pairs a cell's kind with its level, as the map models return it.
 */
namespace SelmeZa.UI.Controls.EraseMap;

public readonly record struct EraseCell(EraseCellKind Kind, double Level);
