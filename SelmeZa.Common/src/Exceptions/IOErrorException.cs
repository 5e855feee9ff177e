using System.ComponentModel;
using System.Runtime.InteropServices;
using SelmeZa.Domain.Entities.BadBlock;

namespace SelmeZa.Common.Exceptions;

/// <summary>
/// Exception thrown when an I/O error occurs during device operations with detailed error information.
/// </summary>
public class IOErrorException : IOException
{
    /// <summary>
    /// Windows error code for device not connected.
    /// </summary>
    private const int ERROR_DEVICE_NOT_CONNECTED = 0x048F; // 1167 (ERROR_DEVICE_NOT_CONNECTED)

    /// <summary>
    /// The device name where the error occurred.
    /// </summary>
    public string DeviceName { get; }

    /// <summary>
    /// The error code returned by Windows API (if applicable).
    /// </summary>
    public int ErrorCode { get; }

    /// <summary>
    /// The classified I/O error type.
    /// </summary>
    public IOErrorType ErrorType { get; }

    /// <summary>
    /// The byte offset where the error occurred.
    /// </summary>
    public long ByteOffset { get; }

    /// <summary>
    /// The number of bytes that were being processed when the error occurred.
    /// </summary>
    public int ByteCount { get; }

    /// <summary>
    /// Indicates whether this error is fatal and cannot be retried.
    /// </summary>
    public bool IsFatal => IsFatalErrorType(ErrorType);

    /// <summary>
    /// Indicates whether this error is media-related (bad sectors, CRC, etc.).
    /// </summary>
    public bool IsMediaError => IsMediaErrorType(ErrorType);

    /// <summary>
    /// Initializes a new instance of the IOErrorException class.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="deviceName">The device name where the error occurred.</param>
    /// <param name="errorCode">The Windows error code.</param>
    /// <param name="errorType">The classified error type.</param>
    /// <param name="byteOffset">The byte offset where the error occurred.</param>
    /// <param name="byteCount">The number of bytes being processed.</param>
    /// <param name="innerException">The inner exception, if any.</param>
    public IOErrorException(
        string message,
        string deviceName,
        int errorCode,
        IOErrorType errorType,
        long byteOffset = 0,
        int byteCount = 0,
        Exception? innerException = null)
        : base(message, innerException)
    {
        DeviceName = deviceName;
        ErrorCode = errorCode;
        ErrorType = errorType;
        ByteOffset = byteOffset;
        ByteCount = byteCount;
    }

    /// <summary>
    /// Creates an IOErrorException from an IOException with Win32 error data.
    /// </summary>
    /// <param name="deviceName">The device name.</param>
    /// <param name="operation">The operation being performed.</param>
    /// <param name="byteOffset">The byte offset where the error occurred.</param>
    /// <param name="byteCount">The number of bytes being processed.</param>
    /// <param name="exception">The original IOException.</param>
    /// <returns>An IOErrorException with detailed error information.</returns>
    public static IOErrorException CreateWithWin32ErrorData(
        string deviceName,
        string operation,
        long byteOffset,
        int byteCount,
        Exception exception)
    {
        // Try to get Win32 error code
        int errorCode = 0;

        // First try to get from Win32Exception
        if (exception is Win32Exception win32Ex)
        {
            // A Win32Exception carries its native code directly; this is the first of several
            // sources tried in turn.
            errorCode = win32Ex.NativeErrorCode;
        }

        // An inner Win32Exception takes precedence
        if (exception.InnerException is Win32Exception innerWin32Ex)
        {
            // Runs after the outer check, so a Win32Exception wrapped inside overrides the outer
            // exception's own code.
            errorCode = innerWin32Ex.NativeErrorCode;
        }

        // Try to get from HResult if it's an HRESULT
        if (errorCode == 0 && TryGetWin32FromHResult(exception, out int hrErrorCode))
        {
            // Consulted only when neither exception level supplied a nonzero code.
            errorCode = hrErrorCode;
        }

        // If we still don't have an error code, try to get from the last Win32 error
        if (errorCode == 0)
        {
            // Last resort: the thread's last Win32 error, which may come from whatever P/Invoke
            // call ran most recently rather than from this failure.
            errorCode = Marshal.GetLastWin32Error();
        }

        // A code of zero, meaning nothing was found, classifies as Other.
        var errorType = ClassifyWin32Error(errorCode);
        var message = MessageFor(deviceName, operation, exception.Message, errorCode);

        return new IOErrorException(
            message,
            deviceName,
            errorCode,
            errorType,
            byteOffset,
            byteCount,
            exception);
    }

    /// <summary>
    /// Creates an IOErrorException for device not found errors.
    /// </summary>
    /// <param name="deviceName">The device name.</param>
    /// <param name="operation">The operation being performed.</param>
    /// <param name="byteOffset">The byte offset where the error occurred.</param>
    /// <param name="byteCount">The number of bytes being processed.</param>
    /// <returns>An IOErrorException for device not found.</returns>
    public static IOErrorException CreateDeviceNotFound(
        string deviceName,
        string operation,
        long byteOffset,
        int byteCount)
    {
        var exception = new DeviceNotFoundException(Str.Get("DeviceNotFound"));
        // Uses a fixed code instead of reading the last error, so the message and ErrorCode are
        // predictable for a missing device.
        var message = MessageFor(deviceName, operation, exception.Message, ERROR_DEVICE_NOT_CONNECTED);

        return new IOErrorException(
            message,
            deviceName,
            ERROR_DEVICE_NOT_CONNECTED,
            IOErrorType.DeviceNotConnected,
            byteOffset,
            byteCount,
            exception);
    }

    /// <summary>
    /// Creates an IOErrorException from a Win32 error message.
    /// </summary>
    /// <param name="deviceName">The device name.</param>
    /// <param name="operation">The operation being performed.</param>
    /// <param name="byteOffset">The byte offset where the error occurred.</param>
    /// <param name="byteCount">The number of bytes being processed.</param>
    /// <param name="inputMessage">The error message from the Win32 API.</param>
    /// <returns>An IOErrorException with detailed error information.</returns>
    public static IOErrorException CreateWithWin32ErrorMessage(
        string deviceName,
        string operation,
        long byteOffset,
        int byteCount,
        string inputMessage)
    {
        // Must run right after the failing Win32 call; any intervening P/Invoke can overwrite the
        // last error.
        var errorCode = Marshal.GetLastWin32Error();
        var errorType = ClassifyWin32Error(errorCode);

        return new IOErrorException(
            $"I/O error on device {deviceName} during {operation}: {inputMessage}",
            deviceName,
            errorCode,
            errorType,
            byteOffset,
            byteCount);
    }

    /// <summary>
    /// Determines if an error type is fatal and cannot be retried.
    /// </summary>
    /// <param name="errorType">The error type to check.</param>
    /// <returns>True if the error is fatal, false otherwise.</returns>
    public static bool IsFatalErrorType(IOErrorType errorType) => errorType switch
    {
        IOErrorType.DeviceNotReady => true,
        IOErrorType.DeviceNotConnected => true,
        _ => false
    };

    /// <summary>
    /// Determines if an error type is media-related (bad sectors, CRC, etc.).
    /// </summary>
    /// <param name="errorType">The error type to check.</param>
    /// <returns>True if the error is media-related, false otherwise.</returns>
    public static bool IsMediaErrorType(IOErrorType errorType) => errorType switch
    {
        IOErrorType.CrcError => true,
        IOErrorType.SeekError => true,
        IOErrorType.SectorNotFound => true,
        IOErrorType.ReadFault => true,
        IOErrorType.WriteFault => true,
        IOErrorType.GeneralFailure => true,
        IOErrorType.DeviceIoError => true,
        _ => false
    };

    /// <summary>
    /// Walks the whole InnerException chain and stops at the first HRESULT in FACILITY_WIN32 form.
    /// </summary>
    private static bool TryGetWin32FromHResult(Exception exception, out int errorCode)
    {
        // HRESULT format: 0x80070000 | (FACILITY_WIN32 = 7) | Win32 error code
        Exception? current = exception;

        while (current != null)
        {
            // Check if HResult contains a Win32 error code
            if ((current.HResult & unchecked((int)0xFFFF0000)) == unchecked((int)0x80070000))
            {
                // The low 16 bits hold the Win32 code, e.g. 0x80070017 gives 23, ERROR_CRC.
                errorCode = current.HResult & 0xFFFF;
                // An HRESULT of exactly 0x80070000 yields 0 and counts as no code, so the caller
                // keeps looking.
                return errorCode != 0;
            }
            current = current.InnerException;
        }

        errorCode = 0;
        return false;
    }

    /// <summary>
    /// Unlisted codes, including 0, fall to Other, which is neither fatal nor a media error.
    /// </summary>
    private static IOErrorType ClassifyWin32Error(int errorCode) => errorCode switch
    {
        // ERROR_ACCESS_DENIED
        5 => IOErrorType.AccessDenied,

        // ERROR_NOT_READY
        21 => IOErrorType.DeviceNotReady,

        // ERROR_CRC
        23 => IOErrorType.CrcError,

        // ERROR_SEEK
        25 => IOErrorType.SeekError,

        // ERROR_SECTOR_NOT_FOUND
        27 => IOErrorType.SectorNotFound,

        // ERROR_READ_FAULT
        30 => IOErrorType.ReadFault,

        // ERROR_WRITE_FAULT
        29 => IOErrorType.WriteFault,

        // ERROR_GEN_FAILURE
        31 => IOErrorType.GeneralFailure,

        // ERROR_SHARING_VIOLATION
        32 => IOErrorType.SharingViolation,

        // ERROR_SEM_TIMEOUT
        121 => IOErrorType.Timeout,

        // ERROR_TIMEOUT
        1460 => IOErrorType.Timeout,

        // ERROR_DEVICE_HARDWARE_ERROR
        483 => IOErrorType.DeviceIoError,

        // ERROR_IO_DEVICE
        1117 => IOErrorType.DeviceIoError,

        // ERROR_DEVICE_NOT_CONNECTED
        0x048F => IOErrorType.DeviceNotConnected,

        _ => IOErrorType.Unknown
    };

    private static string MessageFor(string deviceName, string operation, string details, int errorCode)
    {
        var baseMessage = $"I/O error on device {deviceName} during {operation}: {details}";
        // The code suffix is omitted when no code was found, so "(Code: 0)" never appears.
        return errorCode != 0 ? $"{baseMessage} (Code: {errorCode})" : baseMessage;
    }
}
