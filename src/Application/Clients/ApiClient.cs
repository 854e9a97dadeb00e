/*
 * Abstract base for typed HTTP clients: each protected verb helper sends through the injected
 * HttpClient and serializes any request model as JSON with the shared case-insensitive options. It
 * then passes the reply to HandleResponseMessage. That step wraps the raw response in an
 * ApiClientResponse, reading Content only for 2xx replies and the field-to-messages map only for
 * 400 replies. Parse errors are logged and become default values rather than being thrown, so
 * callers judge success from the status, not from Content. Every helper goes through the handling
 * step, so subclasses can override it or any helper.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Serilog;

namespace DalleRio.Application.Clients;

public abstract class ApiClient
{
    protected ApiClient(HttpClient httpClient)
    {
        HttpClient = httpClient;
        // One options instance serves both request bodies and response parsing; case-insensitive
        // matching lets camelCase JSON names such as "errors" bind to PascalCase properties like
        // Errors.
        JsonSerializerOptions = new JsonSerializerOptions {PropertyNameCaseInsensitive = true};
    }

    protected HttpClient HttpClient { get; }

    protected JsonSerializerOptions JsonSerializerOptions { get; }

    protected virtual async Task<ApiClientResponse<TResponseModel>> GetAsync<TResponseModel>(string requestUri)
    {
        var response = await HttpClient.GetAsync(requestUri);
        return await HandleResponseMessage<TResponseModel>(response);
    }

    protected virtual async Task<ApiClientResponse<TResponseModel>> PostAsync<TRequestModel, TResponseModel>(string uri,
        TRequestModel value)
    {
        var response = await HttpClient.PostAsJsonAsync(uri, value, JsonSerializerOptions);
        return await HandleResponseMessage<TResponseModel>(response);
    }

    protected virtual async Task<ApiClientResponse> PostAsync<TRequestModel>(string uri, TRequestModel value)
    {
        var response = await HttpClient.PostAsJsonAsync(uri, value, JsonSerializerOptions);
        return await HandleResponseMessage(response);
    }

    protected virtual async Task<ApiClientResponse<TResponseModel>> PostAsync<TResponseModel>(string uri)
    {
        // A bodyless POST still sends an empty string body rather than no content; the bodyless
        // PUT and PATCH variants below do the same.
        var response = await HttpClient.PostAsync(uri, new StringContent(string.Empty));
        return await HandleResponseMessage<TResponseModel>(response);
    }

    protected virtual async Task<ApiClientResponse> PostAsync(string uri)
    {
        var response = await HttpClient.PostAsync(uri, new StringContent(string.Empty));
        return await HandleResponseMessage(response);
    }

    protected virtual async Task<ApiClientResponse<TResponseModel>> PutAsync<TRequestModel, TResponseModel>(
        string requestUri, TRequestModel value)
    {
        var response = await HttpClient.PutAsJsonAsync(requestUri, value, JsonSerializerOptions);
        return await HandleResponseMessage<TResponseModel>(response);
    }

    protected virtual async Task<ApiClientResponse<TResponseModel>> PutAsync<TResponseModel>(string requestUri)
    {
        var response = await HttpClient.PutAsync(requestUri, new StringContent(string.Empty));
        return await HandleResponseMessage<TResponseModel>(response);
    }

    protected virtual async Task<ApiClientResponse> PutAsync<TRequestModel>(string requestUri, TRequestModel value)
    {
        var response = await HttpClient.PutAsJsonAsync(requestUri, value, JsonSerializerOptions);
        return await HandleResponseMessage(response);
    }

    protected virtual async Task<ApiClientResponse> PutAsync(string requestUri)
    {
        var response = await HttpClient.PutAsync(requestUri, new StringContent(string.Empty));
        return await HandleResponseMessage(response);
    }

    protected virtual async Task<ApiClientResponse<TResponseModel>> PatchAsync<TRequestModel, TResponseModel>(
        string requestUri, TRequestModel value)
    {
        var response = await HttpClient.PatchAsJsonAsync(requestUri, value, JsonSerializerOptions);
        return await HandleResponseMessage<TResponseModel>(response);
    }

    protected virtual async Task<ApiClientResponse> PatchAsync<TRequestModel>(string requestUri, TRequestModel value)
    {
        var response = await HttpClient.PatchAsJsonAsync(requestUri, value, JsonSerializerOptions);
        return await HandleResponseMessage(response);
    }

    protected virtual async Task<ApiClientResponse> PatchAsync(string requestUri)
    {
        var response = await HttpClient.PatchAsync(requestUri, new StringContent(string.Empty));
        return await HandleResponseMessage(response);
    }

    protected virtual async Task<ApiClientResponse> DeleteAsync(string requestUri)
    {
        var response = await HttpClient.DeleteAsync(requestUri);
        return await HandleResponseMessage(response);
    }

    /// <summary>
    /// The object returned is an ApiClientResponse&lt;TResponseModel&gt; with Content read on
    /// success, though the declared return type is the untyped response.
    /// </summary>
    protected virtual async Task<ApiClientResponse> DeleteAsync<TResponseModel>(string requestUri)
    {
        var response = await HttpClient.DeleteAsync(requestUri);
        return await HandleResponseMessage<TResponseModel>(response);
    }

    /// <summary>
    /// Content and ValidationErrors never both read the body: a 400 is never a success code, so at
    /// most one of them is filled. For a 3xx, for any 4xx other than 400, or for a 5xx, both stay
    /// null and only HttpResponseMessage carries the outcome.
    /// </summary>
    protected virtual async Task<ApiClientResponse<T>> HandleResponseMessage<T>(HttpResponseMessage httpResponseMessage)
    {
        var apiClientResponse = new ApiClientResponse<T>
        {
            Content = httpResponseMessage.IsSuccessStatusCode ? await TryReadJsonAsync<T>(httpResponseMessage) : default,
            ValidationErrors =
                httpResponseMessage.StatusCode == HttpStatusCode.BadRequest
                    ? (await TryReadJsonAsync<ValidationErrors>(httpResponseMessage))?.Errors
                    : null,
            HttpResponseMessage = httpResponseMessage
        };

        return apiClientResponse;
    }

    /// <summary>
    /// Same as the typed overload but without Content; the body is read only on a 400.
    /// </summary>
    protected virtual async Task<ApiClientResponse> HandleResponseMessage(HttpResponseMessage httpResponseMessage)
    {
        var apiClientResponse = new ApiClientResponse
        {
            ValidationErrors =
                httpResponseMessage.StatusCode == HttpStatusCode.BadRequest
                    ? (await TryReadJsonAsync<ValidationErrors>(httpResponseMessage))?.Errors
                    : null,
            HttpResponseMessage = httpResponseMessage
        };

        return apiClientResponse;
    }

    /// <summary>
    /// Catches every exception from deserialization, such as a malformed or differently shaped
    /// body. It logs a warning tagged with the concrete client type and the request URI, then
    /// returns default. A 2xx reply with an unreadable body therefore yields a default Content.
    /// </summary>
    private async Task<T?> TryReadJsonAsync<T>(HttpResponseMessage httpResponseMessage)
    {
        try
        {
            return await httpResponseMessage.Content.ReadFromJsonAsync<T>(JsonSerializerOptions);
        }
        catch (Exception e)
        {
            Log.Logger.ForContext("ApiClientType", GetType())
                .Warning(e, "Exception occured while parsing JSON for request to '{absoluteUri}'",
                    httpResponseMessage?.RequestMessage?.RequestUri?.AbsoluteUri);
            return default;
        }
    }

    /// <summary>
    /// Expected shape of a 400 body: a top-level errors object that maps each field name to its
    /// messages; any other members are ignored.
    /// </summary>
    private class ValidationErrors
    {
        public Dictionary<string, string[]>? Errors { get; set; }
    }
}
