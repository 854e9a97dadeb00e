/*
 * Adds GET helpers that turn a query expression or a prebuilt ODataQuery into URL parameters
 * appended after '?', so requestUri must not already hold a query string. A null query sends the
 * plain URI.
 */
using DalleRio.Application.Clients.OData;
using DalleRio.Application.Extensions;

namespace DalleRio.Application.Clients;

public abstract class QueryableApiClient : ApiClient
{
    protected QueryableApiClient(HttpClient httpClient) : base(httpClient)
    {
    }

    protected virtual async Task<ApiClientResponse<TResponseModel>> GetAsync<TResponseModel, TQueryModel>(
        string requestUri, Func<IQueryable<TQueryModel>, IQueryable<TQueryModel>>? query)
    {
        // The lambda is applied to an empty queryable only to build an expression; no data is
        // enumerated before ToODataQuery converts it.
        var response = query is null
            ? await GetAsync<TResponseModel>(requestUri)
            : await GetAsync<TResponseModel>($"{requestUri}?{query(Enumerable.Empty<TQueryModel>().AsQueryable()).ToODataQuery().ToUrlParameters()}");

        return response;
    }

    protected virtual async Task<ApiClientResponse<TResponseModel>> GetAsync<TResponseModel, TQueryModel>(
        string requestUri, ODataQuery oDataQuery)
    {
        var response = oDataQuery is null
            ? await GetAsync<TResponseModel>(requestUri)
            : await GetAsync<TResponseModel>($"{requestUri}?{oDataQuery.ToUrlParameters()}");

        return response;
    }
}
