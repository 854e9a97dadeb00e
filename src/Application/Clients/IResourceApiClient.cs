/*
 * Declares the CRUD calls of a resource client: list all or list through a LINQ-shaped query over
 * the resource model, get, create or update one resource, and delete by id, with results wrapped
 * in ApiClientResponse.
 */
using DalleRio.Application.Resources;

namespace DalleRio.Application.Clients;

/// <summary>
/// CRUD client for /api/{identifier}.
/// </summary>
public interface IResourceApiClient<TListResourceModel, TResourceModel> where TListResourceModel : IResource
    where TResourceModel : IResource
{
    Task<ApiClientResponse<IEnumerable<TListResourceModel>>> GetAsync();

    Task<ApiClientResponse<IEnumerable<TListResourceModel>>> GetAsync(
        Func<IQueryable<TResourceModel>, IQueryable<TResourceModel>>? query);

    Task<ApiClientResponse<TResourceModel>> GetAsync(Guid id);

    Task<ApiClientResponse<TResourceModel>> CreateAsync(TResourceModel resource);

    Task<ApiClientResponse<TResourceModel>> UpdateAsync(TResourceModel resource);

    Task<ApiClientResponse> DeleteAsync(Guid id);
}
