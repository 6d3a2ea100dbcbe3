/*
 * Supplies the Android HTTP handler that RestService builds its client from, accepting a server
 * certificate only when platform validation reported no SSL policy errors.
 */
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Xamarin.Android.Net;

namespace telbevo.Services;

public class HttpsClientHandlerService : IHttpsClientHandlerService
{
    public HttpMessageHandler GetPlatformMessageHandler()
    {
        return new AndroidMessageHandler()
        {
		    ServerCertificateCustomValidationCallback = (HttpRequestMessage message, X509Certificate2 cert, X509Chain chain, SslPolicyErrors errors) =>
			{
				return errors == SslPolicyErrors.None;
			}
        };
    }
}
