/*
 * Delegating handler that lets every registered IDefaultHeaderProvider rewrite the outgoing
 * request in descending priority, then inspect the response in that same order. A provider whose
 * ReadAsync returns Continue false keeps later providers from seeing the response.
 */
namespace DalleRio.Application.Clients;

public class BaseMessageHandler : DelegatingHandler
{
    private readonly IEnumerable<IDefaultHeaderProvider> _headerProviders;

    public BaseMessageHandler(IEnumerable<IDefaultHeaderProvider> headerProviders)
    {
        // The ordering is deferred and recomputed on each enumeration; OrderByDescending is
        // stable, so providers with equal priority keep the order in which they were supplied.
        _headerProviders = headerProviders.OrderByDescending(i => i.Priority);
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        foreach (var headerProvider in _headerProviders)
        {
            request = await headerProvider.WriteAsync(request);
        }

        var httpResponseMessage = await base.SendAsync(request, cancellationToken);

        foreach (var headerProvider in _headerProviders)
        {
            var result = await headerProvider.ReadAsync(httpResponseMessage);

            httpResponseMessage = result.HttpResponseMessage;

            if (!result.Continue)
            {
                return httpResponseMessage;
            }
        }

        return httpResponseMessage;
    }
}
