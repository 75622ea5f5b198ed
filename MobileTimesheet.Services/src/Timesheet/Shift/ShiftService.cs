/*
 * Serves the shift list from Akavache's secure cache and fetches it from the API when it is
 * missing or expired. ClearCache removes the cached list, so the next GetAllShifts goes to the
 * API.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Akavache;
using MobileTimesheet.Models;
using Syreto.Services.Interfaces;
using Splat;

namespace MobileTimesheet.Services.Timesheet.Shift
{
    public class ShiftService : IShiftService
    {
        private readonly IApiService<ITimesheetApi> _apiService;
        private readonly IBlobCache _blobCache;
        private const string ShiftsKey = "SHIFTS_KEY";

        public ShiftService(IApiService<ITimesheetApi> apiService = null)
        {
            _apiService = apiService ?? Locator.Current.GetService<IApiService<ITimesheetApi>>();
            _blobCache = BlobCache.Secure;
        }

        public IObservable<IList<Models.Shift>> GetAllShifts()
        {
            // A fetched list is cached for one month from this call. Until then, no request is
            // made.
            return _blobCache.GetOrFetchObject(ShiftsKey, () => GetAllShiftsRemote(), DateTimeOffset.Now.AddMonths(1));
        }

        private IObservable<IList<Models.Shift>> GetAllShiftsRemote()
        {
            return _apiService.UserInitiated.GetShifts();
        }

        public void ClearCache()
        {
            // The type argument must match the stored IList of Shift.
            _blobCache.InvalidateObject<IList<Models.Shift>>(ShiftsKey);
        }
    }
}
