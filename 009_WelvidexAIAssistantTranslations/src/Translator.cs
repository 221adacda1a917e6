namespace Welvidex.AIAssistant.Translations
{
  /// <summary>
  /// The assistant's strings by key, in the current display language (see TranslationCatalog).
  /// </summary>
  public static class Translator
  {
    public static string t(string key)
    {
      TranslationCatalog.GetTranslation("Core", key, (long)TranslatorId.eUpdaterCore, out string translation);
      return translation;
    }
  }
}
