/*
 * Possible outcomes of a FormatNvm answer; SameDrive is the default value.
 */
using SelmeZa.Common;

namespace SelmeZa.BL.Erase.FormatNvm
{
    public enum FormatNvmAnswer
    {
        SameDrive,
        AnotherDrive,
        DriveGone,
        NoAnswer,
    }
}
