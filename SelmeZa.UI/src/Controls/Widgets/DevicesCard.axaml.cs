/*
 * After each arrange pass, the control sizes the serial text in two device rows, source and
 * target, so that it gives up width to the model name only as far as it must. For each row it
 * measures the model and serial text in their own fonts, and keeps those widths in a per-row cache
 * until the text or a font setting changes. It then subtracts the arranged widths of the
 * indicator, the role label, the margins and any visible trailing info from the row grid's width,
 * and caps the serial's MaxWidth within a fixed range. When a row has no serial, or no serial and
 * no trailing info, it also collapses the serial column, drops the model's right margin and
 * stretches the model across the rest of the row.
 */
using System;
using System.Globalization;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

using SelmeZa.UI.Controls.TextBlocks;

namespace SelmeZa.UI.Controls.Widgets;

public partial class DevicesCard : UserControl
{
   /// <summary>
   /// Measured in the serial's font to set a floor width, so the serial is never capped below the
   /// smaller of this sample's width and its own full width.
   /// </summary>
   private const string MIN_SERIAL_SAMPLE = "WWW…123";
   /// <summary>
   /// Spare width held back from the available space, so the model text is not squeezed right to
   /// its exact measured width.
   /// </summary>
   private const double MODEL_STABILITY_PADDING = 2;
   /// <summary>
   /// Right margin given to the serial when trailing info follows it; with no trailing info the
   /// margin is set to 0.
   /// </summary>
   private const double SERIAL_GAP_WITH_TRAILING_INFO = 3;
   /// <summary>
   /// One cache per row, because each row has its own text, fonts and captured default margin.
   /// </summary>
   private readonly SerialMeasurementsCache __SourceCache = new();
   private readonly SerialMeasurementsCache __TargetCache = new();

   public DevicesCard()
   {
      InitializeComponent();
   }

   /// <summary>
   /// The base arrange runs first so that the Bounds read in UpdateSerialWidth come from this pass.
   /// </summary>
   protected override Size ArrangeOverride(Size finalSize)
   {
      Size result = base.ArrangeOverride(finalSize);
      UpdateSerialWidth(__SourceCache, SourceRowGrid, SourceIndicator, SourceLabelText, SourceNameText, SourceSerialText, SourceAdditionalInfoBorder);
      // The target row passes no trailing border, so hasTrailingInfo is always false for it.
      UpdateSerialWidth(__TargetCache, TargetRowGrid, TargetIndicator, TargetLabelText, TargetNameText, TargetSerialText, null);

      return result;
   }

   private void UpdateSerialWidth(SerialMeasurementsCache cache, Grid? rowGrid, Control? indicator, TextBlock? roleText, TextBlockTrimming? modelText, TextBlockTrimming? serialText, Border? trailingInfoBorder)
   {
      // If any required named part is missing, the row is left exactly as it is.
      if ((rowGrid is null) || (indicator is null) || (roleText is null) || (modelText is null) || (serialText is null))
      {
         return;
      }

      bool hasTrailingInfo = HasVisibleTrailingInfo(trailingInfoBorder);
      string serialValue = serialText.Text;
      bool hasSerial = serialText.IsVisible && !string.IsNullOrWhiteSpace(serialValue);
      // The first call records the model's declared right margin, because UpdateModelRightMargin
      // may later set it to 0 and the original value would otherwise be lost.
      cache.SetDefaultModelRightMarginIfNeeded(modelText.Margin.Right);
      UpdateModelRightMargin(modelText, cache.DefaultModelRightMargin, hasSerial || hasTrailingInfo);
      UpdateSerialColumnWidth(rowGrid, serialText, hasSerial);
      UpdateModelColumnSpan(rowGrid, modelText, hasSerial, hasTrailingInfo);

      // Without a serial, the cap is lifted so that an old limit does not stay on the text when a
      // serial appears again.
      if (!hasSerial)
      {
         serialText.MaxWidth = Double.PositiveInfinity;
         return;
      }

      double serialRightMargin = hasTrailingInfo ? SERIAL_GAP_WITH_TRAILING_INFO : 0;
      // Margin writes are skipped when the value differs by less than 0.1, so tiny rounding
      // differences do not trigger another layout pass.
      if (Math.Abs(serialText.Margin.Right - serialRightMargin) > 0.1)
      {
         serialText.Margin = new Thickness(serialText.Margin.Left, serialText.Margin.Top, serialRightMargin, serialText.Margin.Bottom);
      }

      string modelValue = modelText.Text ?? String.Empty;
      // Measuring builds a FormattedText, so the widths are computed again only when the text or a
      // font input has changed.
      if (cache.NeedsUpdate(modelText, modelValue, serialText, serialValue))
      {
         cache.UpdateInputs(modelText, modelValue, serialText, serialValue);
         cache.DesiredModelWidth = MeasureTextWidth(modelText, modelValue);
         cache.DesiredSerialWidth = MeasureTextWidth(serialText, serialValue);
         // The floor is clamped to the desired width: a short serial of 30 with a sample of 55
         // gets a floor of 30, so the clamp below never widens it.
         cache.MinimumSerialWidth = Math.Min(cache.DesiredSerialWidth, MeasureTextWidth(serialText, MIN_SERIAL_SAMPLE));
      }

      // Total width of everything in the row that is not model or serial text: arranged widths
      // plus margins.
      double fixedWidth = indicator.Bounds.Width + indicator.Margin.Left + indicator.Margin.Right;
      fixedWidth += roleText.Bounds.Width + roleText.Margin.Left + roleText.Margin.Right;
      fixedWidth += modelText.Margin.Left + modelText.Margin.Right;
      fixedWidth += serialText.Margin.Left + serialText.Margin.Right;
      if (hasTrailingInfo)
      {
         // The border is known to be non-null here, because HasVisibleTrailingInfo returns true
         // only for a non-null border.
         fixedWidth += trailingInfoBorder!.Bounds.Width + trailingInfoBorder.Margin.Left + trailingInfoBorder.Margin.Right;
      }

      // Example: a row of 300 with fixed 120 leaves 178. With model 100 and serial 90 the total is
      // 190, which is more than 178, so the serial gets max(min, 78). With a floor of 50 that is
      // 78, and the model keeps its full width.
      double availableWidth = Math.Max(0, rowGrid.Bounds.Width - fixedWidth - MODEL_STABILITY_PADDING);
      double targetSerialWidth = cache.DesiredSerialWidth;
      if (availableWidth < cache.DesiredModelWidth + cache.DesiredSerialWidth)
      {
         // When even the floor does not fit (for example 130 - 100 = 30 against a floor of 50),
         // the serial keeps the floor and the model text must trim.
         targetSerialWidth = Math.Max(cache.MinimumSerialWidth, availableWidth - cache.DesiredModelWidth);
      }

      targetSerialWidth = Math.Clamp(targetSerialWidth, cache.MinimumSerialWidth, cache.DesiredSerialWidth);
      // A tolerance of 0.5 avoids resetting MaxWidth, and so forcing another measure, over
      // sub-pixel changes.
      if (Math.Abs(serialText.MaxWidth - targetSerialWidth) > 0.5)
      {
         serialText.MaxWidth = targetSerialWidth;
      }
   }

   private static void UpdateSerialColumnWidth(Grid rowGrid, TextBlockTrimming serialText, bool hasSerial)
   {
      int serialColumn = Grid.GetColumn(serialText);
      // Skips the change if the serial's column index falls outside the grid's column definitions.
      if ((serialColumn < 0) || (serialColumn >= rowGrid.ColumnDefinitions.Count))
      {
         return;
      }

      // Auto sizes the column to the serial text; 0 collapses it when there is no serial.
      GridLength targetWidth = hasSerial ? GridLength.Auto : new GridLength(0);
      if (!rowGrid.ColumnDefinitions[serialColumn].Width.Equals(targetWidth))
      {
         rowGrid.ColumnDefinitions[serialColumn].Width = targetWidth;
      }
   }

   private static void UpdateModelColumnSpan(Grid rowGrid, TextBlockTrimming modelText, bool hasSerial, bool hasTrailingInfo)
   {
      int modelColumn = Grid.GetColumn(modelText);
      // Counts the columns from the model's column to the end of the row, with at least 1.
      int availableColumns = Math.Max(1, rowGrid.ColumnDefinitions.Count - modelColumn);
      // The model spans the whole rest of the row only when neither a serial nor trailing info
      // follows it.
      int targetSpan = !hasSerial && !hasTrailingInfo ? availableColumns : 1;
      if (Grid.GetColumnSpan(modelText) != targetSpan)
      {
         Grid.SetColumnSpan(modelText, targetSpan);
      }
   }

   private static bool HasVisibleTrailingInfo(Border? trailingInfoBorder)
   {
      if ((trailingInfoBorder is null) || !trailingInfoBorder.IsVisible)
      {
         return false;
      }

      // A TextBlock child counts as visible only if it has non-blank text; any other child counts
      // if its arranged width is over 0.5.
      if (trailingInfoBorder.Child is TextBlock textBlock)
      {
         return !String.IsNullOrWhiteSpace(textBlock.Text);
      }

      return trailingInfoBorder.Bounds.Width > 0.5;
   }

   private static double MeasureTextWidth(TextBlock textBlock, string text)
   {
      // Blank text measures as 0 without building a FormattedText.
      if (String.IsNullOrWhiteSpace(text))
      {
         return 0;
      }

      FormattedText formattedText = new(
         text,
         CultureInfo.InvariantCulture,
         textBlock.FlowDirection,
         new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
         textBlock.FontSize,
         textBlock.Foreground ?? Brushes.Transparent);

      // Trailing whitespace is included so that the measured width matches the full string.
      return formattedText.WidthIncludingTrailingWhitespace;
   }

   private static void UpdateModelRightMargin(TextBlockTrimming modelText, double defaultRightMargin, bool hasTrailingColumns)
   {
      // Keeps the default gap only when a serial or trailing info sits to the right of the model.
      double targetRightMargin = hasTrailingColumns ? defaultRightMargin : 0;
      if (Math.Abs(modelText.Margin.Right - targetRightMargin) > 0.1)
      {
         modelText.Margin = new Thickness(modelText.Margin.Left, modelText.Margin.Top, targetRightMargin, modelText.Margin.Bottom);
      }
   }

   /// <summary>
   /// Holds the last measured text and font inputs with the widths derived from them, so repeated
   /// arrange passes can reuse the widths.
   /// </summary>
   private sealed class SerialMeasurementsCache
   {
      public string ModelText { get; private set; } = String.Empty;
      public string SerialText { get; private set; } = String.Empty;

      public FontFamily? ModelFontFamily { get; private set; }
      public FontStyle ModelFontStyle { get; private set; }
      public FontWeight ModelFontWeight { get; private set; }
      public FontStretch ModelFontStretch { get; private set; }
      public FlowDirection ModelFlowDirection { get; private set; }
      public double ModelFontSize { get; private set; }

      public FontFamily? SerialFontFamily { get; private set; }
      public FontStyle SerialFontStyle { get; private set; }
      public FontWeight SerialFontWeight { get; private set; }
      public FontStretch SerialFontStretch { get; private set; }
      public FlowDirection SerialFlowDirection { get; private set; }
      public double SerialFontSize { get; private set; }

      public double DesiredModelWidth { get; set; }
      public double DesiredSerialWidth { get; set; }
      public double MinimumSerialWidth { get; set; }
      /// <summary>
      /// NaN marks that the model's default right margin has not been captured yet.
      /// </summary>
      public double DefaultModelRightMargin { get; private set; } = Double.NaN;

      public bool NeedsUpdate(TextBlock modelTextBlock, string modelText, TextBlock serialTextBlock, string serialText)
      {
         // Font sizes are compared with a 0.01 tolerance; the other font properties must match
         // exactly.
         return
            !String.Equals(ModelText, modelText, StringComparison.Ordinal) ||
            !String.Equals(SerialText, serialText, StringComparison.Ordinal) ||
            (ModelFontFamily != modelTextBlock.FontFamily) ||
            (ModelFontStyle != modelTextBlock.FontStyle) ||
            (ModelFontWeight != modelTextBlock.FontWeight) ||
            (ModelFontStretch != modelTextBlock.FontStretch) ||
            (ModelFlowDirection != modelTextBlock.FlowDirection) ||
            (Math.Abs(ModelFontSize - modelTextBlock.FontSize) > 0.01) ||
            (SerialFontFamily != serialTextBlock.FontFamily) ||
            (SerialFontStyle != serialTextBlock.FontStyle) ||
            (SerialFontWeight != serialTextBlock.FontWeight) ||
            (SerialFontStretch != serialTextBlock.FontStretch) ||
            (SerialFlowDirection != serialTextBlock.FlowDirection) ||
            (Math.Abs(SerialFontSize - serialTextBlock.FontSize) > 0.01);
      }

      /// <summary>
      /// Must be called together with recomputing the three widths, or later passes would reuse
      /// widths that do not match the stored inputs.
      /// </summary>
      public void UpdateInputs(TextBlock modelTextBlock, string modelText, TextBlock serialTextBlock, string serialText)
      {
         ModelText = modelText;
         SerialText = serialText;

         ModelFontFamily = modelTextBlock.FontFamily;
         ModelFontStyle = modelTextBlock.FontStyle;
         ModelFontWeight = modelTextBlock.FontWeight;
         ModelFontStretch = modelTextBlock.FontStretch;
         ModelFlowDirection = modelTextBlock.FlowDirection;
         ModelFontSize = modelTextBlock.FontSize;

         SerialFontFamily = serialTextBlock.FontFamily;
         SerialFontStyle = serialTextBlock.FontStyle;
         SerialFontWeight = serialTextBlock.FontWeight;
         SerialFontStretch = serialTextBlock.FontStretch;
         SerialFlowDirection = serialTextBlock.FlowDirection;
         SerialFontSize = serialTextBlock.FontSize;
      }

      public void SetDefaultModelRightMarginIfNeeded(double marginRight)
      {
         if (Double.IsNaN(DefaultModelRightMargin))
         {
            DefaultModelRightMargin = marginRight;
         }
      }
   }
}
