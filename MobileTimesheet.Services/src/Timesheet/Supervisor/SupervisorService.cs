/*
 * Serves the supervisor list, choosing the path from the current network access. Online, the API
 * is asked first and the stored list is kept as a fallback. Without internet access, the stored
 * list is used. Both paths store into the same key, which ClearCache removes.
 */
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

        /// <summary>
        /// If the online fetch fails and nothing is stored, the original fetch error is rethrown
        /// rather than the missing-key error.
        /// </summary>
        public IObservable<IList<Models.Supervisor>> GetSupervisors()
        {
            // Online, a fresh list is fetched and replaces the stored one; if the fetch fails the
            // stored list is served. Offline it keeps whatever was stored, with no expiry set.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                return GetSupervisorsRemote().SelectMany(x => _blobCache.InsertObject(SupervisorKey, x).Select(_ => x))
                    .Catch((Exception ex) => _blobCache.GetObject<IList<Models.Supervisor>>(SupervisorKey).Catch((KeyNotFoundException ke) => Observable.Throw<IList<Models.Supervisor>>(ex)));

            // Without internet access and with nothing stored, the remote call is still tried, and
            // its failure reaches the caller.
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
