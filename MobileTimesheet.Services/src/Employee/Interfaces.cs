/*
 * Declares the sign-in and profile services: online or offline login, storing and reading the
 * login response, logout, login state and the user's profile.
 */
using System;
using System.Reactive;
using System.Threading.Tasks;
using MobileTimesheet.Models;
using MobileTimesheet.Models.Responses;

namespace MobileTimesheet.Services.Employee.Authentication
{
    public interface IAuthenticationService
    {
        IObservable<LoginResponse> Login(string employeeId, string password);
        Task<LoginResponse> ProceedOfflineLoginAsync(string employeeId, string password);
        Task<string> GetApiUrl(string tenantID);
        IObservable<Unit> SaveLoginResponse(LoginResponse loginResponse, string hashedPassword);
        IObservable<LoginResponse> GetLoginResponse();
        IObservable<Unit> Logout();
        IObservable<bool> IsLogin();
        bool IsProcessLogout { get; }
    }
}

namespace MobileTimesheet.Services.Employee.Profile
{
    public interface IProfileService
    {
        /// <summary>
        /// Takes no arguments, though the API's profile call needs an employee number and
        /// department, so an implementation supplies them itself.
        /// </summary>
        IObservable<User> GetProfile();
    }
}
