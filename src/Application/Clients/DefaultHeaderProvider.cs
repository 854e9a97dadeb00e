/*
 * Contract for the providers that BaseMessageHandler runs around each request. The default members
 * pass the request and the response through unchanged and signal continue, so an implementer
 * overrides only the side it needs.
 */
namespace DalleRio.Application.Clients;

public class DefaultHeaderResponse
{
    public bool Continue { get; set; }

    public HttpResponseMessage HttpResponseMessage { get; set; }
}

public interface IDefaultHeaderProvider
{
    int Priority { get; }

    Task<HttpRequestMessage> WriteAsync(HttpRequestMessage httpRequestMessage)
    {
        return Task.FromResult(httpRequestMessage);
    }

    Task<DefaultHeaderResponse> ReadAsync(HttpResponseMessage httpResponseMessage)
    {
        return Task.FromResult(new DefaultHeaderResponse
        {
            Continue = true,
            HttpResponseMessage = httpResponseMessage
        });
    }
}
