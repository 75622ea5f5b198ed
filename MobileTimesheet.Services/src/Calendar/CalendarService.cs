/*
 * Serves the list of work locations. The real service gets it from the API through a blob cache;
 * the dummy returns a fixed sample. The real service keeps the list under one cache key until a
 * month after it was fetched. ClearCache drops it, so the next GetLocations call goes to the API
 * again.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Akavache;
using MobileTimesheet.Models;
using Splat;
using Syreto.Services.Interfaces;

namespace MobileTimesheet.Services.Calendar
{
    public interface ICalendarService
    {
        IObservable<IList<Location>> GetLocations();
        void ClearCache();
    }

    /// <summary>
    /// Location list cached in the secure blob cache for a month, as the other catalogs are.
    /// </summary>
    public class CalendarService : ICalendarService
    {
        private readonly IApiService<ITimesheetApi> _apiService;
        private readonly IBlobCache _blobCache;
        private const string LocationsKey = "LOCATIONS_KEY";

        public CalendarService(IApiService<ITimesheetApi> apiService = null, IBlobCache blobCache = null)
        {
            // Null arguments fall back to the Splat locator and Akavache's secure cache.
            _apiService = apiService ?? Locator.Current.GetService<IApiService<ITimesheetApi>>();
            _blobCache = blobCache ?? BlobCache.Secure;
        }

        public IObservable<IList<Location>> GetLocations()
        {
            // UserInitiated is read inside the fetch function, so the REST client is built for the
            // current endpoint only when the cache has no live entry.
            return _blobCache.GetOrFetchObject(LocationsKey, () => _apiService.UserInitiated.GetLocations(), DateTimeOffset.Now.AddMonths(1));
        }

        public void ClearCache()
        {
            _blobCache.InvalidateObject<IList<Location>>(LocationsKey);
        }
    }

    /// <summary>
    /// Sample location list for testing; nothing is cached.
    /// </summary>
    public class DummyCalendarService : ICalendarService
    {
        public IObservable<IList<Location>> GetLocations()
        {
            return Observable.Return(new List<Location>
            {
                new Location { Code = "SPT", Description = "SEPAT" }
            });
        }

        public void ClearCache()
        {
        }
    }
}
