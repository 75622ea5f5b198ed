/*
 * Stands in for sign-in with a fixed sample employee. Login, offline login and GetLoginResponse
 * all give that same response, whatever credentials are passed. SaveLoginResponse sets a login
 * flag, Logout clears it, and IsLogin reports it.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using MobileTimesheet.Models.Responses;

namespace MobileTimesheet.Services.Employee.Authentication
{
    /// <summary>
    /// Sample sign-in for testing: every login succeeds as the sample employee and nothing is
    /// stored.
    /// </summary>
    public class DummyAuthenticationService : IAuthenticationService
    {
        private bool _isLogin;

        /// <summary>
        /// Login does not set the flag; only SaveLoginResponse does.
        /// </summary>
        public IObservable<LoginResponse> Login(string employeeId, string password) => GetLoginResponse();

        public Task<LoginResponse> ProceedOfflineLoginAsync(string employeeId, string password) => GetLoginResponse().ToTask();

        public Task<string> GetApiUrl(string tenantID) => Task.FromResult("");

        public IObservable<Unit> SaveLoginResponse(LoginResponse loginResponse, string hashedPassword)
        {
            _isLogin = true;
            return Observable.Return(Unit.Default);
        }

        public IObservable<LoginResponse> GetLoginResponse() =>
            Observable.Return(new LoginResponse { Id = "0904", EmployeeNumber = "0904", Name = "Sample Employee", Position = "Supervisor" });

        public IObservable<Unit> Logout()
        {
            _isLogin = false;
            // Set by Logout and never cleared by this class.
            IsProcessLogout = true;
            return Observable.Return(Unit.Default);
        }

        /// <summary>
        /// Observable.Return captures the flag when IsLogin is called, not when it is subscribed.
        /// </summary>
        public IObservable<bool> IsLogin() => Observable.Return(_isLogin);

        public bool IsProcessLogout { get; private set; }
    }
}
