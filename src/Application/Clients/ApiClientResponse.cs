/*
 * Result wrapper for ApiClient calls; the status, the success flag and EnsureSuccessStatusCode all
 * delegate to the stored HttpResponseMessage, so it must be set before they are read.
 */
using System.Net;

namespace DalleRio.Application.Clients;

public class ApiClientResponse<TModel> : ApiClientResponse
{
    public TModel? Content { get; set; }
}

public class ApiClientResponse
{
    public HttpResponseMessage HttpResponseMessage { get; set; }

    public HttpStatusCode StatusCode => HttpResponseMessage.StatusCode;

    public bool Success => HttpResponseMessage.IsSuccessStatusCode;

    public HttpResponseMessage EnsureSuccessStatusCode()
    {
        return HttpResponseMessage.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Can be set only inside this assembly; it is filled from a 400 body and is otherwise null.
    /// </summary>
    public Dictionary<string, string[]>? ValidationErrors { get; internal set; }

    public async Task<string> GetContentAsync()
    {
        return await HttpResponseMessage.Content.ReadAsStringAsync();
    }
}
