/*
 * Appends timestamped, category-tagged entries to one UTF-8 log file under the user data folder,
 * through a single lazily created shared instance. Each call builds the entry text first, then
 * under a lock rolls the file if it has grown too large and appends the entry, discarding any I/O
 * failure.
 */
using System;
using System.IO;
using System.Text;

namespace Welvidex.AIAssistant.Core.Services
{
    public sealed class LoggingService
    {
        private const string LogFolderName = "Logs";
        private const string LogFileName = "assistant.log";
        private const long MaxFileSizeBytes = 10 * 1024 * 1024; // 10 MB — simple roll guard

        private static readonly Lazy<LoggingService> _instance = new Lazy<LoggingService>(() => new LoggingService());
        public static LoggingService Instance => _instance.Value;

        private readonly string _logFilePath;
        private readonly object _lock = new object();

        private LoggingService()
        {
            var logDir = Path.Combine(PathConfiguration.UserDataFolder, LogFolderName);
            Directory.CreateDirectory(logDir);
            _logFilePath = Path.Combine(logDir, LogFileName);
        }

        /// Always-on operational log. Plain UTF-8, hand-searchable.
        public void Log(string category, string message)
        {
            // Entries are dropped silently until path configuration reports it is initialized.
            if (!PathConfiguration.IsInitialized) return;
            var stamp = DateTime.Now.ToString("O");
            var sb = new StringBuilder();
            sb.Append($"[{stamp}] [{category}] ");
            sb.AppendLine(message);
            // The extra blank line separates entries, so each ends with two line breaks.
            sb.AppendLine();

            // The lock keeps the size check, roll and append from interleaving between threads of
            // this process.
            lock (_lock)
            {
                try
                {
                    RollIfNeeded();
                    File.AppendAllText(_logFilePath, sb.ToString(), Encoding.UTF8);
                }
                catch
                {
                    // Swallow — logging must not break the plugin.
                }
            }
        }

        private void RollIfNeeded()
        {
            try
            {
                if (!File.Exists(_logFilePath)) return;
                var info = new FileInfo(_logFilePath);
                // A file of 10485760 bytes or more rolls; since the check precedes the append, the
                // file can exceed the limit by one entry.
                if (info.Length < MaxFileSizeBytes) return;

                var rolled = $"--- Log rolled at {DateTime.Now:O} (file exceeded {MaxFileSizeBytes / (1024 * 1024)} MB) ---{Environment.NewLine}";
                // Only one previous generation is kept, because an existing .old file is replaced.
                File.Move(_logFilePath, _logFilePath + ".old", overwrite: true);
                File.AppendAllText(_logFilePath, rolled, Encoding.UTF8);
            }
            catch
            {
                // Ignore roll errors.
            }
        }
    }
}
