using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Utility;
using WinForms = System.Windows.Forms;

namespace SpecMap
{
    /// <summary>
    /// SpecMapLogger is a singleton class that implements IDisposable.
    /// It provides a thread-safe logging mechanism to the folder C:\Users\[username]\AppData\Roaming\Powerpack Plant 3D [release] to track application errors.
    /// </summary>
    public sealed class SpecMapLogger : IDisposable
    {
        #region Singleton Members

        private static readonly object _instanceLock = new object();
        private static SpecMapLogger _instance = null;

        /// <summary>
        /// Gets the singleton instance of the SpecMapLogger.
        /// If the instance doesn't exist, it creates a new one in a thread-safe manner.
        /// </summary>
        /// <returns>The singleton instance of the SpecMapLogger.</returns>
        public static SpecMapLogger GetInstance()
        {
            // The unlocked null check skips the lock on every call after the first; the second
            // check inside the lock stops two threads that both saw null from each building an
            // instance.
            if (_instance == null)
            {
                lock (_instanceLock)
                {
                    // The constructor subscribes global handlers, so a second instance would log
                    // every error twice.
                    _instance = _instance ?? new SpecMapLogger();
                }
            }
            return _instance;
        }

        #endregion

        #region Fields

        private bool _disposed;
        private string _sourceFile = string.Empty;
        private string _targetFile = string.Empty;
        private string _catalogFile = string.Empty;
        private string _logFilePath = string.Empty;

        /// <summary>
        /// Each thread has its own flag, so the recursion guard in WriteLog blocks re-entry only on
        /// the thread that is already logging, not logging from other threads.
        /// </summary>
        [ThreadStatic]
        private static bool _isLogging = false;

        private readonly object _writeLock = new object();

        #endregion

        #region Constructor and Public Methods

        /// <summary>
        /// Private constructor to prevent instantiation from outside the class.
        /// Initializes the log file path and subscribes to global exception handlers.
        /// </summary>
        private SpecMapLogger()
        {
            // The path is fixed once per instance, so all errors from one session go to one
            // timestamped file.
            InitializeLogFilePath();
            // The handlers are subscribed last, after the log path exists.
            SubscribeExceptionHandlers();
        }

        /// <summary>
        /// Sets the path of the currently loaded source file so that it can be used if
        /// an application error prevents this file from being unloaded normally.
        /// </summary>
        /// <param name="path">The file path of the source file.</param>
        public void SetSourceFile(string path)
        {
            _sourceFile = path ?? string.Empty;
        }

        /// <summary>
        /// Sets the path of the currently loaded target file so that it can be used if
        /// an application error prevents this file from being unloaded normally.
        /// </summary>
        /// <param name="path">The file path of the target file.</param>
        public void SetTargetFile(string path)
        {
            _targetFile = path ?? string.Empty;
        }

        /// <summary>
        /// Sets the path of the currently loaded model catalog.
        /// </summary>
        /// <param name="path">The file path of the catalog file.</param>
        public void SetCatalogFile(string path)
        {
            _catalogFile = path ?? string.Empty;
        }

        /// <summary>
        /// Releases all resources used by the SpecMapLogger.
        /// Unsubscribes from task and global exception handlers.
        /// </summary>
        public void Dispose()
        {
            // Dispose can be called more than once; only the first call unsubscribes.
            if (_disposed)
                return;

            _disposed = true;

            // Unsubscribe to the different exception handlers
            TaskScheduler.UnobservedTaskException -= OnUnobservedTaskException;
            AppDomain.CurrentDomain.UnhandledException -= OnUnhandledException;

            // Unsubscribe to our self-contained SpecMap applications
            if (System.Windows.Application.Current != null)
            {
                // Application.Current may be a different object or null by now, so this removal
                // can miss the handler added in the constructor.
                System.Windows.Application.Current.DispatcherUnhandledException -= OnDispatcherUnhandledException;
            }

            // Unsubscribe to the PlantSpec Manager exception handler
            WinForms.Application.ThreadException -= OnThreadException;

            // Clearing the instance makes the next GetInstance build a fresh logger with a new log
            // file and new subscriptions.
            _instance = null;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Initializes the log file path based on the current user's Roaming folder
        /// and a timestamp for the filename.
        /// Ensures the directory exists.
        /// </summary>
        private void InitializeLogFilePath()
        {
            // Use the user's Roaming folder to ensure write access: C:\Users\[username]\AppData\Roaming
            string roamingFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // The folder name includes the release string, so each release writes its logs to a
            // separate folder.
            string customFolderPath = Path.Combine(roamingFolder,
                                                $"Powerpack Plant 3D {GeneralStrings.ApplicationVersion}");

            // Create the folder if it does not exist
            if (!Directory.Exists(customFolderPath))
            {
                Directory.CreateDirectory(customFolderPath);
            }

            // Colons are not allowed in Windows file names, so the time uses underscores here,
            // unlike the timestamp inside each entry.
            string date = DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss");
            _logFilePath = Path.Combine(customFolderPath, $"{date} SpecMappingApplication.log");
        }

        /// <summary>
        /// Subscribes a function to handle un-handled exceptions.
        /// </summary>
        private void SubscribeExceptionHandlers()
        {
            // Task exceptions pool when an unobserved task fails
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;

            // The non-UI application exceptions
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            // WPF apps (Specification Editor)
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
            }

            // Windows Forms apps (PlantSpec Manager)
            WinForms.Application.ThreadException += OnThreadException;
        }

        /// <summary>
        /// Handles all the non-UI application exceptions associated to our self-contained SpecMap applications.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data containing the unhandled exception.</param>
        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object and may hold something that is not an Exception.
            if (e.ExceptionObject is Exception ex)
            {
                WriteLog("CRITICAL", "Unhandled Exception", ex);
            }
            else
            {
                WriteLog("CRITICAL", "Unhandled Exception: Unknown error occurred.", null);
            }
        }

        /// <summary>
        /// Handles all the unobserved tasks exceptions globally.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data containing the unobserved task exception.</param>
        private void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            WriteLog("ERROR", "Unobserved Task Exception", e.Exception);
            // Marking the exception observed stops the runtime from treating it as unhandled and
            // escalating it further.
            e.SetObserved();
        }

        /// <summary>
        /// Handles all the unhandled exceptions in the WPF UI thread asssociated to our self-contained SpecMap applications.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data containing the unhandled dispatcher exception.</param>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            WriteLog("CRITICAL", "Dispatcher Unhandled Exception", e.Exception);
            // Marking the exception handled stops WPF from crashing the process; the app is then
            // shut down on purpose so it does not keep running in an unknown state.
            e.Handled = true;
            System.Windows.Application.Current?.Shutdown();
        }

        /// <summary>
        /// Handles all the unhandled exceptions in the Windows Forms UI thread associated to the PlantSpec Manager.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">Event data containing the thread exception.</param>
        private void OnThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            // A Windows Forms thread exception counts as handled once a handler is attached, so
            // the app keeps running after this is logged.
            WriteLog("CRITICAL", "Thread Exception", e.Exception);
        }

        /// <summary>
        /// Writes an exception log entry (including level, category, and message) to the designated log file in a thread-safe manner.
        /// </summary>
        /// <param name="level">The severity level of the log entry.</param>
        /// <param name="category">The category or title of the log entry.</param>
        /// <param name="exception">The exception that caused the log entry.</param>
        private void WriteLog(string level, string category, Exception exception)
        {
            // Prevent recursive logging if an exception is thrown within the logger itself
            if (_isLogging)
            {
                // Without this guard, an exception raised while writing the log could reach a
                // handler and call WriteLog again without end.
                return;
            }

            _isLogging = true;
            try
            {
                // Every entry has the same fixed block of fields, with N/A for a file path that is
                // empty or whitespace, followed by a blank line.
                string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string logMessage = $"Timestamp: {timestamp}{Environment.NewLine}" +
                                    $"Level: {level}{Environment.NewLine}" +
                                    $"Category: {category}{Environment.NewLine}" +
                                    $"Exception Type: {exception?.GetType().FullName ?? "Unknown"}{Environment.NewLine}" +
                                    $"Message: {exception?.Message ?? "No exception details available"}{Environment.NewLine}" +
                                    $"Current Source File: {(string.IsNullOrWhiteSpace(_sourceFile) ? "N/A" : _sourceFile)}{Environment.NewLine}" +
                                    $"Current Target File: {(string.IsNullOrWhiteSpace(_targetFile) ? "N/A" : _targetFile)}{Environment.NewLine}" +
                                    $"Last Catalog File loaded: {(string.IsNullOrWhiteSpace(_catalogFile) ? "N/A" : _catalogFile)}{Environment.NewLine}" +
                                    $"Exception:{Environment.NewLine}" +
                                    $"{exception?.ToString() ?? "No exception details available"}{Environment.NewLine}" +
                                    $"{Environment.NewLine}";

                // The lock keeps entries written from different threads from mixing together in
                // the file.
                lock (_writeLock)
                {
                    // Use File.AppendAllText which opens, writes, and closes the file thread-safely
                    File.AppendAllText(_logFilePath, logMessage);
                }
            }
            catch (Exception) 
            {
                // If logging itself failed, silently fail or ignore.
            }
            finally
            {
                // The flag is reset in finally so that one failed write does not turn off logging
                // for this thread for good.
                _isLogging = false;
            }
        }


        #endregion
    }
}
