using System;
using System.IO;

namespace Welvidex.AIAssistant.Translations
{
  /// <summary>
  /// A source of translated strings: static strings, and strings stored in a translation database
  /// under an automation id ("#123") of a translator (TranslatorId).
  /// </summary>
  public interface ITranslator
  {
    TranslatorType TranslatorType { get; }

    void StaticTranslateString(string defaultTranslation, ref string translatedString);

    void StaticTranslateStringFromMdb(string defaultTranslation, string automationString, long translatorId, ref string translatedString);
  }

  public enum TranslatorType
  {
    MdbTranslator
  }

  /// <summary>
  /// The translation databases, by the translator id that callers pass.
  /// </summary>
  public enum TranslatorId
  {
    eUpdaterCore = 10000
  }

  /// <summary>
  /// Languages by Windows language id (LCID), as the Languages table of a translation database lists them;
  /// each has a column of that name in the Strings table.
  /// </summary>
  public enum LanguageId
  {
    EnglishInternational = 9, // ENG_INT
    Bulgarian = 1026,         // BG
    ChineseTaiwan = 1028,     // CN_TW
    Czech = 1029,             // CZ
    German = 1031,            // GE
    Spanish = 1034,           // ES
    French = 1036,            // FR
    Italian = 1040,           // IT
    Japanese = 1041,          // JP
    Korean = 1042,            // KO
    Dutch = 1043,             // NL
    Polish = 1045,            // PL
    PortugueseBrazil = 1046,  // PT_BR
    Romanian = 1048,          // RO
    Russian = 1049,           // RU
    Slovak = 1051,            // SK
    Turkish = 1055,           // TR
    ChineseSimplified = 2052, // CN
    EnglishUK = 2057,         // ENG_UK
    Portuguese = 2070,        // PT
    FrenchCanadian = 3084     // FR_CA
  }

  /// <summary>
  /// Folders of the running product: where its assemblies and data files are installed.
  /// </summary>
  internal static class ShellSettings
  {
    public static string InstallDir => Path.GetDirectoryName(Environment.ProcessPath);

    public static string GetProductDirectory() => AppContext.BaseDirectory;
  }
}
