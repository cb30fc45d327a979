/*
 * Persists the app's settings in Xamarin.Essentials Preferences through static properties that
 * read with a fallback default and write straight through, so no state is kept in memory apart
 * from the device store. Flags, numbers and plain strings map directly to Preferences types, while
 * the swimmer, club and selection lists and the selected meet event item are kept as JSON text and
 * parsed on every read. Network cache lifetimes, request timeouts and retry counts come in
 * per-data-kind groups, whose per-kind timeouts and retries fall back to fixed constants rather
 * than to the stored general values. Free-licence status is derived from a stored counter.
 */
using Xamarin.Essentials;
using System.Collections.Generic;
using System.Text.Json;
using LivetimingHub.Models;

namespace LivetimingHub.Helpers
{
    public static class LTMSettings
    {
        /// <summary>
        /// Returned by GeneralSettings and SelectedMeetId while their keys have never been written;
        /// unlike the JSON defaults below, these are handed back without parsing.
        /// </summary>
        private static readonly string SettingsDefault = string.Empty;
        private static readonly string SelectedMeetIdDefault = string.Empty;

        /// <summary>
        /// Defaults for the string-list settings are the JSON text of an empty list, so a first
        /// read parses to an empty List&lt;string&gt; rather than giving the parser a non-JSON
        /// value.
        /// </summary>
        private static readonly string FavoriteSwimmersDefault = JsonSerializer.Serialize(new List<string> { });
        private static readonly string FavoriteSwimClubDefault = JsonSerializer.Serialize(new List<string> { });

        private static readonly string SelectedSwimmersDefault = JsonSerializer.Serialize(new List<string> { });

        /// <summary>
        /// Computed once when the class is first touched: JSON of a default-constructed
        /// MeetEventItem, written with the same camelCase options the getter reads with, so a
        /// never-set key yields an item carrying that type's default values.
        /// </summary>
        private static readonly string SelectedMeetEventItemDefault = JsonSerializer.Serialize(new MeetEventItem(), new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
        /// <summary>
        /// JSON of an empty SwimmerItem list, so SelectedSwimmerCollection returns an empty list
        /// until a collection is stored.
        /// </summary>
        private static readonly string SelectedSwimmerCollectionDefault = JsonSerializer.Serialize(new List<SwimmerItem>(), new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });

        /// <summary>
        /// Each key string is the name a value is saved under on the device; editing one leaves
        /// earlier saved values unreachable, and the property then returns its default again.
        /// </summary>
        private const string LiveAdvancedNavigationKey = "live_advanced_navigation";

        private const string SettingsKey = "settings_key";
        /// <summary>
        /// SettingsIsLicensed, LiveAdvancedNavigation, PushNotificationCurrentMeetEvents,
        /// LiveSortOrder and LiveShowEstimatedTime have no default constant; each of those getters
        /// passes a literal false.
        /// </summary>
        private const string SettingsIsLicensedKey = "settings_is_licensed_key";
        private const string SelectedMeetIdKey = "selected_meet_id_key";
        private const string FavoriteSwimmersKey = "favorite_swimmers_key";
        private const string FavoriteSwimClubKey = "favorite_swimclub_key";

        private const string SelectedSwimmersKey = "selected_swimmers_key";

        private const string SelectedMeetEventItemKey = "selected_meeteventitem";

        private const string SelectedSwimmerCollectionKey = "selected_swimmercollection";

        private const string PushNotificationKey = "push_notification_key";
        /// <summary>
        /// The two push flags that do have constants default to true, so they read as on before
        /// anything is written.
        /// </summary>
        private const bool PushNotificationDefault = true;
        private const string PushNotificationFavoriteSwimmerKey = "push_notification_favorite_swimmer_key";
        private const bool PushNotificationFavoriteSwimmerDefault = true;
        private const string PushNotificationCurrentMeetEventsKey = "push_notification_current_meet_events_key";

        private const string LiveSortOrderKey = "live_sort_order_key";

        private const string LiveShowEstimatedTimeKey = "live_show_estimated_time_key";



        private const string NetworkCacheTimeoutInSecondsGeneralKey = "network_cache_timeout_general_key";
        /// <summary>
        /// Cache lifetimes in seconds per data kind: 120 for general, heat race, live race and meet
        /// event data, 3600 for meets, schedules and swimmers, and 60 for races.
        /// </summary>
        private const int NetworkCacheTimeoutInSecondsGeneralDefault = 120; // seconds;

        private const string NetworkCacheTimeoutInSecondsLiveHeatRaceCollectionKey = "network_cache_timeout_LiveHeatRaceCollection_key";
        private const int NetworkCacheTimeoutInSecondsLiveHeatRaceCollectionDefault = 120; // seconds;

        private const string NetworkCacheTimeoutInSecondsLiveRaceCollectionKey = "network_cache_timeout_LiveRaceCollection_key";
        private const int NetworkCacheTimeoutInSecondsLiveRaceCollectionDefault = 120; // seconds;

        private const string NetworkCacheTimeoutInSecondsMeetEventKey = "network_cache_timeout_MeetEvent_key";
        private const int NetworkCacheTimeoutInSecondsMeetEventDefault = 120; // seconds;

        private const string NetworkCacheTimeoutInSecondsMeetKey = "network_cache_timeout_Meet_key";
        private const int NetworkCacheTimeoutInSecondsMeetDefault = 3600; // seconds;

        private const string NetworkCacheTimeoutInSecondsMeetScheduleKey = "network_cache_timeout_MeetSchedule_key";
        private const int NetworkCacheTimeoutInSecondsMeetScheduleDefault = 3600; // seconds;

        private const string NetworkCacheTimeoutInSecondsRaceKey = "network_cache_timeout_Race_key";
        private const int NetworkCacheTimeoutInSecondsRaceDefault = 60; // seconds;

        private const string NetworkCacheTimeoutInSecondsSwimmerTimeoutKey = "network_cache_timeout_Swimmer_key";
        private const int NetworkCacheTimeoutInSecondsSwimmerTimeoutDefault = 3600; // seconds;



        private const string NetworkHttpTimeoutInSecondsGeneralKey = "network_http_timeout_general_key";
        /// <summary>
        /// The HTTP timeout, 100 seconds by default, is a separate setting from the 45-second
        /// general network timeout below; each reads only its own key.
        /// </summary>
        private const int NetworkHttpTimeoutInSecondsGeneralDefault = 100; // seconds;

        private const string NetworkTimeoutInSecondsGeneralKey = "network_timeout_general_key";
        /// <summary>
        /// Also the fallback for all eight per-kind network timeouts, which read this constant and
        /// not the stored NetworkTimeoutInSecondsGeneral value.
        /// </summary>
        private const int NetworkTimeoutInSecondsGeneralDefault = 45; // seconds;

        private const string NetworkTimeoutInSecondsLiveHeatRaceCollectionKey = "network_timeout_LiveHeatRaceCollection_key";
        private const string NetworkTimeoutInSecondsLiveRaceCollectionKey = "network_timeout_LiveRaceCollection_key";
        private const string NetworkTimeoutInSecondsLiveRaceStartKey = "network_timeout_LiveRaceStart_key";
        private const string NetworkTimeoutInSecondsMeetEventKey = "network_timeout_MeetEvent_key";
        private const string NetworkTimeoutInSecondsMeetKey = "network_timeout_Meet_key";
        private const string NetworkTimeoutInSecondsMeetScheduleKey = "network_timeout_MeetSchedule_key";
        private const string NetworkTimeoutInSecondsRaceKey = "network_timeout_Race_key";
        private const string NetworkTimeoutInSecondsSwimmerTimeoutKey = "network_timeout_Swimmer_key";


        private const string NetworkRetriesGeneralKey = "network_retries_general_key";
        /// <summary>
        /// Fallback of 3 retries for the general setting and for all eight per-kind retry
        /// properties.
        /// </summary>
        private const int NetworkRetriesGeneralDefault = 3;


        private const string NetworkRetriesLiveHeatRaceCollectionKey = "network_retries_LiveHeatRaceCollection_key";

        private const string NetworkRetriesLiveRaceCollectionKey = "network_retries_LiveRaceCollection_key";

        private const string NetworkRetriesLiveRaceStartKey = "network_retries_LiveRaceStart_key";

        private const string NetworkRetriesMeetEventKey = "network_retries_MeetEvent_key";

        private const string NetworkRetriesMeetKey = "network_retries_Meet_key";

        private const string NetworkRetriesMeetScheduleKey = "network_retries_MeetSchedule_key";

        private const string NetworkRetriesRaceKey = "network_retries_Race_key";

        private const string NetworkRetriesSwimmerRetriesKey = "network_retries_Swimmer_key";



        private const string IgnoreFavoriteSwimmerDialougeKey = "ignore_facotire_swimmer_dialoug";
        private const bool IgnoreFavoriteSwimmerDialougeDefault = false;

        /// <summary>
        /// Stores any string as given with no parsing, so its format is set entirely by the code
        /// that writes and reads it.
        /// </summary>
        public static string GeneralSettings
        {
            get => Preferences.Get(SettingsKey, SettingsDefault);
            set => Preferences.Set(SettingsKey, value);
        }

        /// <summary>
        /// False until something writes true; independent of SettingsIsFreeLicence, which is worked
        /// out from a counter instead.
        /// </summary>
        public static bool SettingsIsLicensed
        {
            get => Preferences.Get(SettingsIsLicensedKey, false);
            set => Preferences.Set(SettingsIsLicensedKey, value);
        }

        public static bool LiveAdvancedNavigation
        {
            get => Preferences.Get(LiveAdvancedNavigationKey, false);
            set => Preferences.Set(LiveAdvancedNavigationKey, value);
        }

        public static string SelectedMeetId
        {
            get => Preferences.Get(SelectedMeetIdKey, SelectedMeetIdDefault);
            set => Preferences.Set(SelectedMeetIdKey, value);
        }

        /// <summary>
        /// Each read parses the stored JSON into a new list, so adding to or removing from the
        /// returned list changes nothing saved; read it, change it and assign it back. A stored
        /// JSON null comes back as an empty list through the ?? fallback.
        /// </summary>
        public static List<string> FavoriteSwimmers
        {
            get
            {
                var preference = Preferences.Get(FavoriteSwimmersKey, FavoriteSwimmersDefault);

                // The camelCase policy only renames object properties, so for a plain list of
                // strings it leaves the JSON unchanged.
                var deserializerOption = new JsonSerializerOptions
                {
                     PropertyNamingPolicy = JsonNamingPolicy.CamelCase 
                };

                // The ?? only matters when the stored text is JSON null; text that is not valid
                // JSON makes Deserialize throw a JsonException instead.
                return JsonSerializer.Deserialize<List<string>>(preference, deserializerOption) ?? new List<string>();
            }
            set
            {
                var serializerOption = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                };

                // Saves the whole list as one JSON array, e.g. two ids become ["id1","id2"];
                // assigning null stores the text null, which the getter turns back into an empty
                // list.
                Preferences.Set(FavoriteSwimmersKey, JsonSerializer.Serialize(value, serializerOption));
            }
        }


        /// <summary>
        /// Same read, change and assign-back rule as FavoriteSwimmers, under its own key, with the
        /// same empty-list fallback for a stored null.
        /// </summary>
        public static List<string> SelectedSwimmers
        {
            get
            {
                var preference = Preferences.Get(SelectedSwimmersKey, SelectedSwimmersDefault);

                var deserializerOption = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                };

                return JsonSerializer.Deserialize<List<string>>(preference, deserializerOption) ?? new List<string>();
            }
            set
            {
                var serializerOption = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                };

                Preferences.Set(SelectedSwimmersKey, JsonSerializer.Serialize(value, serializerOption));
            }
        }

        /// <summary>
        /// Club list with the same JSON handling as FavoriteSwimmers, saved under
        /// FavoriteSwimClubKey.
        /// </summary>
        public static List<string> FavoriteSwimClubs
        {
            get
            {
                var preference = Preferences.Get(FavoriteSwimClubKey, FavoriteSwimClubDefault);

                var deserializerOption = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                };

                return JsonSerializer.Deserialize<List<string>>(preference, deserializerOption) ?? new List<string>();
            }
            set
            {
                var serializerOption = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                };

                Preferences.Set(FavoriteSwimClubKey, JsonSerializer.Serialize(value, serializerOption));
            }
        }

        /// <summary>
        /// Parsed fresh on every read with no fallback, so a stored JSON null is returned as null,
        /// while a never-set key yields the item parsed from SelectedMeetEventItemDefault.
        /// </summary>
        public static MeetEventItem SelectedMeetEventItem
        {
            get
            {
                string preference = Preferences.Get(SelectedMeetEventItemKey, SelectedMeetEventItemDefault);

                var deserializerOption = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                };

                return JsonSerializer.Deserialize<MeetEventItem>(preference, deserializerOption);
            }
            set
            {
                var serializerOption = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                };

                // Saves a snapshot of the item at the time of assignment; later changes to the
                // same object are not saved until it is assigned again.
                Preferences.Set(SelectedMeetEventItemKey, JsonSerializer.Serialize(value, serializerOption));
            }
        }

        /// <summary>
        /// Returns whatever the stored JSON parses to: a new list on each read, an empty list
        /// before anything is saved, and null if null was assigned.
        /// </summary>
        public static List<SwimmerItem> SelectedSwimmerCollection
        {
            get
            {
                string preference = Preferences.Get(SelectedSwimmerCollectionKey, SelectedSwimmerCollectionDefault);

                var deserializerOption = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                };

                return JsonSerializer.Deserialize<List<SwimmerItem>>(preference, deserializerOption);
            }
            set
            {
                var serializerOption = new JsonSerializerOptions
                {
                    PropertyNamingPolicy = JsonNamingPolicy.CamelCase
                };
                
                Preferences.Set(SelectedSwimmerCollectionKey, JsonSerializer.Serialize(value, serializerOption));
            }
        }

        public static bool PushNotification
        {
            // Reads true until false is written.
            get => Preferences.Get(PushNotificationKey, PushNotificationDefault);
            set => Preferences.Set(PushNotificationKey, value);
        }

        public static bool PushNotificationFavoriteSwimmer
        {
            get => Preferences.Get(PushNotificationFavoriteSwimmerKey, PushNotificationFavoriteSwimmerDefault);
            set => Preferences.Set(PushNotificationFavoriteSwimmerKey, value);
        }

        public static bool PushNotificationCurrentMeetEvents
        {
            // Unlike the two push flags above, this one defaults to false through a literal in the
            // getter.
            get => Preferences.Get(PushNotificationCurrentMeetEventsKey, false);
            set => Preferences.Set(PushNotificationCurrentMeetEventsKey, value);
        }

        public static bool LiveSortOrder
        {
            // A bool flag, false until set; what each value means for sorting is decided by the
            // code that reads it.
            get => Preferences.Get(LiveSortOrderKey, false);
            set => Preferences.Set(LiveSortOrderKey, value);
        }

        public static bool LiveShowEstimatedTime
        {
            get => Preferences.Get(LiveShowEstimatedTimeKey, false);
            set => Preferences.Set(LiveShowEstimatedTimeKey, value);
        }










        #region NetworkCacheTimeoutInSeconds


        /// <summary>
        /// Each cache lifetime returns its own saved value or its own default; none falls back to
        /// this general one. After setting this to 300, NetworkCacheTimeoutInSecondsMeet still
        /// reads 3600 until its own key is written.
        /// </summary>
        public static int NetworkCacheTimeoutInSecondsGeneral
        {
            get => Preferences.Get(NetworkCacheTimeoutInSecondsGeneralKey, NetworkCacheTimeoutInSecondsGeneralDefault);
            set => Preferences.Set(NetworkCacheTimeoutInSecondsGeneralKey, value);
        }

        public static int NetworkCacheTimeoutInSecondsLiveHeatRaceCollection
        {
            get => Preferences.Get(NetworkCacheTimeoutInSecondsLiveHeatRaceCollectionKey, NetworkCacheTimeoutInSecondsLiveHeatRaceCollectionDefault);
            set => Preferences.Set(NetworkCacheTimeoutInSecondsLiveHeatRaceCollectionKey, value);
        }

        public static int NetworkCacheTimeoutInSecondsLiveRaceCollection
        {
            get => Preferences.Get(NetworkCacheTimeoutInSecondsLiveRaceCollectionKey, NetworkCacheTimeoutInSecondsLiveRaceCollectionDefault);
            set => Preferences.Set(NetworkCacheTimeoutInSecondsLiveRaceCollectionKey, value);
        }

        public static int NetworkCacheTimeoutInSecondsMeetEvent
        {
            get => Preferences.Get(NetworkCacheTimeoutInSecondsMeetEventKey, NetworkCacheTimeoutInSecondsMeetEventDefault);
            set => Preferences.Set(NetworkCacheTimeoutInSecondsMeetEventKey, value);
        }

        public static int NetworkCacheTimeoutInSecondsMeet
        {
            // Meets default to 3600 seconds, thirty times the 120-second general default.
            get => Preferences.Get(NetworkCacheTimeoutInSecondsMeetKey, NetworkCacheTimeoutInSecondsMeetDefault);
            set => Preferences.Set(NetworkCacheTimeoutInSecondsMeetKey, value);
        }

        public static int NetworkCacheTimeoutInSecondsMeetSchedule
        {
            get => Preferences.Get(NetworkCacheTimeoutInSecondsMeetScheduleKey, NetworkCacheTimeoutInSecondsMeetScheduleDefault);
            set => Preferences.Set(NetworkCacheTimeoutInSecondsMeetScheduleKey, value);
        }

        public static int NetworkCacheTimeoutInSecondsRace
        {
            // Races have the shortest default cache lifetime, 60 seconds.
            get => Preferences.Get(NetworkCacheTimeoutInSecondsRaceKey, NetworkCacheTimeoutInSecondsRaceDefault);
            set => Preferences.Set(NetworkCacheTimeoutInSecondsRaceKey, value);
        }

        public static int NetworkCacheTimeoutInSecondsSwimmer
        {
            get => Preferences.Get(NetworkCacheTimeoutInSecondsSwimmerTimeoutKey, NetworkCacheTimeoutInSecondsSwimmerTimeoutDefault);
            set => Preferences.Set(NetworkCacheTimeoutInSecondsSwimmerTimeoutKey, value);
        }

        #endregion NetworkCacheTimeoutInSeconds





        #region NetworkTimeoutInSeconds

        /// <summary>
        /// Values come back exactly as stored, with no range check, so a zero or negative number
        /// reaches the caller unchanged.
        /// </summary>
        public static int NetworkHttpTimeoutInSecondsGeneral
        {
            get => Preferences.Get(NetworkHttpTimeoutInSecondsGeneralKey, NetworkHttpTimeoutInSecondsGeneralDefault);
            set => Preferences.Set(NetworkHttpTimeoutInSecondsGeneralKey, value);
        }


        /// <summary>
        /// Changing this does not move the per-kind timeouts: with it set to 90,
        /// NetworkTimeoutInSecondsRace still returns 45 until its own key is set.
        /// </summary>
        public static int NetworkTimeoutInSecondsGeneral
        {
            get => Preferences.Get(NetworkTimeoutInSecondsGeneralKey, NetworkTimeoutInSecondsGeneralDefault);
            set => Preferences.Set(NetworkTimeoutInSecondsGeneralKey, value);
        }


        /// <summary>
        /// The per-kind timeouts from here on all share the fixed 45-second fallback and differ
        /// only in the key they read.
        /// </summary>
        public static int NetworkTimeoutInSecondsLiveHeatRaceCollection
        {
            get => Preferences.Get(NetworkTimeoutInSecondsLiveHeatRaceCollectionKey, NetworkTimeoutInSecondsGeneralDefault);
            set => Preferences.Set(NetworkTimeoutInSecondsLiveHeatRaceCollectionKey, value);
        }

        public static int NetworkTimeoutInSecondsLiveRaceCollection
        {
            get => Preferences.Get(NetworkTimeoutInSecondsLiveRaceCollectionKey, NetworkTimeoutInSecondsGeneralDefault);
            set => Preferences.Set(NetworkTimeoutInSecondsLiveRaceCollectionKey, value);
        }
        public static int NetworkTimeoutInSecondsLiveRaceStart
        {
            get => Preferences.Get(NetworkTimeoutInSecondsLiveRaceStartKey, NetworkTimeoutInSecondsGeneralDefault);
            set => Preferences.Set(NetworkTimeoutInSecondsLiveRaceStartKey, value);
        }

        public static int NetworkTimeoutInSecondsMeetEvent
        {
            get => Preferences.Get(NetworkTimeoutInSecondsMeetEventKey, NetworkTimeoutInSecondsGeneralDefault);
            set => Preferences.Set(NetworkTimeoutInSecondsMeetEventKey, value);
        }

        public static int NetworkTimeoutInSecondsMeet
        {
            get => Preferences.Get(NetworkTimeoutInSecondsMeetKey, NetworkTimeoutInSecondsGeneralDefault);
            set => Preferences.Set(NetworkTimeoutInSecondsMeetKey, value);
        }

        public static int NetworkTimeoutInSecondsMeetSchedule
        {
            get => Preferences.Get(NetworkTimeoutInSecondsMeetScheduleKey, NetworkTimeoutInSecondsGeneralDefault);
            set => Preferences.Set(NetworkTimeoutInSecondsMeetScheduleKey, value);
        }

        public static int NetworkTimeoutInSecondsRace
        {
            get => Preferences.Get(NetworkTimeoutInSecondsRaceKey, NetworkTimeoutInSecondsGeneralDefault);
            set => Preferences.Set(NetworkTimeoutInSecondsRaceKey, value);
        }

        public static int NetworkTimeoutInSecondsSwimmer
        {
            get => Preferences.Get(NetworkTimeoutInSecondsSwimmerTimeoutKey, NetworkTimeoutInSecondsGeneralDefault);
            set => Preferences.Set(NetworkTimeoutInSecondsSwimmerTimeoutKey, value);
        }

        #endregion  NetworkTimeoutInSeconds





        #region NetworkRetries

        /// <summary>
        /// Retries follow the same pattern: setting this to 5 leaves NetworkRetriesMeet at 3 unless
        /// its own key is written.
        /// </summary>
        public static int NetworkRetriesGeneral
        {
            get => Preferences.Get(NetworkRetriesGeneralKey, NetworkRetriesGeneralDefault);
            set => Preferences.Set(NetworkRetriesGeneralKey, value);
        }

        public static int NetworkRetriesLiveHeatRaceCollection
        {
            get => Preferences.Get(NetworkRetriesLiveHeatRaceCollectionKey, NetworkRetriesGeneralDefault);
            set => Preferences.Set(NetworkRetriesLiveHeatRaceCollectionKey, value);
        }

        public static int NetworkRetriesLiveRaceCollection
        {
            get => Preferences.Get(NetworkRetriesLiveRaceCollectionKey, NetworkRetriesGeneralDefault);
            set => Preferences.Set(NetworkRetriesLiveRaceCollectionKey, value);
        }

        public static int NetworkRetriesLiveRaceStart
        {
            get => Preferences.Get(NetworkRetriesLiveRaceStartKey, NetworkRetriesGeneralDefault);
            set => Preferences.Set(NetworkRetriesLiveRaceStartKey, value);
        }

        public static int NetworkRetriesMeetEvent
        {
            get => Preferences.Get(NetworkRetriesMeetEventKey, NetworkRetriesGeneralDefault);
            set => Preferences.Set(NetworkRetriesMeetEventKey, value);
        }

        public static int NetworkRetriesMeet
        {
            get => Preferences.Get(NetworkRetriesMeetKey, NetworkRetriesGeneralDefault);
            set => Preferences.Set(NetworkRetriesMeetKey, value);
        }

        public static int NetworkRetriesMeetSchedule
        {
            get => Preferences.Get(NetworkRetriesMeetScheduleKey, NetworkRetriesGeneralDefault);
            set => Preferences.Set(NetworkRetriesMeetScheduleKey, value);
        }

        public static int NetworkRetriesRace
        {
            get => Preferences.Get(NetworkRetriesRaceKey, NetworkRetriesGeneralDefault);
            set => Preferences.Set(NetworkRetriesRaceKey, value);
        }

        public static int NetworkRetriesSwimmer
        {
            get => Preferences.Get(NetworkRetriesSwimmerRetriesKey, NetworkRetriesGeneralDefault);
            set => Preferences.Set(NetworkRetriesSwimmerRetriesKey, value);
        }

        #endregion NetworkRetries




        public static bool IgnoreFavoriteSwimmerDialouge
        {
            // Reads false until something writes true.
            get => Preferences.Get(IgnoreFavoriteSwimmerDialougeKey, IgnoreFavoriteSwimmerDialougeDefault);
            set => Preferences.Set(IgnoreFavoriteSwimmerDialougeKey, value);
        }

        public static bool SettingsIsFreeLicence
        {
            get
            {
                // True only when the counter is above 1: a never-set counter reads 0 and gives
                // false, 1 also gives false, and 2 or more gives true. This property is read-only;
                // change it through SettingsIsFreeLicenceCounter.
                bool isFreeLicence = SettingsIsFreeLicenceCounter > 1;

                return isFreeLicence;
            }
        }

        public static int SettingsIsFreeLicenceCounter
        {
            // The key is a literal rather than a constant, so getter and setter share one saved
            // value only while both strings match.
            get => Preferences.Get("SettingsIsFreeLicenceCounter", 0);
            set => Preferences.Set("SettingsIsFreeLicenceCounter", value);
        }
    }
}
