/*
 * Builds the guide content for a modal that explains how to run a mode through WinPE, choosing
 * texts by device type and two flags. needsDirectConnection takes precedence over isWinPeOnly,
 * which gives three modes: direct connection, WinPE only, and WinPE plus an adapter option. Direct
 * mode pairs the WinPE option with a vendor tool option, and WinPE-only mode offers just the WinPE
 * option. Options holds the displayed list. SizingLayouts holds each option again, expanded and
 * alone in its own inner list, and it is empty in WinPE-only mode.
 */
using CommunityToolkit.Mvvm.Input;
using SelmeZa.Common.Extensions;
using SelmeZa.Common.Properties;
using SelmeZa.Domain.Enums;
using System.Diagnostics.CodeAnalysis;

namespace SelmeZa.UI.Controls.Modal.ViewModels;

public partial class WinPeInfoViewModel
{
	private readonly bool __IsNvme;
	private readonly bool __IsWinPeOnly;
	private readonly bool __NeedsDirectConnection;

	public WinPeInfoViewModel(string modeName, DeviceType deviceType = DeviceType.Unknown, bool isWinPeOnly = false, bool needsDirectConnection = false)
	{
		__IsNvme = deviceType is DeviceType.Nvme;
		// For example, isWinPeOnly true with needsDirectConnection true yields false, so direct
		// mode still offers a second option.
		__IsWinPeOnly = isWinPeOnly && !needsDirectConnection;
		__NeedsDirectConnection = needsDirectConnection;

		Reason = ReasonOf(modeName);
		// The WinPE option is always at index 0, which is what WinPeOption relies on. It starts
		// expanded only when it is the sole option.
		Options = __IsWinPeOnly ? [CreateWinPeOption(isExpanded: true)] : [CreateWinPeOption(), CreateSecondOption()];
		SizingLayouts = __IsWinPeOnly ? [] : [[CreateWinPeOption(isExpanded: true)], [CreateSecondOption(isExpanded: true)]];
	}

	public string Reason { get; }
	public IReadOnlyList<GuideOption> Options { get; }
	public GuideOption WinPeOption => Options[0];
	public IReadOnlyList<IReadOnlyList<GuideOption>> SizingLayouts { get; }

	[RelayCommand]
	private static void Toggle(GuideOption option) => option.IsExpanded = !option.IsExpanded;

	/// <summary>
	/// Direct connection is tested first, matching the precedence the constructor gives it over
	/// WinPE-only mode.
	/// </summary>
	private string ReasonOf(string modeName) => __NeedsDirectConnection ? String.Format(StringConstants.WinPeInfo_ReasonDirect, modeName) :
			__IsWinPeOnly ? String.Format(StringConstants.WinPeInfo_ReasonWithCommandOneWay, modeName) :
			String.Format(StringConstants.WinPeInfo_ReasonWithCommand, modeName);

	/// <summary>
	/// In WinPE-only mode the option label and best-when text are null, since there is no second
	/// option to compare against.
	/// </summary>
	private GuideOption CreateWinPeOption(bool isExpanded = false) => new(
		__IsWinPeOnly ? null : StringConstants.WinPeInfo_Option1,
		__NeedsDirectConnection ? StringConstants.WinPeInfo_DirectHeader : StringConstants.WinPeInfo_StepsHeader,
		__IsWinPeOnly ? null : __NeedsDirectConnection ? StringConstants.WinPeInfo_DirectBestWhen :
			__IsNvme ? StringConstants.WinPeInfo_WinPeBestWhenNvme : StringConstants.WinPeInfo_WinPeBestWhenSata
	)
	{
		DescriptionHeader = StringConstants.WinPeInfo_AboutHeader,
		Description = StringConstants.WinPeInfo_About,
		Need = __NeedsDirectConnection ? StringConstants.WinPeInfo_DirectYouNeed : StringConstants.WinPeInfo_WinPeYouNeed,
		Steps = CreateWinPeSteps(),
		IsExpanded = isExpanded
	};

	private List<GuideStep> CreateWinPeSteps()
	{
		var lines = new List<string>();
		if (__NeedsDirectConnection)
			lines.Add(StringConstants.WinPeInfo_Step_ConnectDirectly);
		// linkIndex points at the Download step: it is 0 normally and 1 when the connect step is
		// prepended in direct mode.
		var linkIndex = lines.Count;
		lines.AddRange([
			StringConstants.WinPeInfo_Step_Download,
			StringConstants.WinPeInfo_Step_PlugUsb,
			StringConstants.WinPeInfo_Step_OpenRestore,
			StringConstants.WinPeInfo_Step_SetSource,
			StringConstants.WinPeInfo_Step_SetTarget,
			StringConstants.WinPeInfo_Step_Start,
			StringConstants.WinPeInfo_Step_Boot,
			StringConstants.WinPeInfo_Step_Erase
		]);

		var steps = new List<GuideStep>();
		// Step numbers are 1-based and follow list order. In direct mode that gives nine steps
		// with Download as step 2, and otherwise eight steps with Download as step 1. Only the
		// Download step carries the link text.
		for (var i = 0; i < lines.Count; i++)
			steps.Add(i == linkIndex
				? new GuideStep(i + 1, lines[i], "https://drivesuite.example/download-winpe", StringConstants.WinPeInfo_Step_DownloadLink)
				: new GuideStep(i + 1, lines[i]));
		return steps;
	}

	/// <summary>
	/// Each call builds a fresh option, so the instances in Options and in SizingLayouts expand
	/// independently.
	/// </summary>
	private GuideOption CreateSecondOption(bool isExpanded = false) =>
		__NeedsDirectConnection ? CreateVendorToolOption(isExpanded) : CreateAdapterOption(isExpanded);

	/// <summary>
	/// This option reuses the adapter's description header but has its own about text, four fixed
	/// steps and two keep-in-mind notes.
	/// </summary>
	private static GuideOption CreateVendorToolOption(bool isExpanded) => new(
		StringConstants.WinPeInfo_Option2,
		StringConstants.WinPeInfo_VendorToolHeader,
		StringConstants.WinPeInfo_VendorToolBestWhen
	)
	{
		DescriptionHeader = StringConstants.WinPeInfo_AdapterAboutHeader,
		Description = StringConstants.WinPeInfo_VendorToolAbout,
		Need = StringConstants.WinPeInfo_VendorToolYouNeed,
		Steps = [
			new GuideStep(1, StringConstants.WinPeInfo_VendorToolStep_Website),
			new GuideStep(2, StringConstants.WinPeInfo_VendorToolStep_Model),
			new GuideStep(3, StringConstants.WinPeInfo_VendorToolStep_Download),
			new GuideStep(4, StringConstants.WinPeInfo_VendorToolStep_Erase)
		],
		KeepInMind = [
			StringConstants.WinPeInfo_VendorToolKeepSupport,
			StringConstants.WinPeInfo_VendorToolKeepSecure
		],
		IsExpanded = isExpanded
	};

	/// <summary>
	/// Terms, best-when text and the keep-in-mind note all switch on __IsNvme; every device type
	/// other than NVMe gets the SATA texts.
	/// </summary>
	private GuideOption CreateAdapterOption(bool isExpanded = false) => new(
		StringConstants.WinPeInfo_Option2,
		StringConstants.WinPeInfo_AdapterHeader,
		__IsNvme ? StringConstants.WinPeInfo_AdapterBestWhenNvme : StringConstants.WinPeInfo_AdapterBestWhenSata
	)
	{
		DescriptionHeader = StringConstants.WinPeInfo_AdapterAboutHeader,
		Description = StringConstants.WinPeInfo_AdapterAbout,
		Need = StringConstants.WinPeInfo_AdapterYouNeed,
		Terms = __IsNvme ? NvmeAdapters : SataAdapters,
		KeepInMind = [__IsNvme ? StringConstants.WinPeInfo_AdapterKeepNvme : StringConstants.WinPeInfo_AdapterKeepSata],
		IsExpanded = isExpanded
	};

	/// <summary>
	/// Being expression-bodied, this property builds a new list on every read, so no two options
	/// share term instances.
	/// </summary>
	private static IReadOnlyList<GuideTerm> SataAdapters =>
	[
		new(StringConstants.WinPeInfo_Drive_25, StringConstants.WinPeInfo_Adapter_25),
		new(StringConstants.WinPeInfo_Drive_35, StringConstants.WinPeInfo_Adapter_35),
		new(StringConstants.WinPeInfo_Drive_M2Sata, StringConstants.WinPeInfo_Adapter_M2Sata),
		new(StringConstants.WinPeInfo_Drive_MSata, StringConstants.WinPeInfo_Adapter_MSata)
	];

	private static IReadOnlyList<GuideTerm> NvmeAdapters =>
	[
		new(StringConstants.WinPeInfo_Drive_M2Nvme, StringConstants.WinPeInfo_Adapter_M2Nvme),
		new(StringConstants.WinPeInfo_Drive_U2, StringConstants.WinPeInfo_Adapter_U2)
	];
}
