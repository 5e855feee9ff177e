/*
 * Immutable record holding one self-test row as five strings and a failure flag, compared by
 * value.
 */
namespace SelmeZa.BL.DriveDetails;

public sealed record SelfTestRowView(
    string Test,
    string Result,
    string Remaining,
    string Lifetime,
    string FirstErrorLba,
    bool IsFailed);
