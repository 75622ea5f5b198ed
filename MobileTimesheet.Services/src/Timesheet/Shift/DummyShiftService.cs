/*
 * Supplies two fixed sample shifts in place of the API and cache.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using MobileTimesheet.Models;

namespace MobileTimesheet.Services.Timesheet.Shift
{
    public class DummyShiftService : IShiftService
    {
        public IObservable<IList<Models.Shift>> GetAllShifts()
        {
            return Observable.Return(new List<Models.Shift>
            {
                new Models.Shift { Code = "DAY", Description = "DAY" },
                new Models.Shift { Code = "NIGHT", Description = "NIGHT" }
            });
        }

        /// <summary>
        /// There is no cache here, so this does nothing.
        /// </summary>
        public void ClearCache()
        {
        }
    }
}
