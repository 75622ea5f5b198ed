/*
 * Keeps the user's timesheets as one list in the Akavache local-machine cache under a single key,
 * and reads, submits and cancels them through a remote timesheet API. Reads go through
 * GetAllTimesheets, which picks a local-only loader or a remote loader by a stored offline-mode
 * preference, network access and the _isTimesheetsChanged flag. Both loaders merge server entries
 * with cached Draft and Updated entries, then fill in names and objects by code from the project,
 * calendar, shift, overtime and supervisor services. Writes read the whole cached list, change it
 * in place and store it again under the same key. Submit, cancel and attachment calls turn API
 * error bodies into exceptions, and the validation methods reject worked-hour ranges that overlap
 * same-day entries or an overnight entry from the previous day.
 */
using Akavache;
using AutoMapper;
using MobileTimesheet.Commons.Extensions;
using MobileTimesheet.Models;
using MobileTimesheet.Models.Exceptions;
using MobileTimesheet.Models.Mappers;
using MobileTimesheet.Models.Requests;
using MobileTimesheet.Models.Responses;
using MobileTimesheet.Services.Calendar;
using MobileTimesheet.Services.Employee.Profile;
using MobileTimesheet.Services.Timesheet.Overtime;
using MobileTimesheet.Services.Timesheet.Project;
using MobileTimesheet.Services.Timesheet.Shift;
using MobileTimesheet.Services.Timesheet.Supervisor;
using Newtonsoft.Json;
using Syreto.Services.Interfaces;
using Refit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace MobileTimesheet.Services.Timesheet
{
    using MobileTimesheet.Models.Enums;
    using Splat;

    /// <summary>
    /// Implements ITimesheetService with the blob cache as its local store. One instance holds
    /// _isTimesheetsChanged across calls, so a submit or a month query changes how the next list
    /// read behaves.
    /// </summary>
    public class LocalTimesheetService : ITimesheetService
    {
        /// <summary>
        /// The whole timesheet list is stored as one IEnumerable under this key, so each add, edit,
        /// status change and delete reads the full list and writes it back. Attachments use keys
        /// supplied by the caller instead.
        /// </summary>
        private const string TimesheetKey = "MY_TIMESHEET_KEY";
        /// <summary>
        /// Preference read with a default of false. When true, GetAllTimesheets never calls the
        /// remote loader; this class reads the value but never writes it.
        /// </summary>
        private const string IsOfflineModeKey = "IS_OFFLINE_MODE";
        private readonly IProfileService _profileService;
        private readonly IApiService<ITimesheetApi> _apiService;
        private readonly IMapper _mapper;
        private readonly IProjectService _projectService;
        private readonly IShiftService _shiftService;
        private readonly ICalendarService _calendarService;
        private readonly IOvertimeService _overtimeService;
        private readonly ISupervisorService _supervisorService;

        /// <summary>
        /// Not taken from the constructor, so every instance, including one built with fake
        /// services, reads and writes the shared local-machine store.
        /// </summary>
        private readonly IBlobCache _blobCache = BlobCache.LocalMachine;

        /// <summary>
        /// Chooses the online read mode in GetAllTimesheets: true uses GetAndFetchLatest, which
        /// emits the cached list and then a server result, while false uses GetOrFetchObject, which
        /// goes to the server only when nothing is cached. It is set by GetMyTimesheetsInAMonth,
        /// RefreshTimesheets and successful submits, and cleared by most list getters, by
        /// successful loads and by API errors in submit and cancel.
        /// </summary>
        private bool _isTimesheetsChanged;

        /// <summary>
        /// Each dependency that is not passed in is resolved from Splat's Locator, so tests can
        /// hand in fakes while the app uses the parameterless form.
        /// </summary>
        public LocalTimesheetService(IProfileService profileService = null, IApiService<ITimesheetApi> apiService = null, IMapper mapper = null, IProjectService projectService = null, IShiftService shiftService = null, ICalendarService calendarService = null, IOvertimeService overtimeService = null, ISupervisorService supervisorService = null)
        {
            _profileService = profileService ?? Locator.Current.GetService<IProfileService>();
            _apiService = apiService ?? Locator.Current.GetService<IApiService<ITimesheetApi>>();
            _mapper = mapper ?? Locator.Current.GetService<IMapper>();
            _projectService = projectService ?? Locator.Current.GetService<IProjectService>();
            _shiftService = shiftService ?? Locator.Current.GetService<IShiftService>();
            _calendarService = calendarService ?? Locator.Current.GetService<ICalendarService>();
            _overtimeService = overtimeService ?? Locator.Current.GetService<IOvertimeService>();
            _supervisorService = supervisorService ?? Locator.Current.GetService<ISupervisorService>();
        }

        /// <summary>
        /// Reads the cached list, treats a missing key as an empty list, gives the incoming object
        /// a fresh Guid and a midnight UTC date, and stores the list ordered by date. The ordering
        /// matters because GetNextTimesheet and GetPrevTimesheet step by list position: cached
        /// entries on the 3rd and 5th plus a new one on the 4th are stored as 3rd, 4th, 5th. The
        /// caller's object is itself modified.
        /// </summary>
        public IObservable<Unit> AddTimesheet(MobileTimesheet.Models.Timesheet timesheet)
        {
            return _blobCache.GetObject<IEnumerable<MobileTimesheet.Models.Timesheet>>(TimesheetKey).Catch(
                  (KeyNotFoundException ke) =>
                  {
                      // A missing key becomes null, so the first timesheet starts a new list
                      // instead of ending the sequence with an error.
                      return Observable.Return<IEnumerable<MobileTimesheet.Models.Timesheet>>(null);
                  }).SelectMany(result =>
                  {
                      var listResult = result?.ToList() ?? new List<MobileTimesheet.Models.Timesheet>();

                      timesheet.Id = Guid.NewGuid();
                      // SpecifyKind relabels the value without converting it, so an entry entered
                      // at 14:30 local time becomes midnight of the same calendar day marked Utc,
                      // with no time-zone shift.
                      timesheet.TimesheetDate = DateTime.SpecifyKind(timesheet.TimesheetDate.Date, DateTimeKind.Utc);
                      listResult.Add(timesheet);
                      var orderListResult = listResult.OrderBy(x => x.TimesheetDate);

                      return _blobCache.InsertObject(TimesheetKey, orderListResult.AsEnumerable());
                  });
        }

        /// <summary>
        /// Copies the listed fields onto the cached entry that has the same Id and writes the list
        /// back. Fields not copied here, such as Status, DetailPk, CancelRemark and
        /// IsAlreadyRequestToCancel, keep their cached values. There is no Catch on the read, so a
        /// missing key reaches the subscriber as KeyNotFoundException.
        /// </summary>
        public IObservable<Unit> EditTimesheet(MobileTimesheet.Models.Timesheet timesheet)
        {
            return _blobCache.GetObject<IEnumerable<MobileTimesheet.Models.Timesheet>>(TimesheetKey).SelectMany(result =>
            {
                var findTimesheet = result.FirstOrDefault(x => x.Id == timesheet.Id);
                findTimesheet.ActualOvertimeHoursFrom = timesheet.ActualOvertimeHoursFrom;
                findTimesheet.ActualOvertimeHoursTo = timesheet.ActualOvertimeHoursTo;
                findTimesheet.Activity = timesheet.Activity;
                findTimesheet.IsAddOneDay = timesheet.IsAddOneDay;
                findTimesheet.IsOvertime = timesheet.IsOvertime;
                findTimesheet.Location = timesheet.Location;
                findTimesheet.OvertimeDescription = timesheet.OvertimeDescription;
                findTimesheet.OvertimeTypeCode = timesheet.OvertimeTypeCode;
                findTimesheet.ProjectCode = timesheet.ProjectCode;
                findTimesheet.ProjectName = timesheet.ProjectName;
                findTimesheet.Shift = timesheet.Shift;
                findTimesheet.App1PostID = timesheet.App1PostID;
                findTimesheet.App2PostID = timesheet.App2PostID;
                // The date is normalised the same way as in AddTimesheet, so comparisons on
                // TimesheetDate.Date in the getters and the validation keep matching.
                findTimesheet.TimesheetDate = DateTime.SpecifyKind(timesheet.TimesheetDate.Date, DateTimeKind.Utc);
                findTimesheet.TotalActualOvertimeHours = timesheet.TotalActualOvertimeHours;
                findTimesheet.TrainingOrMeetingDescription = timesheet.TrainingOrMeetingDescription;
                findTimesheet.WorkedHoursFrom = timesheet.WorkedHoursFrom;
                findTimesheet.WorkedHoursTo = timesheet.WorkedHoursTo;
                findTimesheet.IsWorkedHoursNextDay = timesheet.IsWorkedHoursNextDay;
                findTimesheet.Overtimes = timesheet.Overtimes;
                findTimesheet.IsVerified = timesheet.IsVerified;

                // result is the deserialised list whose element was changed in place, so inserting
                // it back persists the edit.
                return _blobCache.InsertObject(TimesheetKey, result);
            });
        }

        /// <summary>
        /// Moves every Draft entry to Submitted in the cache. It reads through GetAllTimesheets, so
        /// when online the list it rewrites may be one just loaded from the server.
        /// </summary>
        public IObservable<Unit> ConfirmAllTimesheets()
        {
            return GetAllTimesheets().SelectMany(allTimesheets =>
            {
                // Where is deferred, but it yields the same objects that allTimesheets holds, so
                // setting Status on them changes the list that is stored below.
                var submittedTimesheets = allTimesheets?.Where(x => x.Status == TimesheetStatus.Draft);
                if (submittedTimesheets == null || !submittedTimesheets.Any())
                {
                    // With no Draft entries, or no list at all, the cache is not rewritten.
                    return Observable.Return(Unit.Default);
                }

                // ToList forces the query once before the statuses are changed, so the Draft
                // filter is not re-evaluated while entries are turning Submitted.
                submittedTimesheets.ToList().ForEach(x => x.Status = TimesheetStatus.Submitted);

                return _blobCache.InsertObject(TimesheetKey, allTimesheets);
            });
        }

        /// <summary>
        /// Filters by one exact status and yields null when no list is available, unlike the
        /// grouped getters below, which yield an empty list.
        /// </summary>
        public IObservable<IEnumerable<MobileTimesheet.Models.Timesheet>> GetMyTimesheets(TimesheetStatus timesheetStatus)
        {
            return GetAllTimesheets().Select(x => x?.Where(w => w.Status == timesheetStatus).ToList());
        }

        /// <summary>
        /// Compares TimesheetDate.Date with currentDate as given, so a currentDate that carries a
        /// time of day (say 10:00) matches no stored entry, since those are kept at midnight.
        /// Clearing the flag first makes an online read return the cached list when there is one.
        /// </summary>
        public IObservable<IEnumerable<MobileTimesheet.Models.Timesheet>> GetMyTimesheets(DateTime currentDate)
        {
            _isTimesheetsChanged = false;
            return GetAllTimesheets().Select(x => x?.Where(v => v.TimesheetDate.Date == currentDate).ToList());
        }

        /// <summary>
        /// Treats Draft, Accepted and Updated as the editable group and yields an empty list
        /// instead of null when nothing is available.
        /// </summary>
        public IObservable<IEnumerable<MobileTimesheet.Models.Timesheet>> GetMyDraftTimesheets()
        {
            _isTimesheetsChanged = false;

            return GetAllTimesheets().Select(x => x?.Where(w => w.Status == TimesheetStatus.Draft || w.Status == TimesheetStatus.Accepted || w.Status == TimesheetStatus.Updated).ToList() ?? new List<MobileTimesheet.Models.Timesheet>());
        }

        /// <summary>
        /// Groups Submitted, Processed, Rejected, Failed and Updating; an empty list replaces null.
        /// </summary>
        public IObservable<IEnumerable<MobileTimesheet.Models.Timesheet>> GetMySubmittedTimesheets()
        {
            _isTimesheetsChanged = false;

            return GetAllTimesheets().Select(x => x?.Where(w => w.Status == TimesheetStatus.Submitted || w.Status == TimesheetStatus.Processed || w.Status == TimesheetStatus.Rejected || w.Status == TimesheetStatus.Failed || w.Status == TimesheetStatus.Updating).ToList() ?? new List<MobileTimesheet.Models.Timesheet>());
        }

        /// <summary>
        /// Only Approved entries; an empty list replaces null.
        /// </summary>
        public IObservable<IEnumerable<MobileTimesheet.Models.Timesheet>> GetMyApprovedTimesheets()
        {
            _isTimesheetsChanged = false;
            return GetAllTimesheets().Select(x => x?.Where(w => w.Status == TimesheetStatus.Approved).ToList() ?? new List<MobileTimesheet.Models.Timesheet>());
        }

        /// <summary>
        /// Only Cancelled entries; an empty list replaces null.
        /// </summary>
        public IObservable<IEnumerable<MobileTimesheet.Models.Timesheet>> GetMyCancelledTimesheets()
        {
            _isTimesheetsChanged = false;
            return GetAllTimesheets().Select(x => x?.Where(w => w.Status == TimesheetStatus.Cancelled).ToList() ?? new List<MobileTimesheet.Models.Timesheet>());
        }

        /// <summary>
        /// Builds the list without calling the timesheet API: an empty response list is zipped with
        /// cached Draft and Updated entries and the five lookup lists, then merged and bound
        /// exactly as in GetTimesheetsRemote. With no server entries, Updated entries find no
        /// DetailPk to replace, so the result holds only the cached Draft entries, rebound and
        /// given new Ids. Any error becomes a null result.
        /// </summary>
        private IObservable<IEnumerable<MobileTimesheet.Models.Timesheet>> GetOfflineTimesheets()
        {
            var projectTask = _projectService.GetAllProjects();
            var locationTask = _calendarService.GetLocations();

            var shiftTask = _shiftService.GetAllShifts();
            var overtimeTask = _overtimeService.GetAllOvertimes();
            var supervisorTask = _supervisorService.GetSupervisors();

            // Zip waits for one value from each of the five lookups and emits them together as a
            // named tuple; if any lookup completes without a value, nothing is emitted and the
            // outer zip produces no list.
            var zip = Observable.Zip(projectTask, locationTask, shiftTask, overtimeTask, supervisorTask,
                (projects, locations, shifts, overtimes, supervisors) =>
                {
                    return (projects, locations, shifts, overtimes, supervisors);
                });

            // Zipping an empty response list with the cached entries and the lookups lets the
            // merge below run on local data only.
            return Observable.Return(new List<TimesheetResponse>()).Zip(_blobCache.GetObject<IEnumerable<MobileTimesheet.Models.Timesheet>>(TimesheetKey).Catch((KeyNotFoundException ke) => Observable.Return<IEnumerable<MobileTimesheet.Models.Timesheet>>(null)).Select(x =>
            {
                // Only Draft and Updated entries are taken from the cache; entries with other
                // statuses are expected from the server list.
                return x?.Where(v => v.Status == TimesheetStatus.Draft || v.Status == TimesheetStatus.Updated);
            }), zip, (timesheetsResponse, localTimesheets, services) =>
            {
                // Activities are flattened across all projects so an activity can be bound by its
                // Code alone; Distinct uses the activity type's own equality, and FirstOrDefault
                // below takes the first entry with a matching Code.
                var distinctActivities = services.projects.SelectMany(x => x.Activities).Distinct().ToList();
                var mapTimesheetsResponse = _mapper.Map<IEnumerable<MobileTimesheet.Models.Timesheet>>(timesheetsResponse);
                // Server entries with status AutoConfirm are dropped before local entries are
                // added.
                var mapTimesheetsResponseWithConfirm = mapTimesheetsResponse.Where(x => x.Status != TimesheetStatus.AutoConfirm).ToList();
                if (localTimesheets != null && localTimesheets.Any())
                {
                    // Draft entries are appended; each Updated entry then replaces the server
                    // entry with the same DetailPk, and one with no match is dropped. For example,
                    // server entries with DetailPk 7 and 9 and a cached Updated entry with
                    // DetailPk 9 leave the cached copy at the position of 9.
                    var inProgressTimesheets = localTimesheets.Where(x => x.Status == TimesheetStatus.Draft);
                    mapTimesheetsResponseWithConfirm.AddRange(inProgressTimesheets);

                    foreach (var localTimesheet in localTimesheets.Where(x => x.Status == TimesheetStatus.Updated))
                    {
                        var index = mapTimesheetsResponseWithConfirm.FindIndex(x => x.DetailPk == localTimesheet.DetailPk);
                        if (index >= 0)
                        {
                            mapTimesheetsResponseWithConfirm[index] = localTimesheet;
                        }
                    }
                }

                // Sorting by date before caching keeps the position order that next/previous
                // navigation relies on.
                mapTimesheetsResponseWithConfirm = mapTimesheetsResponseWithConfirm.OrderBy(x => x.TimesheetDate).ToList();

                // BIND PROPERTIES WHICH WAS LOCALLY RETRIEVED
                foreach (var timesheet in mapTimesheetsResponseWithConfirm)
                {
                    // Each load gives every entry a new Guid, so once this list is cached, Ids
                    // from an earlier load no longer match any entry.
                    timesheet.Id = Guid.NewGuid();

                    // BIND ACTIVITY
                    if (!string.IsNullOrWhiteSpace(timesheet.Activity?.Code))
                    {
                        // An Activity Code not found among the project activities sets Activity to
                        // null.
                        var activity = distinctActivities.FirstOrDefault(x => x.Code == timesheet.Activity.Code);
                        timesheet.Activity = activity;
                    }

                    // BIND PROJECT
                    if (!string.IsNullOrWhiteSpace(timesheet.ProjectCode))
                    {
                        // An unknown project code leaves ProjectName null.
                        var project = services.projects.FirstOrDefault(x => x.Code == timesheet.ProjectCode);
                        timesheet.ProjectName = project?.Description;
                    }

                    // BIND SHIFT
                    if (!string.IsNullOrWhiteSpace(timesheet.Shift?.Code))
                    {
                        // An unknown shift code replaces Shift with null.
                        var shift = services.shifts.FirstOrDefault(x => x.Code == timesheet.Shift.Code);
                        timesheet.Shift = shift;
                    }

                    // BIND LOCATION
                    if (!string.IsNullOrWhiteSpace(timesheet.Location?.Code))
                    {
                        // An unknown location code replaces Location with null.
                        var location = services.locations.FirstOrDefault(x => x.Code == timesheet.Location.Code);
                        timesheet.Location = location;
                    }

                    // BIND OVERTIME
                    if (!string.IsNullOrWhiteSpace(timesheet.OvertimeTypeCode))
                    {
                        // An unknown overtime code leaves OvertimeTypeName null.
                        var overtime = services.overtimes.FirstOrDefault(x => x.Code == timesheet.OvertimeTypeCode);
                        timesheet.OvertimeTypeName = overtime?.Description;
                    }

                    // BIND SUPERVISOR
                    if (!string.IsNullOrWhiteSpace(timesheet.App1PostID))
                    {
                        // First approvers are matched with AppType 1 and second approvers with
                        // AppType 2, and the approver's name is taken. An unmatched ID gets no name.
                        var supervisor = services.supervisors.FirstOrDefault(x => x.AppPostID == timesheet.App1PostID && x.AppType == 1);
                        if (supervisor != null)
                        {
                            timesheet.App1Name = supervisor.Name;
                        }
                    }

                    // BIND SUPERVISOR
                    if (!string.IsNullOrWhiteSpace(timesheet.App2PostID))
                    {
                        var supervisor = services.supervisors.FirstOrDefault(x => x.AppPostID == timesheet.App2PostID && x.AppType == 2);
                        if (supervisor != null)
                        {
                            timesheet.App2Name = supervisor.Name;
                        }
                    }
                }

                // The bound list becomes the value that GetOrFetchObject stores under
                // TimesheetKey.
                return mapTimesheetsResponseWithConfirm;
            }).Do(x =>
            {
                // Clears the flag only when a list was produced, so the next online read returns
                // the cached list.
                _isTimesheetsChanged = false;
            }).Catch((Exception ex) =>
            {
                // Any failure, including a lookup service error, yields null instead of an error,
                // so callers must handle a null list.
                return Observable.Return<IEnumerable<MobileTimesheet.Models.Timesheet>>(null);
            });
        }

        /// <summary>
        /// Gets the profile, requests that employee's server timesheets from FirstDayOfMonth
        /// applied to one year before now up to now, then zips the response with cached Draft and
        /// Updated entries and the lookup lists. The merge and binding steps match
        /// GetOfflineTimesheets. Errors are not caught here, so an API or lookup failure reaches
        /// the caller of GetAllTimesheets.
        /// </summary>
        private IObservable<IEnumerable<MobileTimesheet.Models.Timesheet>> GetTimesheetsRemote()
        {
            var projectTask = _projectService.GetAllProjects();
            var locationTask = _calendarService.GetLocations();

            var shiftTask = _shiftService.GetAllShifts();
            var overtimeTask = _overtimeService.GetAllOvertimes();
            var supervisorTask = _supervisorService.GetSupervisors();

            var zip = Observable.Zip(projectTask, locationTask, shiftTask, overtimeTask, supervisorTask,
                (projects, locations, shifts, overtimes, supervisors) =>
                {
                    return (projects, locations, shifts, overtimes, supervisors);
                });

            // Each profile value emitted starts one request, and Zip pairs the first response with
            // the first cached read and the first lookup tuple.
            return _profileService.GetProfile().SelectMany(user =>
              {
                  return _apiService.UserInitiated.GetTimesheets(new GetTimesheetRequest
                  {
                      EmployeeNumber = user.EmployeeNumber,
                      TimesheetDateFrom = DateTimeOffset.Now.AddYears(-1).FirstDayOfMonth(),
                      TimesheetDateTo = DateTimeOffset.Now
                  });
              }).Zip(_blobCache.GetObject<IEnumerable<MobileTimesheet.Models.Timesheet>>(TimesheetKey).Catch((KeyNotFoundException ke) => Observable.Return<IEnumerable<MobileTimesheet.Models.Timesheet>>(null)).Select(x =>
              {
                  // Same Draft and Updated filter as the offline loader; other statuses come from
                  // the server response.
                  return x?.Where(v => v.Status == TimesheetStatus.Draft || v.Status == TimesheetStatus.Updated);
              }), zip, (timesheetsResponse, localTimesheets, services) =>
              {
                  // Flattened activities across projects, as in the offline loader.
                  var distinctActivities = services.projects.SelectMany(x => x.Activities).Distinct().ToList();
                  var mapTimesheetsResponse = _mapper.Map<IEnumerable<MobileTimesheet.Models.Timesheet>>(timesheetsResponse);
                  // AutoConfirm entries from the server are left out.
                  var mapTimesheetsResponseWithConfirm = mapTimesheetsResponse.Where(x => x.Status != TimesheetStatus.AutoConfirm).ToList();
                  if (localTimesheets != null && localTimesheets.Any())
                  {
                      // Local Draft entries are added as new rows; Updated entries overwrite the
                      // server row with the same DetailPk and are dropped when none matches.
                      var inProgressTimesheets = localTimesheets.Where(x => x.Status == TimesheetStatus.Draft);
                      mapTimesheetsResponseWithConfirm.AddRange(inProgressTimesheets);

                      foreach (var localTimesheet in localTimesheets.Where(x => x.Status == TimesheetStatus.Updated))
                      {
                          var index = mapTimesheetsResponseWithConfirm.FindIndex(x => x.DetailPk == localTimesheet.DetailPk);
                          if (index >= 0)
                          {
                              mapTimesheetsResponseWithConfirm[index] = localTimesheet;
                          }
                      }
                  }

                  // Date order is kept so cached position order matches date order.
                  mapTimesheetsResponseWithConfirm = mapTimesheetsResponseWithConfirm.OrderBy(x => x.TimesheetDate).ToList();

                  // BIND PROPERTIES WHICH WAS LOCALLY RETRIEVED
                  foreach (var timesheet in mapTimesheetsResponseWithConfirm)
                  {
                      // Fresh Ids on every remote load, so earlier Ids stop matching once the list
                      // is cached.
                      timesheet.Id = Guid.NewGuid();

                      // BIND ACTIVITY
                      if (!string.IsNullOrWhiteSpace(timesheet.Activity?.Code))
                      {
                          // An unmatched activity code sets Activity to null.
                          var activity = distinctActivities.FirstOrDefault(x => x.Code == timesheet.Activity.Code);
                          timesheet.Activity = activity;
                      }

                      // BIND PROJECT
                      if (!string.IsNullOrWhiteSpace(timesheet.ProjectCode))
                      {
                          var project = services.projects.FirstOrDefault(x => x.Code == timesheet.ProjectCode);
                          // An unmatched project code leaves ProjectName null.
                          timesheet.ProjectName = project?.Description;
                      }

                      // BIND SHIFT
                      if (!string.IsNullOrWhiteSpace(timesheet.Shift?.Code))
                      {
                          var shift = services.shifts.FirstOrDefault(x => x.Code == timesheet.Shift.Code);
                          // An unmatched shift code replaces Shift with null.
                          timesheet.Shift = shift;
                      }

                      // BIND LOCATION
                      if (!string.IsNullOrWhiteSpace(timesheet.Location?.Code))
                      {
                          var location = services.locations.FirstOrDefault(x => x.Code == timesheet.Location.Code);
                          // An unmatched location code replaces Location with null.
                          timesheet.Location = location;
                      }

                      // BIND OVERTIME
                      if (!string.IsNullOrWhiteSpace(timesheet.OvertimeTypeCode))
                      {
                          var overtime = services.overtimes.FirstOrDefault(x => x.Code == timesheet.OvertimeTypeCode);
                          // An unmatched overtime code leaves OvertimeTypeName null.
                          timesheet.OvertimeTypeName = overtime?.Description;
                      }

                      // BIND SUPERVISOR
                      if (!string.IsNullOrWhiteSpace(timesheet.App1PostID))
                      {
                          // Only supervisors with AppType 1 can name the first approver.
                          var supervisor = services.supervisors.FirstOrDefault(x => x.AppPostID == timesheet.App1PostID && x.AppType == 1);
                          if (supervisor != null)
                          {
                              timesheet.App1Name = supervisor.Name;
                          }
                      }

                      // BIND SUPERVISOR
                      if (!string.IsNullOrWhiteSpace(timesheet.App2PostID))
                      {
                          // Only supervisors with AppType 2 can name the second approver.
                          var supervisor = services.supervisors.FirstOrDefault(x => x.AppPostID == timesheet.App2PostID && x.AppType == 2);
                          if (supervisor != null)
                          {
                              timesheet.App2Name = supervisor.Name;
                          }
                      }
                  }

                  return mapTimesheetsResponseWithConfirm;
              }).Do(x =>
              {
                  // Clears the flag so that later reads use GetOrFetchObject and do not force a
                  // refresh. A failure reaches the caller, so the cached list is not replaced.
                  _isTimesheetsChanged = false;
              });
        }

        /// <summary>
        /// Setting the flag first makes an online read use GetAndFetchLatest, which can emit twice:
        /// the cached list and then the server list, each filtered here. Entries match on calendar
        /// year and month, so a currentDate anywhere in March keeps every March entry of that year.
        /// </summary>
        public IObservable<IEnumerable<MobileTimesheet.Models.Timesheet>> GetMyTimesheetsInAMonth(DateTime currentDate)
        {
            _isTimesheetsChanged = true;

            if (Preferences.Get(IsOfflineModeKey, false))
            {
                // With offline mode on, GetAllTimesheets serves the cache or the local-only
                // loader, and the same month filter applies.
                return GetAllTimesheets().Select(x => x?.Where(w => w.TimesheetDate.Year == currentDate.Year && w.TimesheetDate.Month == currentDate.Month).ToList());
            }

            return GetAllTimesheets().Select(x => x?.Where(w => w.TimesheetDate.Year == currentDate.Year && w.TimesheetDate.Month == currentDate.Month).ToList());
        }

        /// <summary>
        /// Chooses the source of the full list. With the offline preference set or no internet
        /// access, GetOrFetchObject returns the cached list or, if none is stored, builds and
        /// stores one with GetOfflineTimesheets. Online with the flag set, GetAndFetchLatest emits
        /// the cached list and then the server result, which it stores. Online with the flag clear,
        /// GetOrFetchObject calls the server only when nothing is cached.
        /// </summary>
        public IObservable<IEnumerable<MobileTimesheet.Models.Timesheet>> GetAllTimesheets()
        {
            IObservable<IEnumerable<MobileTimesheet.Models.Timesheet>> observable;

            if (Preferences.Get(IsOfflineModeKey, false))
            {
                // The offline-mode preference wins over network state and over the flag.
                observable = _blobCache.GetOrFetchObject(TimesheetKey, () =>
                {
                    return GetOfflineTimesheets();
                });
            }
            else if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // Without full internet access the local-only loader is used even when offline
                // mode is off.
                observable = _blobCache.GetOrFetchObject(TimesheetKey, () =>
                {
                    return GetOfflineTimesheets();
                });
            }
            else
            {
                if (_isTimesheetsChanged)
                {
                    var offline = GetOfflineTimesheets();
                    var remote = GetTimesheetsRemote();

                    var merge = remote.Merge(offline);
                    // GetAndFetchLatest emits any cached list first and then the fetched one, so
                    // subscribers can receive two lists.
                    observable = _blobCache.GetAndFetchLatest(TimesheetKey, () =>
                    {
                        return remote;
                    });
                }
                else
                {
                    var offline = GetOfflineTimesheets();
                    var remote = GetTimesheetsRemote();
                    var merge = remote.Merge(offline);
                    // With the flag clear, a cached list is returned as is and the server is
                    // contacted only when the key is empty.
                    observable = _blobCache.GetOrFetchObject(TimesheetKey, () =>
                    {
                        return remote;
                    });
                }
            }

            // A missing key becomes a null list instead of an error.
            return observable.Catch(
                (KeyNotFoundException ke) =>
                {
                    return Observable.Return<IEnumerable<MobileTimesheet.Models.Timesheet>>(null);
                });
        }

        /// <summary>
        /// Throws NoInternetException synchronously, before any observable exists, so callers must
        /// catch it around the call rather than in a subscription. It then clears the five lookup
        /// caches, so the binding step reloads them, and sets the flag so an online read fetches
        /// the latest list. If the offline-mode preference is set, GetAllTimesheets still returns
        /// the cached list.
        /// </summary>
        public IObservable<IEnumerable<MobileTimesheet.Models.Timesheet>> RefreshTimesheets()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new NoInternetException();
            }

            _projectService.ClearCache();
            _calendarService.ClearCache();
            _shiftService.ClearCache();
            _overtimeService.ClearCache();
            _supervisorService.ClearCache();

            _isTimesheetsChanged = true;

            return GetAllTimesheets();
        }

        /// <summary>
        /// Sets the status of the cached entry with this Id and writes the list back; a missing key
        /// or an unknown Id completes with Unit and writes nothing. SingleOrDefault errors if two
        /// entries share the Id.
        /// </summary>
        public IObservable<Unit> ChangeStatusTimesheet(Guid timesheetId, TimesheetStatus timesheetStatus)
        {
            return _blobCache.GetObject<IEnumerable<MobileTimesheet.Models.Timesheet>>(TimesheetKey).Catch(
                  (KeyNotFoundException ke) =>
                  {
                      return Observable.Return<IEnumerable<MobileTimesheet.Models.Timesheet>>(null);
                  }).SelectMany(result =>
                  {
                      var findTimesheet = result?.SingleOrDefault(x => x.Id == timesheetId);
                      if (findTimesheet == null)
                      {
                          return Observable.Return(Unit.Default);
                      }

                      findTimesheet.Status = timesheetStatus;
                      return _blobCache.InsertObject(TimesheetKey, result);
                  });
        }

        /// <summary>
        /// Applies one status to each listed Id that is found; unknown Ids are skipped, and the
        /// list is written back once after the loop even when nothing matched.
        /// </summary>
        public IObservable<Unit> ChangeStatusTimesheet(IEnumerable<Guid> timesheetIds, TimesheetStatus timesheetStatus)
        {
            return _blobCache.GetObject<IEnumerable<MobileTimesheet.Models.Timesheet>>(TimesheetKey).Catch(
                  (KeyNotFoundException ke) =>
                  {
                      return Observable.Return<IEnumerable<MobileTimesheet.Models.Timesheet>>(null);
                  }).SelectMany(result =>
                  {
                      foreach (var timesheetId in timesheetIds)
                      {
                          var findTimesheet = result?.SingleOrDefault(x => x.Id == timesheetId);
                          if (findTimesheet != null)
                          {
                              findTimesheet.Status = timesheetStatus;
                          }
                      }

                      return _blobCache.InsertObject(TimesheetKey, result);
                  });
        }

        /// <summary>
        /// Removes the entry with this Id and stores the rest in the same order; when the key or
        /// the Id is missing, nothing is written.
        /// </summary>
        public IObservable<Unit> DeleteTimesheet(Guid timesheetId)
        {
            return _blobCache.GetObject<IEnumerable<MobileTimesheet.Models.Timesheet>>(TimesheetKey).Catch(
                  (KeyNotFoundException ke) =>
                  {
                      return Observable.Return<IEnumerable<MobileTimesheet.Models.Timesheet>>(null);
                  }).SelectMany(result =>
                  {
                      var findTimesheet = result?.SingleOrDefault(x => x.Id == timesheetId);
                      if (findTimesheet == null)
                      {
                          return Observable.Return(Unit.Default);
                      }

                      // ToList makes a copy that can be modified, since the cached value is only
                      // an IEnumerable.
                      var list = result.ToList();
                      list.Remove(findTimesheet);

                      return _blobCache.InsertObject(TimesheetKey, list.AsEnumerable());
                  });
        }

        /// <summary>
        /// Removes each listed Id that is found and writes the remaining list once; Ids not present
        /// are ignored.
        /// </summary>
        public IObservable<Unit> DeleteTimesheets(IEnumerable<Guid> timesheetIds)
        {
            return _blobCache.GetObject<IEnumerable<MobileTimesheet.Models.Timesheet>>(TimesheetKey).Catch(
                  (KeyNotFoundException ke) =>
                  {
                      return Observable.Return<IEnumerable<MobileTimesheet.Models.Timesheet>>(null);
                  }).SelectMany(result =>
                  {
                      var list = result.ToList();
                      foreach (var timesheetId in timesheetIds)
                      {
                          var findTimesheet = list?.SingleOrDefault(x => x.Id == timesheetId);
                          if (findTimesheet != null)
                          {
                              list.Remove(findTimesheet);
                          }
                      }

                      return _blobCache.InsertObject(TimesheetKey, list.AsEnumerable());
                  });
        }

        /// <summary>
        /// Returns the entry stored right after the current one, relying on the cached order, which
        /// AddTimesheet and the loaders sort by date. With three entries, the one at index 1 yields
        /// index 2, while the one at index 2 meets index &gt;= Count - 1 and yields null. An
        /// unknown Id also yields null; a missing key errors, as there is no Catch.
        /// </summary>
        public IObservable<MobileTimesheet.Models.Timesheet> GetNextTimesheet(Guid currentTimesheetId)
        {
            return _blobCache.GetObject<IEnumerable<MobileTimesheet.Models.Timesheet>>(TimesheetKey).Select(result =>
            {
                var findTimesheet = result.SingleOrDefault(x => x.Id == currentTimesheetId);
                if (findTimesheet == null)
                {
                    return null;
                }

                var list = result.ToList();
                var index = list.IndexOf(findTimesheet);
                if (index >= list.Count - 1)
                {
                    return null;
                }

                return list[index + 1];
            });
        }

        /// <summary>
        /// Mirror of GetNextTimesheet: the entry at index 2 yields index 1, and the first entry or
        /// an unknown Id yields null.
        /// </summary>
        public IObservable<MobileTimesheet.Models.Timesheet> GetPrevTimesheet(Guid currentTimesheetId)
        {
            return _blobCache.GetObject<IEnumerable<MobileTimesheet.Models.Timesheet>>(TimesheetKey).Select(result =>
            {
                var findTimesheet = result?.SingleOrDefault(x => x.Id == currentTimesheetId);
                if (findTimesheet == null)
                {
                    return null;
                }

                var list = result.ToList();
                var index = list.IndexOf(findTimesheet);
                if (index == 0)
                {
                    return null;
                }

                return list[index - 1];
            });
        }

        /// <summary>
        /// Gets one profile value, maps it with the timesheet into a submit request and posts it,
        /// returning the DocRef from the response. Success sets the flag so the next online read
        /// fetches the latest list. An ApiException clears the flag and is turned into an
        /// exception: Unauthorized becomes UnauthorizedAccessException, an empty body becomes a
        /// generic message, and otherwise the body is read as SubmitTimesheetResponse and its
        /// errors are raised as SubmitTimesheetException.
        /// </summary>
        public IObservable<string> SubmitTimesheet(MobileTimesheet.Models.Timesheet timesheet)
        {
            // Take(1) ends the profile stream after one value, so exactly one request is sent per
            // subscription.
            return _profileService.GetProfile().Take(1).Select(user =>
             {
                 return TimesheetMapper.ToSubmitTimesheetRequest((user, timesheet));
             }).SelectMany(submitTimesheetRequest =>
             {
                 return _apiService.UserInitiated.SubmitTimesheet(submitTimesheetRequest);
             }).Do(x => { _isTimesheetsChanged = true; }).Catch((ApiException x) =>
             {
                 _isTimesheetsChanged = false;

                 if (x.StatusCode == HttpStatusCode.Unauthorized)
                 {
                     throw new UnauthorizedAccessException();
                 }

                 if (string.IsNullOrWhiteSpace(x.Content))
                 {
                     throw new Exception("Error processing request. Please try again later.");
                 }

                 var submitTimesheetResponse = JsonConvert.DeserializeObject<SubmitTimesheetResponse>(x.Content);
                 if (submitTimesheetResponse.Errors == null || !submitTimesheetResponse.Errors.Any())
                 {
                     throw new Exception("Error processing request. Please try again later.");
                 }

                 // Matches the text anywhere in an error message; when any error matches, only
                 // those errors are passed on, so the caller sees just the overlap errors.
                 var entitlements = submitTimesheetResponse.Errors.Where(v => v.Message.Contains("Exists overlapped"));
                 if (entitlements.Any())
                 {
                     throw new SubmitTimesheetException(entitlements);
                 }

                 var messages = string.Join(Environment.NewLine, submitTimesheetResponse.Errors.Select(v => v.Message));
                 throw new SubmitTimesheetException(submitTimesheetResponse.Errors);
             }).Select(x =>
             {
                 return x.DocRef;
             });
        }

        /// <summary>
        /// Sends all timesheets in one request built with one profile value. Each response adds its
        /// DocRef to docRefs and sets the flag, and the emitted value is that list. API errors are
        /// mapped as in SubmitTimesheet, except that there is no Unauthorized case and errors that
        /// are not about overlap are joined, one per line, into a plain Exception.
        /// </summary>
        public IObservable<IEnumerable<string>> SubmitTimesheets(IEnumerable<MobileTimesheet.Models.Timesheet> timesheets)
        {
            // Created once per call and captured by the lambdas, so the emitted value is this same
            // instance holding one DocRef per response received.
            var docRefs = new List<string>();

            return _profileService.GetProfile().Take(1).Select(user =>
            {
                return TimesheetMapper.ToSubmitTimesheetRequest((user, timesheets));
            }).SelectMany(submitTimesheetRequest =>
            {
                return _apiService.UserInitiated.SubmitTimesheet(submitTimesheetRequest).Do(x =>
                {
                    docRefs.Add(x.DocRef);
                    _isTimesheetsChanged = true;

                }).Catch((ApiException x) =>
                {
                    _isTimesheetsChanged = false;

                    if (string.IsNullOrWhiteSpace(x.Content))
                    {
                        throw new Exception("Error processing request. Please try again later.");
                    }

                    var submitTimesheetResponse = JsonConvert.DeserializeObject<SubmitTimesheetResponse>(x.Content);
                    if (submitTimesheetResponse.Errors == null || !submitTimesheetResponse.Errors.Any())
                    {
                        throw new Exception("Error processing request. Please try again later.");
                    }

                    // Only errors whose message begins with this text count as overlap errors
                    // here.
                    var entitlements = submitTimesheetResponse.Errors.Where(v => v.Message.StartsWith("Exists overlapped"));
                    if (entitlements.Any())
                    {
                        throw new SubmitTimesheetException(entitlements);
                    }

                    var messages = string.Join(Environment.NewLine, submitTimesheetResponse.Errors.Select(v => v.Message));
                    // Each error message is on its own line in the exception text.
                    throw new Exception(messages);
                });
            }).Select(x => docRefs);
        }

        /// <summary>
        /// Maps the timesheet to a CancelTimesheetRequest and sends it as a one-item list. On
        /// success it reads the cached list, marks the matching entry IsAlreadyRequestToCancel,
        /// copies CancelRemark from the argument and writes the list back. A failed call clears the
        /// flag and ends the sequence with an exception built from the response body.
        /// </summary>
        public IObservable<Unit> CancelTimesheet(MobileTimesheet.Models.Timesheet timesheet)
        {
            var isError = false;
            var mapTimesheet = _mapper.Map<CancelTimesheetRequest>(timesheet);
            var requests = new List<CancelTimesheetRequest>() { mapTimesheet };

            return _apiService.UserInitiated.CancelTimesheet(requests).Catch((ApiException x) =>
             {
                 isError = true;
                 _isTimesheetsChanged = false;

                 if (string.IsNullOrWhiteSpace(x.Content))
                 {
                     throw new Exception("Error processing request. Please try again later.");
                 }

                 var submitTimesheetResponse = JsonConvert.DeserializeObject<SubmitTimesheetResponse>(x.Content);
                 if (submitTimesheetResponse.Errors == null || !submitTimesheetResponse.Errors.Any())
                 {
                     throw new Exception("Error processing request. Please try again later.");
                 }

                 throw new SubmitTimesheetException(submitTimesheetResponse.Errors);
             }).SelectMany(x =>
             {
                 return _blobCache.GetObject<IEnumerable<MobileTimesheet.Models.Timesheet>>(TimesheetKey);
             }).SelectMany(timesheets =>
             {
                 if (isError)
                 {
                     isError = false;
                     return Observable.Return(Unit.Default);
                 }

                 // Single needs exactly one cached entry with this Id; otherwise the sequence ends
                 // with InvalidOperationException.
                 var currentTimesheet = timesheets.Single(x => x.Id == timesheet.Id);
                 currentTimesheet.IsAlreadyRequestToCancel = true;
                 currentTimesheet.CancelRemark = timesheet.CancelRemark;

                 return _blobCache.InsertObject(TimesheetKey, timesheets);
             });
        }

        /// <summary>
        /// Throws unless at least one entry is Draft or Updated, then checks every entry in date
        /// order against the whole set, including entries with other statuses. The first overlap
        /// found ends validation with an exception.
        /// </summary>
        public void ValidateTimesheets(IEnumerable<MobileTimesheet.Models.Timesheet> timesheets)
        {
            if (!timesheets.Any(x => x.Status == TimesheetStatus.Draft || x.Status == TimesheetStatus.Updated))
            {
                throw new Exception("No available timesheets to be submitted for today.");
            }

            var orderTimesheets = timesheets.OrderBy(x => x.TimesheetDate);
            foreach (var timesheet in orderTimesheets)
            {
                ValidateAgainstMultipleTimesheets(timesheet, timesheets);
            }
        }

        /// <summary>
        /// Awaiting the observable gives its last value, so when GetAndFetchLatest emits the cached
        /// and then the server list, the check runs against the server list.
        /// </summary>
        public async Task ValidateTimesheet(MobileTimesheet.Models.Timesheet timesheet)
        {
            var getAllTimesheet = await GetAllTimesheets();

            ValidateAgainstMultipleTimesheets(timesheet, getAllTimesheet);
        }

        /// <summary>
        /// Throws when the timesheet's worked hours overlap another entry on the same date or run
        /// into an overnight entry from the day before. Same-day entries are compared in one of two
        /// ways, by whether the other entry ends on the same day (From &lt; To) or past midnight
        /// (From &gt; To); an entry whose From equals its To takes part in neither. Cancelled and
        /// Accepted entries are ignored.
        /// </summary>
        private void ValidateAgainstMultipleTimesheets(MobileTimesheet.Models.Timesheet timesheet, IEnumerable<MobileTimesheet.Models.Timesheet> timesheets)
        {
            var countCoincide = timesheets.Count(tx => tx.TimesheetDate.Date == timesheet.TimesheetDate.Date);

            var tempTimesheets = timesheets.ToList();
            var filteredTimesheets = tempTimesheets.Where(tx =>
                    tx.TimesheetDate.Date == timesheet.TimesheetDate.Date &&
                    tx.Status != TimesheetStatus.Cancelled &&
                    tx.Status != TimesheetStatus.Accepted
            );
            // Validate for the same day
            foreach (var selectedTimesheet in filteredTimesheets)
            {
                // Skipping the same Id stops an edited entry from clashing with its own stored
                // copy.
                if (selectedTimesheet.Id.ToString() != timesheet.Id.ToString())
                {
                    // Same-day ranges are treated as half-open, so touching ends pass. Against
                    // 08:00–12:00, a new 11:00–13:00 throws on the first test, 07:00–13:00 throws
                    // on the third, and 12:00–14:00 passes all three.
                    if (selectedTimesheet.WorkedHoursFrom < selectedTimesheet.WorkedHoursTo)
                    {
                        /* [Start]Check if requested date time fall into already exists date time    		 */
                        if (
                                timesheet.WorkedHoursFrom >= selectedTimesheet.WorkedHoursFrom &&
                                timesheet.WorkedHoursFrom < selectedTimesheet.WorkedHoursTo
                                )
                        {
                            throw new Exception("One or more timesheet records is overlapped. Please check and try again.");
                        }

                        if (
                                timesheet.WorkedHoursTo > selectedTimesheet.WorkedHoursFrom &&
                                timesheet.WorkedHoursTo <= selectedTimesheet.WorkedHoursTo
                                )
                        {
                            throw new Exception("One or more timesheet records is overlapped. Please check and try again.");
                        }


                        if (
                                timesheet.WorkedHoursFrom <= selectedTimesheet.WorkedHoursFrom &&
                                timesheet.WorkedHoursTo >= selectedTimesheet.WorkedHoursTo
                                )
                        {
                            throw new Exception("One or more timesheet records is overlapped. Please check and try again.");
                        }
                        /* [End]Check if requested date time fall into already exists date time    		 */
                    }

                    // The other entry crosses midnight, for example 22:00–06:00. A new start from
                    // 22:00 to 23:59:59 throws on the first test, a new 01:00–05:00 throws because
                    // it ends by 06:00, and a range reaching from before 22:00 to after 06:00
                    // throws on the last test.
                    if (selectedTimesheet.WorkedHoursFrom > selectedTimesheet.WorkedHoursTo)
                    {
                        /* [Start]Check if requested date time fall into already exists date time    		 */

                        // From time is fall into already exists time
                        if (
                             timesheet.WorkedHoursFrom >= selectedTimesheet.WorkedHoursFrom &&
                              timesheet.WorkedHoursFrom <= new TimeSpan(23, 59, 59))
                        {
                            throw new Exception("One or more timesheet records is overlapped. Please check and try again.");
                        }


                        // BC-2(3)
                        if (
                               timesheet.WorkedHoursTo >= selectedTimesheet.WorkedHoursFrom &&
                               timesheet.WorkedHoursFrom <= new TimeSpan(23, 59, 59) &&
                               timesheet.WorkedHoursFrom <= new TimeSpan(23, 59, 59)
                               )
                        {
                            throw new Exception("One or more timesheet records is overlapped. Please check and try again.");
                        }


                        //BC-4(1)
                        if (
                               timesheet.WorkedHoursTo <= selectedTimesheet.WorkedHoursTo &&
                               timesheet.WorkedHoursTo >= new TimeSpan(00, 00, 00)
                               )
                        {
                            throw new Exception("One or more timesheet records is overlapped. Please check and try again.");
                        }
                        //BC-5(1)
                        if (
                            timesheet.WorkedHoursFrom <= selectedTimesheet.WorkedHoursFrom &&
                                timesheet.WorkedHoursTo >= selectedTimesheet.WorkedHoursTo
                                )
                        {
                            throw new Exception("One or more timesheet records is overlapped. Please check and try again.");
                        }
                        /* [End]Check if requested date time fall into already exists date time    		 */
                    }
                }
            }

            // Validate for yesterday/previous day
            var yesterday = timesheet.TimesheetDate.Date.AddDays(-1);
            // Only overnight entries from the previous day reach into this date; their end time is
            // the point before which the new entry may not start.
            var filteredYesterdayTimesheets = timesheets.Where(t =>
                t.TimesheetDate.Date == yesterday &&
                t.Id != timesheet.Id &&
                t.WorkedHoursFrom > t.WorkedHoursTo &&
                t.Status != TimesheetStatus.Cancelled &&
                t.Status != TimesheetStatus.Accepted
                );
            foreach (var yTimesheet in filteredYesterdayTimesheets)
            {
                // With yesterday at 22:00 to 06:00, a new start at 05:00 throws and one at 06:00
                // does not. Entries whose start equals their end are exempt.
                if (timesheet.WorkedHoursFrom >= new TimeSpan(00, 00, 00) && timesheet.WorkedHoursFrom < yTimesheet.WorkedHoursTo && timesheet.WorkedHoursFrom != timesheet.WorkedHoursTo)
                {
                    throw new Exception("One or more timesheet records is overlapped. Please check and try again.");
                }
            }

        }

        // ATTACHMENT
        public IObservable<Unit> AddOfflineAttachments(string attachmentKey, IEnumerable<Attachment> attachments)
        {
            // Appends to the list stored under the caller's key, creating it when missing; entries
            // already present are not checked for duplicates.
            return _blobCache.GetObject<List<Attachment>>(attachmentKey).Catch(
                  (KeyNotFoundException ke) =>
                  {
                      return Observable.Return<List<Attachment>>(null);
                  }).SelectMany(listAttachment =>
                  {
                      var attachmentList = listAttachment?.ToList() ?? new List<Attachment>();
                      attachmentList.AddRange(attachments);

                      return _blobCache.InsertObject(attachmentKey, attachmentList);
                  });
        }

        /// <summary>
        /// Drops the whole attachment list for this key; a missing key still goes on to invalidate
        /// it.
        /// </summary>
        public IObservable<Unit> RemoveOfflineAttachments(string attachmentKey)
        {
            return _blobCache.GetObject<List<Attachment>>(attachmentKey).Catch(
                  (KeyNotFoundException ke) =>
                  {
                      return Observable.Return<List<Attachment>>(null);
                  }).SelectMany(x =>
                  {
                      return _blobCache.InvalidateObject<List<Attachment>>(attachmentKey);
                  });
        }

        public IObservable<Unit> RemoveOfflineAttachment(string attachmentKey, string attachmentId)
        {
            return _blobCache.GetObject<List<Attachment>>(attachmentKey).Catch(
                  (KeyNotFoundException ke) =>
                  {
                      return Observable.Return<List<Attachment>>(null);
                  }).SelectMany(x =>
                  {
                      // The attachment whose file name is attachmentId leaves the list stored
                      // under attachmentKey.
                      x?.RemoveAll(a => a.FileName == attachmentId);
                      // When nothing was stored the cache is left alone; otherwise the list is
                      // written back even if no file name matched.
                      return x == null ? Observable.Return(Unit.Default) : _blobCache.InsertObject(attachmentKey, x);
                  });
        }

        /// <summary>
        /// Fetches the attachments for this docRef and docCode from the API. On an ApiException the
        /// body is read as AttachmentResponse and its Message becomes the exception text; an empty
        /// body or a null Message gives the generic message.
        /// </summary>
        public IObservable<IEnumerable<Attachment>> GetOnlineAttachments(string docRef, string docCode)
        {
            return _apiService.UserInitiated.GetAttachments(docRef, docCode).Catch((ApiException x) =>
             {
                 if (string.IsNullOrWhiteSpace(x.Content))
                 {
                     throw new Exception("Error processing request. Please try again later.");
                 }

                 var attachment = JsonConvert.DeserializeObject<AttachmentResponse>(x.Content);
                 if (attachment.Message == null)
                 {
                     throw new Exception("Error processing request. Please try again later.");
                 }

                 throw new Exception(attachment.Message);
             }).Select(x => x);
        }

        /// <summary>
        /// Returns the stored attachments for this key, or an empty list when none are stored.
        /// </summary>
        public IObservable<IEnumerable<Attachment>> GetOfflineAttachments(string attachmentKey)
        {
            return _blobCache.GetObject<List<Attachment>>(attachmentKey).Catch(
                  (KeyNotFoundException ke) =>
                  {
                      return Observable.Return<List<Attachment>>(null);
                  }).Select(attachments =>
                  {
                      return attachments?.ToList() ?? new List<Attachment>();
                  });
        }

        /// <summary>
        /// Fetches one attachment by filePk, with the same error mapping as GetOnlineAttachments.
        /// </summary>
        public IObservable<Attachment> GetAttachmentDetail(long filePk)
        {
            return _apiService.UserInitiated.GetAttachmentDetail(filePk).Catch((ApiException x) =>
            {
                if (string.IsNullOrWhiteSpace(x.Content))
                {
                    throw new Exception("Error processing request. Please try again later.");
                }

                var attachment = JsonConvert.DeserializeObject<AttachmentResponse>(x.Content);
                if (attachment.Message == null)
                {
                    throw new Exception("Error processing request. Please try again later.");
                }

                throw new Exception(attachment.Message);
            }).Select(x => x);
        }

        /// <summary>
        /// Sends a one-item delete request for filePk and fileName and reduces the response to
        /// Unit; API errors are mapped as in GetOnlineAttachments.
        /// </summary>
        public IObservable<Unit> RemoveOnlineAttachment(long filePk, string fileName)
        {
            var deleteAttachmentRequests = new List<DeleteAttachmentRequest>();
            deleteAttachmentRequests.Add(new DeleteAttachmentRequest
            {
                FilePk = filePk,
                FileName = fileName
            });
            return _apiService.UserInitiated.DeleteAttachment(deleteAttachmentRequests).Do(x =>
            {
            }).Catch((ApiException x) =>
             {
                 if (string.IsNullOrWhiteSpace(x.Content))
                 {
                     throw new Exception("Error processing request. Please try again later.");
                 }

                 var attachment = JsonConvert.DeserializeObject<AttachmentResponse>(x.Content);
                 if (attachment.Message == null)
                 {
                     throw new Exception("Error processing request. Please try again later.");
                 }

                 throw new Exception(attachment.Message);
             }).Select(x =>
             {
                 return Unit.Default;
             });
        }

        /// <summary>
        /// Takes one profile value for the employee number and uploads the stream parts under
        /// docRef and docCode, copying them into a list for the request. API errors are mapped to
        /// exceptions from the AttachmentResponse message, and success is reduced to Unit.
        /// </summary>
        public IObservable<Unit> SubmitAttachment(IEnumerable<StreamPart> streamParts, string docRef, string docCode)
        {
            return _profileService.GetProfile().Take(1).Select(user =>
            {
                return user.EmployeeNumber;
            }).SelectMany(x => _apiService.UserInitiated.SubmitAttachments(x, streamParts.ToList(), docRef, docCode))
            .Do(x =>
             {
             })
            .Catch((ApiException x) =>
             {
                 if (string.IsNullOrWhiteSpace(x.Content))
                 {
                     throw new Exception("Error processing request. Please try again later.");
                 }

                 var attachment = JsonConvert.DeserializeObject<AttachmentResponse>(x.Content);
                 if (attachment.Message == null)
                 {
                     throw new Exception("Error processing request. Please try again later.");
                 }

                 throw new Exception(attachment.Message);
             }).Select(x =>
             {
                 return Unit.Default;
             });
        }
    }
}
