/*
 * Declares a pair of calls that prevent system sleep and allow it again.
 */
namespace SelmeZa.Common.Interfaces
{
    public interface IPreventSleepService
    {
        void PreventSleep();
        void AllowSleep();
    }
}
