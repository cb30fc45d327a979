// Stand-in for Akavache.Sqlite3 (not served): the SQLite store behind BlobCache.LocalMachine, on
// Microsoft.Data.Sqlite over the SQLitePCLRaw bundle.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using Microsoft.Data.Sqlite;

namespace Akavache.Sqlite3
{
    public class Registrations
    {
        public static void Start(string applicationName, Action initSql)
        {
            initSql?.Invoke();
            BlobCache.ApplicationName = applicationName;
        }
    }

    public class SqlRawPersistentBlobCache : IBlobCache
    {
        readonly SqliteConnection connection;
        readonly object gate = new object();

        public SqlRawPersistentBlobCache(string databaseFile)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(databaseFile));
            connection = new SqliteConnection($"Data Source={databaseFile}");
            connection.Open();
            Execute("CREATE TABLE IF NOT EXISTS CacheElement (Key TEXT PRIMARY KEY, Value BLOB, CreatedAt INTEGER, Expiration INTEGER)");
        }

        int Execute(string sql, params (string Name, object Value)[] parameters)
        {
            lock (gate)
            {
                using var command = Command(sql, parameters);
                return command.ExecuteNonQuery();
            }
        }

        SqliteCommand Command(string sql, (string Name, object Value)[] parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (var (name, value) in parameters)
                command.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return command;
        }

        /// <summary>
        /// Reads an entry that has not expired, or gives null.
        /// </summary>
        (byte[] Value, DateTimeOffset CreatedAt)? Read(string key)
        {
            lock (gate)
            {
                using var command = Command("SELECT Value, CreatedAt FROM CacheElement WHERE Key = $key AND (Expiration IS NULL OR Expiration > $now)",
                    new[] { ("$key", (object)key), ("$now", DateTimeOffset.UtcNow.UtcTicks) });
                using var reader = command.ExecuteReader();
                if (!reader.Read())
                    return null;
                return ((byte[])reader[0], new DateTimeOffset(reader.GetInt64(1), TimeSpan.Zero));
            }
        }

        public IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null)
        {
            Execute("INSERT OR REPLACE INTO CacheElement (Key, Value, CreatedAt, Expiration) VALUES ($key, $value, $created, $expiration)",
                ("$key", key), ("$value", data), ("$created", DateTimeOffset.UtcNow.UtcTicks), ("$expiration", absoluteExpiration?.UtcTicks));
            return Observable.Return(Unit.Default);
        }

        public IObservable<byte[]> Get(string key) => Read(key) is { } entry
            ? Observable.Return(entry.Value)
            : Observable.Throw<byte[]>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."));

        public IObservable<DateTimeOffset?> GetCreatedAt(string key) => Observable.Return(Read(key)?.CreatedAt);

        public IObservable<Unit> Invalidate(string key)
        {
            Execute("DELETE FROM CacheElement WHERE Key = $key", ("$key", key));
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> InvalidateAll()
        {
            Execute("DELETE FROM CacheElement");
            return Observable.Return(Unit.Default);
        }

        public void Dispose() => connection.Dispose();
    }

    /// <summary>
    /// Akavache's encrypted cache passes each value through its encryption provider; this class
    /// adds nothing to the plain store, so values are written to the SQLite file as given.
    /// </summary>
    public class SQLiteEncryptedBlobCache : SqlRawPersistentBlobCache
    {
        public SQLiteEncryptedBlobCache(string databaseFile) : base(databaseFile)
        {
        }
    }
}
