/*
 * Reports whether a telemetry send succeeded; instances come only from Success, which carries no
 * message or exception, or from Fail, which carries a message and an optional exception.
 */
namespace SelmeZa.Common.Interfaces;

public class TelemetrySendResult
{
    public bool IsSuccess { get; }
    public string ErrorMessage { get; }
    public Exception OriginalException { get; }

    private TelemetrySendResult(bool isSuccess, string errorMessage, Exception originalException)
    {
        IsSuccess = isSuccess;
        ErrorMessage = errorMessage;
        OriginalException = originalException;
    }

    public static TelemetrySendResult Success() => new(true, null, null);

    public static TelemetrySendResult Fail(string errorMessage, Exception exception = null)
        => new(false, errorMessage, exception);
}
