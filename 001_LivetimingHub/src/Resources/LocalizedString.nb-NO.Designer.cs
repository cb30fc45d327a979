namespace LivetimingHub.Resources {
    using System;


    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class LocalizedString_nb_NO {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LocalizedString_nb_NO() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.Equals(null, resourceMan)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LivetimingHub.Resources.LocalizedString.nb-NO", typeof(LocalizedString_nb_NO).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string text_attending_swim_clubs {
            get {
                return ResourceManager.GetString("text_attending_swim_clubs", resourceCulture);
            }
        }
        
        public static string text_button_cancel {
            get {
                return ResourceManager.GetString("text_button_cancel", resourceCulture);
            }
        }
        
        public static string text_button_restore {
            get {
                return ResourceManager.GetString("text_button_restore", resourceCulture);
            }
        }
        
        public static string text_buy_in_progress_alert_message {
            get {
                return ResourceManager.GetString("text_buy_in_progress_alert_message", resourceCulture);
            }
        }
        
        public static string text_buy_in_progress_alert_message_heading {
            get {
                return ResourceManager.GetString("text_buy_in_progress_alert_message_heading", resourceCulture);
            }
        }
        
        public static string text_estimatedtime {
            get {
                return ResourceManager.GetString("text_estimatedtime", resourceCulture);
            }
        }
        
        public static string text_favorite_swimmers {
            get {
                return ResourceManager.GetString("text_favorite_swimmers", resourceCulture);
            }
        }
        
        public static string text_finaltime {
            get {
                return ResourceManager.GetString("text_finaltime", resourceCulture);
            }
        }
        
        public static string text_help_event_detail_label {
            get {
                return ResourceManager.GetString("text_help_event_detail_label", resourceCulture);
            }
        }
        
        public static string text_help_event_failed_label {
            get {
                return ResourceManager.GetString("text_help_event_failed_label", resourceCulture);
            }
        }
        
        public static string text_help_event_finallist_label {
            get {
                return ResourceManager.GetString("text_help_event_finallist_label", resourceCulture);
            }
        }
        
        public static string text_help_event_header_label {
            get {
                return ResourceManager.GetString("text_help_event_header_label", resourceCulture);
            }
        }
        
        public static string text_help_event_heatlist_label {
            get {
                return ResourceManager.GetString("text_help_event_heatlist_label", resourceCulture);
            }
        }
        
        public static string text_help_event_live_label {
            get {
                return ResourceManager.GetString("text_help_event_live_label", resourceCulture);
            }
        }
        
        public static string text_help_event_sorting_by_auto_label {
            get {
                return ResourceManager.GetString("text_help_event_sorting_by_auto_label", resourceCulture);
            }
        }
        
        public static string text_help_event_sorting_by_class_label {
            get {
                return ResourceManager.GetString("text_help_event_sorting_by_class_label", resourceCulture);
            }
        }
        
        public static string text_help_event_sorting_by_heat {
            get {
                return ResourceManager.GetString("text_help_event_sorting_by_heat", resourceCulture);
            }
        }
        
        public static string text_help_event_sorting_by_race_label {
            get {
                return ResourceManager.GetString("text_help_event_sorting_by_race_label", resourceCulture);
            }
        }
        
        public static string text_help_event_sorting_detail_label {
            get {
                return ResourceManager.GetString("text_help_event_sorting_detail_label", resourceCulture);
            }
        }
        
        public static string text_help_event_sorting_header_label {
            get {
                return ResourceManager.GetString("text_help_event_sorting_header_label", resourceCulture);
            }
        }
        
        public static string text_help_event_startlist_label {
            get {
                return ResourceManager.GetString("text_help_event_startlist_label", resourceCulture);
            }
        }
        
        public static string text_help_female_swimmer_favorite_label {
            get {
                return ResourceManager.GetString("text_help_female_swimmer_favorite_label", resourceCulture);
            }
        }
        
        public static string text_help_female_swimmer_label {
            get {
                return ResourceManager.GetString("text_help_female_swimmer_label", resourceCulture);
            }
        }
        
        public static string text_help_live_detail_label {
            get {
                return ResourceManager.GetString("text_help_live_detail_label", resourceCulture);
            }
        }
        
        public static string text_help_live_header_label {
            get {
                return ResourceManager.GetString("text_help_live_header_label", resourceCulture);
            }
        }
        
        public static string text_help_live_menu_option_estimated_detail_label {
            get {
                return ResourceManager.GetString("text_help_live_menu_option_estimated_detail_label", resourceCulture);
            }
        }
        
        public static string text_help_live_menu_option_estimated_header_label {
            get {
                return ResourceManager.GetString("text_help_live_menu_option_estimated_header_label", resourceCulture);
            }
        }
        
        public static string text_help_live_menu_option_header_label {
            get {
                return ResourceManager.GetString("text_help_live_menu_option_header_label", resourceCulture);
            }
        }
        
        public static string text_help_live_menu_option_reverse_sort_detail_label {
            get {
                return ResourceManager.GetString("text_help_live_menu_option_reverse_sort_detail_label", resourceCulture);
            }
        }
        
        public static string text_help_live_menu_option_reverse_sort_header_label {
            get {
                return ResourceManager.GetString("text_help_live_menu_option_reverse_sort_header_label", resourceCulture);
            }
        }
        
        public static string text_help_male_swimmer_favorite_label {
            get {
                return ResourceManager.GetString("text_help_male_swimmer_favorite_label", resourceCulture);
            }
        }
        
        public static string text_help_male_swimmer_label {
            get {
                return ResourceManager.GetString("text_help_male_swimmer_label", resourceCulture);
            }
        }
        
        public static string text_help_mix_swimmer_label {
            get {
                return ResourceManager.GetString("text_help_mix_swimmer_label", resourceCulture);
            }
        }
        
        public static string text_help_search_header_label {
            get {
                return ResourceManager.GetString("text_help_search_header_label", resourceCulture);
            }
        }
        
        public static string text_help_search_select_all_detail_label {
            get {
                return ResourceManager.GetString("text_help_search_select_all_detail_label", resourceCulture);
            }
        }
        
        public static string text_help_search_select_all_header_label {
            get {
                return ResourceManager.GetString("text_help_search_select_all_header_label", resourceCulture);
            }
        }
        
        public static string text_help_swimmer_detail_label {
            get {
                return ResourceManager.GetString("text_help_swimmer_detail_label", resourceCulture);
            }
        }
        
        public static string text_help_swimmer_header_label {
            get {
                return ResourceManager.GetString("text_help_swimmer_header_label", resourceCulture);
            }
        }
        
        public static string text_help_swimmer_menu_option_header_label {
            get {
                return ResourceManager.GetString("text_help_swimmer_menu_option_header_label", resourceCulture);
            }
        }
        
        public static string text_help_swimmer_search_detail_label {
            get {
                return ResourceManager.GetString("text_help_swimmer_search_detail_label", resourceCulture);
            }
        }
        
        public static string text_lane {
            get {
                return ResourceManager.GetString("text_lane", resourceCulture);
            }
        }
        
        public static string text_laptime {
            get {
                return ResourceManager.GetString("text_laptime", resourceCulture);
            }
        }
        
        public static string text_location {
            get {
                return ResourceManager.GetString("text_location", resourceCulture);
            }
        }
        
        public static string text_menu_item_help {
            get {
                return ResourceManager.GetString("text_menu_item_help", resourceCulture);
            }
        }
        
        public static string text_menu_item_documents {
            get {
                return ResourceManager.GetString("text_menu_item_documents", resourceCulture);
            }
        }
        
        public static string text_menu_item_live {
            get {
                return ResourceManager.GetString("text_menu_item_live", resourceCulture);
            }
        }
        
        public static string text_menu_item_meet {
            get {
                return ResourceManager.GetString("text_menu_item_meet", resourceCulture);
            }
        }
        
        public static string text_menu_item_privacy {
            get {
                return ResourceManager.GetString("text_menu_item_privacy", resourceCulture);
            }
        }
        
        public static string text_menu_item_races {
            get {
                return ResourceManager.GetString("text_menu_item_races", resourceCulture);
            }
        }
        
        public static string text_menu_item_schedule {
            get {
                return ResourceManager.GetString("text_menu_item_schedule", resourceCulture);
            }
        }
        
        public static string text_menu_item_settings {
            get {
                return ResourceManager.GetString("text_menu_item_settings", resourceCulture);
            }
        }
        
        public static string text_menu_item_sort_by_auto {
            get {
                return ResourceManager.GetString("text_menu_item_sort_by_auto", resourceCulture);
            }
        }
        
        public static string text_menu_item_sort_by_class {
            get {
                return ResourceManager.GetString("text_menu_item_sort_by_class", resourceCulture);
            }
        }
        
        public static string text_menu_item_sort_by_heat {
            get {
                return ResourceManager.GetString("text_menu_item_sort_by_heat", resourceCulture);
            }
        }
        
        public static string text_menu_item_sort_by_time {
            get {
                return ResourceManager.GetString("text_menu_item_sort_by_time", resourceCulture);
            }
        }
        
        public static string text_menu_item_swimmer {
            get {
                return ResourceManager.GetString("text_menu_item_swimmer", resourceCulture);
            }
        }
        
        public static string text_number_of_lanes {
            get {
                return ResourceManager.GetString("text_number_of_lanes", resourceCulture);
            }
        }
        
        public static string text_organizer {
            get {
                return ResourceManager.GetString("text_organizer", resourceCulture);
            }
        }
        
        public static string text_place {
            get {
                return ResourceManager.GetString("text_place", resourceCulture);
            }
        }
        
        public static string text_privacy_detail_label {
            get {
                return ResourceManager.GetString("text_privacy_detail_label", resourceCulture);
            }
        }
        
        public static string text_purchase_detail_label {
            get {
                return ResourceManager.GetString("text_purchase_detail_label", resourceCulture);
            }
        }
        
        public static string text_privacy_delatil_android_label {
            get {
                return ResourceManager.GetString("text_privacy_delatil_android_label", resourceCulture);
            }
        }
        
        public static string text_purchase_subscription_header_label {
            get {
                return ResourceManager.GetString("text_purchase_subscription_header_label", resourceCulture);
            }
        }
        
        public static string text_qualifyingtime {
            get {
                return ResourceManager.GetString("text_qualifyingtime", resourceCulture);
            }
        }
        
        public static string text_rank {
            get {
                return ResourceManager.GetString("text_rank", resourceCulture);
            }
        }
        
        public static string text_restore_in_progress_alert_message {
            get {
                return ResourceManager.GetString("text_restore_in_progress_alert_message", resourceCulture);
            }
        }
        
        public static string text_restore_in_progress_alert_message_heading {
            get {
                return ResourceManager.GetString("text_restore_in_progress_alert_message_heading", resourceCulture);
            }
        }
        
        public static string text_settings_notifications_events {
            get {
                return ResourceManager.GetString("text_settings_notifications_events", resourceCulture);
            }
        }
        
        public static string text_settings_notifications_header {
            get {
                return ResourceManager.GetString("text_settings_notifications_header", resourceCulture);
            }
        }
        
        public static string text_settings_notifications_swimmers {
            get {
                return ResourceManager.GetString("text_settings_notifications_swimmers", resourceCulture);
            }
        }
        
        public static string text_settings_syncronisation_header {
            get {
                return ResourceManager.GetString("text_settings_syncronisation_header", resourceCulture);
            }
        }
        
        public static string text_settings_syncronisation_favorite {
            get {
                return ResourceManager.GetString("text_settings_syncronisation_favorite", resourceCulture);
            }
        }
        
        public static string text_settings_theme_header {
            get {
                return ResourceManager.GetString("text_settings_theme_header", resourceCulture);
            }
        }
        
        public static string text_settings_use_old_theme {
            get {
                return ResourceManager.GetString("text_settings_use_old_theme", resourceCulture);
            }
        }
        
        public static string text_swimmers {
            get {
                return ResourceManager.GetString("text_swimmers", resourceCulture);
            }
        }
        
        public static string text_swimmers_count_gender {
            get {
                return ResourceManager.GetString("text_swimmers_count_gender", resourceCulture);
            }
        }
        
        public static string text_swim_clubs {
            get {
                return ResourceManager.GetString("text_swim_clubs", resourceCulture);
            }
        }
        
        public static string text_choose_year {
            get {
                return ResourceManager.GetString("text_choose_year", resourceCulture);
            }
        }
        
        public static string text_needs_license {
            get {
                return ResourceManager.GetString("text_needs_license", resourceCulture);
            }
        }
        
        public static string text_swimmers_count_events {
            get {
                return ResourceManager.GetString("text_swimmers_count_events", resourceCulture);
            }
        }
        
        public static string text_swimmers_faviorite_not_selected {
            get {
                return ResourceManager.GetString("text_swimmers_faviorite_not_selected", resourceCulture);
            }
        }
        
        public static string text_button_later {
            get {
                return ResourceManager.GetString("text_button_later", resourceCulture);
            }
        }
        
        public static string text_button_yes {
            get {
                return ResourceManager.GetString("text_button_yes", resourceCulture);
            }
        }
        
        public static string text_button_never {
            get {
                return ResourceManager.GetString("text_button_never", resourceCulture);
            }
        }
        
        public static string text_button_no {
            get {
                return ResourceManager.GetString("text_button_no", resourceCulture);
            }
        }
        
        public static string text_documents {
            get {
                return ResourceManager.GetString("text_documents", resourceCulture);
            }
        }
        
        public static string text_menu_item_about {
            get {
                return ResourceManager.GetString("text,menu_item_about", resourceCulture);
            }
        }
        
        public static string text_menu_item_termsandcond {
            get {
                return ResourceManager.GetString("text_menu_item_termsandcond", resourceCulture);
            }
        }
        
        public static string text_awards {
            get {
                return ResourceManager.GetString("text_awards", resourceCulture);
            }
        }
        
        public static string text_ranking {
            get {
                return ResourceManager.GetString("text_ranking", resourceCulture);
            }
        }
        
        public static string text_stats {
            get {
                return ResourceManager.GetString("text_stats", resourceCulture);
            }
        }
    }
}
