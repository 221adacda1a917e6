using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace Welvidex.Bim.Tools.Managed
{
    /// <summary>
    /// Translates the strings of one translator id. Its local translation database holds a
    /// Languages table (Name, Code) and one table per TranslationTypeCs, keyed by IdAutomation with
    /// one text column per language. The database is made on first use, in the local application
    /// data folder, from the schema and the translator's data shipped in the Translations folder.
    /// The language is the one whose code matches the user interface culture, else DEV.
    /// </summary>
    public class StringTranslatorCs
    {
        #region PrivateMembers

        /// <summary>
        /// One translator per id. The lock in GetInstance guards this map.
        /// </summary>
        private static readonly Dictionary<long, StringTranslatorCs> instances = new Dictionary<long, StringTranslatorCs>();

        /// <summary>
        /// Only these tables are read and written. Unknown has no table, so its lookups find
        /// nothing.
        /// </summary>
        private static readonly Dictionary<TranslationTypeCs, string> tableNames = new Dictionary<TranslationTypeCs, string>
        {
            { TranslationTypeCs.Strings, "Strings" },
            { TranslationTypeCs.ControlStrings, "ControlStrings" },
            { TranslationTypeCs.ToolTips, "ToolTips" },
            { TranslationTypeCs.SuperToolTips, "SuperToolTips" },
            { TranslationTypeCs.ReportStrings, "ReportStrings" },
            { TranslationTypeCs.BarScheduleStrings, "BarScheduleStrings" },
        };

        private readonly long translatorId;
        private readonly string databasePath;
        private string languageName = "DEV";
        /// <summary>
        /// Three pivot slots, chosen by the pivot argument 0 to 2; any other index throws.
        /// </summary>
        private readonly string[] pivotLanguages = { "DEV", "DEV", "DEV" };
        private List<string> languageNames = new List<string>();
        private List<int> languageCodes = new List<int>();

        /// <summary>Per type: automation id to the texts by language name.</summary>
        private Dictionary<TranslationTypeCs, SortedDictionary<int, Dictionary<string, string>>> strings;
        private readonly Dictionary<TranslationTypeCs, int> iterators = new Dictionary<TranslationTypeCs, int>();
        /// <summary>
        /// A set, so marking the same id twice writes it once.
        /// </summary>
        private readonly HashSet<(int, TranslationTypeCs)> idsToUpdateInLocalMdb = new HashSet<(int, TranslationTypeCs)>();

        #endregion PrivateMembers

        #region Constructor

        private StringTranslatorCs(long translatorId, string databasePath)
        {
            this.translatorId = translatorId;
            this.databasePath = databasePath;
            ReadDatabase();
        }

        /// <summary>
        /// Returns the one translator of an id, or null when no database and no shipped data exist
        /// for it.
        /// </summary>
        public static StringTranslatorCs GetInstance(long translatorId)
        {
            lock (instances)
            {
                if (!instances.TryGetValue(translatorId, out StringTranslatorCs translator))
                {
                    // SpecialFolderOption.Create makes the local application data folder if it
                    // does not exist.
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Welvidex", "Translations");
                    string path = Path.Combine(folder, "Translator" + translatorId + ".mdb");
                    // An existing database is used as it stands. The shipped data is read only
                    // when there is no database.
                    if (!File.Exists(path) && !CreateDatabase(translatorId, path))
                        return null;
                    // A failed creation is not stored in the map, so the next call tries again.
                    translator = new StringTranslatorCs(translatorId, path);
                    instances[translatorId] = translator;
                }
                return translator;
            }
        }

        private static bool CreateDatabase(long translatorId, string path)
        {
            string shipped = Path.Combine(Path.GetDirectoryName(typeof(StringTranslatorCs).Assembly.Location), "Translations");
            string data = Path.Combine(shipped, "Translator" + translatorId + ".sql");
            if (!File.Exists(data))
                return false;
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var connection = Open(path))
            using (var command = connection.CreateCommand())
            {
                // The schema goes first and the translator's data after it, run as one command
                // text.
                command.CommandText = File.ReadAllText(Path.Combine(shipped, "Schema.sql")) + File.ReadAllText(data);
                command.ExecuteNonQuery();
            }
            return true;
        }

        private static SqliteConnection Open(string path)
        {
            // Pooling is off so the file is released when each connection is disposed.
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString());
            connection.Open();
            return connection;
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Reads the languages and every string again, dropping changes not written back, and
        /// takes the language of the current user interface culture.
        /// </summary>
        public void ReadDatabase()
        {
            // Everything is read into locals and swapped in at the end, so a read that throws
            // leaves the previous state in place.
            var names = new List<string>();
            var codes = new List<int>();
            var all = new Dictionary<TranslationTypeCs, SortedDictionary<int, Dictionary<string, string>>>();
            using (var connection = Open(databasePath))
            {
                using (var command = connection.CreateCommand())
                {
                    // rowid order fixes the language order that GetAvailableLanguages and
                    // GetLanguagesProgressState share.
                    command.CommandText = "SELECT Name, Code FROM Languages ORDER BY rowid";
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                        {
                            names.Add(reader.GetString(0));
                            codes.Add(reader.GetInt32(1));
                        }
                }
                foreach (var table in tableNames)
                {
                    // Sorted, so the strings iterator walks the ids in ascending order.
                    var rows = new SortedDictionary<int, Dictionary<string, string>>();
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = "SELECT * FROM " + table.Value;
                        using (var reader = command.ExecuteReader())
                            while (reader.Read())
                            {
                                var texts = new Dictionary<string, string>();
                                // Only columns named after a language are kept, so IdAutomation
                                // drops out. A NULL cell means no text.
                                for (int i = 0; i < reader.FieldCount; i++)
                                    if (names.Contains(reader.GetName(i)) && !reader.IsDBNull(i))
                                        texts[reader.GetName(i)] = reader.GetString(i);
                                // A repeated id replaces the earlier row.
                                rows[Convert.ToInt32(reader["IdAutomation"])] = texts;
                            }
                    }
                    all[table.Key] = rows;
                }
            }
            languageNames = names;
            languageCodes = codes;
            strings = all;
            // Pending ids are dropped, since memory now matches the database.
            idsToUpdateInLocalMdb.Clear();

            int index = -1;
            // Walks from the UI culture up through its parents, for example "fr-BE" then "fr",
            // until a language code equals the LCID. The invariant culture, whose name is empty,
            // ends the walk.
            for (CultureInfo culture = CultureInfo.CurrentUICulture; index < 0 && culture.Name.Length > 0; culture = culture.Parent)
                index = codes.IndexOf(culture.LCID);
            // If codes repeat, the first language in rowid order wins.
            languageName = index >= 0 ? names[index] : "DEV";
        }

        public bool TranslateString(int automationId, ref string translatedText, TranslationTypeCs type)
            => TryGetText(automationId, type, languageName, ref translatedText);

        public void ChangePivot(string language, int pivot)
        {
            // The language need not exist. Lookups for it then return false.
            pivotLanguages[pivot] = language;
        }

        public bool PivotString(int automationId, TranslationTypeCs type, ref string pivotText, int pivot)
            => TryGetText(automationId, type, pivotLanguages[pivot], ref pivotText);

        private bool TryGetText(int automationId, TranslationTypeCs type, string language, ref string text)
        {
            // On a miss, text is left unchanged, so the caller's default stays.
            if (strings.TryGetValue(type, out var rows) && rows.TryGetValue(automationId, out var texts)
                && texts.TryGetValue(language, out string found))
            {
                text = found;
                return true;
            }
            return false;
        }

        public void GetAvailableLanguages(List<string> names, List<int> codes)
        {
            names.AddRange(languageNames);
            codes.AddRange(languageCodes);
        }

        /// <summary>Per language, in GetAvailableLanguages order: the percent of strings with a text.</summary>
        public void GetLanguagesProgressState(List<double> percentages)
        {
            // Every row of every table counts once. A row with no text, or only blank text, for a
            // language counts as untranslated. For example, 150 texts out of 200 rows gives 75.
            var texts = strings.Values.SelectMany(rows => rows.Values).ToList();
            foreach (string language in languageNames)
            {
                int translated = texts.Count(t => t.TryGetValue(language, out string text) && !string.IsNullOrWhiteSpace(text));
                percentages.Add(texts.Count == 0 ? 0.0 : 100.0 * translated / texts.Count);
            }
        }

        public void InitStringsIterator(TranslationTypeCs type) => iterators[type] = 0;

        public bool StringsIteratorEnded(TranslationTypeCs type)
            => !strings.TryGetValue(type, out var rows) || iterators.GetValueOrDefault(type) >= rows.Count;

        public void StringsIteratorMoveNext(TranslationTypeCs type) => iterators[type] = iterators.GetValueOrDefault(type) + 1;

        /// <summary>
        /// Throws if the type has no table or the iterator is past the end, so check
        /// StringsIteratorEnded first.
        /// </summary>
        public int GetStringsIteratorAutomationId(TranslationTypeCs type)
            => strings[type].Keys.ElementAt(iterators.GetValueOrDefault(type));

        public string GetLanguageName() => languageName;

        public string GetDatabaseFullPath() => databasePath;

        public int GetTranslatorId() => (int)translatorId;

        /// <summary>Changes a translation in the current language, in memory, until UpdateLocalMdb writes it.</summary>
        public bool UpdateTranslation(TranslationTypeCs type, int automationId, string translation)
        {
            if (!strings.TryGetValue(type, out var rows))
                return false;
            // An id not yet known gets a new row in memory.
            if (!rows.TryGetValue(automationId, out var texts))
                rows[automationId] = texts = new Dictionary<string, string>();
            // This is not marked for writing; AddStringIdToUpdateInLocalMdb must be called as
            // well.
            texts[languageName] = translation;
            return true;
        }

        public void AddStringIdToUpdateInLocalMdb(int automationId, TranslationTypeCs type)
        {
            idsToUpdateInLocalMdb.Add((automationId, type));
        }

        /// <summary>Writes the translations of the ids added by AddStringIdToUpdateInLocalMdb to the database.</summary>
        public void UpdateLocalMdb()
        {
            using (var connection = Open(databasePath))
            {
                foreach (var (automationId, type) in idsToUpdateInLocalMdb)
                {
                    string text = null;
                    // Ids whose type has no table, or with no text in the current language, are
                    // skipped and still cleared below.
                    if (!tableNames.TryGetValue(type, out string table) || !TryGetText(automationId, type, languageName, ref text))
                        continue;
                    using (var command = connection.CreateCommand())
                    {
                        // SQLite cannot bind table or column names as parameters, so they go into
                        // the text, with the language name quoted as an identifier. The upsert
                        // needs IdAutomation to be unique in the schema.
                        command.CommandText = $"INSERT INTO {table} (IdAutomation, \"{languageName}\") VALUES ($id, $text) "
                            + $"ON CONFLICT(IdAutomation) DO UPDATE SET \"{languageName}\" = $text";
                        command.Parameters.AddWithValue("$id", automationId);
                        command.Parameters.AddWithValue("$text", text);
                        command.ExecuteNonQuery();
                    }
                }
            }
            // Cleared only after every write. If a write throws, the ids stay for another try.
            idsToUpdateInLocalMdb.Clear();
        }

        #endregion Methods
    }
}
