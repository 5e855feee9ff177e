/*
 * Debug-only file logger whose public Static* methods forward to one lazily created instance.
 * Because they carry Conditional("DEBUG"), calls to them are dropped from callers compiled without
 * DEBUG. StaticInitialize must run first, since until it succeeds every log call returns without
 * writing. Entries are appended under one shared lock, and file errors are swallowed so logging
 * never throws.
 */
namespace SelmeZa.Common.Logging;
using System.Diagnostics;

/// <summary>
/// 輕量級單例檔案日誌記錄器（Lazy Singleton Pattern）
/// 特點：零外部依賴、執行緒安全、即時寫入檔案
/// 用途：適用於 CLI、服務等無 GUI Console 的場景
/// 設計模式：Lazy Singleton（延遲單例）
/// </summary>
public sealed class SingletonFileLogger
{
    // 延遲單例（Lazy Singleton）：第一次存取時才建立實例
    private static readonly Lazy<SingletonFileLogger> LazyInstance =
        new Lazy<SingletonFileLogger>(() => new SingletonFileLogger());

    // 單例實例（私有，已封裝於 LazyInstance 內部）
    private static SingletonFileLogger Instance => LazyInstance.Value;

    /// <summary>
    /// Static, so it also guards the single instance's fields; WriteToFileCore takes no lock itself
    /// and relies on its callers holding this one.
    /// </summary>
    private static readonly Lock Lock = new(); // 執行緒鎖
    private string __LogFilePath; // 日誌檔案路徑
    private bool __IsInitialized; // 是否已初始化

    private SingletonFileLogger()
    {
    }

    /// <summary>
    /// 初始化記錄器
    /// </summary>
    /// <param name="logFilePath">日誌檔案完整路徑</param>

    private void Initialize(string logFilePath)
    {
        lock (Lock)
        {
            // Only the first successful call takes effect; later calls with a different path are
            // ignored, so the first path wins.
            if (__IsInitialized)
                return;

            try
            {
                __LogFilePath = logFilePath;

                // 確保目錄存在
                string dir = Path.GetDirectoryName(logFilePath);
                // A bare file name yields an empty directory, so the file goes in the current
                // directory.
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                // WriteToFileCore swallows its own errors, so the fallback below is reached only
                // when resolving or creating the directory throws, not when this write fails.
                WriteToFileCore("=== SingletonFileLogger Initialized ===");
                __IsInitialized = true;
            }
            catch (Exception ex)
            {
                // 初始化失敗，嘗試用臨時目錄當備援
                try
                {
                    string fallback = Path.Combine(Path.GetTempPath(), "SelmeZa_Debug.log");
                    __LogFilePath = fallback;
                    WriteToFileCore($"=== SingletonFileLogger Fallback Init (Original error: {ex.Message}) ===");
                    __IsInitialized = true;
                }
                catch
                {
                    // Leaves the logger disabled, and a later Initialize call may retry since the
                    // flag stays false.
                    __IsInitialized = false;
                }
            }
        }
    }

    // 日誌級別方法
    private void LogDebug(string message) => Log("DEBUG", message);
    private void LogInfo(string message) => Log("INFO", message);
    private void LogWarning(string message) => Log("WARN", message);
    private void LogError(string message) => Log("ERROR", message);
    /// <summary>
    /// Interpolating the exception uses its ToString, so the type, message and stack trace end up
    /// in the same entry.
    /// </summary>
    private void LogError(string message, Exception exception) => Log("ERROR", $"{message} | Exception: {exception}");
    private void LogFatal(string message) => Log("FATAL", message);
    private void LogFatal(string message, Exception exception) => Log("FATAL", $"{message} | Exception: {exception}");

    /// <summary>
    /// 核心日誌寫入方法（直接寫入檔案）
    /// </summary>
    private void Log(string level, string message)
    {
        lock (Lock)
        {
            if (!__IsInitialized || string.IsNullOrEmpty(__LogFilePath))
                return;

            try
            {
                // 格式：[時間] [級別] [線程ID] 訊息
                string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
                int threadId = Thread.CurrentThread.ManagedThreadId;
                // E.g. a WARN message "disk low" on managed thread 7 becomes "[timestamp] [WARN]
                // [Thread:7] disk low", with the local time to milliseconds.
                string formattedMessage = $"[{timestamp}] [{level}] [Thread:{threadId}] {message}";
                WriteToFileCore(formattedMessage);
            }
            catch
            {
                // 日誌寫入失敗時靜默處理，不讓日誌問題影響主程序
            }
        }
    }

    /// <summary>
    /// 直接寫入檔案（簡單附加模式）
    /// </summary>
    private void WriteToFileCore(string content)
    {
        try
        {
            // AppendAllText opens, creates if needed, appends and closes the file on every call.
            File.AppendAllText(__LogFilePath, content + Environment.NewLine);
        }
        catch
        {
            // 靜默失敗
        }
    }

    /// <summary>
    /// 刷新檔案寫入緩衝
    /// </summary>

    private void Flush()
    {
        lock (Lock)
        {
            try
            {
                // Skips when nothing has been written yet, and a null path before Initialize also
                // returns false here.
                if (!File.Exists(__LogFilePath))
                    return;

                using (FileStream fs = new FileStream(__LogFilePath, FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    fs.Flush();
                }
            }
            catch
            {
                // 靜默失敗
            }
        }
    }

#region 靜態便利方法（僅 DEBUG 編譯時生效）

    /// <summary>
    /// Conditional("DEBUG") removes the call, including argument evaluation, from callers compiled
    /// without DEBUG, so the Lazy instance is never created through these paths.
    /// </summary>
    [Conditional("DEBUG")]
    public static void StaticInitialize(string logFilePath) => Instance.Initialize(logFilePath);

    [Conditional("DEBUG")]
    public static void StaticInitialize()
    {
        try
        {
            // 預設日誌檔路徑：目前工作目錄\SelmeZa_Debug.log
            string appData = Directory.GetCurrentDirectory();
            // Uses the current working directory, not a per-user folder, so the log lands wherever
            // the process was started.
            string logPath = Path.Combine(appData, "SelmeZa_Debug.log");
            Instance.Initialize(logPath);
        }
        catch (Exception e)
        {
        }
    }

    [Conditional("DEBUG")]
    public static void StaticLogDebug(string message) => Instance.LogDebug(message);

    [Conditional("DEBUG")]
    public static void StaticLogInfo(string message) => Instance.LogInfo(message);

    [Conditional("DEBUG")]
    public static void StaticLogWarning(string message) => Instance.LogWarning(message);

    [Conditional("DEBUG")]
    public static void StaticLogError(string message) => Instance.LogError(message);

    [Conditional("DEBUG")]
    public static void StaticLogError(string message, Exception exception) => Instance.LogError(message, exception);

    [Conditional("DEBUG")]
    public static void StaticLogFatal(string message) => Instance.LogFatal(message);

    [Conditional("DEBUG")]
    public static void StaticLogFatal(string message, Exception exception) => Instance.LogFatal(message, exception);

    [Conditional("DEBUG")]
    public static void StaticFlush() => Instance.Flush();

#endregion
}
