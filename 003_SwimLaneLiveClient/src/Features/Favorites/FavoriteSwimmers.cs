/*
 * Keeps the app's favorite swimmer keys in one in-memory list. When the SyncFavoriteSwimmerKeys
 * preference is on, it also mirrors that list with the server through ISecureApiManager. Local
 * adds and removes change the list and raise FavoriteSwimmerKeysChanged first, then fetch the
 * server list and send a PUT or DELETE only where the server differs. LoadSwimmersAsync merges
 * server keys into the list, and both sync methods call it before pushing a caller's keys upward.
 * With syncing off or a failed load, the sync methods hand the caller's list back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials;
using SwimLaneLive.Client.Features.LogOn;
using SwimLaneLive.Client.Services;

namespace SwimLaneLive.Client.Features.Favorites
{
    public class FavoriteSwimmers
    {
        /// <summary>
        /// Static, so subscribers hear changes from every instance; it fires once per key added or
        /// removed, so a load bringing in three keys raises it three times.
        /// </summary>
        public static event Action FavoriteSwimmerKeysChanged;

        private ISecureApiManager SecureApiManager { get; }
        private ILogger<FavoriteSwimmers> Logger { get; }
        /// <summary>
        /// Stored in device preferences under its own name and false by default; every server call
        /// below is skipped while it is false.
        /// </summary>
        public bool SyncFavoriteSwimmerKeys
        {
            get => Preferences.Get(nameof(SyncFavoriteSwimmerKeys), false);
            set => Preferences.Set(nameof(SyncFavoriteSwimmerKeys), value);
        }

        /// <summary>
        /// Changed in place and returned directly by the sync methods, so callers hold this live
        /// instance.
        /// </summary>
        public IList<string> FavoriteSwimmerKeys { get; } = new List<string>();

        private CancellationToken NoCancellation => CancellationToken.None;

        public FavoriteSwimmers(ISecureApiManager secureApiManager, ILogger<FavoriteSwimmers> logger)
        {
            SecureApiManager = secureApiManager;
            Logger = logger;
        }

        /// <summary>
        /// After a successful load, each caller key whose upper-case form is missing is added and
        /// pushed; e.g. server ["A"] and caller ["a","b"] skips "a", adds "B", and returns
        /// ["A","B"].
        /// </summary>
        public async Task<IList<string>> FirstSyncFavoriteSwimmersAsync(IList<string> favoriteSwimmersToCompare)
        {
            if (await LoadSwimmersAsync())
            {
                if (favoriteSwimmersToCompare.Any())
                {
                    foreach (var item in favoriteSwimmersToCompare)
                    {
                        if (!FavoriteSwimmerKeys.Contains(item.ToUpperInvariant()))
                            _ = await TryAddSwimmerAsync(item).ConfigureAwait(true);
                    }
                }

                return FavoriteSwimmerKeys;
            }

            return favoriteSwimmersToCompare;
        }

        public async Task<IList<string>> SyncFavoriteSwimmersAsync(IList<string> favoriteSwimmersToCompare)
        {
            if (await LoadSwimmersAsync())
            {
                // Caller keys are pushed only when the list is still empty after loading;
                // otherwise the loaded list is returned and the caller's keys are not added.
                if (favoriteSwimmersToCompare.Any() && !FavoriteSwimmerKeys.Any())
                {
                    foreach (var item in favoriteSwimmersToCompare)
                    {
                        _ = await TryAddSwimmerAsync(item).ConfigureAwait(true);
                    }
                }

                return FavoriteSwimmerKeys;
            }

            return favoriteSwimmersToCompare;
        }


        /// <summary>
        /// Returns true only when syncing is on and the server returned a non-null list; exceptions
        /// are logged and give false. Keys are only added here, never removed, and are stored
        /// exactly as the server sends them.
        /// </summary>
        public async Task<bool> LoadSwimmersAsync()
        {
            if (!SyncFavoriteSwimmerKeys)
                return false;

            try
            {
                var result = await SecureApiManager.GetFavoriteSwimmers(NoCancellation).ConfigureAwait(true);
                if (result is not null)
                {
                    // process adding only new favorite swimmers

                    foreach (var item in result)
                    {
                        if (!FavoriteSwimmerKeys.Contains(item))
                        {
                            FavoriteSwimmerKeys.Add(item);
                            FavoriteSwimmerKeysChanged?.Invoke();
                        }
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.LogCritical(e.Message, e);
            }

            return false;
        }

        public async Task<bool> TryAddSwimmerAsync(string favoriteSwimmerKey)
        {
            // The local list changes even when syncing is off or the server call fails, so the
            // result reports only the server step.
            if (!FavoriteSwimmerKeys.Contains(favoriteSwimmerKey.ToUpperInvariant()))
            {
                FavoriteSwimmerKeys.Add(favoriteSwimmerKey.ToUpperInvariant());
                FavoriteSwimmerKeysChanged?.Invoke();
            }

            if (!SyncFavoriteSwimmerKeys)
                return false;

            try
            {
                var result = await SecureApiManager.GetFavoriteSwimmers(NoCancellation).ConfigureAwait(true);
                // A null server list counts as not containing the key, so the PUT is still sent;
                // if the server already has the key, no request goes out and false is returned.
                if (result?.ToList().Contains(favoriteSwimmerKey.ToUpperInvariant()) != true)
                {
                    try
                    {
                        var addResult = await SecureApiManager.AddFavoriteSwimmer(favoriteSwimmerKey.ToUpperInvariant(), NoCancellation).ConfigureAwait(true);
                        return addResult.IsSuccessStatusCode;
                    }
                    catch (Exception e)
                    {
                        Logger.LogCritical(e.Message, e);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogCritical(e.Message, e);
            }

            return false;
        }
        public async Task<bool> TryRemoveSwimmerAsync(string favoriteSwimmerKey)
        {
            if (FavoriteSwimmerKeys.Contains(favoriteSwimmerKey.ToUpperInvariant()))
            {
                _ = FavoriteSwimmerKeys.Remove(favoriteSwimmerKey.ToUpperInvariant());
                FavoriteSwimmerKeysChanged?.Invoke();
            }

            if (!SyncFavoriteSwimmerKeys)
                return false;

            try
            {
                var result = await SecureApiManager.GetFavoriteSwimmers(NoCancellation).ConfigureAwait(true);
                // Unlike adding, a null server list here skips the DELETE, because only an
                // explicit match sends it.
                if (result?.ToList().Contains(favoriteSwimmerKey.ToUpperInvariant()) == true)
                {
                    try
                    {
                        var removeResult = await SecureApiManager.RemoveFavoriteSwimmer(favoriteSwimmerKey.ToUpperInvariant(), NoCancellation).ConfigureAwait(true);
                        return removeResult.IsSuccessStatusCode;
                    }
                    catch (Exception e)
                    {
                        Logger.LogCritical(e.Message, e);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogCritical(e.Message, e);
            }

            return false;
        }
    }
}
