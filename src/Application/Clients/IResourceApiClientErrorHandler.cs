namespace DalleRio.Application.Clients;

/// <summary>
/// Handed in by the library's caller; gets every unsuccessful response of a resource client other
/// than a 400.
/// </summary>
public interface IResourceApiClientErrorHandler
{
    Task OnUnsuccessResponseAsync(HttpResponseMessage httpResponseMessage);
}
