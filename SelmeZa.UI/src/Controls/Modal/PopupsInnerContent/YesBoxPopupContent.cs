using Avalonia.Media;

namespace SelmeZa.UI.Controls.Modal.PopupsInnerContent;

public class YesBoxPopupContent
{
    public TextAlignment DescriptionAlignment { get; set; }
}
