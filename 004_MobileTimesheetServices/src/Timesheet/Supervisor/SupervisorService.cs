using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Akavache;
using MobileTimesheet.Models;
using Syreto.Services.Interfaces;
using Splat;
using Xamarin.Essentials;

namespace MobileTimesheet.Services.Timesheet.Supervisor
{
    /// <summary>
    /// Serves the supervisor list from the secure Akavache cache, refreshing it from the API
    /// whenever the device is online.
    /// </summary>
    public class SupervisorService : ISupervisorService
    {
        private readonly IApiService<ITimesheetApi> _apiService;
        private readonly IBlobCache _blobCache;
        private const string SupervisorKey = "SUPERVISORS_KEY";

        public SupervisorService(IApiService<ITimesheetApi> apiService = null)
        {
            _apiService = apiService ?? Locator.Current.GetService<IApiService<ITimesheetApi>>();
            _blobCache = BlobCache.Secure;
        }

        public IObservable<IList<Models.Supervisor>> GetSupervisors()
        {
            // Dropping the cached entry while online forces GetOrFetchObject to fetch fresh data;
            // offline it keeps whatever was stored, with no expiry set.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                ClearCache();

            return _blobCache.GetOrFetchObject(SupervisorKey, () =>
            {
                return GetSupervisorsRemote();
            });
        }

        public void ClearCache()
        {
            _blobCache.InvalidateObject<IList<Models.Supervisor>>(SupervisorKey);
        }

        private IObservable<IList<Models.Supervisor>> GetSupervisorsRemote()
        {
            return _apiService.UserInitiated.GetSupervisors();
        }
    }
}
