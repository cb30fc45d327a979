// Stand-in for Akavache (not served): BlobCache with a persistent LocalMachine store in SQLite, the object
// helpers the app calls and GetAndFetchLatest (cached value first, then the fetched one when the predicate
// says so). Objects are kept as JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Akavache.Sqlite3;
using Xamarin.Essentials;

namespace Akavache
{
    public interface IBlobCache : IDisposable
    {
        IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null);
        IObservable<byte[]> Get(string key);
        IObservable<DateTimeOffset?> GetCreatedAt(string key);
        IObservable<Unit> Invalidate(string key);
        IObservable<Unit> InvalidateAll();
    }

    public static class BlobCache
    {
        static IBlobCache localMachine;

        public static string ApplicationName { get; set; } = "Akavache";

        public static DateTimeKind? ForcedDateTimeKind { get; set; }

        /// <summary>
        /// The store lies in FileSystem.CacheDirectory, one database per application name.
        /// </summary>
        public static IBlobCache LocalMachine
        {
            get => localMachine ??= new SqlRawPersistentBlobCache(Path.Combine(FileSystem.CacheDirectory, ApplicationName, "blobs.db"));
            set => localMachine = value;
        }

        public static void EnsureInitialized()
        {
        }

        public static Task Shutdown()
        {
            localMachine?.Dispose();
            localMachine = null;
            return Task.CompletedTask;
        }

        internal static readonly JsonSerializerOptions SerializerOptions = new JsonSerializerOptions { Converters = { new ForcedDateTimeConverter() } };

        /// <summary>
        /// Hands DateTime values back in ForcedDateTimeKind when one is set.
        /// </summary>
        class ForcedDateTimeConverter : JsonConverter<DateTime>
        {
            public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                var value = reader.GetDateTime();
                return ForcedDateTimeKind switch
                {
                    DateTimeKind.Local => value.ToLocalTime(),
                    DateTimeKind.Utc => value.ToUniversalTime(),
                    _ => value,
                };
            }

            public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) => writer.WriteStringValue(value);
        }
    }

    public static class BlobCacheExtensions
    {
        public static IObservable<Unit> InsertObject<T>(this IBlobCache cache, string key, T value, DateTimeOffset? absoluteExpiration = null) =>
            cache.Insert(key, JsonSerializer.SerializeToUtf8Bytes(value, BlobCache.SerializerOptions), absoluteExpiration);

        /// <summary>
        /// Fails with KeyNotFoundException when the key is not cached.
        /// </summary>
        public static IObservable<T> GetObject<T>(this IBlobCache cache, string key) =>
            cache.Get(key).Select(data => JsonSerializer.Deserialize<T>(data, BlobCache.SerializerOptions));

        /// <summary>
        /// Emits the cached value first, if any; then, when nothing is cached or fetchPredicate says so for the
        /// cached value's age, fetches, stores and emits the fetched value. A failed fetch invalidates the key
        /// when asked and ends the sequence with the error.
        /// </summary>
        public static IObservable<T> GetAndFetchLatest<T>(this IBlobCache cache, string key, Func<Task<T>> fetchFunc,
            Func<DateTimeOffset, bool> fetchPredicate = null, DateTimeOffset? absoluteExpiration = null,
            bool shouldInvalidateOnError = false, Func<T, bool> cacheValidationPredicate = null)
        {
            return Observable.Create<T>(async observer =>
            {
                var createdAt = cache.GetCreatedAt(key).Wait();
                if (createdAt.HasValue)
                {
                    var cached = cache.GetObject<T>(key).Wait();
                    if (cacheValidationPredicate == null || cacheValidationPredicate(cached))
                        observer.OnNext(cached);
                    if (fetchPredicate != null && !fetchPredicate(createdAt.Value))
                    {
                        observer.OnCompleted();
                        return;
                    }
                }

                T fetched;
                try
                {
                    fetched = await fetchFunc().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    if (shouldInvalidateOnError)
                        cache.Invalidate(key).Wait();
                    observer.OnError(ex);
                    return;
                }
                cache.InsertObject(key, fetched, absoluteExpiration).Wait();
                observer.OnNext(fetched);
                observer.OnCompleted();
            });
        }
    }
}
