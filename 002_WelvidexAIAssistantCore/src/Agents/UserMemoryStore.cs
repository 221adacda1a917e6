using Welvidex.AIAssistant.Core.Configuration;

namespace Welvidex.AIAssistant.Core.Agents
{
    /// <summary>
    /// Per-user persistent memory store. Each user gets their own agent-writable file
    /// at {BaseAppData}\Memory\{sanitized-username}.md. Thread-safe for concurrent reads/writes.
    /// </summary>
    public class UserMemoryStore
    {
        private const string MemoryFolderName = "Memory";
        private readonly string _filePath;
        private readonly object _lock = new();

        /// <param name="userName">Per-user key; defaults to <see cref="GlobalConfiguration.GetUserMainFolder"/>.</param>
        public UserMemoryStore(string? userName = null)
        {
            var resolvedUserName = userName ?? GlobalConfiguration.GetUserMainFolder();

            var memoryDir = Path.Combine(GlobalConfiguration.GetBaseAppData(), MemoryFolderName);
            Directory.CreateDirectory(memoryDir);
            _filePath = Path.Combine(memoryDir, $"{SanitizeFileName(resolvedUserName)}.md");
        }

        /// <summary>
        /// Returns the memory content or null if no memory is stored.
        /// </summary>
        public string? Load()
        {
            lock (_lock)
            {
                if (!File.Exists(_filePath))
                    return null;

                try
                {
                    var content = File.ReadAllText(_filePath, GlobalConfiguration.DefaultEncoding);
                    return string.IsNullOrEmpty(content) ? null : content;
                }
                catch
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Writes memory content, replacing any existing content.
        /// </summary>
        public void Save(string memoryText)
        {
            lock (_lock)
            {
                File.WriteAllText(_filePath, memoryText ?? string.Empty, GlobalConfiguration.DefaultEncoding);
            }
        }

        /// <summary>
        /// Returns true if there is stored memory content.
        /// </summary>
        public bool HasMemory()
        {
            lock (_lock)
            {
                if (!File.Exists(_filePath))
                    return false;

                try
                {
                    var info = new FileInfo(_filePath);
                    return info.Length > 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Deletes the memory file.
        /// </summary>
        public void Clear()
        {
            lock (_lock)
            {
                if (File.Exists(_filePath))
                    File.Delete(_filePath);
            }
        }

        /// <summary>
        /// Replaces characters that are invalid in file names with underscores.
        /// </summary>
        private static string SanitizeFileName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            var sb = new System.Text.StringBuilder(name.Length);
            foreach (var ch in name)
            {
                sb.Append(Array.IndexOf(invalid, ch) >= 0 ? '_' : ch);
            }
            return sb.ToString();
        }
    }
}
