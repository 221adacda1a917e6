// STAND-IN: replaces the CAD program's data-object layer (namespace Autodesk.ProcessPower.DataObjects)
// that SpecMap reads spec and catalog files through. It is not the real engine: a spec's .pspc and a
// catalog's .pcat are SQLite files opened with Microsoft.Data.Sqlite; an empty file gets the two tables
// (EngineeringItems, Port) on first open. Filters are the SQL WHERE text the caller gives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace Autodesk.ProcessPower.DataObjects
{
    public sealed class PnPDatabase : IDisposable
    {
        private const string kSchema =
            "CREATE TABLE IF NOT EXISTS EngineeringItems (PnPID INTEGER PRIMARY KEY, PnPClassName TEXT, ItemCode TEXT, " +
            "SizeRecordId TEXT, PartFamilyId TEXT, Material TEXT, MaterialCode TEXT, Manufacturer TEXT, PartFamilyLongDesc TEXT, " +
            "PartSizeLongDesc TEXT, ShortDescription TEXT, ConnectionPortCount TEXT, PortName TEXT, NominalUnit TEXT, " +
            "NominalDiameter REAL, MatchingPipeOd TEXT, EndType TEXT, Facing TEXT, PressureClass TEXT, EngagementLength TEXT, " +
            "LengthUnit TEXT, PartCategory TEXT, ContentDomain TEXT, ContentGeometryParamDefinition TEXT, " +
            "ContentIsoSymbolDefinition TEXT, ContentGeometryTemplate TEXT, CatalogId TEXT, CatalogPartFamilyId TEXT);" +
            "CREATE TABLE IF NOT EXISTS Port (PnPID INTEGER PRIMARY KEY, PartPnPID INTEGER, PortName TEXT, " +
            "NominalDiameter REAL, NominalUnit TEXT, EndType TEXT, SizeRecordId TEXT);";

        private readonly SqliteConnection _connection;
        private SqliteTransaction _transaction;

        internal PnPDatabase(string path)
        {
            _connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = path,
                Mode = SqliteOpenMode.ReadWrite,
                Pooling = false
            }.ToString());
            _connection.Open();
            Execute(kSchema);
            CommitTransaction();
            Tables = new PnPTableCollection(this);
        }

        public PnPTableCollection Tables { get; }

        public static string ToSQLLiteral(int value) => value.ToString(CultureInfo.InvariantCulture);

        public void CommitTransaction()
        {
            _transaction?.Commit();
            _transaction = null;
        }

        /// <summary>Rows are written when added, so there is no pending row state left to accept.</summary>
        public void AcceptChanges() { }

        public void Dispose()
        {
            _transaction?.Rollback();
            _transaction = null;
            _connection.Dispose();
        }

        /// <summary>Runs a writing statement inside the open transaction, beginning one if needed.</summary>
        internal void Execute(string sql, IDictionary<string, object> values = null)
        {
            _transaction ??= _connection.BeginTransaction();
            using var command = Command(sql, values);
            command.ExecuteNonQuery();
        }

        internal List<Dictionary<string, object>> Query(string sql, IDictionary<string, object> values = null)
        {
            using var command = Command(sql, values);
            using var reader = command.ExecuteReader();
            var rows = new List<Dictionary<string, object>>();
            while (reader.Read())
            {
                var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < reader.FieldCount; i++)
                    row[reader.GetName(i)] = reader.GetValue(i);
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>Ids are unique across both tables, as a port's id is compared with its item's.</summary>
        internal long NextId() =>
            (long)Query("SELECT MAX(IFNULL((SELECT MAX(PnPID) FROM EngineeringItems), 0), IFNULL((SELECT MAX(PnPID) FROM Port), 0)) + 1 AS Id")[0]["Id"];

        internal void Insert(string table, IDictionary<string, object> values)
        {
            if (!values.ContainsKey("PnPID") || values["PnPID"] is DBNull)
                values["PnPID"] = NextId();
            string columns = string.Join(", ", values.Keys.Select(k => $"\"{k}\""));
            string parameters = string.Join(", ", values.Keys.Select((_, i) => "$p" + i));
            Execute($"INSERT INTO \"{table}\" ({columns}) VALUES ({parameters})",
                    values.Select((v, i) => (v, i)).ToDictionary(x => "$p" + x.i, x => x.v.Value));
        }

        private SqliteCommand Command(string sql, IDictionary<string, object> values)
        {
            var command = _connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = _transaction;
            foreach (var value in values ?? new Dictionary<string, object>())
                command.Parameters.AddWithValue(value.Key, value.Value ?? DBNull.Value);
            return command;
        }
    }

    public sealed class PnPTableCollection
    {
        private readonly PnPDatabase _database;

        internal PnPTableCollection(PnPDatabase database) => _database = database;

        /// <summary>Null when the file has no table of that name.</summary>
        public PnPTable this[string name] =>
            _database.Query("SELECT name FROM sqlite_master WHERE type = 'table' AND name = $name",
                            new Dictionary<string, object> { ["$name"] = name }).Count == 0
                ? null
                : new PnPTable(_database, name);
    }

    public sealed class PnPTable
    {
        internal PnPTable(PnPDatabase database, string name)
        {
            Database = database;
            Name = name;
            Rows = new PnPRowCollection(this);
        }

        internal PnPDatabase Database { get; }
        public string Name { get; }
        public PnPRowCollection Rows { get; }

        public PnPRow NewRow() => new PnPRow(new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase));

        /// <summary>An empty filter selects every row.</summary>
        public PnPRow[] Select(string filter) =>
            Database.Query($"SELECT * FROM \"{Name}\"" + (string.IsNullOrWhiteSpace(filter) ? "" : " WHERE " + filter))
                    .Select(values => new PnPRow(values)).ToArray();
    }

    public sealed class PnPRowCollection
    {
        private readonly PnPTable _table;

        internal PnPRowCollection(PnPTable table) => _table = table;

        public void Add(PnPRow row) => _table.Database.Insert(_table.Name, row.Values);
    }

    public sealed class PnPRow
    {
        internal PnPRow(Dictionary<string, object> values) => Values = values;

        internal Dictionary<string, object> Values { get; }

        /// <summary>A column the row lacks, or a NULL, reads as DBNull.</summary>
        public object this[string column]
        {
            get => Values.TryGetValue(column, out var value) && value != null ? value : DBNull.Value;
            set => Values[column] = value;
        }
    }
}
