// Stand-in for Akavache: each cache is a folder of JSON blobs with an expiry, under the
// device-data folder. Writes and invalidations happen when called, reads when subscribed; a
// missing or expired key throws KeyNotFoundException, as the services expect.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Akavache
{
    public interface IBlobCache
    {
        DateTimeKind? ForcedDateTimeKind { get; set; }
        /// <summary>
        /// Akavache's Insert and Get work with byte arrays, whereas this stub stores and returns
        /// JSON text.
        /// </summary>
        IObservable<Unit> Insert(string key, string json, DateTimeOffset? absoluteExpiration = null);
        IObservable<string> Get(string key);
        IObservable<Unit> Invalidate(string key);
    }

    public static class BlobCache
    {
        public static string ApplicationName { get; set; } = "Akavache";
        public static DateTimeKind? ForcedDateTimeKind { get; set; }
        public static IBlobCache LocalMachine { get; } = new FileBlobCache("LocalMachine");
        /// <summary>
        /// Secure is an unencrypted file store here, unlike Akavache's Secure cache, which encrypts
        /// its data.
        /// </summary>
        public static IBlobCache Secure { get; } = new FileBlobCache("Secure");

        public static void EnsureInitialized()
        {
        }
    }

    public static class Registrations
    {
        public static void Start(string applicationName) => BlobCache.ApplicationName = applicationName;
    }

    internal class FileBlobCache : IBlobCache
    {
        private readonly string _name;
        private readonly object _gate = new object();

        public FileBlobCache(string name) => _name = name;

        public DateTimeKind? ForcedDateTimeKind { get; set; }

        private string PathOf(string key)
        {
            using (var sha = SHA256.Create())
            {
                var file = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(key))).Replace("-", "");
                return Path.Combine(FileSystem.AppDataDirectory, "BlobCache", BlobCache.ApplicationName, _name, file + ".json");
            }
        }

        public IObservable<Unit> Insert(string key, string json, DateTimeOffset? absoluteExpiration = null)
        {
            lock (_gate)
            {
                var path = PathOf(key);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(new Entry { Expires = absoluteExpiration, Json = json }));
            }
            return Observable.Return(Unit.Default);
        }

        public IObservable<string> Get(string key) => Observable.Defer(() =>
        {
            lock (_gate)
            {
                var path = PathOf(key);
                var entry = File.Exists(path) ? JsonConvert.DeserializeObject<Entry>(File.ReadAllText(path)) : null;
                if (entry != null && entry.Expires <= DateTimeOffset.Now)
                {
                    File.Delete(path);
                    entry = null;
                }
                return entry == null
                    ? Observable.Throw<string>(new KeyNotFoundException($"The given key '{key}' was not present in the cache."))
                    : Observable.Return(entry.Json);
            }
        });

        public IObservable<Unit> Invalidate(string key)
        {
            lock (_gate)
            {
                var path = PathOf(key);
                if (File.Exists(path)) File.Delete(path);
            }
            return Observable.Return(Unit.Default);
        }

        private class Entry
        {
            public DateTimeOffset? Expires { get; set; }
            public string Json { get; set; }
        }
    }

    public static class JsonSerializationMixin
    {
        private static JsonSerializerSettings Settings(IBlobCache cache) => new JsonSerializerSettings
        {
            DateTimeZoneHandling = (cache.ForcedDateTimeKind ?? BlobCache.ForcedDateTimeKind) == DateTimeKind.Utc
                ? DateTimeZoneHandling.Utc
                : DateTimeZoneHandling.RoundtripKind
        };

        public static IObservable<Unit> InsertObject<T>(this IBlobCache blobCache, string key, T value, DateTimeOffset? absoluteExpiration = null) =>
            blobCache.Insert(key, JsonConvert.SerializeObject(value, Settings(blobCache)), absoluteExpiration);

        public static IObservable<T> GetObject<T>(this IBlobCache blobCache, string key) =>
            blobCache.Get(key).Select(json => JsonConvert.DeserializeObject<T>(json, Settings(blobCache)));

        public static IObservable<Unit> InvalidateObject<T>(this IBlobCache blobCache, string key) => blobCache.Invalidate(key);

        /// <summary>The cached value, or on a miss the fetched one, which is then stored.</summary>
        public static IObservable<T> GetOrFetchObject<T>(this IBlobCache blobCache, string key, Func<IObservable<T>> fetchFunc, DateTimeOffset? absoluteExpiration = null) =>
            blobCache.GetObject<T>(key).Catch<T, KeyNotFoundException>(_ =>
                fetchFunc().SelectMany(value => blobCache.InsertObject(key, value, absoluteExpiration).Select(__ => value)));

        /// <summary>The cached value first (if any), then the fetched one, which replaces it.</summary>
        public static IObservable<T> GetAndFetchLatest<T>(this IBlobCache blobCache, string key, Func<IObservable<T>> fetchFunc) =>
            blobCache.GetObject<T>(key).Catch<T, KeyNotFoundException>(_ => Observable.Empty<T>())
                .Concat(Observable.Defer(fetchFunc).SelectMany(value => blobCache.InsertObject(key, value).Select(__ => value)));
    }
}
