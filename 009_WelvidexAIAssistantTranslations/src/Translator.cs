using System;
using System.Globalization;

namespace Welvidex.AIAssistant.Translations
{
  /// <summary>
  /// The assistant's strings by key, in the current display language (see TranslationCatalog).
  /// </summary>
  public static class Translator
  {
    /// <summary>Raised when SetLanguage has switched the display language: windows translate their texts again.</summary>
    public static event EventHandler OnLanguageChanged;

    public static string t(string key)
    {
      TranslationCatalog.GetTranslation("Core", key, (long)TranslatorId.eUpdaterCore, out string translation);
      return translation;
    }

    /// <summary>The text of a key, or <paramref name="defaultText"/> when no row holds the key.</summary>
    public static void TranslateString(string key, string defaultText, long translatorId, ref string translation)
    {
      TranslationCatalog.GetTranslation("Core", key, translatorId, out string text);
      translation = text == key ? defaultText : text;
    }

    public static void Cache(string key, string defaultText, long translatorId, ref string translation)
      => TranslateString(key, defaultText, translatorId, ref translation);

    /// <summary>
    /// Switches the display language to a Windows language id: the translators follow the UI culture of the
    /// calling (UI) thread. False when the id names no culture.
    /// </summary>
    public static bool SetLanguage(int languageId)
    {
      try
      {
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo(languageId);
      }
      catch (ArgumentException)
      {
        // No culture has that id (CultureNotFoundException), or the id is not positive (DEV is 0).
        return false;
      }
      OnLanguageChanged?.Invoke(null, EventArgs.Empty);
      return true;
    }
  }
}
