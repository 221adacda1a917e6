using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using LogMessage = Welvidex.AIAssistant.Contracts.LogBase;

namespace Welvidex.AIAssistant.Core.Services;

/// <summary>
/// Persists and discovers disabled skill names in the Windows Registry.
/// Convention: DWORD value = 1 → disabled; value absent → enabled.
/// Registry key: HKCU\SOFTWARE\Welvidex\AIAssistant\DisabledSkills
/// </summary>
public class DisabledSkillsStore
{
    private const string RegistrySubKey = @"SOFTWARE\Welvidex\AIAssistant\DisabledSkills";

    /// <summary>
    /// Get all disabled skill names from the Registry. Case-insensitive HashSet.
    /// </summary>
    public HashSet<string> GetDisabledSkills()
    {
        HashSet<string> result = new(StringComparer.OrdinalIgnoreCase);
        using RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistrySubKey);
        if (key == null)
            return result;

        foreach (string valueName in key.GetValueNames())
        {
            if (!string.IsNullOrWhiteSpace(valueName))
                result.Add(valueName);
        }

        return result;
    }

    /// <summary>
    /// Save the full list of disabled skill names to the Registry.
    /// Clears existing values and rewrites from the provided list.
    /// </summary>
    public void SaveDisabledSkills(IEnumerable<string> disabledSkillNames)
    {
        // Recreate the key to start clean
        Registry.CurrentUser.DeleteSubKeyTree(RegistrySubKey, throwOnMissingSubKey: false);

        using RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistrySubKey);
        foreach (string name in disabledSkillNames)
        {
            if (!string.IsNullOrWhiteSpace(name))
                key.SetValue(name, 1, RegistryValueKind.DWord);
        }
    }

    /// <summary>
    /// Scan the skills root directory for subfolders containing SKILL.md.
    /// Each subfolder name is a candidate skill name.
    /// </summary>
    public static List<(string SkillName, string FolderPath, string Description, string DisplayName)> DiscoverSkills(string rootPath)
    {
        List<(string, string, string, string)> skills = [];
        if (string.IsNullOrWhiteSpace(rootPath) || !Directory.Exists(rootPath))
            return skills;

        foreach (string topDir in Directory.GetDirectories(rootPath))
        {
            string skillMd = Path.Combine(topDir, "SKILL.md");
            if (File.Exists(skillMd))
            {
                (string? dispName, string desc, string? slashTrigger) = ExtractSkillMetadata(skillMd);
                string skillName = dispName ?? Path.GetFileName(topDir);
                skills.Add((skillName, topDir, desc, slashTrigger ?? DeriveDisplayName(skillName)));
            }
            else
            {
                // Recurse one more level: directories that may contain sub-skill folders
                foreach (string subDir in Directory.GetDirectories(topDir))
                {
                    skillMd = Path.Combine(subDir, "SKILL.md");
                    if (File.Exists(skillMd))
                    {
                        (string? dispName, string desc, string? slashTrigger) = ExtractSkillMetadata(skillMd);
                        string skillName = dispName ?? Path.GetFileName(subDir);
                        skills.Add((skillName, subDir, desc, slashTrigger ?? DeriveDisplayName(skillName)));
                    }
                }
            }
        }

        return skills;
    }

    /// <summary>
    /// Derives a display name by capitalizing the first letter of each dash-separated
    /// word in the skill <paramref name="skillName" />. E.g. "ai-assistant" → "Ai-Assistant"
    /// </summary>
    public static string DeriveDisplayName(string skillName)
    {
        if (string.IsNullOrEmpty(skillName)) return skillName;
        string[] parts = skillName.Split('-');
        for (int i = 0; i < parts.Length; i++)
        {
            if (parts[i].Length > 0)
                parts[i] = char.ToUpperInvariant(parts[i][0]) + parts[i][1..];
        }
        return string.Join("-", parts);
    }

    /// <summary>
    /// Extracts the skill name, description and slash trigger from a SKILL.md YAML frontmatter block.
    /// If the frontmatter description is absent, the first paragraph of body text
    /// after the closing delimiter is used as a fallback description.
    /// </summary>
    private static (string? DisplayName, string Description, string? SlashTrigger) ExtractSkillMetadata(string skillMdPath)
    {
        try
        {
            string[] lines = File.ReadAllLines(skillMdPath);
            bool inFrontmatter = false;
            bool done = false;
            string? displayName = null;
            string? buttonText = null;
            string? description = null;
            List<string> bodyLines = [];

            foreach (string raw in lines)
            {
                string line = raw.Trim();

                // Frontmatter delimiters: lines that are exactly "---"
                if (line == "---")
                {
                    if (!inFrontmatter && !done)
                    {
                        inFrontmatter = true;
                        continue;
                    }
                    else if (inFrontmatter)
                    {
                        inFrontmatter = false;
                        done = true;
                        continue;
                    }
                }

                if (inFrontmatter)
                {
                    if (line.StartsWith("name:", StringComparison.OrdinalIgnoreCase))
                        displayName = line[5..].Trim().Trim('"', '\'');
                    else if (line.StartsWith("slash_trigger:", StringComparison.OrdinalIgnoreCase))
                        buttonText = line["slash_trigger:".Length..].Trim().Trim('"', '\'');
                    else if (line.StartsWith("description:", StringComparison.OrdinalIgnoreCase))
                        description = line[12..].Trim().Trim('"', '\'');
                }
                else if (string.IsNullOrWhiteSpace(description))
                {
                    // No frontmatter description found yet — accumulate body lines as fallback.
                    if (bodyLines.Count == 0 && (line.Length == 0 || line.StartsWith("#")))
                        continue; // skip blank lines and headings before content begins
                    if (bodyLines.Count > 0 && line.Length == 0)
                        break; // reached a blank line — stop collecting
                    if (line.StartsWith("#"))
                        continue; // skip headings interleaved in body text
                    if (line.Length > 0)
                        bodyLines.Add(line);
                }
            }

            // Build fallback description if still not found
            if (string.IsNullOrWhiteSpace(description))
            {
                description = bodyLines.Count > 0
                    ? string.Join(" ", bodyLines).Trim()
                    : LogMessage.Unknown();
            }

            if (string.IsNullOrEmpty(displayName)) displayName = null;
            if (string.IsNullOrEmpty(buttonText)) buttonText = null;

            return (displayName, string.IsNullOrEmpty(description) ? LogMessage.Unknown() : description, buttonText);
        }
        catch { return (null, LogMessage.Unknown(), null); }
    }

    /// <summary>
    /// Given a list of root directories to scan, returns the full list of enabled skill paths
    /// (excludes disabled skills according to the Registry).
    /// </summary>
    public List<string> GetEnabledSkillPaths(IEnumerable<string> rootPaths)
    {
        HashSet<string> allSkillNames = new(StringComparer.OrdinalIgnoreCase);
        HashSet<string> disabled = GetDisabledSkills();
        List<string> enabledPaths = [];

        foreach (string root in rootPaths)
        {
            List<(string, string, string, string)> discovered = DiscoverSkills(root);
            if (discovered.Count == 0) continue;
            foreach ((string skillName, string path, string _, string _) in discovered)
            {
                allSkillNames.Add(skillName);
                if (!disabled.Contains(skillName))
                    enabledPaths.Add(path);
            }
        }

        // Remove disabled names not found on disk
        List<string> stale = [.. disabled.Where(d => !allSkillNames.Contains(d))];
        if (stale.Count > 0)
        {
            foreach (string name in stale)
                disabled.Remove(name);
            SaveDisabledSkills(disabled);
        }

        return enabledPaths;
    }
}
