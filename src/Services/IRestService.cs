/*
 * Server HTTP access: an authentication check, GET returning a response or a stream, POST with
 * string content, and multipart POST. isAuthorize defaults to true, and the multipart POST has no
 * such switch.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace telbevo.Services
{
    public interface IRestService
    {
        Task<bool> IsAuthenticatedAsync(bool onResumeCheck = false);
        Task<HttpResponseMessage> GetResponseAsync(string path, bool isAuthorize = true);
        Task<System.IO.Stream> GetFileStreamAsync(string path, bool isAuthorize = true);
        Task<HttpResponseMessage> PostResponseAsync(string path, string content = "", bool isAuthorize = true);
        Task<HttpResponseMessage> PostResponseMultiPartAsync(string path, MultipartFormDataContent content);
    }
}
