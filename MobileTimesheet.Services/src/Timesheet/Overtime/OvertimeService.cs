/*
 * Serves overtime types from Akavache's secure cache and fetches the full list from the API when
 * it is not cached. GetOvertimes reads that one cached list and filters it by shift code.
 * ClearCache removes the list, so the next read goes to the API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Akavache;
using MobileTimesheet.Models;
using Syreto.Services.Interfaces;
using Splat;

namespace MobileTimesheet.Services.Timesheet.Overtime
{
    public class OvertimeService : IOvertimeService
    {
        private readonly IApiService<ITimesheetApi> _apiService;
        private readonly IBlobCache _blobCache;
        private const string OvertimeKey = "OVERTIME_KEY";

        /// <summary>
        /// The cache is always the secure blob cache. Only the API service can be replaced through
        /// the constructor.
        /// </summary>
        public OvertimeService(IApiService<ITimesheetApi> apiService = null)
        {
            _apiService = apiService ?? Locator.Current.GetService<IApiService<ITimesheetApi>>();
            _blobCache = BlobCache.Secure;
        }

        public IObservable<IList<Models.Overtime>> GetAllOvertimes()
        {
            // A fetched list is cached with an expiry one month after this call. Until then, the
            // cached copy is returned without any request.
            return _blobCache.GetOrFetchObject(OvertimeKey, () => GetAllOvertimesRemote(), DateTimeOffset.Now.AddMonths(1));
        }

        private IObservable<IList<Models.Overtime>> GetAllOvertimesRemote()
        {
            return _apiService.UserInitiated.GetOvertimes();
        }

        /// <summary>
        /// A missing key becomes null, and null or an empty list falls back to GetAllOvertimes; an
        /// empty cached list is dropped first, so it triggers a fetch.
        /// </summary>
        public IObservable<IList<Models.Overtime>> GetOvertimes(string shiftCode)
        {
            return _blobCache.GetObject<IList<Models.Overtime>>(OvertimeKey)
                .Catch<IList<Models.Overtime>, KeyNotFoundException>(ke =>
                {
                    return Observable.Return<IList<Models.Overtime>>(null);
                })
                .SelectMany(x => x != null && x.Any() ? Observable.Return(x) : _blobCache.InvalidateObject<IList<Models.Overtime>>(OvertimeKey).SelectMany(_ => GetAllOvertimes()))
                .Select(x => x.Where(v => v.ShiftCode.Trim().Equals(shiftCode, StringComparison.Ordinal)).ToList());
        }

        /// <summary>
        /// Invalidates the cached overtime list, so the next GetAllOvertimes finds nothing cached
        /// and asks the API.
        /// </summary>
        public void ClearCache()
        {
            _blobCache.InvalidateObject<IList<Models.Overtime>>(OvertimeKey);
        }
    }
}
