/*
 * Signs the employee in against the timesheet API and keeps the session on the device. The token,
 * password hash, saved login response and tenant URL go to SecureStorage, and the employee fields
 * and flags go to Preferences. The tenant endpoint must be resolved first through GetApiUrl or
 * GetLoginResponse, because Login throws when Constants.BaseEndpoint is empty. Only an online
 * login passed to SaveLoginResponse stores the hash and login data that ProceedOfflineLoginAsync
 * checks, so offline login needs one earlier online login on the device. GetLoginResponse rebuilds
 * the session from these stores, Logout clears the session fields, and IsLogin reads the flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Akavache;
using MobileTimesheet.Commons;
using MobileTimesheet.Models;
using MobileTimesheet.Models.Requests;
using MobileTimesheet.Models.Responses;
using MobileTimesheet.Services.Timesheet.Overtime;
using Newtonsoft.Json;
using Syreto.Services.Interfaces;
using Refit;
using Splat;
using Xamarin.Essentials;

namespace MobileTimesheet.Services.Employee.Authentication
{
    public class AuthenticationService : IAuthenticationService
    {
        const string AccessTokenKey = "ACCESS_TOKEN_KEY";
        /// <summary>
        /// ProfileService uses these same key strings for the ID, department, name and position
        /// entries, so the two classes read and write the same Preferences values.
        /// </summary>
        const string EmployeeIdKey = "EMPLOYEE_ID_KEY";
        const string IsLoginKey = "IS_LOGIN";
        const string EmployeeDeptKey = "EMPLOYEE_DEPT_KEY";
        const string EmployeeNameKey = "EMPLOYEE_NAME_KEY";
        const string EmployeePositionKey = "EMPLOYEE_POSITION_KEY";
        const string UriKey = "URI_KEY";
        const string HashedPasswordKey = "HASHED_PASSWORD_KEY";
        const string LoginDataKey = "LOGIN_DATA_KEY";
        const string FirstLoginKey = "FIRST_LOGIN_KEY";
        const string IsOfflineModeKey = "IS_OFFLINE_MODE";

        private readonly IApiService<ITimesheetApi> _apiService;

        /// <summary>
        /// When no API service is passed, it is taken from the Splat locator, so one must be
        /// registered there before construction.
        /// </summary>
        public AuthenticationService(IApiService<ITimesheetApi> apiService = null)
        {
            IsProcessLogout = false;
            _apiService = apiService ?? Locator.Current.GetService<IApiService<ITimesheetApi>>();
        }

        public IObservable<LoginResponse> Login(string employeeId, string password)
        {
            // Clears the flag that Logout sets, so IsProcessLogout reads false again as soon as a
            // new login starts.
            this.IsProcessLogout = false;
            // The endpoint is set by GetApiUrl or GetLoginResponse. When it is missing, the
            // exception below is thrown by the call itself and not through the observable, so
            // callers must catch it around the call and not only in the subscription.
            if (!string.IsNullOrEmpty(Constants.BaseEndpoint))
            {
                return _apiService.UserInitiated
                .Login(new LoginRequest(employeeId, password))
                .Catch<LoginResponse, ApiException>(x =>
                {
                    // API errors are rethrown with the server's message so the UI can show it; a
                    // body without a JSON message gets the generic text.
                    ErrorResponse error = null;
                    try { error = JsonConvert.DeserializeObject<ErrorResponse>(x.Content ?? ""); } catch (JsonException) { }
                    throw new Exception(error?.Message ?? "Error processing request. Please try again later.");
                });
            }

            throw new Exception("Invalid Tenant ID");
        }

        /// <summary>
        /// The response carries no token or Id, only IsOffline and the fields copied from the
        /// stored login data. If it is then passed to SaveLoginResponse, Id falls back to
        /// EmployeeNumber and an empty token is stored.
        /// </summary>
        public async Task<LoginResponse> ProceedOfflineLoginAsync(string employeeId, string password)
        {
            var response = new LoginResponse
            {
                IsOffline = true
            };

            var passwordHashed = await SecureStorage.GetAsync(HashedPasswordKey);

            // With no hash stored, because there was no earlier online login or the value was
            // removed, offline login is refused before any password check.
            if (string.IsNullOrEmpty(passwordHashed))
            {
                throw new Exception("Offline login not available");
            }

            if (PasswordHelper.VerifyPassword(employeeId, password, passwordHashed))
            {
                var loginResponseString = SecureStorage.GetAsync(LoginDataKey).ConfigureAwait(true).GetAwaiter().GetResult();
                // When no login data was stored, the login still succeeds, but the response holds
                // only IsOffline set to true.
                if (loginResponseString != null)
                {
                    var loginResponse = JsonConvert.DeserializeObject<LoginResponse>(loginResponseString);
                    if (loginResponse != null)
                    {
                        response.Name = loginResponse.Name;
                        response.Department = loginResponse.Department;
                        response.Position = loginResponse.Position;
                        response.EmployeeNumber = loginResponse.EmployeeNumber;
                    }
                }

                return response;
            }
            else
            {
                throw new Exception("Incorrect user ID or password");
            }
        }

        /// <summary>
        /// Returns the stored URL whenever one exists and ignores tenantID in that case, and Logout
        /// does not remove it. It returns null when the directory request fails, an empty string
        /// when no entry matches, and otherwise the matched URL, which is also made the current
        /// endpoint and stored.
        /// </summary>
        public async Task<string> GetApiUrl(string tenantID)
        {
            var cacheApiUrl = await SecureStorage.GetAsync(UriKey);

            if (!string.IsNullOrEmpty(cacheApiUrl))
            {
                Constants.BaseEndpoint = cacheApiUrl;
                return cacheApiUrl;
            }

            using var client = new HttpClient(new HttpClientHandler());

            using var response = await client.GetAsync(Constants.TenantDirectoryUrl);

            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var urlResponse = JsonConvert.DeserializeObject<List<TenantIDUrlResponses>>(await response.Content.ReadAsStringAsync());

            // Keys are matched exactly and case-sensitively, and the first matching entry wins.
            // For example, tenant "abc" does not match a key "ABC".
            var data = urlResponse.FirstOrDefault(a => a.key == tenantID);

            if (data != null)
            {
                Constants.BaseEndpoint = data.value;
                await SecureStorage.SetAsync(UriKey, data.value);
                return data.value;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns an already completed observable. Its work runs when the method is called, not
        /// when the result is subscribed.
        /// </summary>
        public IObservable<Unit> SaveLoginResponse(LoginResponse loginResponse, string hashedPassword)
        {
            // The access token is a secret, so it is kept in secure storage like the password hash.
            SecureStorage.SetAsync(AccessTokenKey, loginResponse.Token ?? "").ConfigureAwait(true).GetAwaiter().GetResult();
            // When the server sends no Id, the employee number is stored in its place.
            // GetLoginResponse later returns this single value as both Id and EmployeeNumber.
            Preferences.Set(EmployeeIdKey, loginResponse.Id ?? loginResponse.EmployeeNumber);
            Preferences.Set(EmployeeDeptKey, loginResponse.Department);
            Preferences.Set(EmployeePositionKey, loginResponse.Position);
            Preferences.Set(EmployeeNameKey, loginResponse.Name);
            Preferences.Set(IsLoginKey, true);
            if (!loginResponse.IsOffline)
            {
                // These writes are not awaited, so the method can return before they finish. The
                // offline branch leaves the stored hash and login data unchanged, which keeps
                // later offline logins possible.
                _ = SecureStorage.SetAsync(FirstLoginKey, "1");
                _ = SecureStorage.SetAsync(LoginDataKey, JsonConvert.SerializeObject(loginResponse));
                _ = SecureStorage.SetAsync(HashedPasswordKey, hashedPassword);
                Preferences.Set(IsOfflineModeKey, false);
            }
            else
            {
                Preferences.Set(IsOfflineModeKey, true);
            }

            return Observable.Return(Unit.Default);
        }

        /// <summary>
        /// Rebuilds the session from Preferences, with the token from SecureStorage, and restores
        /// the tenant endpoint; the same value is used for both Id and EmployeeNumber.
        /// </summary>
        public IObservable<LoginResponse> GetLoginResponse()
        {
            var accessToken = SecureStorage.GetAsync(AccessTokenKey).ConfigureAwait(true).GetAwaiter().GetResult() ?? "";
            var employeeId = Preferences.Get(EmployeeIdKey, "");
            var dept = Preferences.Get(EmployeeDeptKey, "");
            var name = Preferences.Get(EmployeeNameKey, "");
            var position = Preferences.Get(EmployeePositionKey, "");
            var api = SecureStorage.GetAsync(UriKey).ConfigureAwait(true).GetAwaiter().GetResult();
            if (!string.IsNullOrEmpty(api))
            {
                Constants.BaseEndpoint = api;
            }

            return Observable.Return(new LoginResponse() { Token = accessToken, Id = employeeId, Department = dept, EmployeeNumber = employeeId, Name = name, Position = position });
        }

        /// <summary>
        /// Only the token and the session Preferences are removed. The tenant URL, password hash
        /// and saved login data stay, so the endpoint and offline login still work after logout.
        /// Any failure while removing is ignored, and Unit is returned in every case.
        /// </summary>
        public IObservable<Unit> Logout()
        {
            this.IsProcessLogout = true;
            try
            {
                SecureStorage.Remove(AccessTokenKey);
                Preferences.Remove(EmployeeIdKey);
                Preferences.Remove(EmployeeDeptKey);
                Preferences.Remove(EmployeePositionKey);
                Preferences.Remove(EmployeeNameKey);
                Preferences.Remove(IsLoginKey);
            }
            catch { }

            try
            {
                return Observable.Return(Unit.Default);
            }
            catch (Exception)
            {
                return Observable.Return(Unit.Default);
            }

        }

        /// <summary>
        /// Reads false when the flag was never set or after Logout has removed it.
        /// </summary>
        public IObservable<bool> IsLogin()
        {
            return Observable.Return(Preferences.Get(IsLoginKey, false));
        }

        /// <summary>
        /// Set to true by Logout, and set to false at construction and at the start of Login.
        /// </summary>
        public bool IsProcessLogout { get; private set; }
    }
}
