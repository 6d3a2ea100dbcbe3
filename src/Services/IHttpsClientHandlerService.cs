/*
 * Supplies the platform-specific HttpMessageHandler for HTTP use.
 */
using System.Net.Http;

namespace telbevo.Services
{
    public interface IHttpsClientHandlerService
    {
        HttpMessageHandler GetPlatformMessageHandler();
    }
}
