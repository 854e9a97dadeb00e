/*
 * Resource client whose list queries are written against TQueryModel instead of TResourceModel, so
 * the filterable shape can differ from the list items returned. Both overloads target
 * /api/{identifier} and fall back to the unfiltered list when the query is null. Responses still
 * pass through ResourceApiClient's error handling, which throws on a 400.
 */
using DalleRio.Application.Clients.OData;
using DalleRio.Application.Extensions;
using DalleRio.Application.Resources;

namespace DalleRio.Application.Clients;

public class
    QueryableResourceApiClient<TListResourceModel, TResourceModel, TQueryModel> : ResourceApiClient<
    TListResourceModel, TResourceModel>, IQueryableResourceApiClient<TListResourceModel, TResourceModel, TQueryModel>
    where TListResourceModel : IResource where TResourceModel : IResource where TQueryModel : IResource
{
    /// <summary>
    /// Passes all three values through unchanged; resourceApiIdentifier becomes the route segment.
    /// </summary>
    public QueryableResourceApiClient(HttpClient httpClient, IResourceApiClientErrorHandler resourceApiClientErrorHandler,
        string resourceApiIdentifier) : base(
        httpClient, resourceApiClientErrorHandler, resourceApiIdentifier)
    {
    }

    public virtual async Task<ApiClientResponse<IEnumerable<TListResourceModel>>> GetAsync<TResponseModel, FilterModel>(
        Func<IQueryable<TQueryModel>, IQueryable<TQueryModel>>? query)
    {
        // For example, the identifier products with a filter gives /api/products?<parameters>, and
        // the results deserialize as TListResourceModel.
        var response = query is null
            ? await GetAsync()
            : await GetAsync<IEnumerable<TListResourceModel>>(
                $"/api/{_resourceApiIdentifier}?{query(Enumerable.Empty<TQueryModel>().AsQueryable()).ToODataQuery().ToUrlParameters()}");
        return response;
    }

    public virtual async Task<ApiClientResponse<IEnumerable<TListResourceModel>>> GetAsync<TResponseModel>(
        ODataQuery oDataQuery)
    {
        var response = oDataQuery is null
            ? await GetAsync()
            : await GetAsync<IEnumerable<TListResourceModel>>($"/api/{_resourceApiIdentifier}?{oDataQuery.ToUrlParameters()}");

        return response;
    }
}
