using System;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Welvidex.AIAssistant.Translations;
using Welvidex.AIAssistant.Translations.Data;
using Welvidex.AIAssistant.Translations.Data.Models;
using Microsoft.EntityFrameworkCore;

namespace Welvidex.AIAssistant.Translations
{
  internal class CultureToLanguageMapper
  {
    private readonly Dictionary<string, LanguageId> _cultureToLanguageMap;

    public CultureToLanguageMapper(Func<TranslationDbContext> dbContextFactory)
    {
      _cultureToLanguageMap = new Dictionary<string, LanguageId>();
      LoadCultureMappings(dbContextFactory);
    }

    public LanguageId GetLanguageIdFromCulture(string culture)
    {
      if (string.IsNullOrWhiteSpace(culture) || _cultureToLanguageMap.Count == 0)
        return LanguageId.EnglishInternational;

      if (_cultureToLanguageMap.TryGetValue(culture, out var exactMatch))
        return exactMatch;

      var parts = culture.Split('-');
      if (parts.Length > 1 && _cultureToLanguageMap.TryGetValue(parts[0], out var baseMatch))
        return baseMatch;

      return LanguageId.EnglishInternational;
    }

    private void LoadCultureMappings(Func<TranslationDbContext> dbContextFactory)
    {
      try
      {
        var dbContext = dbContextFactory();
        try
        {
          var languages = dbContext.Languages.ToList();
          
          foreach (var lang in languages)
          {
            if (Enum.IsDefined(typeof(LanguageId), lang.IdLanguage))
            {
              var languageId = (LanguageId)lang.IdLanguage;

              try
              {
                var cultureInfo = CultureInfo.GetCultureInfo(lang.IdLanguage);
                _cultureToLanguageMap[cultureInfo.Name] = languageId;
                
                var baseName = cultureInfo.TwoLetterISOLanguageName;
                if (!_cultureToLanguageMap.ContainsKey(baseName))
                  _cultureToLanguageMap[baseName] = languageId;
              }
              // ReSharper disable once EmptyGeneralCatchClause
              catch
              {
                // Ignore languages with unsupported cultures
              }
            }
          }
        }
        finally
        {
          dbContext?.Dispose();
        }
      }
      // ReSharper disable once EmptyGeneralCatchClause
      catch
      {
        _cultureToLanguageMap["en"] = LanguageId.EnglishInternational;
      }
    }
  }

  /// <summary>
  /// Translator that uses EF Core with SQLite to get translations based on the real system language.
  /// Uses cached translations for better performance.
  /// </summary>
  internal class EfTranslator : ITranslator
  {
    public TranslatorType TranslatorType => TranslatorType.MdbTranslator;

    private readonly Dictionary<int, string> _translationCache;
    private readonly LanguageId _languageId;
    private readonly System.Reflection.PropertyInfo _languageProperty;
    public EfTranslator(TranslationDbContext dbContext, LanguageId languageId)
    {
      _languageId = languageId;
      _translationCache = new Dictionary<int, string>();
      var columnName = GetLanguageColumnNameFromDatabase(dbContext, languageId);
      _languageProperty = typeof(StringEntity).GetProperty(columnName, 
        System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
      
      LoadTranslations(dbContext);
    }

    public void StaticTranslateString(string defaultTranslation, ref string translatedString)
    {
      translatedString = defaultTranslation;
    }

    public void StaticTranslateStringFromMdb(string defaultTranslation, string automationString, long translatorId, ref string translatedString)
    {
      if (int.TryParse(automationString.Substring(1), out var idAutomation))
      {
        if (_translationCache.TryGetValue(idAutomation, out var cachedTranslation))
        {
          translatedString = cachedTranslation;
          return;
        }
      }
      
      translatedString = defaultTranslation;
    }

    private static string GetLanguageColumnNameFromDatabase(TranslationDbContext dbContext, LanguageId languageId)
    {
      try
      {
        var languageEntity = dbContext.Languages
          .AsNoTracking()
          .FirstOrDefault(l => l.IdLanguage == (int)languageId);

        if (languageEntity != null && !string.IsNullOrEmpty(languageEntity.LanguageName))
          return languageEntity.LanguageName;
      }
      // ReSharper disable once EmptyGeneralCatchClause
      catch
      {
        // Fallback to default
      }

      return "ENG_INT";
    }

    private void LoadTranslations(TranslationDbContext dbContext)
    {
      try
      {
        var entities = dbContext.Strings.AsNoTracking().ToList();

        foreach (var entity in entities)
        {
          var translation = GetTranslationFromEntity(entity);
          if (!string.IsNullOrEmpty(translation))
            _translationCache[entity.IdAutomation] = translation;
        }
      }
      // ReSharper disable once EmptyGeneralCatchClause
      catch
      {
        // Table might not exist
      }
    }

    private string GetTranslationFromEntity(StringEntity entity)
    {
      try
      {
        if (_languageProperty != null && _languageProperty.PropertyType == typeof(string))
        {
          if (_languageProperty.GetValue(entity) is string translation && !string.IsNullOrEmpty(translation))
            return translation;
        }
      }
      // ReSharper disable once EmptyGeneralCatchClause
      catch { }
      

      return null;
    }
  }


  /// <summary>
  /// Multi-database translator that manages multiple database translators by TranslatorId.
  /// </summary>
  internal class MultiDatabaseTranslator : ITranslator
  {
    public TranslatorType TranslatorType => TranslatorType.MdbTranslator;

    private readonly Dictionary<TranslatorId, ITranslator> _translators;
    private readonly CoreTranslationDbContextFactory _coreDbContextFactory = new CoreTranslationDbContextFactory();

    public MultiDatabaseTranslator(LanguageId languageId)
    {
      _translators = new Dictionary<TranslatorId, ITranslator>();
      
      // Initialize with Core database
      using var coreDbContext = _coreDbContextFactory.CreateDbContext(Array.Empty<string>());
      _translators[TranslatorId.eUpdaterCore] = new EfTranslator(coreDbContext, languageId);
    }

    public void StaticTranslateString(string defaultTranslation, ref string translatedString)
    {
      translatedString = defaultTranslation;
    }

    public void StaticTranslateStringFromMdb(string defaultTranslation, string automationString, long translatorId, ref string translatedString)
    {
      var translatorIdEnum = (TranslatorId)translatorId;
      
      if (_translators.TryGetValue(translatorIdEnum, out var translator))
        translator.StaticTranslateStringFromMdb(defaultTranslation, automationString, translatorId, ref translatedString);
      else
        translatedString = defaultTranslation;
    }
  }

  /// <summary>
  /// Multi-language translator with lazy loading per language on demand.
  /// Detects the current system culture and translates using the corresponding language.
  /// </summary>
  internal class MultiLanguageEfTranslator : ITranslator
  {
    public TranslatorType TranslatorType => TranslatorType.MdbTranslator;

    private readonly Func<TranslationDbContext> _dbContextFactory;
    private readonly CultureToLanguageMapper _cultureMapper;
    // Read outside the lock on the fast path, so it must be safe against the write made under it.
    private readonly ConcurrentDictionary<LanguageId, ITranslator> _translatorsByLanguage;
    private readonly object _cacheLock = new object();

    public MultiLanguageEfTranslator(Func<TranslationDbContext> dbContextFactory, CultureToLanguageMapper cultureMapper)
    {
      _dbContextFactory = dbContextFactory;
      _cultureMapper = cultureMapper;
      _translatorsByLanguage = new ConcurrentDictionary<LanguageId, ITranslator>();
    }

    public void StaticTranslateString(string defaultTranslation, ref string translatedString)
    {
      translatedString = defaultTranslation;
    }

    public void StaticTranslateStringFromMdb(string defaultTranslation, string automationString, long translatorId, ref string translatedString)
    {
      var currentLanguage = DetectCurrentLanguage();
      var targetTranslator = GetOrCreateTranslatorForLanguage(currentLanguage);
      
      targetTranslator.StaticTranslateStringFromMdb(defaultTranslation, automationString, translatorId, ref translatedString);
    }

    /// <summary>
    /// Gets or creates a translator for a specific language on demand (lazy loading).
    /// </summary>
    private ITranslator GetOrCreateTranslatorForLanguage(LanguageId languageId)
    {
      if (_translatorsByLanguage.TryGetValue(languageId, out var existingTranslator))
        return existingTranslator;

      lock (_cacheLock)
      {
        if (_translatorsByLanguage.TryGetValue(languageId, out var lockTranslator))
          return lockTranslator;

        // The translator copies its strings while it is made, so the context is released right after.
        using var dbContext = _dbContextFactory();
        var translator = new EfTranslator(dbContext, languageId);
        
        _translatorsByLanguage[languageId] = translator;
        return translator;
      }
    }

    /// <summary>
    /// Detects the current display language based on the system culture.
    /// </summary>
    private LanguageId DetectCurrentLanguage()
    {
      var culture = CultureInfo.CurrentUICulture.Name;
      return _cultureMapper.GetLanguageIdFromCulture(culture);
    }
  }


  /// <summary>
  /// Provides paths to find the AIAssistant translation database files.
  /// </summary>
  public static class TranslationDatabasePathProvider
  {
    public const string CoreDatabaseFileName = "AiAssitantCompClient.adb";

    public static string GetCoreDatabasePath()
    {
      const bool isDebug = false;
      const string repositoryPath = @"P:\Git\AiAssistant-comp\bin\Debug\.localdb";

      if (TranslationsMdbPath(CoreDatabaseFileName, isDebug, out string debugPath))
        return debugPath;

      if (TranslationsMdbPath(repositoryPath, isDebug, out string repositoryDebugPath))
        return repositoryDebugPath;

      return GetDatabasePath(CoreDatabaseFileName);
    }

    internal static bool TranslationsMdbPath(string relativeFilePath, bool isDebug, out string mdbPath)
    {
      mdbPath = null;

      if (GetAppPaths(out List<string> paths, isDebug))
      {
        foreach (string dir in paths)
        {
          try
          {
            string filePath = Path.Combine(dir, relativeFilePath);
            if (File.Exists(filePath))
            {
              mdbPath = filePath;
              return true;
            }
          }
          catch (Exception ex)
          {
            Trace.WriteLine("WarnCriticalException===> " + ex);
          }
        }
      }

      return false;
    }

    public static bool GetAppPaths(out List<string> paths, bool isDebug)
    {
      paths = new List<string>();

      if (!isDebug)
      {
        try
        {
          string sMachinePath = Path.Combine(
              Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "WELVIDEX"),
              @"AIAssistant\2026");

          if (Directory.Exists(sMachinePath))
            paths.Add(sMachinePath);
        }
        catch { }
      }

      try
      {
        string sShellSettingsPath = ShellSettings.GetProductDirectory();
        if (Directory.Exists(sShellSettingsPath))
          paths.Add(sShellSettingsPath);
      }
      catch { }

      try
      {
        string sInstallDir = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        if (Directory.Exists(sInstallDir))
          paths.Add(sInstallDir);
      }
      catch { }

      try
      {
        string sInstallPath = ShellSettings.InstallDir;
        if (Directory.Exists(sInstallPath))
          paths.Add(sInstallPath);
      }
      catch { }

      paths = paths.Distinct().ToList();

      return paths.Count > 0;
    }


    private static string GetDatabasePath(string databaseFileName)
    {
      return Path.Combine(ShellSettings.GetProductDirectory(), databaseFileName);
    }
  }


  /// <summary>
  /// Factory class to create EF Core-based translators for CommandAPI.
  /// SQLite-based multi-language translation system.
  /// </summary>
  public static class TranslatorFactory
  {
    /// <summary>
    /// Creates a multi-language EF translator that detects culture automatically.
    /// Main entry point for AIAssistant translation system.
    /// </summary>
    public static ITranslator CreateMultiLanguageTranslator()
    {
      var factory = new CoreTranslationDbContextFactory();
      Func<TranslationDbContext> dbContextFactory = () => factory.CreateDbContext(Array.Empty<string>());
      var cultureMapper = new CultureToLanguageMapper(dbContextFactory);
      
      return new MultiLanguageEfTranslator(dbContextFactory, cultureMapper);
    }
  }
}

namespace Welvidex.AIAssistant.Translations.Data
{
  /// <summary>
  /// EF Core DbContext for AIAssistant translation databases.
  /// Provides multi-language translation support.
  /// </summary>
  internal class TranslationDbContext : DbContext
  {
    /// <summary>
    /// Main string entities (from Strings table)
    /// </summary>
    internal DbSet<StringEntity> Strings { get; set; }

    /// <summary>
    /// Language entities (from Languages table)
    /// </summary>
    internal DbSet<LanguageEntity> Languages { get; set; }

    public TranslationDbContext(DbContextOptions<TranslationDbContext> options)
        : base(options) { }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
      // Configure StringEntity
      modelBuilder.Entity<StringEntity>(entity =>
      {
        entity.ToTable("Strings");
        entity.HasKey(e => e.IdAutomation);
        entity.HasQueryFilter(e => e.Erased != "Y");
      });

      // Configure LanguageEntity
      modelBuilder.Entity<LanguageEntity>(entity =>
      {
        entity.ToTable("Languages");
        entity.HasKey(e => e.IdLanguage);
      });
    }
  }

  /// <summary>
  /// Design-time factory for EF Core tools.
  /// Creates context for AiAssitantCompClient.adb database.
  /// </summary>
  internal class CoreTranslationDbContextFactory : Microsoft.EntityFrameworkCore.Design.IDesignTimeDbContextFactory<TranslationDbContext>
  {
    private static readonly DbContextOptions<TranslationDbContext> CachedOptions =
      BuildOptions();

    private static DbContextOptions<TranslationDbContext> BuildOptions()
    {
      var optionsBuilder = new DbContextOptionsBuilder<TranslationDbContext>();
      ApplyOptions(optionsBuilder);
      return optionsBuilder.Options;
    }

    internal static DbContextOptionsBuilder ApplyOptions(DbContextOptionsBuilder optionsBuilder)
    {
      var databasePath = TranslationDatabasePathProvider.GetCoreDatabasePath();
      optionsBuilder.UseSqlite($"Data Source={databasePath}");
      return optionsBuilder;
    }

    public TranslationDbContext CreateDbContext(string[] args)
    {
      return new TranslationDbContext(CachedOptions);
    }
  }
}

namespace Welvidex.AIAssistant.Translations.Data.Models
{
  /// <summary>
  /// Entity model for the Strings table in SQLite databases.
  /// Contains automation strings and translations for all supported languages.
  /// </summary>
  internal class StringEntity
  {
    /// <summary>
    /// Primary key - automation ID from AIAssistant
    /// </summary>
    public int IdAutomation { get; set; }

    /// <summary>
    /// Development/Default language (source text)
    /// </summary>
    public string DEV { get; set; }

    /// <summary>
    /// English International translation
    /// </summary>
    public string ENG_INT { get; set; }

    /// <summary>
    /// Bulgarian translation
    /// </summary>
    public string BG { get; set; }

    /// <summary>
    /// Chinese (Taiwan) translation
    /// </summary>
    public string CN_TW { get; set; }

    /// <summary>
    /// Czech translation
    /// </summary>
    public string CZ { get; set; }

    /// <summary>
    /// German translation
    /// </summary>
    public string GE { get; set; }

    /// <summary>
    /// Spanish translation
    /// </summary>
    public string ES { get; set; }

    /// <summary>
    /// French (France) translation
    /// </summary>
    public string FR { get; set; }

    /// <summary>
    /// Italian translation
    /// </summary>
    public string IT { get; set; }

    /// <summary>
    /// Japanese translation
    /// </summary>
    public string JP { get; set; }

    /// <summary>
    /// Korean translation
    /// </summary>
    public string KO { get; set; }

    /// <summary>
    /// Dutch translation
    /// </summary>
    public string NL { get; set; }

    /// <summary>
    /// Polish translation
    /// </summary>
    public string PL { get; set; }

    /// <summary>
    /// Portuguese (Brazil) translation
    /// </summary>
    public string PT_BR { get; set; }

    /// <summary>
    /// Romanian translation
    /// </summary>
    public string RO { get; set; }

    /// <summary>
    /// Russian translation
    /// </summary>
    public string RU { get; set; }

    /// <summary>
    /// Slovak translation
    /// </summary>
    public string SK { get; set; }

    /// <summary>
    /// Turkish translation
    /// </summary>
    public string TR { get; set; }

    /// <summary>
    /// Simplified Chinese translation
    /// </summary>
    public string CN { get; set; }

    /// <summary>
    /// English United Kingdom translation
    /// </summary>
    public string ENG_UK { get; set; }

    /// <summary>
    /// Portuguese (Portugal) translation
    /// </summary>
    public string PT { get; set; }

    /// <summary>
    /// French Canadian translation
    /// </summary>
    public string FR_CA { get; set; }

    /// <summary>
    /// Developer comments/notes
    /// </summary>
    public string Comments { get; set; }

    /// <summary>
    /// Soft delete flag - 'Y' means deleted
    /// </summary>
    public string Erased { get; set; }
  }

  /// <summary>
  /// Entity model for the Languages table in SQLite databases.
  /// Defines available languages.
  /// </summary>
  internal class LanguageEntity
  {
    /// <summary>
    /// Primary key - language identifier matching LanguageId enum
    /// </summary>
    public int IdLanguage { get; set; }

    /// <summary>
    /// Language name/code used for column selection (e.g., "ENG_INT", "CN_TW")
    /// </summary>
    public string LanguageName { get; set; }
  }
}
