using System;
using System.Net;
using System.Net.Http;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using MobileTimesheet.Commons;
using MobileTimesheet.Services.EventArgs;
using Refit;
using Splat;
using Syreto.Services.Interfaces;

namespace Syreto.Services
{
    /// <summary>
    /// Refit client of the API T on the tenant's base endpoint, with the session's bearer token.
    /// The client is made again when the endpoint changes, since it is only known after login.
    /// </summary>
    public class ApiService<T> : IApiService<T>
    {
        private readonly TimeSpan _timeout;
        private readonly IHttpHelper _httpHelper;
        private string _endpoint;
        private T _client;

        public ApiService(TimeSpan timeout, IHttpHelper httpHelper = null)
        {
            _timeout = timeout;
            _httpHelper = httpHelper;
        }

        public T UserInitiated
        {
            get
            {
                if (_client == null || _endpoint != Constants.BaseEndpoint)
                {
                    _endpoint = Constants.BaseEndpoint;
                    var httpClient = new HttpClient(new LogoutHandler(new HttpClientHandler()))
                    {
                        BaseAddress = new Uri(_endpoint),
                        Timeout = _timeout
                    };
                    _client = RestService.For<T>(httpClient, new RefitSettings(new NewtonsoftJsonContentSerializer())
                    {
                        AuthorizationHeaderValueGetter = (request, cancellationToken) => new ValueTask<string>(
                            (_httpHelper ?? Locator.Current.GetService<IHttpHelper>()).GetTokenAsync())
                    });
                }

                return _client;
            }
        }

        /// <summary>
        /// A 401 means the session has ended: the registered logout subject, if any, is told.
        /// </summary>
        private class LogoutHandler : DelegatingHandler
        {
            public LogoutHandler(HttpMessageHandler innerHandler) : base(innerHandler)
            {
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                var response = await base.SendAsync(request, cancellationToken);
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    var logoutSubject = Locator.Current.GetService<ISubject<LogoutEventArgs>>();
                    logoutSubject?.OnNext(new LogoutEventArgs());
                    logoutSubject?.OnCompleted();
                }

                return response;
            }
        }
    }
}
