/*
 * Deletes files in the AIAssistant folder under the user's temp directory once their last write
 * time is more than 24 hours old. Subfolders are left untouched, and every error is swallowed so
 * cleanup never throws.
 */
namespace Welvidex.AIAssistant.Core.Utilities;

public static class TempFileCleanup
{
    private static readonly string TempFolder = Path.Combine(Path.GetTempPath(), "AIAssistant");
    private static readonly TimeSpan MaxAge = TimeSpan.FromHours(24);

    public static void CleanOldFiles()
    {
        try
        {
            if (!Directory.Exists(TempFolder)) return;

            // Uses local time on both sides, so a file last written 25 hours ago is deleted, while
            // one written 23 hours ago is kept.
            var cutoff = DateTime.Now - MaxAge;
            var files = Directory.GetFiles(TempFolder);

            foreach (var file in files)
            {
                try
                {
                    var lastWrite = File.GetLastWriteTime(file);
                    if (lastWrite < cutoff)
                    {
                        File.Delete(file);
                    }
                }
                catch { /* Skip files that can't be deleted */ }
            }
        }
        catch { /* Silently handle cleanup failures */ }
    }
}
