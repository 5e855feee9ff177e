using System;
using System.Collections.Generic;

namespace SelmeZa.BL.DriveReports;

/// <summary>
/// The UI-agnostic report state: a timestamp plus an ordered list of content sections.
/// <para>
/// Nothing here knows how it is displayed: every string is already fully formatted. A renderer flattens it into
/// <see cref="DriveReportLine"/> rows or into any other presentation it needs. The list sections carry a
/// <see cref="Table"/> (a column-and-row grid); other sections carry a field list.
/// </para>
/// </summary>
/// <param name="CreatedAtUtc">When the report was collected.</param>
/// <param name="Sections">The ordered content sections.</param>
public sealed record DriveReport(
    DateTime CreatedAtUtc,
    IReadOnlyList<DriveReportSection> Sections);

/// <summary>
/// One heading-delimited block of a <see cref="DriveReport"/>: an internal <paramref name="Key"/> (section
/// identity) plus an already localised <paramref name="Title"/>. A
/// section shows a <paramref name="Fields"/> list and/or a <paramref name="Table"/> — and
/// <paramref name="BusyNote"/> (a notice under the content; <c>null</c> if there is none).
/// </summary>
/// <param name="Key">Internal section key; opaque to the renderers.</param>
/// <param name="Title">The section heading as displayed (already localised).</param>
/// <param name="Fields">One <see cref="DriveReportField"/> per row.</param>
/// <param name="Table">An optional column-and-row grid.</param>
/// <param name="BusyNote">An optional notice under the content.</param>
public sealed record DriveReportSection(
    string Key,
    string Title,
    IReadOnlyList<DriveReportField> Fields,
    DriveReportTable? Table = null,
    string? BusyNote = null);

/// <summary>One key/value row: <c>Key</c> — the field key, <c>Name</c> — the localised
/// field name, <c>Value</c> — the value.</summary>
public sealed record DriveReportField(string Key, string Name, string Value);

/// <summary>One grid column of a <see cref="DriveReportTable"/>: <c>Key</c> — column key, <c>Title</c> — the localised
/// header.</summary>
public sealed record DriveReportColumn(string Key, string Title);

/// <summary>
/// A column-and-row grid shown under the fields, each
/// value being already formatted.
/// </summary>
/// <param name="Columns">The column headers, in display order.</param>
/// <param name="Rows">The value rows; each inner list has one value per column, in the same order.</param>
public sealed record DriveReportTable(
    IReadOnlyList<DriveReportColumn> Columns,
    IReadOnlyList<IReadOnlyList<string>> Rows);

/// <summary>
/// One display row of the flattened report consumed by a renderer: an already formatted <paramref name="Text"/>, flagged as a section
/// heading (<see cref="IsSectionTitle"/>) or as an informational notice (<see cref="IsBusyNote"/>).
/// </summary>
public sealed record DriveReportLine(string Text, bool IsSectionTitle = false, bool IsBusyNote = false);
