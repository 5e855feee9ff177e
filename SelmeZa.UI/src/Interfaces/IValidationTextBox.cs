/*
 * Contract for a text box exposing settable hint text and an error flag.
 */
namespace SelmeZa.UI.Interfaces;

public interface IValidationTextBox
{
    string HintText { get; set; }
    bool IsError    { get; set; }
}
