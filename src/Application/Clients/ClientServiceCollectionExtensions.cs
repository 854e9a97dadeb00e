/*
 * Both overloads configure every HttpClient the factory creates and attach a new
 * BaseMessageHandler built from all IDefaultHeaderProvider services in the container. They differ
 * only in the optional caller hook, and each returns the IHttpClientBuilder so callers can chain
 * further handlers.
 */
using System.Net.Http.Headers;
using Microsoft.Extensions.DependencyInjection;

namespace DalleRio.Application.Clients;

/// <summary>
/// Registers typed clients that always accept JSON and share a base address; their requests go through
/// BaseMessageHandler, which runs the registered IDefaultHeaderProviders.
/// </summary>
public static class ClientServiceCollectionExtensions
{
    public static IHttpClientBuilder AddApiClient<TClient, TImplementation>(this IServiceCollection services,
        Uri baseAddress, Action<HttpClient> configureClient)
        where TClient : class where TImplementation : class, TClient
    {
        return services.AddHttpClient<TClient, TImplementation>(options =>
        {
            options.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            options.BaseAddress = baseAddress;
            // Runs after the defaults, so the caller can replace the base address or add headers;
            // a null action is skipped.
            configureClient?.Invoke(options);
        }).AddHttpMessageHandler(provider => new BaseMessageHandler(provider.GetServices<IDefaultHeaderProvider>()));
    }

    public static IHttpClientBuilder AddApiClient<TClient, TImplementation>(this IServiceCollection services,
        Uri baseAddress)
        where TClient : class where TImplementation : class, TClient
    {
        return services.AddHttpClient<TClient, TImplementation>(options =>
        {
            options.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            options.BaseAddress = baseAddress;
        }).AddHttpMessageHandler(provider => new BaseMessageHandler(provider.GetServices<IDefaultHeaderProvider>()));
    }
}
