namespace SelmeZa.UI.Controls.Modal.PopupsInnerContent;

public class IndeterminateLoadingPopupContent
{
    public string Description { get; set; } = "";
}
