/*
 * Supplies fixed sample overtime entries in place of the API and cache. Both methods build their
 * lists anew on each call, and ClearCache does nothing because nothing is cached.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using MobileTimesheet.Models;

namespace MobileTimesheet.Services.Timesheet.Overtime
{
    public class DummyOvertimeService : IOvertimeService
    {
        /// <summary>
        /// Returns three entries, two for shift A01 and one for AM, so any filtering by shift code
        /// is left to the caller.
        /// </summary>
        public IObservable<IList<Models.Overtime>> GetAllOvertimes()
        {
            return Observable.Return(new List<Models.Overtime>
            {
                new Models.Overtime
                {
                    Code = "OB1",
                    Description = "OT 1.5 BEFORE WORK [ 0800  - 1400  ] ",
                    Id = 1,
                    OvertimeFrom = "0800",
                    OvertimeTo = "1400",
                    ShiftCode = "A01"
                },
                new Models.Overtime
                {
                    Code = "OT1",
                    Description = "1.5 OT [ 2200  - 0800+ ] ",
                    Id = 2,
                    OvertimeFrom = "2200",
                    OvertimeTo = "0800+",
                    ShiftCode = "A01"
                },
                new Models.Overtime
                {
                    Code = "OB1",
                    Description = "OT 1.5 BEFORE WORK [ 0500  - 0800  ] ",
                    Id = 3,
                    OvertimeFrom = "0500",
                    OvertimeTo = "0800",
                    ShiftCode = "AM"
                }
            });
        }

        /// <summary>
        /// The given shift code is copied onto both entries, so every code, including an empty one,
        /// gets the same two entries back. The third entry from GetAllOvertimes is never included.
        /// </summary>
        public IObservable<IList<Models.Overtime>> GetOvertimes(string shiftCode)
        {
            return Observable.Return(new List<Models.Overtime>
            {
                new Models.Overtime
                {
                    Code = "OB1",
                    Description = "OT 1.5 BEFORE WORK [ 0800  - 1400  ] ",
                    Id = 1,
                    OvertimeFrom = "0800",
                    OvertimeTo = "1400",
                    ShiftCode = shiftCode
                },
                new Models.Overtime
                {
                    Code = "OT1",
                    Description = "1.5 OT [ 2200  - 0800+ ] ",
                    Id = 2,
                    OvertimeFrom = "2200",
                    OvertimeTo = "0800+",
                    ShiftCode = shiftCode
                }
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
