/*
 * Decides whether cached data should be refetched. It never does while the device lacks internet
 * access and always does when a clear is forced. Otherwise it refetches only once the cache is
 * older than cacheTimeout seconds.
 */
using Microsoft.Extensions.Logging;

using System;
using Xamarin.Essentials;

internal static class CacheEvaluator
{
    internal static bool NeedsUpdate(ILogger logger, string module, string id, DateTimeOffset offset, int cacheTimeout, bool clearCache = false)
    {
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            logger.LogInformation($"{module}:{id} No connection to internet");
            return false;
        }

        if (clearCache)
        {
            logger.LogDebug("{Module} forced refresh", module);
            return true;
        }

        // For example, data stamped 100 s ago with a cacheTimeout of 60 counts as stale.
        var age = DateTimeOffset.UtcNow - offset;
        logger.LogTrace("{Module} Is cache out of date: {isOutOfDate}", module, age > TimeSpan.FromSeconds(cacheTimeout));

        return age > TimeSpan.FromSeconds(cacheTimeout);
    }
}
