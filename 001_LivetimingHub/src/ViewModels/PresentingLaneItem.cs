/*
 * Presents one swimmer's lane row in a live results list, turning a Models.RaceItem into display
 * texts, visibility flags, image numbers and swim-progress animation values. Update replaces the
 * raw item, recomputes lengths and lap speed, and then raises change notifications for every bound
 * property through NeedsUpdate. Most display getters branch on RaceItemRaw.RowSource (1 active, 2
 * start, 3 ready, 4 result, 5 closed) and on the sort order passed in. Progress comes from a
 * race-start time-of-day tick, the lap speed and the pressure-plate factor: StartRace sets the
 * tick, which starts a 250 ms timer that refreshes MetersSwam, and StopRace or Dispose stops it.
 * PressurePlates must be set before lengths and progress mean anything, because the plate factor
 * starts at 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using LivetimingHub.Helpers;
using Microsoft.AppCenter.Crashes;
using Microsoft.Extensions.Logging;
using MvvmHelpers;

namespace LivetimingHub.ViewModels
{
    public class PresentingLaneItem : ObservableObject, IDisposable
    {
        /// <summary>
        /// Yields only this item, so a caller flattening a mixed list gets the lane itself with no
        /// child entries.
        /// </summary>
        public IEnumerable<ObservableObject> Flatten()
        {
            yield return this;
        }

        /// <summary>
        /// Resolved from the static service provider when the object is created; the as-cast leaves
        /// the logger null if no ILogger of this type is registered.
        /// </summary>
        private readonly ILogger<PresentingLaneItem> Logger = ServicesConfiguration.ServiceProvider.GetService(typeof(ILogger<PresentingLaneItem>)) as ILogger<PresentingLaneItem>;
        /// <summary>
        /// Starts as an empty RaceItem rather than null, so the first Update can compare Place and
        /// FinalTimeDescription against it without a null check.
        /// </summary>
        public Models.RaceItem RaceItemRaw { get; private set; } = new Models.RaceItem();
        /// <summary>
        /// Pool distance between plates used by the timer tick; metres per length is this divided
        /// by the plate factor, e.g. 50 / 2 = 25.
        /// </summary>
        public int PressurePlateDistance { get; set; } = 50;
        public PresentingTeamNameCollection Team { get; } = new PresentingTeamNameCollection();
        public PresentingLapTimeCollection Laps { get; } = new PresentingLapTimeCollection();
        public Guid UId { get; } = Guid.NewGuid();
        /// <summary>
        /// Sort mode from the caller: 0 picks heat or class ranking by RowSource, 1 heat, 2 class,
        /// 3 time (see the ShowRankBy properties).
        /// </summary>
        private byte _sortOrder;
        /// <summary>
        /// Lengths per lap, derived from PressurePlates; stays 0 until PressurePlates is set, and 0
        /// keeps IsLaneReady false.
        /// </summary>
        private int _pressurePlateFactor;
        private int _speed;
        /// <summary>
        /// Time-of-day ticks at race start; 0 means no race is running.
        /// </summary>
        private long _raceStartTimeTick;
        /// <summary>
        /// Refresh timer that recomputes MetersSwam every 250 ms while the lane is ready; owned by
        /// this object and released in Dispose.
        /// </summary>
        private System.Threading.Timer _updateTimer;
        private int _pressurePlates;
        private DateTime _lastUpdated = DateTime.MinValue;
        private string _metersSwam = string.Empty;
        /// <summary>
        /// Leaves RaceItemRaw as an empty item and sort order 0, so the display getters return
        /// blanks until Update is called.
        /// </summary>
        public PresentingLaneItem() { }
        /// <summary>
        /// Throws on a null item, then fills every display property through Update.
        /// </summary>
        public PresentingLaneItem(Models.RaceItem raceItem, byte sortOrder)
        {
            if (raceItem == null)
                throw new ArgumentNullException(nameof(raceItem));

            UId = Guid.NewGuid();
            Update(raceItem, sortOrder);
        }

        /// <summary>
        /// Replaces the raw race data and refreshes everything derived from it. Order matters: the
        /// description and place checks must run before RaceItemRaw is overwritten, and
        /// LaneNeedsUpdate is set last so its animation flags see the new speed and item.
        /// </summary>
        internal void Update(Models.RaceItem raceItem, byte sortOrder)
        {
            // Captured before the swap; feeds the LaneNeedsUpdate token below.
            var finalTimeDescriptionNeedsUpdate = raceItem.FinalTimeDescription != RaceItemRaw.FinalTimeDescription;
            if (raceItem.Place != RaceItemRaw.Place)
            {
                // A place change gets an extra notification here, ahead of the full NeedsUpdate
                // pass.
                UiRaisePropertyChanged(nameof(LeftDetailText));
            }

            RaceItemRaw = raceItem;
            _sortOrder = sortOrder;
            
            // E.g. 4 laps with a factor of 2 gives 8 lengths; with the factor still 0 this is 0.
            NumberOfLengths = NumberOfLaps * _pressurePlateFactor;
            // Child lists are only filled while the row is expanded; a collapsed row keeps them
            // empty.
            if (IsExpanded)
            {
                Team.Update(RaceItemRaw.CalculatedTeamNames);
                Laps.Update(RaceItemRaw.CalculatedLapTimes);
            }
            else
            {
                Team.ReplaceRange(new PresentingTeamNameCollection { });
                Laps.ReplaceRange(new PresentingLapTimeCollection { });
            }

            // A ready row (RowSource 3) that is still swimming but has no speed borrows a lap
            // speed so the animation can run.
            if(RaceItemRaw?.Speed <= 0 && RaceItemRaw.RowSource == 3 && RaceItemRaw.Laps.Count < RaceItemRaw?.NumberOfLaps)
            {
                if (RaceItemRaw.CalculatedLapTimes.Any())
                {
                    // Uses the time of the first entry of the first calculated lap, or 55000 when
                    // that chain yields null.
                    Speed = RaceItemRaw?.CalculatedLapTimes?[0]?[0].Time ?? 55000;
                }
                else
                {
                    // Same 55000 default when no lap times are calculated yet.
                    Speed = 55000;
                }
            }
            else
            {
                if (RaceItemRaw != null)
                    Speed = RaceItemRaw.Speed;
            }
            LastUpdated = DateTime.Now;

            // Change token rather than a count: the final time plus 1 when the description
            // changed, so a new final time or a new description usually changes the value and
            // triggers the setter's animation and refresh work. E.g. FinalTime 61230 with a
            // changed description gives 61231.
            LaneNeedsUpdate = (RaceItemRaw?.FinalTime ?? 0) + (finalTimeDescriptionNeedsUpdate ? 1 : 0);
            // Called unconditionally because LaneNeedsUpdate only refreshes when its value
            // changes.
            NeedsUpdate();
        }

        /// <summary>
        /// Laps actually recorded so far; 0 when there is no lap list.
        /// </summary>
        public int LapsSwamNow => RaceItemRaw?.Laps?.Count ?? 0;

        public bool IsLaneReady { get; set; } = false;
        /// <summary>
        /// Start and active rows never show the indicator; other rows show it only in heat
        /// ordering.
        /// </summary>
        public bool ShowLaneIndicator
        {
            get
            {
                switch (RaceItemRaw.RowSource)
                {
                    case 1:
                        return false;
                    case 2:
                        return false;
                    default:
                        return ShowRankByHeat;
                }
            }
        }

        public int UpdateId => RaceItemRaw?.UpdateId ?? 0;
        public int EventNumber => RaceItemRaw?.EventNumber ?? 0;
        public int HeatNumber => RaceItemRaw?.HeatNumber ?? 0;
        /// <summary>
        /// Negative final times are clamped, e.g. -5 becomes 0.
        /// </summary>
        public int FinalTime => (RaceItemRaw?.FinalTime ?? 0) < 0 ? 0 : (RaceItemRaw?.FinalTime ?? 0);
        public int EstimatedFinalTime => RaceItemRaw?.EstimatedFinalTime ?? 0;
        public string FinalTimeDescription => RaceItemRaw?.FinalTimeDescription ?? string.Empty;
        /// <summary>
        /// Lap duration used for progress; Update fills it from the raw item or from a fallback lap
        /// time. A change recomputes IsLaneReady with the same four conditions used by
        /// RaceStartTimeTick, PressurePlates and StartRace.
        /// </summary>
        public int Speed
        {
            get => _speed;
            set
            {
                if (SetProperty(ref _speed, value))
                {
                    IsLaneReady = _pressurePlateFactor > 0 && RaceStartTimeTick > 0 && FinalTime >= 0 && Speed > 0;
                }
            }
        }
        /// <summary>
        /// Falls back to the recorded lap count only when RaceItemRaw is null.
        /// </summary>
        public int NumberOfLaps =>RaceItemRaw?.NumberOfLaps ?? LapsSwamNow;
        public int NumberOfLengths { get; set; }
        public int NumberOfTeamNames => RaceItemRaw?.CalculatedTeamNames?.Count ?? 0;
        public bool ShowRankByTime => _sortOrder == 3;
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is (sort 0 and result row) or sort 2; e.g.
        /// sort 0 with RowSource 4 ranks by class.
        /// </summary>
        public bool ShowRankByClass => _sortOrder == 0 && RaceItemRaw.RowSource == 4 || _sortOrder == 2;
        /// <summary>
        /// Complement of the class rule for sort 0: any non-result row with sort 0, or sort 1,
        /// ranks by heat.
        /// </summary>
        public bool ShowRankByHeat => _sortOrder == 0 && RaceItemRaw.RowSource != 4 || _sortOrder == 1;
        public string LaneIndicatorText => RaceItemRaw.Lane.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// For ready rows, picks 2 before the first lap when not running, 1 while running or
        /// partway through, and 3 once the recorded laps reach NumberOfLaps; other rows use
        /// RowSource as the image number.
        /// </summary>
        public byte LeftImageNumber
        {
            get
            {
                switch (RaceItemRaw.RowSource)
                {
                    case 3: //Ready
                        if (RaceItemRaw.Laps.Count == 0 && !IsRunning)
                        {
                            return 2;
                        }
                        if (RaceItemRaw.Laps.Count == 0 && IsRunning) //Running
                        {
                            return 1;
                        }
                        if (RaceItemRaw.Laps.Count > 0 && RaceItemRaw.Laps.Count < NumberOfLaps)
                        {
                            return 1;
                        }
                        return 3;

                    default:
                        return RaceItemRaw.RowSource;
                }
            }
        }

        /// <summary>
        /// A lane counts as occupied when first or last name is non-empty; most visibility flags
        /// below depend on this.
        /// </summary>
        public bool LaneIsVisible => !string.IsNullOrEmpty(RaceItemRaw.LastName + RaceItemRaw.FirstName);
        public bool LeftImageIsVisible => LaneIsVisible;
        /// <summary>
        /// Caps the place at 3, e.g. place 5 gives 3; places up to 3, including 0, pass through
        /// unchanged.
        /// </summary>
        public int LeftMedalImageNumber => RaceItemRaw.Place <= 3 ? RaceItemRaw.Place : 3;
        public bool LeftMedalImageIsVisible => RaceItemRaw.MedalAwarded > 0 && LaneIsVisible;
        public string LeftTitleText
        {
            get
            {
                switch (RaceItemRaw.RowSource)
                {
                    case 1: //active
                        return Resources.LocalizedString.text_rank;
                    case 2: //Start
                        if (ShowRankByHeat)
                            return Resources.LocalizedString.text_lane;
                        return Resources.LocalizedString.text_rank;
                    case 3: //Ready
                        return Resources.LocalizedString.text_place;
                    case 4: //Result
                        return Resources.LocalizedString.text_place;
                    case 5: //Closed
                        return "";
                    default:
                        return "";
                }
            }
        }
        /// <summary>
        /// Result rows with place 9999 hide the title unless ranking by time.
        /// </summary>
        public bool LeftTitleTextIsVisible
        {
            get
            {
                switch (RaceItemRaw.RowSource)
                {
                    case 4: //Result
                        if (!ShowRankByTime && RaceItemRaw.Place == 9999)
                            return false;
                        return LaneIsVisible;
                    case 5: //Closed
                        return false;
                    default:
                        return LaneIsVisible;
                }
            }
        }
        /// <summary>
        /// Ranks of 9999 or more are shown as blank. In result rows each ranking mode reads a
        /// different field and returns blank when its gate field is not positive; heat ordering
        /// shows Place, gated on RankByClass.
        /// </summary>
        public string LeftDetailText
        {
            get
            {
                switch (RaceItemRaw.RowSource)
                {
                    case 1: //Active
                        if (ShowRankByClass)
                            return RaceItemRaw.RankByClass >= 9999 ? "" : RaceItemRaw.RankByClass.ToString(CultureInfo.InvariantCulture);
                        return RaceItemRaw.RankByQualifyingTime >= 9999 ? "" : RaceItemRaw.RankByQualifyingTime.ToString(CultureInfo.InvariantCulture);

                    case 2: //Start
                        if (ShowRankByTime)
                            return RaceItemRaw.RankByQualifyingTime >= 9999 ? "" : RaceItemRaw.RankByQualifyingTime.ToString(CultureInfo.InvariantCulture);
                        if (ShowRankByClass)
                            return RaceItemRaw.RankByClass >= 9999 ? "" : RaceItemRaw.RankByClass.ToString(CultureInfo.InvariantCulture);
                        return RaceItemRaw.Lane.ToString(CultureInfo.InvariantCulture);

                    case 3: //Ready
                        return RaceItemRaw.Place.ToString(CultureInfo.InvariantCulture);
                    case 4: //Result
                        if (ShowRankByTime)
                        {
                            if (RaceItemRaw.RankByFinalTime > 0)
                            {
                                return RaceItemRaw.RankByFinalTime.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                        else if (ShowRankByClass)
                        {
                            if (RaceItemRaw.Place > 0)
                            {
                                return RaceItemRaw.Place.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            if (RaceItemRaw.RankByClass > 0)
                            {
                                return RaceItemRaw.Place.ToString(CultureInfo.InvariantCulture);
                            }
                        }
                        return "";
                    case 5: //Closed
                        return "";
                    default:
                        return "";
                }
            }
        }
        /// <summary>
        /// Result rows hide the detail when the field the active ranking mode relies on is missing:
        /// RankByFinalTime for time, Place for class, RankByClass for heat, with place 9999 also
        /// hiding class and heat ranks.
        /// </summary>
        public bool LeftDetailTextIsVisible
        {
            get
            {
                switch (RaceItemRaw.RowSource)
                {
                    case 4: //Result
                        if (ShowRankByTime)
                        {
                            if (RaceItemRaw.RankByFinalTime <= 0)
                                return false;
                        }
                        else if (ShowRankByClass)
                        {
                            if (RaceItemRaw.Place <= 0 || RaceItemRaw.Place == 9999)
                                return false;
                        }
                        if (ShowRankByHeat)
                        {
                            if ((RaceItemRaw.RankByClass > 0 && RaceItemRaw.Place == 9999) || (RaceItemRaw.RankByClass <= 0))
                            {
                                return false;
                            }
                        }
                        return LaneIsVisible;
                    case 5: //Closed
                        return false;
                    default:
                        return LaneIsVisible;
                }
            }
        }
        /// <summary>
        /// Builds "First Last", trimmed so a single name has no stray space, and appends the birth
        /// year when present, e.g. "Ann Lee - (2010)".
        /// </summary>
        public string MiddleTitleText
        {
            get
            {
                if (LaneIsVisible)
                {
                    var retval = $"{RaceItemRaw.FirstName} {RaceItemRaw.LastName}".Trim();
                    if (!string.IsNullOrEmpty(RaceItemRaw.BirthYear))
                        return retval + $" - ({RaceItemRaw.BirthYear})";
                    return retval;
                }
                return "";
            }
        }
        public bool MiddleTitleTextIsVisible => LaneIsVisible;
        /// <summary>
        /// A final-time description takes precedence; otherwise shows the club, prefixed with
        /// "(class) " unless the class equals "IKKEHC" ignoring case.
        /// </summary>
        public string MiddleDetailText
        {
            get
            {
                if (!LaneIsVisible)
                    return "";

                if (!string.IsNullOrEmpty(RaceItemRaw.FinalTimeDescription))
                    return RaceItemRaw.FinalTimeDescription;

                return RaceItemRaw.DisabledClass.ToUpperInvariant() == "IKKEHC" ? RaceItemRaw.SwimClubName : "(" + RaceItemRaw.DisabledClass + ") " + RaceItemRaw.SwimClubName;
            }
        }
        public bool MiddleDetailTextIsVisible => LaneIsVisible;
        /// <summary>
        /// Points win when present; otherwise start rows in class or time ordering (sort above 1)
        /// show the heat, plus the estimated start time when known.
        /// </summary>
        public string MiddleDetailMiddleText
        {
            get
            {
                if (LaneIsVisible && RaceItemRaw.Points > 0)
                {
                    return "(" + RaceItemRaw.Points + ")";
                }
                if (RaceItemRaw.EstimatedHeatStartTime > 0 && RaceItemRaw.RowSource == 2 && _sortOrder > 1)
                {
                    return $"Heat: {RaceItemRaw.HeatNumber}, Start: {RaceItemRaw.EstimatedHeatStartTime.TimeStampToString()}";
                }
                else if (RaceItemRaw.RowSource == 2 && _sortOrder > 1)
                {
                    return $"Heat: {RaceItemRaw.HeatNumber}";
                }
                return "";
            }
        }
        public bool MiddleDetailMiddleTextIsVisible => LaneIsVisible;
        /// <summary>
        /// Difference of estimated final time minus qualification time, only when all three times
        /// are positive; a positive difference gets a leading "+".
        /// </summary>
        public string MiddleDetailRightText
        {
            get
            {
                if (RaceItemRaw.QualificationTime > 0 && RaceItemRaw.FinalTime > 0 && RaceItemRaw.EstimatedFinalTime > 0)
                {
                    var timeDifference = (RaceItemRaw.EstimatedFinalTime - RaceItemRaw.QualificationTime).TimeStampToString();
                    if (RaceItemRaw.EstimatedFinalTime - RaceItemRaw.QualificationTime > 0)
                        return "+" + timeDifference;
                    return timeDifference;
                }
                    return "";
            }
        }
        public bool MiddleDetailRightTextIsVisible => LaneIsVisible;
        /// <summary>
        /// Colour code matching MiddleDetailRightText: 1 for a positive difference, 2 for zero or
        /// negative, 0 when the difference is not shown.
        /// </summary>
        public int MiddleDetailRightTextColor
        {
            get
            {
                if (RaceItemRaw.QualificationTime > 0 && RaceItemRaw.FinalTime > 0 && RaceItemRaw.EstimatedFinalTime > 0)
                {
                    return (RaceItemRaw.EstimatedFinalTime - RaceItemRaw.QualificationTime) > 0 ? 1 : 2;
                }
                return 0;
            }
        }
        public int RightImageNumber => RaceItemRaw.RowSource;
        public bool RightImageIsVisible => LaneIsVisible;
        /// <summary>
        /// Ready rows switch label as the swim proceeds: qualifying time before the first lap, then
        /// estimated time if enabled and known, otherwise "lap N" using the recorded count, and
        /// final time once all laps are in.
        /// </summary>
        public string RightTitleText
        {
            get
            {
                switch (RaceItemRaw.RowSource)
                {
                    case 1: //Active
                        return Resources.LocalizedString.text_qualifyingtime;
                    case 2: //Start
                        return Resources.LocalizedString.text_qualifyingtime;
                    case 3: //Ready
                        return RaceItemRaw.Laps != null && RaceItemRaw.Laps.Count < RaceItemRaw.NumberOfLaps
                            ? (RaceItemRaw.Laps.Count == 0 
                                ? Resources.LocalizedString.text_qualifyingtime
                                : (ShowEstimatedFinalTime && RaceItemRaw.EstimatedFinalTime > 0
                                    ? Resources.LocalizedString.text_estimatedtime
                                    : string.Format(CultureInfo.InvariantCulture, Resources.LocalizedString.text_laptime, RaceItemRaw.Laps.Count.ToString(CultureInfo.InvariantCulture))
                                   )
                              )
                            : Resources.LocalizedString.text_finaltime;
                    case 4: //Result
                        return RaceItemRaw.FinalTime > 0
                            ? Resources.LocalizedString.text_finaltime
                            : "" ;
                    default:
                        return "";
                }
            }
        }
        public bool RightTitleTextIsVisible
        {
            get
            {
                switch (RaceItemRaw.RowSource)
                {
                    case 4: //Result
                        return RaceItemRaw.FinalTime > 0 && LaneIsVisible;
                    case 5: //Closed
                        return false;
                    default:
                        return LaneIsVisible;
                }
            }
        }
        /// <summary>
        /// Value partner of RightTitleText; for ready rows a lap in progress without an enabled
        /// estimate, or a row without qualification time, falls through to FinalTime.
        /// </summary>
        public string RightDetailText
        {
            get
            {
                switch (RaceItemRaw.RowSource)
                {
                    case 1: //Active
                        return RaceItemRaw.QualificationTime > 0
                            ? RaceItemRaw.QualificationTime.TimeStampToString()
                            : "";
                    case 2: //Start
                        return RaceItemRaw.QualificationTime > 0
                            ? RaceItemRaw.QualificationTime.TimeStampToString()
                            : "";
                    case 3: //Ready
                        if (RaceItemRaw?.Laps.Count < RaceItemRaw?.NumberOfLaps)
                        {
                            if(RaceItemRaw.Laps.Count == 0 && RaceItemRaw.QualificationTime > 0)
                            {
                                return RaceItemRaw.QualificationTime.TimeStampToString();
                            }
                            else if (ShowEstimatedFinalTime && RaceItemRaw.EstimatedFinalTime > 0 && RaceItemRaw.Laps.Count > 0)
                            {
                                return RaceItemRaw.EstimatedFinalTime.TimeStampToString();
                            }
                        }
                        return RaceItemRaw?.FinalTime.TimeStampToString() ?? string.Empty;
                    case 4: //Result
                        return RaceItemRaw.FinalTime > 0
                            ? RaceItemRaw.FinalTime.TimeStampToString()
                            : "";
                    default:
                        return "";
                }
            }
        }
        public bool RightDetailTextIsVisible
        {
            get
            {
                switch (RaceItemRaw.RowSource)
                {
                    case 1: //Active
                        return (RaceItemRaw?.QualificationTime > 0) && LaneIsVisible;
                    case 2: //Start
                        return (RaceItemRaw?.QualificationTime > 0) && LaneIsVisible;
                    case 3: //Ready
                        // Ready rows with recorded laps show the value without checking
                        // LaneIsVisible.
                        return (RaceItemRaw?.Laps.Count != 0 || ((RaceItemRaw?.QualificationTime > 0) && LaneIsVisible));
                    case 4: //Result
                        return RaceItemRaw.FinalTime > 0 && LaneIsVisible;
                    case 5: //Closed
                        return false;
                    default:
                        return LaneIsVisible;
                }
            }
        }
        public DateTime LastUpdated
        {
            get => _lastUpdated;
            set => UiSetProperty(ref _lastUpdated, value);
        }
        /// <summary>
        /// A changed start tick recomputes readiness and IsRunning. When ready, any old timer is
        /// disposed and a new one fires at once and then every 250 ms; when not ready the timer is
        /// disposed and AnimationNeedsToStart is set true. StopRace relies on this branch and then
        /// clears the flag.
        /// </summary>
        public long RaceStartTimeTick
        {
            get => _raceStartTimeTick;
            set
            {
                if (UiSetProperty(ref _raceStartTimeTick, value))
                {
                    IsLaneReady = _pressurePlateFactor > 0 && RaceStartTimeTick > 0 && FinalTime >= 0 && Speed > 0;
                    IsRunning = RaceStartTimeTick > 0;
                    if (IsLaneReady)
                    {
                        _updateTimer?.Dispose();
                        _updateTimer = new System.Threading.Timer(new TimerCallback(OnRaceRunningTimerTick), null, 0, 250);
                        UiRaisePropertyChanged(nameof(LeftImageNumber));
                        AnimationNeedsToStart = AnimationReady;
                    }
                    else
                    {
                        _updateTimer?.Dispose();
                        UiRaisePropertyChanged(nameof(LeftImageNumber));
                        AnimationNeedsToStart = true;
                    }
                    UiRaisePropertyChanged(nameof(IsRunning));
                }
            }
        }
        /// <summary>
        /// Plain auto-property; change notifications for it are raised from RaceStartTimeTick and
        /// NeedsUpdate.
        /// </summary>
        public bool IsRunning { get; set; } = false;
        /// <summary>
        /// Lengths done as a fraction. When ready: recorded laps times the factor plus (now ms of
        /// day minus (start ms plus FinalTime)) times factor/Speed. E.g. 1 lap, factor 2, Speed
        /// 60000, FinalTime 30000 and 45000 ms since start gives 2 + 15000 * 2 / 60000 = 2.5. When
        /// not ready, only whole recorded lengths.
        /// </summary>
        public float LengthsSwamNow => IsLaneReady ? (LapsSwamNow * _pressurePlateFactor) + ((System.DateTime.Now.TimeOfDay.Ticks / TimeSpan.TicksPerMillisecond) - ((RaceStartTimeTick / TimeSpan.TicksPerMillisecond) + FinalTime)) * ((float)_pressurePlateFactor / Speed) : LapsSwamNow * _pressurePlateFactor;
        public string MetersSwam
        {
            get => _metersSwam;
            set => UiSetProperty(ref _metersSwam, value);
        }
        /// <summary>
        /// Sets the plate factor by integer division 2 / value: 1 plate gives 2 lengths per lap, 2
        /// plates give 1, 3 or more give 0, and 0 or negative give 1. The factor is only recomputed
        /// inside the changed branch.
        /// </summary>
        public int PressurePlates
        {
            get => _pressurePlates;
            set
            {
                if (UiSetProperty(ref _pressurePlates, value))
                {
                    _pressurePlateFactor = value > 0 ? 2 / value : 1;

                    NumberOfLengths = NumberOfLaps * _pressurePlateFactor;

                    IsLaneReady = _pressurePlateFactor > 0 && RaceStartTimeTick > 0 && FinalTime >= 0 && Speed > 0;
                }
            }
        }

        private bool _laneUpdateAnimated;
        public bool LaneUpdateAnimated { get => _laneUpdateAnimated; set => UiSetProperty(ref _laneUpdateAnimated, value); }
        private int _laneNeedsUpdate;
        /// <summary>
        /// Token set from Update; a new value marks the row for animation when the lane is
        /// occupied, re-evaluates whether the animation should start, and refreshes all bindings.
        /// </summary>
        public int LaneNeedsUpdate {
            get => _laneNeedsUpdate;
            set
            {
                if (UiSetProperty(ref _laneNeedsUpdate, value))
                {
                    LaneUpdateAnimated = LaneIsVisible;
                    AnimationNeedsToStart = AnimationReady;
                    NeedsUpdate();
                }
            }
        }

        /// <summary>
        /// Ignored for empty lanes. Readiness is recomputed after the setter because the setter
        /// skips its work when the tick is unchanged.
        /// </summary>
        public void StartRace(long raceStartDateTimeNowTimeOfDayTicks)
        {
            if (string.IsNullOrEmpty(MiddleTitleText))
                return;
            Logger.LogInformation($"StartRace {RaceItemRaw.Lane} {NumberOfLengths} {NumberOfLaps} {_pressurePlateFactor}");
            RaceStartTimeTick = raceStartDateTimeNowTimeOfDayTicks;

            IsLaneReady = _pressurePlateFactor > 0 && RaceStartTimeTick > 0 && FinalTime >= 0 && Speed > 0;

            AnimationNeedsToStart = false;
            // Going through false first means a listener sees a change even when the flag was
            // already true.
            AnimationNeedsToStart = AnimationReady;
        }
        /// <summary>
        /// Clearing the tick disposes the timer in the setter, which sets AnimationNeedsToStart
        /// true; it is cleared again here.
        /// </summary>
        public void StopRace()
        {
            RaceStartTimeTick = 0;
            AnimationNeedsToStart = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread. While lengths remain, shows whole metres, e.g. 3.6 lengths
        /// at 25 m gives 90; afterwards shows the full distance, e.g. 8 lengths at 25 m gives 200.
        /// </summary>
        private void OnRaceRunningTimerTick(object state)
        {
            MetersSwam = LengthsSwamNow < NumberOfLengths
              ? ((int)(LengthsSwamNow * (PressurePlateDistance / _pressurePlateFactor))).ToString(CultureInfo.InvariantCulture)
              : (NumberOfLengths * (PressurePlateDistance / _pressurePlateFactor)).ToString(CultureInfo.InvariantCulture);
        }

        private bool _animationNeedsToStart = false;
        public bool AnimationNeedsToStart
        {
            get => _animationNeedsToStart;
            set => UiSetProperty(ref _animationNeedsToStart, value);
        }
        /// <summary>
        /// True only while the lane is ready, whole lengths are below the total, a swimmer is named
        /// and no final-time description is set.
        /// </summary>
        public bool AnimationReady => IsLaneReady && (int)(LengthsSwamNow) < NumberOfLengths && !string.IsNullOrEmpty(MiddleTitleText) && string.IsNullOrEmpty(FinalTimeDescription);

        /// <summary>
        /// Odd whole lengths are return lengths, e.g. 3.25 swims back toward the start.
        /// </summary>
        public bool IsReturningLength => ((int)LengthsSwamNow % 2) != 0;

        /// <summary>
        /// Fractional part of the current length, clamped to 0 when negative.
        /// </summary>
        private float _elapsedLapPercent => (LengthsSwamNow - (int)LengthsSwamNow) < 0 ? 0 : LengthsSwamNow - (int)LengthsSwamNow;

        /// <summary>
        /// Mirrored on return lengths so the value tracks position along the lane, e.g. 2.5 gives
        /// 0.5 and 3.25 gives 0.75.
        /// </summary>
        public float ElapsedLapPercent => IsReturningLength ? (1 - _elapsedLapPercent) : _elapsedLapPercent;

        /// <summary>
        /// Whole lengths left, never below 0.
        /// </summary>
        public int LengthsRemaning => NumberOfLengths - (int)LengthsSwamNow <= 0 ? 0 : NumberOfLengths - (int)LengthsSwamNow;

        /// <summary>
        /// Time for one length in the same units as Speed, e.g. 60000 / 2 = 30000.
        /// </summary>
        public int DurationSecondTurn => Speed / _pressurePlateFactor;
        /// <summary>
        /// Time left in the current length, e.g. 30000 per length with half done gives 15000; 0
        /// when Speed is not positive.
        /// </summary>
        public float DurationToFirstTurn
        {
            get
            {
                var speed = Speed <= 0 ? 0 : (Speed / _pressurePlateFactor);
                var returnvalue = speed - (speed * _elapsedLapPercent);
                return returnvalue <= 0 ? 0 : returnvalue;
            }
                
        }
        /// <summary>
        /// The two end-point factors swap between 0 and 1 with direction, so the animation runs
        /// toward the far end on outbound lengths and back on return lengths.
        /// </summary>
        public byte FirstEndPointFactor => IsReturningLength ? (byte)0 : (byte)1;
        public byte SecondEndPointFactor => IsReturningLength ? (byte)1 : (byte)0;
        private bool _showEstimatedFinalTime;
        /// <summary>
        /// A change re-raises the right-column properties because their texts and visibility depend
        /// on it.
        /// </summary>
        public bool ShowEstimatedFinalTime
        {
            get => _showEstimatedFinalTime;
            set
            {
                if (UiSetProperty(ref _showEstimatedFinalTime, value))
                {
                    UiRaisePropertyChanged(nameof(RightTitleText));
                    UiRaisePropertyChanged(nameof(RightDetailText));
                    UiRaisePropertyChanged(nameof(RightTitleTextIsVisible));
                    UiRaisePropertyChanged(nameof(RightDetailTextIsVisible));
                }
            }
        }
        private bool _isExpanded;
        /// <summary>
        /// Expanding fills the team and lap lists from the raw item; collapsing removes their items
        /// one by one from the end.
        /// </summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if(UiSetProperty(ref _isExpanded, value))
                {
                    if (value)
                    {
                        Team.Update(RaceItemRaw.CalculatedTeamNames);
                        Laps.Update(RaceItemRaw.CalculatedLapTimes);
                    }
                    else
                    {
                        if (Team.Count > 0)
                        {
                            for (int i = Team.Count; i > 0; i--)
                            {
                                Team.RemoveAt(i-1);
                            }
                        }
                        if (Laps.Count > 0)
                        {
                            for (int i = Laps.Count; i > 0; i--)
                            {
                                Laps.RemoveAt(i-1);
                            }
                        }

                    }
                }
                    
            }
        }

        /// <summary>
        /// Cumulative animation time points: 0, the time to the first turn, one more length when
        /// PressurePlates is below 2, then one entry per remaining estimated lap, starting at index
        /// Laps.Count + 1, using the gap between estimated times (or two lengths when that gap is
        /// not positive) divided by the factor. With 1 plate each lap adds two entries. E.g. 30000
        /// ms lengths halfway through: 0, 15000, 45000.
        /// </summary>
        public List<float> AnimationDurationArray
        {
            get
            {
                try
                {
                    var returnArray = new List<float>();

                    var estimatedLapsCount = RaceItemRaw.EstimatedLaps.Count;

                    if (estimatedLapsCount > 0 && AnimationReady)
                    {
                        returnArray.Add(0);
                        returnArray.Add(DurationToFirstTurn);

                        // With a single plate or none, the second length of the current lap is
                        // added explicitly.
                        if (PressurePlates < 2)
                        {
                            returnArray.Add(DurationSecondTurn + returnArray.Max());
                        }

                        int lapDuration = 0;
                        for (int counter = RaceItemRaw.Laps.Count + 1; counter < RaceItemRaw.EstimatedLaps.Count; counter++)
                        {
                            lapDuration = RaceItemRaw.EstimatedLaps[counter].Time - (counter > 0 ? RaceItemRaw.EstimatedLaps[counter - 1].Time : 0);
                            lapDuration = lapDuration > 0 ? lapDuration : DurationSecondTurn * 2;
                            returnArray.Add(lapDuration / _pressurePlateFactor + returnArray.Max());
                            if (PressurePlates == 1)
                            {
                                returnArray.Add(lapDuration / _pressurePlateFactor + returnArray.Max());
                            }
                        }
                    }
                    // On a return length the last point is dropped, as the inline note says.
                    if (returnArray.Count > 2 && SecondEndPointFactor > 0) //remove last/only used when reverting back home
                    {
                        returnArray.Remove(returnArray[returnArray.Count - 1]);
                    }

                    return returnArray;
                }
                catch (Exception e)
                {
                    // Any failure is reported and logged, and the getter returns an empty list
                    // instead of throwing.
                    Crashes.TrackError(e);
                    Logger.LogCritical($"[{Thread.CurrentThread.ManagedThreadId}] {e.Message}", e);
                }
                return new List<float>();
            }
        }


        /// <summary>
        /// Raises change notifications for every display property; a new display property needs
        /// adding here to refresh on Update.
        /// </summary>
        private  void NeedsUpdate()
        {
            UiRaisePropertyChanged(nameof(ShowLaneIndicator));
            UiRaisePropertyChanged(nameof(LaneIndicatorText));
            UiRaisePropertyChanged(nameof(LeftImageNumber));
            UiRaisePropertyChanged(nameof(LeftImageIsVisible));
            UiRaisePropertyChanged(nameof(LeftMedalImageNumber));
            UiRaisePropertyChanged(nameof(LeftMedalImageIsVisible));
            UiRaisePropertyChanged(nameof(LeftTitleText));
            UiRaisePropertyChanged(nameof(LeftTitleTextIsVisible));
            UiRaisePropertyChanged(nameof(LeftDetailText));
            UiRaisePropertyChanged(nameof(LeftDetailTextIsVisible));
            UiRaisePropertyChanged(nameof(MiddleTitleText));
            UiRaisePropertyChanged(nameof(MiddleTitleTextIsVisible));
            UiRaisePropertyChanged(nameof(MiddleDetailText));
            UiRaisePropertyChanged(nameof(MiddleDetailTextIsVisible));
            UiRaisePropertyChanged(nameof(MiddleDetailRightText));
            UiRaisePropertyChanged(nameof(MiddleDetailMiddleText));
            UiRaisePropertyChanged(nameof(MiddleDetailRightTextIsVisible));
            UiRaisePropertyChanged(nameof(MiddleDetailRightTextColor));
            UiRaisePropertyChanged(nameof(RightImageNumber));
            UiRaisePropertyChanged(nameof(RightImageIsVisible));
            UiRaisePropertyChanged(nameof(RightTitleText));
            UiRaisePropertyChanged(nameof(RightTitleTextIsVisible));
            UiRaisePropertyChanged(nameof(RightDetailText));
            UiRaisePropertyChanged(nameof(RightDetailTextIsVisible));
            UiRaisePropertyChanged(nameof(IsRunning));
            UiRaisePropertyChanged(nameof(AnimationReady));
            UiRaisePropertyChanged(nameof(FinalTimeDescription));
        }

        /// <summary>
        /// Standard dispose pattern: the finalizer passes false and only the timer is released, and
        /// only when disposing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        ~PresentingLaneItem()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && _updateTimer != null)
            {
                _updateTimer.Dispose();
                _updateTimer = null;
            }
        }
    }
}
