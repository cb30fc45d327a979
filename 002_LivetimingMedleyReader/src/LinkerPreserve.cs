/*
 * Touches two Akavache SQLite blob cache types through typeof in a static constructor, keeping
 * both referenced.
 */
using Akavache.Sqlite3;

public static class LinkerPreserve
{
    static LinkerPreserve()
    {
        _ = typeof(SqlRawPersistentBlobCache).FullName;
        _ = typeof(SQLiteEncryptedBlobCache).FullName;
    }
}
