namespace SelmeZa.UI.Controls.EraseMap;
