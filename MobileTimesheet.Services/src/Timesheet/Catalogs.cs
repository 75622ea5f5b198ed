/*
 * Declares the catalog services for overtime types, projects, shifts and approvers. Each pairs its
 * getters with ClearCache, the same shape as ICalendarService.
 */
using System;
using System.Collections.Generic;

namespace MobileTimesheet.Services.Timesheet.Overtime
{
    public interface IOvertimeService
    {
        IObservable<IList<Models.Overtime>> GetAllOvertimes();
        /// <summary>
        /// Takes a shift code, the same kind of value that Overtime.ShiftCode carries.
        /// </summary>
        IObservable<IList<Models.Overtime>> GetOvertimes(string shiftCode);
        void ClearCache();
    }
}

namespace MobileTimesheet.Services.Timesheet.Project
{
    public interface IProjectService
    {
        IObservable<IList<Models.Project>> GetAllProjects();
        void ClearCache();
    }
}

namespace MobileTimesheet.Services.Timesheet.Shift
{
    public interface IShiftService
    {
        IObservable<IList<Models.Shift>> GetAllShifts();
        void ClearCache();
    }
}

namespace MobileTimesheet.Services.Timesheet.Supervisor
{
    public interface ISupervisorService
    {
        IObservable<IList<Models.Supervisor>> GetSupervisors();
        void ClearCache();
    }
}
