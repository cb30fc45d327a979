/*
 * View model for one meet's swimmer awards list. It fetches swimmers through the service
 * observable, caches them per meet id for five minutes, and keeps the user's filters: categories,
 * medals, strokes and search text. Each filter change raises ViewModelDataLoaded without
 * refetching, so the view re-reads TopSwimmers. TopSwimmers is a deferred query that rebuilds the
 * filtered list from the cached data each time it is enumerated. After each successful load,
 * SetInitialCategory chooses default categories if none are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using DorriVia.Client.V3.Services;

namespace DorriVia.Client.V3.ViewModels
{
	public class AwardsMeetSwimmersViewModel : IAwardsMeetSwimmersViewModel
	{
		IAwardsMeetSwimmersService AwardsMeetSwimmersService { get; }

		ILogger<AwardsMeetSwimmersService> Logger { get; }

		/// <summary>
		/// Filter values are stored lowercased, so each check lowercases the entries and compares
		/// them with a lowercase code.
		/// </summary>
		public bool CategoryNMSelected => categories.Select(x => x.ToLowerInvariant()).Contains("nm");

		public bool CategoryJRSelected => categories.Select(x => x.ToLowerInvariant()).Contains("nmjr");

		public bool CategoryUMSelected => categories.Select(x => x.ToLowerInvariant()).Contains("um");

		public bool CategoryAMOSelected => categories.Select(x => x.ToLowerInvariant()).Contains("amo");

		public bool CategoryLAMOSelected => categories.Select(x => x.ToLowerInvariant()).Contains("lamo");

		/// <summary>
		/// With true, the lowercased value is appended. With false, it is removed if present. With
		/// false and an absent value, nothing changes and no event fires.
		/// </summary>
		public void ToggleCategory(bool addIfNotExists, string category)
		{
			if (categories.Contains(category.ToLowerInvariant()) && !addIfNotExists)
			{
				categories.Remove(category.ToLowerInvariant());
				ViewModelDataLoaded?.Invoke();
			}
			else if (addIfNotExists)
			{
				categories.Add(category.ToLowerInvariant());
				ViewModelDataLoaded?.Invoke();
			}
		}

		/// <summary>
		/// The special value "awards" toggles eight award names one by one through recursion, so
		/// ViewModelDataLoaded can fire up to eight times for one call.
		/// </summary>
		public void ToggleMedal(bool addIfNotExists, string medal)
		{
			if (medal.ToLowerInvariant() == "awards")
			{
				ToggleMedal(addIfNotExists, "gold award");
				ToggleMedal(addIfNotExists, "silver award");
				ToggleMedal(addIfNotExists, "bronze award");
				ToggleMedal(addIfNotExists, "top");
				ToggleMedal(addIfNotExists, "finalist");
				ToggleMedal(addIfNotExists, "participant");
				ToggleMedal(addIfNotExists, "all finals");
				ToggleMedal(addIfNotExists, "all strokes");
			}
			else
			{
				if (medals.Contains(medal.ToLowerInvariant()) && !addIfNotExists)
				{
					medals.Remove(medal.ToLowerInvariant());
					ViewModelDataLoaded?.Invoke();
				}
				else if (addIfNotExists)
				{
					medals.Add(medal.ToLowerInvariant());
					ViewModelDataLoaded?.Invoke();
				}
			}
		}

		public void ToggleStroke(bool addIfNotExists, string stroke)
		{
			if (strokes.Contains(stroke.ToLowerInvariant()) && !addIfNotExists)
			{
				strokes.Remove(stroke.ToLowerInvariant());
				ViewModelDataLoaded?.Invoke();
			}
			else if (addIfNotExists)
			{
				strokes.Add(stroke.ToLowerInvariant());
				ViewModelDataLoaded?.Invoke();
			}
		}

		private string searchText = string.Empty;

		public string SearchText
		{
			get { return searchText; }
			// Only filters the cached data; no reload is started.
			set
			{
				searchText = value;
				ViewModelDataLoaded?.Invoke();
			}
		}

		/// <summary>
		/// Holds the latest service result unfiltered. It is replaced wholesale on each load and
		/// emptied when the meet changes.
		/// </summary>
		IEnumerable<SwimmerAwardsModel> topSwimmers = new HashSet<SwimmerAwardsModel>();

		List<string> categories = new List<string>();

		/// <summary>
		/// TextSearch indexes this map directly with the lowercased gender, so its keys must cover
		/// every gender value the data holds.
		/// </summary>
		Dictionary<string, string> GenderSearchMapping = new Dictionary<string, string>
		{
			{ "female", "jenter damer" },
			{ "male", "gutter herrer" },
			{ "mix", "mix" },
		};

		/// <summary>
		/// Lower numbers rank first. Null or unknown categories get 99 and sort last.
		/// </summary>
		private int CategorySortOrder(string category)
		{
			return category?.ToLowerInvariant() switch
			{
				"nm" => 1,
				"nmjr" => 2,
				"um" => 3,
				"amo" => 4,
				"lamo" => 5,
				_ => 99,
			};
		}

		List<string> medals = new List<string>();

		/// <summary>
		/// The three medal names that BestPerformanceTopSwimmers treats as podium results.
		/// </summary>
		List<string> medalAwards = new List<string>() { "gold", "silver", "bronze" };

		/// <summary>
		/// Lower is better, so gold (1) sorts before silver (2) and bronze (3). Names not listed,
		/// including "all strokes", get 99.
		/// </summary>
		private int AwardSortOrder(string award)
		{
			return award?.ToLowerInvariant() switch
			{
				"gold" => 1,
				"silver" => 2,
				"bronze" => 3,
				"top" => 4,
				"gold award" => 5,
				"silver award" => 6,
				"bronze award" => 7,
				"all finals" => 9,
				"finalist" => 10,
				"participant" => 11,
				_ => 99,
			};
		}

		/// <summary>
		/// Runs only while no category is chosen, so a user's selection survives reloads.
		/// Categories are added in the fixed order nm, nmjr, um, amo, lamo while the running count
		/// stays below 20. Example: nm=12, nmjr=5, um=10 adds nm (12), nmjr (17), then um (27), and
		/// stops before amo. A swimmer in two categories counts in both. If every count is zero,
		/// the list stays empty and the category filter lets everyone through.
		/// </summary>
		private void SetInitialCategory()
		{
			if (categories.Any())
			{
				return;
			}
			var nm = topSwimmers.Where(x => x.AwardCategory.Any(c => c.AwardCategory.ToLowerInvariant() == "nm")).Count();
			var jr = topSwimmers.Where(x => x.AwardCategory.Any(c => c.AwardCategory.ToLowerInvariant() == "nmjr")).Count();
			var um = topSwimmers.Where(x => x.AwardCategory.Any(c => c.AwardCategory.ToLowerInvariant() == "um")).Count();
			var amo = topSwimmers.Where(x => x.AwardCategory.Any(c => c.AwardCategory.ToLowerInvariant() == "amo")).Count();
			var lamo = topSwimmers.Where(x => x.AwardCategory.Any(c => c.AwardCategory.ToLowerInvariant() == "lamo")).Count();

			var count = 0;
			var reset = new List<string>();
			if (nm > 0)
			{
				count += nm;
				reset.Add("nm");
			}
			if (count < 20 && jr > 0)
			{
				count += jr;
				reset.Add("nmjr");
			}
			if (count < 20 && um > 0)
			{
				count += um;
				reset.Add("um");
			}
			if (count < 20 && amo > 0)
			{
				count += amo;
				reset.Add("amo");
			}
			if (count < 20 && lamo > 0)
			{
				count += lamo;
				reset.Add("lamo");
			}
			categories = reset;
		}

		List<string> strokes = new List<string>();

		/// <summary>
		/// Every space-separated token must occur somewhere in the name, gender words, birth year
		/// and club names, ignoring case. An empty search matches everyone. Repeated, leading and
		/// trailing spaces give no tokens.
		/// </summary>
		private bool TextSearch(SwimmerAwardsModel swimmer)
		{
			var searchTokens = searchText.ToUpperInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);

			if (searchTokens?.Length > 0 && !string.IsNullOrEmpty(searchTokens[0]))
			{
				// Club names come from every race of every award, so a swimmer matches on any club
				// they swam for.
				var clubs = swimmer.AwardCategory.SelectMany(x => x.Award).SelectMany(x => x.AwardRaces).Select(x => x.SwimClubName).Distinct().ToArray();
				// Tokens are matched as substrings of one combined string. Example: "ola 20"
				// matches a swimmer named Ola born in 2005.
				return searchTokens.All($"{swimmer.SwimmerFirstName} {swimmer.SwimmerLastName} {GenderSearchMapping[swimmer.SwimmerGender.ToLowerInvariant()]} {swimmer.SwimmerBirthYear} {string.Join(" ", clubs)}".ToUpperInvariant().Contains);
			}

			return true;
		}

		/// <summary>
		/// Ignores the search and filter state. It keeps swimmers with at least one gold, silver or
		/// bronze. For each, only one category is kept, the best by CategorySortOrder. Within it,
		/// only the single best medal by AwardSortOrder is kept, with the year of that medal's
		/// first race.
		/// </summary>
		public IEnumerable<SwimmerAwardsModel> BestPerformanceTopSwimmers => topSwimmers.Where(x => x.AwardCategory.SelectMany(y => y.Award).Select(y => y.Award.ToLowerInvariant()).Where(y => medalAwards.Contains(y)).Any())
			.Select(x => new SwimmerAwardsModel
			{
				AwardCategory = x.AwardCategory
					.Where(y => y.Award.Select(x => x.Award.ToLowerInvariant()).Where(x => medalAwards.Contains(x)).Any())
					.Select(y => new SwimmerAwardCategoryModel
					{
						AwardCategory = y.AwardCategory,
						Years = y.Award.Where(o => medalAwards.Contains(o.Award.ToLowerInvariant()))
								  .OrderBy(o => AwardSortOrder(o.Award))
								  .SelectMany(x => x.AwardRaces)
								  .Select(x => x.AwardYear)
								  .Take(1)
								  .ToList(),
						Award = y.Award.Where(o => medalAwards.Contains(o.Award.ToLowerInvariant()))
								  .OrderBy(o => AwardSortOrder(o.Award))
								  .Take(1)
								  .ToList()
					})
					.OrderBy(o => CategorySortOrder(o.AwardCategory))
					.Take(1)
					.ToList(),
				Id = x.Id,
				SwimmerBirthYear = x.SwimmerBirthYear,
				SwimmerFirstName = x.SwimmerFirstName,
				SwimmerGender = x.SwimmerGender,
				SwimmerHandicapClass = x.SwimmerHandicapClass,
				SwimmerId = x.SwimmerId,
				SwimmerLastName = x.SwimmerLastName,
			});

		/// <summary>
		/// Filters in three passes over fresh copies. The first pass keeps swimmers matching the
		/// search and any selected category, with all their data. The medal pass drops swimmers
		/// with no selected medal and trims categories, awards and years to the selected medals.
		/// The stroke pass does the same for races and lists them newest first. An empty filter
		/// list lets everything through at its stage.
		/// </summary>
		public IEnumerable<SwimmerAwardsModel> TopSwimmers => topSwimmers
			.Where(x => TextSearch(x) &&
				(!categories.Any() || x.AwardCategory.Select(y => y.AwardCategory.ToLowerInvariant()).Where(y => categories.Contains(y)).Any()))
			.Select(x => new SwimmerAwardsModel
			{
				AwardCategory = x.AwardCategory
					.ToList(),
				Id = x.Id,
				SwimmerBirthYear = x.SwimmerBirthYear,
				SwimmerFirstName = x.SwimmerFirstName,
				SwimmerGender = x.SwimmerGender,
				SwimmerHandicapClass = x.SwimmerHandicapClass,
				SwimmerId = x.SwimmerId,
				SwimmerLastName = x.SwimmerLastName,
			})
			.Where(x => !medals.Any() || x.AwardCategory.SelectMany(z => z.Award).Select(y => y.Award.ToLowerInvariant()).Where(y => medals.Contains(y)).Any())
			.Select(x => new SwimmerAwardsModel
			{
				AwardCategory = x.AwardCategory
					.Where(z => !medals.Any() || z.Award.Select(x => x.Award.ToLowerInvariant()).Where(x => medals.Contains(x)).Any())
					.Select(z => new SwimmerAwardCategoryModel
					{
						AwardCategory = z.AwardCategory,
						Years = z.Award.Where(y => !medals.Any() || medals.Contains(y.Award.ToLowerInvariant()))
								  .SelectMany(y => y.AwardRaces)
								  .Select(y => y.AwardYear)
								  .Distinct()
								  .ToList(),
						Award = z.Award.Where(y => !medals.Any() || medals.Contains(y.Award.ToLowerInvariant()))
								  .ToList()
					}).ToList(),
				Id = x.Id,
				SwimmerBirthYear = x.SwimmerBirthYear,
				SwimmerFirstName = x.SwimmerFirstName,
				SwimmerGender = x.SwimmerGender,
				SwimmerHandicapClass = x.SwimmerHandicapClass,
				SwimmerId = x.SwimmerId,
				SwimmerLastName = x.SwimmerLastName,
			})
			.Where(x => !strokes.Any() || x.AwardCategory.SelectMany(z => z.Award).SelectMany(z => z.AwardRaces).Select(y => y.RaceStroke.ToLowerInvariant()).Where(y => strokes.Contains(y)).Any())
			.Select(x => new SwimmerAwardsModel
			{
				AwardCategory = x.AwardCategory
					.Where(z => !strokes.Any() || z.Award.SelectMany(v => v.AwardRaces).Select(y => y.RaceStroke.ToLowerInvariant()).Where(y => strokes.Contains(y)).Any())
					.Select(z => new SwimmerAwardCategoryModel
					{
						AwardCategory = z.AwardCategory,
						Years = z.Award.Where(y => !strokes.Any() || y.AwardRaces.Select(c => c.RaceStroke.ToLowerInvariant()).Where(o => strokes.Contains(o)).Any()).SelectMany(y => y.AwardRaces).Where(y => !strokes.Any() || strokes.Contains(y.RaceStroke.ToLowerInvariant())).Select(y => y.AwardYear).Distinct().ToList(),
						Award = z.Award.Where(y => !strokes.Any() || y.AwardRaces.Select(c => c.RaceStroke.ToLowerInvariant()).Where(o => strokes.Contains(o)).Any())
								  .Select(y => new SwimmerAwardYearModel
								  {
									  Award = y.Award,
									  Years = y.AwardRaces.Where(c => !strokes.Any() || strokes.Contains(c.RaceStroke.ToLowerInvariant())).Select(s => s.AwardYear).Distinct().ToList(),
									  AwardRaces = y.AwardRaces.OrderByDescending(o => o.AwardYear).Where(v => !strokes.Any() || strokes.Contains(v.RaceStroke.ToLowerInvariant())).ToList()
								  })
								  .ToList()
					})
					.ToList(),
				Id = x.Id,
				SwimmerBirthYear = x.SwimmerBirthYear,
				SwimmerFirstName = x.SwimmerFirstName,
				SwimmerGender = x.SwimmerGender,
				SwimmerHandicapClass = x.SwimmerHandicapClass,
				SwimmerId = x.SwimmerId,
				SwimmerLastName = x.SwimmerLastName,
			});

		/// <summary>
		/// Raised only for error types not matched in LoadDataAsync.
		/// </summary>
		public event System.Action<Exception> NetworkException;

		/// <summary>
		/// Raised before a fetch starts.
		/// </summary>
		public event System.Action ViewModelLoadData;
		public event System.Action ViewModelDataLoaded;

		/// <summary>
		/// Cache key and time. A request for the same id within five minutes of LastLoaded serves
		/// the cached data.
		/// </summary>
		string CurrentId = string.Empty;
		DateTime LastLoaded = DateTime.MinValue;

		public AwardsMeetSwimmersViewModel(IAwardsMeetSwimmersService awardsMeetSwimmersService, ILogger<AwardsMeetSwimmersService> logger)
		{
			AwardsMeetSwimmersService = awardsMeetSwimmersService;
			Logger = logger;
		}

		/// <summary>
		/// Returns at once; results arrive later through the subscription.
		/// </summary>
		public void LoadDataAsync(string id)
		{
			if (DateTime.UtcNow - LastLoaded < TimeSpan.FromMinutes(5) && CurrentId == id)
			{
				ViewModelDataLoaded?.Invoke();
				return;
			}
			// Stamped before the request, so repeat calls for the same id during a fetch do not
			// start another.
			LastLoaded = DateTime.UtcNow;
			// On a switch from one meet to another, the old list and category choice are cleared
			// and the view is told, so stale rows vanish. The first load, with an empty CurrentId,
			// skips this. Medals, strokes and search text are kept.
			if (CurrentId != id && !string.IsNullOrEmpty(CurrentId))
			{
				topSwimmers = new HashSet<SwimmerAwardsModel>();
				categories.Clear();
				ViewModelDataLoaded?.Invoke();
			}
			CurrentId = id;
			ViewModelLoadData?.Invoke();
			AwardsMeetSwimmersService.GetAwardsMeetSwimmersObservable(id, CancellationToken.None).Subscribe(result =>
			{
				// A late reply for a meet no longer chosen is dropped.
				if (CurrentId != id)
					return;
				topSwimmers = result;
				// Runs after the assignment so the category counts use the new data.
				SetInitialCategory();
				ViewModelDataLoaded?.Invoke();
			}, ex =>
			{
				// Matches on the exact type name, so a subclass with another name falls to the
				// default branch. Every branch resets LastLoaded, so the next call fetches again
				// instead of serving the cache.
				switch (ex.GetType().Name)
				{
					case nameof(Polly.Timeout.TimeoutRejectedException):
					case nameof(System.Net.Http.HttpRequestException):
					case nameof(System.IO.IOException):
					case nameof(System.Net.Sockets.SocketException):
					case nameof(System.Net.WebException):
					case nameof(Newtonsoft.Json.JsonException):
						Logger.LogWarning(ex.Message, ex);
						LastLoaded = DateTime.MinValue;
						break;
					case nameof(TaskCanceledException):
					case nameof(OperationCanceledException):
						Logger.LogInformation(ex.Message, ex);
						LastLoaded = DateTime.MinValue;
						break;
					default:
						Logger.LogCritical(ex, nameof(AwardsMeetSwimmersService.GetAwardsMeetSwimmersObservable));
						NetworkException?.Invoke(ex);
						LastLoaded = DateTime.MinValue;
						break;
				}
			});
		}
	}
}
