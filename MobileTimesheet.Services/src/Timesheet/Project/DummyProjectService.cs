/*
 * Supplies five fixed sample projects in place of the API and cache.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using MobileTimesheet.Models;

namespace MobileTimesheet.Services.Timesheet.Project
{
    public class DummyProjectService : IProjectService
    {
        public IObservable<IList<Models.Project>> GetAllProjects()
        {
            return Observable.Return(new List<Models.Project>
            {
                new Models.Project { Code = "proj1", Description = "SAMPLE PROJECT 1" },
                new Models.Project { Code = "proj2", Description = "SAMPLE PROJECT 2" },
                new Models.Project { Code = "proj3", Description = "SAMPLE PROJECT 3" },
                new Models.Project { Code = "proj4", Description = "SAMPLE PROJECT 4" },
                new Models.Project { Code = "proj5", Description = "SAMPLE PROJECT 5" }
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
