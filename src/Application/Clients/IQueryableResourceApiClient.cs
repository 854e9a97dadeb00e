/*
 * Extends the CRUD client with list queries written against a separate query model, either as a
 * LINQ function over IQueryable<TQueryModel> or as a prebuilt ODataQuery; both return list
 * resource models wrapped in ApiClientResponse.
 */
using DalleRio.Application.Clients.OData;
using DalleRio.Application.Resources;

namespace DalleRio.Application.Clients;

/// <summary>
/// Resource client whose queries are written against TQueryModel.
/// </summary>
public interface IQueryableResourceApiClient<TListResourceModel, TResourceModel, TQueryModel> :
    IResourceApiClient<TListResourceModel, TResourceModel>
    where TListResourceModel : IResource where TResourceModel : IResource where TQueryModel : IResource
{
    Task<ApiClientResponse<IEnumerable<TListResourceModel>>> GetAsync<TResponseModel, FilterModel>(
        Func<IQueryable<TQueryModel>, IQueryable<TQueryModel>>? query);

    Task<ApiClientResponse<IEnumerable<TListResourceModel>>> GetAsync<TResponseModel>(ODataQuery oDataQuery);
}
