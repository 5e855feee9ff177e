/*
 * Output formats for a drive report, text or JSON; Text is the default.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using SelmeZa.BL.DriveDetails;
using SelmeZa.Domain.Entities;

namespace SelmeZa.BL.DriveReports;

public enum DriveReportFormat
{
    Text,
    Json
}
