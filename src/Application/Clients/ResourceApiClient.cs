/*
 * CRUD client for one REST resource under /api/{identifier}. Listing, create and update use the
 * collection route, while single get and delete append the Guid. Every response first goes through
 * HandleApiSpecificResponseMessage, which throws ValidationException on a 400 and hands other
 * failures to the injected error handler. Only then does the base class build the
 * ApiClientResponse.
 */
using System.Net;
using System.Net.Http.Json;
using DalleRio.Application.Common.Exceptions;
using DalleRio.Application.Resources;

namespace DalleRio.Application.Clients;

public class
    ResourceApiClient<TListResourceModel, TResourceModel> : QueryableApiClient,
    IResourceApiClient<TListResourceModel, TResourceModel> where TListResourceModel : IResource
    where TResourceModel : IResource
{
    private readonly IResourceApiClientErrorHandler _resourceApiClientErrorHandler;

    /// <summary>
    /// Protected so that subclasses build their routes from the same segment.
    /// </summary>
    protected readonly string _resourceApiIdentifier;

    public ResourceApiClient(HttpClient httpClient, IResourceApiClientErrorHandler resourceApiClientErrorHandler,
        string resourceApiIdentifier) : base(httpClient)
    {
        _resourceApiClientErrorHandler = resourceApiClientErrorHandler;
        _resourceApiIdentifier = resourceApiIdentifier;
    }

    public virtual async Task<ApiClientResponse<IEnumerable<TListResourceModel>>> GetAsync()
    {
        return await GetAsync<IEnumerable<TListResourceModel>>($"/api/{_resourceApiIdentifier}");
    }

    /// <summary>
    /// The query is written over TResourceModel while the results deserialize as
    /// TListResourceModel; a null query lists everything.
    /// </summary>
    public virtual async Task<ApiClientResponse<IEnumerable<TListResourceModel>>> GetAsync(
        Func<IQueryable<TResourceModel>, IQueryable<TResourceModel>>?
            query)
    {
        return await GetAsync<IEnumerable<TListResourceModel>, TResourceModel>($"/api/{_resourceApiIdentifier}", query);
    }

    public virtual async Task<ApiClientResponse<TResourceModel>> GetAsync(Guid id)
    {
        return await GetAsync<TResourceModel>($"/api/{_resourceApiIdentifier}/{id}");
    }

    public virtual async Task<ApiClientResponse<TResourceModel>> CreateAsync(TResourceModel resource)
    {
        return await PostAsync<TResourceModel, TResourceModel>($"/api/{_resourceApiIdentifier}", resource);
    }

    public virtual async Task<ApiClientResponse<TResourceModel>> UpdateAsync(TResourceModel resource)
    {
        return await PutAsync<TResourceModel, TResourceModel>($"/api/{_resourceApiIdentifier}", resource);
    }

    public virtual async Task<ApiClientResponse> DeleteAsync(Guid id)
    {
        return await DeleteAsync($"/api/{_resourceApiIdentifier}/{id}");
    }

    /// <summary>
    /// The API-specific check must run first, so a 400 throws before the base class tries to read
    /// the body as ValidationErrors.
    /// </summary>
    protected override async Task<ApiClientResponse<T>> HandleResponseMessage<T>(HttpResponseMessage httpResponseMessage)
    {
        await HandleApiSpecificResponseMessage(httpResponseMessage);
        return await base.HandleResponseMessage<T>(httpResponseMessage);
    }

    protected override async Task<ApiClientResponse> HandleResponseMessage(HttpResponseMessage httpResponseMessage)
    {
        await HandleApiSpecificResponseMessage(httpResponseMessage);
        return await base.HandleResponseMessage(httpResponseMessage);
    }

    /// <summary>
    /// If the error handler returns instead of throwing, the call still yields an ApiClientResponse
    /// with Content left at default. A 400 body that is not a JSON object of string arrays makes
    /// ReadFromJsonAsync throw here instead of producing a ValidationException.
    /// </summary>
    private async Task HandleApiSpecificResponseMessage(HttpResponseMessage httpResponseMessage)
    {
        if (httpResponseMessage.StatusCode == HttpStatusCode.BadRequest)
        {
            throw new ValidationException(
                await httpResponseMessage.Content.ReadFromJsonAsync<Dictionary<string, string[]>>());
        }

        if (!httpResponseMessage.IsSuccessStatusCode)
            await _resourceApiClientErrorHandler.OnUnsuccessResponseAsync(httpResponseMessage);
    }
}
