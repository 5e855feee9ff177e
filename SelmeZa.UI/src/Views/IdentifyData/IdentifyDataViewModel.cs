/*
 * Turns raw identify data into table rows for a popup and copies the visible table to the
 * clipboard as the popup's primary action. One constructor takes NVMe controller and namespace
 * buffers, and the other takes an ATA IDENTIFY DEVICE buffer. Each constructor picks its own
 * catalog, column headers and value-column width. Only the NVMe path fills Namespaces, and it
 * preselects the first one. Copying chooses the main table or the selected namespace, writes
 * tab-separated lines, then shows a timed notice.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using SelmeZa.UI.Controls;
using Environment = System.Environment;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Entities.Details;
using SelmeZa.Infrastructure.Native.ATA;
using SelmeZa.Infrastructure.Native.NVMe;
using SelmeZa.UI.Controls.Modal;
using SelmeZa.UI.Helpers;

namespace SelmeZa.UI.Views.IdentifyData;

/// <summary>
/// Holds a namespace id together with the fields decoded from that namespace's buffer.
/// </summary>
public sealed record IdentifyNamespaceOption(uint Id, IReadOnlyList<IdentifyField> Fields)
{
    public string Title => string.Format(StringConstants.IdentifyData_NamespaceId, Id);
}

public partial class IdentifyDataViewModel : ObservableObject, IPopupPrimaryAction
{
    private const int MAIN_TAB = 0;
    private const string NESTED_INDENT = "    ";
    /// <summary>
    /// Counts copies so that only the most recent copy hides the notice when its delay ends.
    /// </summary>
    private int _copyCount;

    public IdentifyDataViewModel(NvmeIdentifyData data)
    {
        MainTitle = StringConstants.IdentifyData_Controller;
        MainFields = NvmeIdentifyCatalog.DescribeController(data.Controller.AsSpan());
        OffsetHeader = StringConstants.IdentifyData_Bytes;
        ValueHeader = StringConstants.IdentifyData_Value;
        ValueColumnWidth = new GridLength(240);
        Namespaces = data.Namespaces
            .Select(it => new IdentifyNamespaceOption(it.Id, NvmeIdentifyCatalog.DescribeNamespace(it.Data.AsSpan())))
            .ToList();
        // This is null when the device reports no namespaces, and copying then falls back to the
        // controller fields.
        SelectedNamespace = Namespaces.FirstOrDefault();
    }

    public IdentifyDataViewModel(byte[] ataIdentify)
    {
        MainTitle = StringConstants.IdentifyData_IdentifyDevice;
        MainFields = AtaIdentifyCatalog.Describe(ataIdentify.AsSpan());
        OffsetHeader = StringConstants.IdentifyData_Word;
        ValueHeader = StringConstants.IdentifyData_DecodedValue;
        ValueColumnWidth = new GridLength(360);
        // An ATA device has no namespaces, so both namespace flags below are false.
        Namespaces = [];
    }

    public string MainTitle { get; }
    public IReadOnlyList<IdentifyField> MainFields { get; }
    public string OffsetHeader { get; }
    public string ValueHeader { get; }
    public GridLength ValueColumnWidth { get; }
    public IReadOnlyList<IdentifyNamespaceOption> Namespaces { get; }
    public bool HasNamespaces => Namespaces.Count > 0;
    public bool HasNamespaceChoice => Namespaces.Count > 1;

    [ObservableProperty]
    private int _selectedTabIndex;

    [ObservableProperty]
    private IdentifyNamespaceOption? _selectedNamespace;

    [ObservableProperty]
    private bool _isCopiedNoticeVisible;

    [ObservableProperty]
    private string _copiedNotice;

    public async Task OnPrimaryAction()
    {
        // Any tab other than MAIN_TAB counts as the namespace tab, and a null selection falls back
        // to the main table.
        var (title, fields) = SelectedTabIndex == MAIN_TAB || SelectedNamespace is null
            ? (MainTitle, MainFields)
            : ($"{StringConstants.IdentifyData_Namespace} · {SelectedNamespace.Title}", SelectedNamespace.Fields);

        var lines = new List<string> { title, string.Join('\t', OffsetHeader, StringConstants.IdentifyData_Description, ValueHeader) };
        // Each row is offset, description and value joined by tabs, and nested fields get a
        // four-space indent in the description column.
        lines.AddRange(fields.Select(it => string.Join('\t', it.Offset, (it.IsNested ? NESTED_INDENT : string.Empty) + it.Description, it.Text)));

        await DesktopAppHelper.SetToClipboardTextAsync(string.Join(Environment.NewLine, lines));
        await ShowCopiedNotice(title);
    }

    private async Task ShowCopiedNotice(string title)
    {
        // For example, two copies within ShowDuration set the count to 1 and then 2, so the first
        // delay ends with 1 ≠ 2 and leaves the notice visible.
        var copy = ++_copyCount;
        CopiedNotice = string.Format(StringConstants.IdentifyData_Copied, title);
        IsCopiedNoticeVisible = true;

        await Task.Delay(CopiedNoticeContent.ShowDuration);
        if (copy == _copyCount)
            IsCopiedNoticeVisible = false;
    }
}
