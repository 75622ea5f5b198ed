/*
 * Turns the authentication service's login response into its token: GetTokenAsync maps each
 * response to its Token and awaits the stream as a task, whose result is the last token emitted
 * once the stream completes.
 */
using MobileTimesheet.Services.Employee.Authentication;
using Syreto.Services.Interfaces;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace MobileTimesheet.Services
{
    public class HttpHelper : IHttpHelper
    {
        private readonly IAuthenticationService _authenticationService;

        private const string UriKey = "URI_KEY";

        public HttpHelper(IAuthenticationService authenticationService = null)
        {
            // A service passed in is used; otherwise Splat's locator supplies one.
            _authenticationService = authenticationService ?? Locator.Current.GetService<IAuthenticationService>();
        }
        
        public async Task<string> GetTokenAsync()
        {
            var token = await _authenticationService.GetLoginResponse().Select(x => x.Token).ToTask();

            return token;
        }
    }
}
