using System.CodeDom.Compiler;
using Avalonia.Controls;
using Avalonia.Input;
using SelmeZa.UI.Controls;

namespace SelmeZa.UI.Views.Erase;

[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
public partial class EraseView {
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.6.0")]
#pragma warning disable CS0169, CS0649, CS8618
    internal global::Avalonia.Controls.UserControl Root;
    internal global::SelmeZa.UI.Controls.SourceTargetSelection SourceTargetSelection;
    internal global::Avalonia.Controls.Button ActionButton;
    internal global::Avalonia.Controls.Button OptionsButton;
#pragma warning restore CS0169, CS0649, CS8618
}
