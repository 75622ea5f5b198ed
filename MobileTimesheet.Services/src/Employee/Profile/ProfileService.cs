/*
 * Builds the employee's profile from the Preferences values that AuthenticationService writes, and
 * calls the API only when one of them is missing. The login response gives the employee number and
 * department for that request. Every non-empty field of the result is written back to Preferences,
 * so a later call can be served locally.
 */
using System;
using System.Reactive.Linq;
using MobileTimesheet.Models;
using Syreto.Services.Interfaces;
using Splat;
using Xamarin.Essentials;
using MobileTimesheet.Models.Requests;
using MobileTimesheet.Models.Responses;
using MobileTimesheet.Services.Employee.Authentication;

namespace MobileTimesheet.Services.Employee.Profile
{
    public class ProfileService : IProfileService
    {
        private readonly IApiService<ITimesheetApi> _apiService;
        private readonly IAuthenticationService _authenticationService;
        private const string EmployeeIdKey = "EMPLOYEE_ID_KEY";
        private const string EmployeeNameKey = "EMPLOYEE_NAME_KEY";
        private const string EmployeeDeptKey = "EMPLOYEE_DEPT_KEY";
        private const string EmployeePositionKey = "EMPLOYEE_POSITION_KEY";

        public ProfileService(
            IApiService<ITimesheetApi> apiService = null,
            IAuthenticationService authenticationService = null)
        {
            _apiService = apiService ?? Locator.Current.GetService<IApiService<ITimesheetApi>>();
            // When no argument is passed, both dependencies come from the Splat locator.
            _authenticationService = authenticationService ?? Locator.Current.GetService<IAuthenticationService>();
        }

        public IObservable<User> GetProfile()
        {
            // If GetLoginResponse fails, a response made only of the stored ID and department
            // stands in, so the request below still has values to send.
            var result = _authenticationService.GetLoginResponse().Catch(Observable.Return(new LoginResponse()
            {
                Id = Preferences.Get(EmployeeIdKey, ""),
                Department = Preferences.Get(EmployeeDeptKey, "")
            })).SelectMany(x =>
            {
                var employeeId = Preferences.Get(EmployeeIdKey, "");
                var dept = Preferences.Get(EmployeeDeptKey, "");
                var name = Preferences.Get(EmployeeNameKey, "");
                var position = Preferences.Get(EmployeePositionKey, "");

                // All four values must be non-empty to skip the network. For example, with a
                // stored ID, department and name but an empty position, the profile is fetched
                // remotely.
                if (!string.IsNullOrEmpty(employeeId) && !string.IsNullOrEmpty(dept) && !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(position))
                {
                    return Observable.Return(new User
                    {
                        Department = dept,
                        EmployeeNumber = employeeId,
                        Name = name,
                        Position = position
                    });
                }

                var profileRequest = new ProfileRequest()
                {
                    EmployeeNumber = x.Id,
                    Department = x.Department
                };

                return GetProfileRemote(profileRequest);
            });

            // Empty fields in the result never overwrite stored values. For example, a remote
            // profile without a position keeps whatever position was stored before.
            return result.Do(x =>
            {
                if (!string.IsNullOrEmpty(x.EmployeeNumber))
                {
                    Preferences.Set(EmployeeIdKey, x.EmployeeNumber);
                }
                if (!string.IsNullOrEmpty(x.Name))
                {
                    Preferences.Set(EmployeeNameKey, x.Name);
                }
                if (!string.IsNullOrEmpty(x.Department))
                {
                    Preferences.Set(EmployeeDeptKey, x.Department);
                }
                if (!string.IsNullOrEmpty(x.Position))
                {
                    Preferences.Set(EmployeePositionKey, x.Position);
                }
            });
        }

        /// <summary>
        /// When the server returns a profile without a department, the department from the request
        /// is used, so the caller still gets one.
        /// </summary>
        private IObservable<User> GetProfileRemote(ProfileRequest profileRequest)
        {
            return _apiService.UserInitiated.GetProfile(profileRequest)
                .Select(profile =>
                {
                    if (profile != null && profile.Department == null)
                    {
                        profile.Department = profileRequest.Department;
                    }
                    return profile;
                });
        }
    }
}
