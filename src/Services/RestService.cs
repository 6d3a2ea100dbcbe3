/*
 * Sends GET and POST requests to paths appended to Constants.HTTPCLIENT_Base_Url through one
 * HttpClient built from the platform handler. Each send first sets or clears the client's default
 * Bearer header from PREF_Jwt, so the header reflects whichever call ran last.
 * IsAuthenticatedAsync uses GetResponseAsync to refresh the stored token. The other methods return
 * raw responses and let network exceptions reach the caller.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using Microsoft.Maui.Devices;
using telbevo.Data;
using telbevo.Models;

namespace telbevo.Services;

public class RestService : IRestService
{
    private readonly HttpClient _client;
    private readonly IHttpsClientHandlerService _httpsClientHandlerService;
    private readonly IJsonService _jsonService;
    private const string STRING_Bearer = "Bearer";

    public RestService(IHttpsClientHandlerService service, IJsonService jsonService)
    {
        _httpsClientHandlerService = service;
        _jsonService = jsonService;

        _client = new HttpClient(_httpsClientHandlerService.GetPlatformMessageHandler());
    }

    /// <summary>
    /// With onResumeCheck the result is false only for an explicit 401, so a network error or any
    /// other status still counts as authorized. Otherwise the result is true only when a non-empty
    /// token came back and was stored.
    /// </summary>
    public async Task<bool> IsAuthenticatedAsync(bool onResumeCheck = false)
    {
        bool success = false;
        bool isAuthorized = true;

        try
        {
            HttpResponseMessage httpResponseMessage = await GetResponseAsync("Token/RefreshLogin");

            if (httpResponseMessage.IsSuccessStatusCode)
            {
                string result = await httpResponseMessage.Content.ReadAsStringAsync();
                CommonValModel? token = _jsonService.TryDeserializeModel<CommonValModel?>(result);

                // Stores the refreshed token in PREF_Jwt with its UTC time; an empty value is treated
                // as failure.
                if (token?.Val.Length > 0)
                {
                    Preferences.Set(Constants.PREF_Jwt, token.Val);
                    Preferences.Set(Constants.PREF_LastRefreshToken, DateTime.UtcNow);
                    success = true;
                }
            }
            else
            {
                if (HttpStatusCode.Unauthorized == httpResponseMessage.StatusCode)
                {
                    isAuthorized = false;
                }
            }
        }
        catch
        {
        }

        return onResumeCheck ? isAuthorized : success;
    }
    public async Task<HttpResponseMessage> GetResponseAsync(string path, bool isAuthorize = true)
    {
        SetAuthorize(isAuthorize);
        HttpResponseMessage response = await _client.GetAsync(new Uri($"{Constants.HTTPCLIENT_Base_Url}{path}"));

        return response;
    }
    /// <summary>
    /// GetStreamAsync throws for a non-success status rather than returning a response.
    /// </summary>
    public async Task<Stream> GetFileStreamAsync(string path, bool isAuthorize = true)
    {
        SetAuthorize(isAuthorize);
        var stream = await _client.GetStreamAsync(new Uri($"{Constants.HTTPCLIENT_Base_Url}{path}"));

        return stream;
    }
    /// <summary>
    /// The body is sent as UTF-8 JSON; an empty content string posts an empty body.
    /// </summary>
    public async Task<HttpResponseMessage> PostResponseAsync(string path, string content = "", bool isAuthorize = true)
    {
        SetAuthorize(isAuthorize);

        var stringContent = new StringContent(content, Encoding.UTF8, "application/json");
        HttpResponseMessage response = await _client.PostAsync(new Uri($"{Constants.HTTPCLIENT_Base_Url}{path}"), stringContent);

        return response;
    }
    /// <summary>
    /// Always sends the Bearer token, unlike the other methods.
    /// </summary>
    public async Task<HttpResponseMessage> PostResponseMultiPartAsync(string path, MultipartFormDataContent content)
    {
        SetAuthorize(true);
       	
        HttpResponseMessage response = await _client.PostAsync(new Uri($"{Constants.HTTPCLIENT_Base_Url}{path}"), content);
       	
        return response;
    }
    /// <summary>
    /// Mutates DefaultRequestHeaders on the shared client, so the header applies to every later
    /// request until the next call changes it.
    /// </summary>
    private void SetAuthorize(bool isOn)
    {
        if (isOn)
        {
            _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(STRING_Bearer, Preferences.Get(Constants.PREF_Jwt, string.Empty));
        }
        else
        {
            _client.DefaultRequestHeaders.Authorization = null;
        }

    }
}
