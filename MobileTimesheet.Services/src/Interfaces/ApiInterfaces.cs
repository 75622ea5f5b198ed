using System.Threading.Tasks;

namespace Syreto.Services.Interfaces
{
    /// <summary>
    /// Hands out the REST client of the API T.
    /// </summary>
    public interface IApiService<T>
    {
        T UserInitiated { get; }
    }

    public interface IHttpHelper
    {
        Task<string> GetTokenAsync();
    }
}
