/*
 * Serves the project list from Akavache's secure cache and fetches it from the API when it is
 * missing or expired. ClearCache removes the cached list, so the next GetAllProjects goes to the
 * API.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Akavache;
using MobileTimesheet.Models;
using Syreto.Services.Interfaces;
using Splat;

namespace MobileTimesheet.Services.Timesheet.Project
{
    public class ProjectService : IProjectService
    {
        private readonly IApiService<ITimesheetApi> _apiService;
        private readonly IBlobCache _blobCache;
        private const string ProjectsKey = "PROJECTS_KEY";

        public ProjectService(IApiService<ITimesheetApi> apiService = null)
        {
            _apiService = apiService ?? Locator.Current.GetService<IApiService<ITimesheetApi>>();
            _blobCache = BlobCache.Secure;
        }

        public IObservable<IList<Models.Project>> GetAllProjects()
        {
            // A fetched list is cached for one month from this call. Until then, no request is
            // made.
            return _blobCache.GetOrFetchObject(ProjectsKey, () => GetAllProjectsRemote(), DateTimeOffset.Now.AddMonths(1));
        }

        public void ClearCache()
        {
            // The type argument must match the type the list was stored under, here IList of
            // Project.
            _blobCache.InvalidateObject<IList<Models.Project>>(ProjectsKey);
        }

        private IObservable<IList<Models.Project>> GetAllProjectsRemote()
        {
            return _apiService.UserInitiated.GetProjects();
        }
    }
}
