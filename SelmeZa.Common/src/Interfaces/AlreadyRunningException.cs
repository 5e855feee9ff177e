/*
 * Exception carrying a fixed message that the application is already running.
 */
namespace SelmeZa.Common.Interfaces
{
    public class AlreadyRunningException : Exception
    {
        public AlreadyRunningException()
            : base("Application is already running")
        {
        }
    }
}
