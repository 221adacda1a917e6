using System;
using System.Collections.Generic;
using System.Linq;
using Welvidex.AIAssistant.Translations.Data;
using Welvidex.AIAssistant.Translations.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace Welvidex.AIAssistant.Translations
{
  /// <summary>
  /// Translates strings by key. A section names a translation database ("Core": AiAssitantCompClient.adb);
  /// a key is the DEV text of a row of its Strings table. The row is translated into the current display
  /// language by the multi-language translator; a row without that language gives its English text, and
  /// a key that no row holds gives the key itself.
  /// </summary>
  public static class TranslationCatalog
  {
    private static readonly ITranslator Translator = TranslatorFactory.CreateMultiLanguageTranslator();

    private static readonly Dictionary<string, Lazy<Dictionary<string, StringEntity>>> Sections = new Dictionary<string, Lazy<Dictionary<string, StringEntity>>>
    {
      ["Core"] = new Lazy<Dictionary<string, StringEntity>>(() => LoadKeys(new CoreTranslationDbContextFactory()))
    };

    public static void GetTranslation(string section, string key, long translatorId, out string translation)
    {
      translation = key;
      if (Sections.TryGetValue(section, out var keys) && keys.Value.TryGetValue(key, out var entity))
      {
        translation = string.IsNullOrEmpty(entity.ENG_INT) ? key : entity.ENG_INT;
        Translator.StaticTranslateStringFromMdb(translation, "#" + entity.IdAutomation, translatorId, ref translation);
      }
    }

    private static Dictionary<string, StringEntity> LoadKeys(CoreTranslationDbContextFactory factory)
    {
      var keys = new Dictionary<string, StringEntity>();
      try
      {
        using (var dbContext = factory.CreateDbContext(Array.Empty<string>()))
        {
          foreach (var entity in dbContext.Strings.AsNoTracking().Where(s => s.DEV != null))
            keys[entity.DEV] = entity;
        }
      }
      // ReSharper disable once EmptyGeneralCatchClause
      catch
      {
        // Table might not exist
      }
      return keys;
    }
  }
}
