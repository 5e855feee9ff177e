using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

using SelmeZa.Common.Extensions;
using SelmeZa.Common.Properties;

namespace SelmeZa.BL.DriveReports;
/// <summary>
/// Chooses one output format for a completed report.
/// The writer owns file formatting only; callers decide where to send the returned text.
/// </summary>
public static class DriveReportWriter {
    /// <summary>
    /// Fields and table rows are indented by these two spaces; headings and the title are not.
    /// </summary>
    private const string INDENT = "  ";
    /// <summary>
    /// Three spaces separate a field name from its value and each table column from the next.
    /// </summary>
    private const string COLUMN_GAP = "   ";
    /// <summary>
    /// Fixed pattern with the invariant culture, so the stamp reads the same on every machine, e.g.
    /// 2024-03-05 14:07:09.
    /// </summary>
    private const string CREATED_FORMAT = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// Maps a report format to its matching file extension.
    /// </summary>
    /// <param name="format">The output format being written.</param>
    public static string GetFileExtension(DriveReportFormat format) =>
        format switch {
            DriveReportFormat.Json => ".json",
            _ => ".txt"
        };

    /// <summary>Formats one completed report using the requested output format.</summary>
    public static string Write(DriveReport report, DriveReportFormat format) =>
        format switch {
            DriveReportFormat.Json => WriteJson(report),
            _ => WriteText(report)
        };

    /// <summary>
    /// Formats a report and saves it at the given path, UTF-8 encoded without a byte-order mark.
    /// </summary>
    /// <param name="report">The completed report to save.</param>
    /// <param name="format">The output format.</param>
    /// <param name="path">The full file path to write to; an existing file is replaced.</param>
    /// <exception cref="IOException">The file or its folder is not available for writing.</exception>
    /// <exception cref="UnauthorizedAccessException">The app is not allowed to write there.</exception>
    public static void WriteToFile(DriveReport report, DriveReportFormat format, string path) =>
        File.WriteAllText(path, Write(report, format), new UTF8Encoding(false));

    private static string WriteText(DriveReport report) {
        StringBuilder builder = new();
        builder.AppendLine(StringConstants.Report_Title);
        builder.AppendLine($"{StringConstants.Report_Created}: {FormatCreated(report)}");

        foreach (DriveReportLine line in GetBodyLines(report)) {
            builder.AppendLine(line.Text);
        }

        return builder.ToString();
    }

    /// <summary>
    /// Creation stamp as it is shown to the person: local time to the second.
    /// The report keeps the exact UTC instant for tools; this is display only.
    /// </summary>
    /// <param name="report">The report being written.</param>
    public static string FormatCreated(DriveReport report) =>
        report.CreatedAtUtc.ToLocalTime().ToString(CREATED_FORMAT, CultureInfo.InvariantCulture);

    /// <summary>
    /// The report body as it is laid out on a page: blank spacers, upper-case headings, left-aligned
    /// fields with one gap between the longest name and its value, and space-gutter tables.
    /// </summary>
    /// <remarks>
    /// Public so a viewer can page over exactly what is printed instead of rebuilding the layout.
    /// </remarks>
    public static IReadOnlyList<DriveReportLine> GetBodyLines(DriveReport report) {
        List<DriveReportLine> lines = [];
        foreach (DriveReportSection section in report.Sections) {
            // A blank line before each heading keeps sections apart, including the first one after
            // the created line.
            lines.Add(new DriveReportLine(string.Empty, false, false));
            lines.Add(new DriveReportLine(section.Title.ToUpper(CultureInfo.CurrentCulture), true, false));
            if (section.Fields.Count > 0) {
                // Names are padded to the longest, so values line up: with names "Model" and
                // "Serial" every value starts at column 2 + 6 + 3 = 11.
                int width = section.Fields.Max(it => it.Name.Length);
                // A field with an empty name prints only its value, without padding or the gap;
                // TrimEnd drops the padding left by empty values.
                lines.AddRange(section.Fields.Select(it => new DriveReportLine(
                    it.Name.Length == 0
                        ? (INDENT + it.Value).TrimEnd()
                        : (INDENT + it.Name.PadRight(width) + COLUMN_GAP + it.Value).TrimEnd(), false, false)));
            }
            if (section.Table is { } table) {
                AddTable(lines, table);
            }
            // The busy note gets its own blank spacer and is the only line flagged with the third
            // argument set to true.
            if (section.BusyNote.HasText()) {
                lines.Add(new DriveReportLine(string.Empty, false, false));
                lines.Add(new DriveReportLine(INDENT + section.BusyNote, false, true));
            }
        }

        return lines;
    }

    private static void AddTable(List<DriveReportLine> lines, DriveReportTable table) {
        // Each column is as wide as its title or its longest cell; DefaultIfEmpty keeps Max from
        // throwing on a table with no rows.
        List<int> widths = table.Columns.Select((column, index) => Math.Max(
            column.Title.Length,
            table.Rows.Select(it => Cell(it, index).Length).DefaultIfEmpty(0).Max())).ToList();
        lines.Add(Row(table.Columns.Select(it => it.Title).ToList(), widths));
        lines.AddRange(table.Rows.Select(it => Row(it, widths)));
    }

    private static DriveReportLine Row(IReadOnlyList<string> cells, IReadOnlyList<int> widths) {
        // Joins one padded cell for every column width, so a short row is filled out with blanks
        // rather than ending early.
        string row = string.Join(COLUMN_GAP, widths.Select((width, index) => Cell(cells, index).PadRight(width)));
        return new DriveReportLine((INDENT + row).TrimEnd(), false, false);
    }

    /// <summary>
    /// Missing trailing cells and null cells read as empty text, so a ragged or null-holding row
    /// still prints and serializes.
    /// </summary>
    private static string Cell(IReadOnlyList<string> row, int index) {
        return index >= row.Count ? string.Empty : row[index] ?? string.Empty;
    }

    private static string WriteJson(DriveReport report) {
        using MemoryStream stream = new();
        using (Utf8JsonWriter writer = new(stream, new JsonWriterOptions {
            Indented = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        })) {
            writer.WriteStartObject();
            writer.WriteString("title", StringConstants.Report_Title);
            // JSON carries the exact UTC instant in round-trip "O" form, unlike the local display
            // stamp in the text output.
            writer.WriteString("createdAt", report.CreatedAtUtc.ToString("O", CultureInfo.InvariantCulture));
            foreach (DriveReportSection section in report.Sections) {
                // Section keys become property names of the root object; field keys and "title",
                // "rows" and "busyNote" share one namespace inside each section, so a clash writes
                // a duplicate property.
                writer.WriteStartObject(section.Key);
                writer.WriteString("title", section.Title);
                foreach (DriveReportField field in section.Fields) {
                    writer.WriteString(field.Key, field.Value);
                }
                if (section.Table is { } table) {
                    writer.WriteStartArray("rows");
                    foreach (IReadOnlyList<string> row in table.Rows) {
                        writer.WriteStartObject();
                        for (int it = 0; it < table.Columns.Count; it++) {
                            // Rows become objects keyed by column key; cells beyond the column
                            // count are dropped.
                            writer.WriteString(table.Columns[it].Key, Cell(row, it));
                        }
                        writer.WriteEndObject();
                    }
                    writer.WriteEndArray();
                }
                if (section.BusyNote.HasText()) {
                    writer.WriteString("busyNote", section.BusyNote);
                }
                writer.WriteEndObject();
            }
            writer.WriteEndObject();
        }

        // The writer must be disposed first so it flushes everything into the stream before the
        // bytes are read.
        return Encoding.UTF8.GetString(stream.ToArray());
    }
}
