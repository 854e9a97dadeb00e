/*
 * Tests the HTTP API clients against a stub handler that records each request with its body and
 * answers through a replaceable Respond delegate, so no network is used. The resource and
 * queryable clients put their URLs under api/ plus the resource name and pass failed responses to
 * an error handler, though CreateAsync throws on a 400. The plain ApiClient instead returns the
 * status, validation errors and raw content on its response. Registered header providers run in
 * descending priority when writing requests and reading responses, and one can stop the reading
 * chain.
 */
using System.Net;
using System.Net.Http.Json;
using DalleRio.Application.Clients;
using DalleRio.Application.Clients.OData;
using DalleRio.Application.Common.Exceptions;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace DalleRio.Application.Tests;

public class ClientTests
{
    private class StubHandler : HttpMessageHandler
    {
        /// <summary>
        /// The body is read as the request passes so tests can check what was serialized; a request
        /// without content records null.
        /// </summary>
        public readonly List<(HttpRequestMessage Request, string Body)> Requests = new();
        public Func<HttpRequestMessage, HttpResponseMessage> Respond = _ => new HttpResponseMessage(HttpStatusCode.OK);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Requests.Add((request, request.Content is null ? null : await request.Content.ReadAsStringAsync(cancellationToken)));
            var response = Respond(request);
            // The response built by Respond has no request attached, so the stub links it as a
            // real handler would.
            response.RequestMessage = request;
            return response;
        }
    }

    private class ErrorHandler : IResourceApiClientErrorHandler
    {
        public readonly List<HttpStatusCode> StatusCodes = new();

        public Task OnUnsuccessResponseAsync(HttpResponseMessage httpResponseMessage)
        {
            StatusCodes.Add(httpResponseMessage.StatusCode);
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Writes its priority into an X-Order header and records its priority when reading; stop makes
    /// ReadAsync return Continue = false.
    /// </summary>
    private class HeaderProvider(int priority, List<int> reads, bool stop = false) : IDefaultHeaderProvider
    {
        public int Priority => priority;

        public Task<HttpRequestMessage> WriteAsync(HttpRequestMessage httpRequestMessage)
        {
            httpRequestMessage.Headers.Add("X-Order", priority.ToString());
            return Task.FromResult(httpRequestMessage);
        }

        public Task<DefaultHeaderResponse> ReadAsync(HttpResponseMessage httpResponseMessage)
        {
            reads.Add(priority);
            return Task.FromResult(new DefaultHeaderResponse { Continue = !stop, HttpResponseMessage = httpResponseMessage });
        }
    }

    /// <summary>
    /// Resource name "items"; the tests expect it under /api/items.
    /// </summary>
    public class ItemClient(HttpClient httpClient, IResourceApiClientErrorHandler errorHandler)
        : QueryableResourceApiClient<Item, Item, Item>(httpClient, errorHandler, "items");

    private class VerbClient(HttpClient httpClient) : ApiClient(httpClient)
    {
        public Task<ApiClientResponse<Item>> Get(string uri) => GetAsync<Item>(uri);
        public Task<ApiClientResponse<Item>> Post(Item item) => PostAsync<Item, Item>("/post", item);
        public Task<ApiClientResponse> Put(Item item) => PutAsync("/put", item);
        public Task<ApiClientResponse<Item>> Patch(Item item) => PatchAsync<Item, Item>("/patch", item);
        public Task<ApiClientResponse> Delete() => DeleteAsync("/delete");
        public Task<ApiClientResponse> PostEmpty() => PostAsync("/empty");
        public Task<ApiClientResponse<Item>> PostNothing() => PostAsync<Item>("/post");
        public Task<ApiClientResponse<Item>> PutNothing() => PutAsync<Item>("/put");
        public Task<ApiClientResponse> PutEmpty() => PutAsync("/put");
        public Task<ApiClientResponse> PatchEmpty() => PatchAsync("/patch");
    }

    private static readonly Guid ItemId = Guid.NewGuid();
    private readonly StubHandler _stub = new();
    private readonly ErrorHandler _errors = new();

    /// <summary>
    /// JsonContent writes camelCase names such as "id" and "name", yet the clients below still read
    /// them into Item.
    /// </summary>
    private static HttpResponseMessage Json(HttpStatusCode statusCode, object body) => new(statusCode) { Content = JsonContent.Create(body) };

    /// <summary>
    /// Every client shares the same stub and error handler, so requests and failures from all calls
    /// accumulate in order.
    /// </summary>
    private ItemClient Client() => new(new HttpClient(_stub) { BaseAddress = new Uri("http://api.test/") }, _errors);

    [Fact]
    public async Task AddApiClientSendsThroughHeaderProviders()
    {
        var reads = new List<int>();
        _stub.Respond = _ => Json(HttpStatusCode.OK, new { id = ItemId, name = "Pizza" });
        // Providers are registered with priority 1 first, yet the header values and reads are
        // expected in the order 5 then 1.
        var services = new ServiceCollection()
            .AddSingleton<IResourceApiClientErrorHandler>(_errors)
            .AddSingleton<IDefaultHeaderProvider>(new HeaderProvider(1, reads))
            .AddSingleton<IDefaultHeaderProvider>(new HeaderProvider(5, reads));
        // The stub becomes the primary handler beneath the header-provider handler, so the written
        // headers appear on the recorded request.
        services.AddApiClient<IQueryableResourceApiClient<Item, Item, Item>, ItemClient>(new Uri("http://api.test/"))
            .ConfigurePrimaryHttpMessageHandler(() => _stub);
        using var provider = services.BuildServiceProvider();

        var response = await provider.GetRequiredService<IQueryableResourceApiClient<Item, Item, Item>>().GetAsync(ItemId);

        Assert.True(response.Success);
        Assert.Equal("Pizza", response.Content.Name);
        var request = _stub.Requests.Single().Request;
        // The base address plus api/items/{id}.
        Assert.Equal($"http://api.test/api/items/{ItemId}", request.RequestUri.ToString());
        Assert.Equal("application/json", request.Headers.Accept.Single().MediaType);
        Assert.Equal(new[] { "5", "1" }, request.Headers.GetValues("X-Order"));
        Assert.Equal(new[] { 5, 1 }, reads);
    }

    [Fact]
    public async Task HeaderProviderCanStopTheResponseChain()
    {
        var reads = new List<int>();
        // Providers are passed in ascending order. The priority-3 provider reads first and stops
        // the chain, so provider 1 never reads and reads holds only 3.
        var handler = new BaseMessageHandler(new[] { new HeaderProvider(1, reads), new HeaderProvider(3, reads, stop: true) }) { InnerHandler = _stub };

        await new HttpMessageInvoker(handler).SendAsync(new HttpRequestMessage(HttpMethod.Get, "http://api.test/"), CancellationToken.None);

        Assert.Equal(new[] { 3 }, reads);
    }

    [Fact]
    public async Task ResourceClientCrudAndErrors()
    {
        var client = Client();
        var item = new Item { Id = ItemId, Name = "Pizza" };
        // GET answers with a list and every other verb with the single item.
        _stub.Respond = request => request.Method == HttpMethod.Get ? Json(HttpStatusCode.OK, new[] { item }) : Json(HttpStatusCode.OK, item);

        Assert.Equal(ItemId, Assert.Single((await client.GetAsync()).Content).Id);
        Assert.Equal("Pizza", (await client.CreateAsync(item)).Content.Name);
        Assert.Equal("Pizza", (await client.UpdateAsync(item)).Content.Name);
        Assert.True((await client.DeleteAsync(ItemId)).Success);
        // Create and update go to the collection path; only delete adds the id.
        Assert.Equal(new[] { "GET /api/items", "POST /api/items", "PUT /api/items", $"DELETE /api/items/{ItemId}" },
            _stub.Requests.Select(i => $"{i.Request.Method} {i.Request.RequestUri.AbsolutePath}"));
        // The request body uses the declared property name "Name", not camelCase.
        Assert.Contains("\"Name\":\"Pizza\"", _stub.Requests[1].Body);

        // Here the 400 body is a plain field-to-messages dictionary, which CreateAsync turns into
        // ValidationException.Failures. The ApiClient test below instead expects the messages
        // under an "errors" property.
        _stub.Respond = _ => Json(HttpStatusCode.BadRequest, new Dictionary<string, string[]> { ["Name"] = new[] { "required" } });
        var validation = await Assert.ThrowsAsync<ValidationException>(() => client.CreateAsync(item));
        Assert.Equal(new[] { "required" }, validation.Failures["Name"]);

        _stub.Respond = _ => new HttpResponseMessage(HttpStatusCode.NotFound);
        // A 404 does not throw: the response is unsuccessful with null content. The handler's list
        // holds only NotFound, so the 400 that threw above was not passed to it.
        var missing = await client.GetAsync(ItemId);
        Assert.False(missing.Success);
        Assert.Null(missing.Content);
        Assert.Equal(new[] { HttpStatusCode.NotFound }, _errors.StatusCodes);
    }

    [Fact]
    public async Task QueryableClientSendsODataQueries()
    {
        var client = Client();
        _stub.Respond = _ => Json(HttpStatusCode.OK, Array.Empty<Item>());

        // The LINQ calls become OData options: the Where becomes $filter=Active, Take(2) becomes
        // $top=2 and OrderBy becomes $orderby=Name. An ODataQuery with Skip 4 gives $skip=4, and a
        // null query or null function sends the bare path.
        await client.GetAsync(q => q.Where(i => i.Active).Take(2));
        await client.GetAsync<Item, Item>(q => q.OrderBy(i => i.Name));
        await client.GetAsync<Item>(new ODataQuery { Skip = 4 });
        await client.GetAsync<Item>((ODataQuery)null);
        await client.GetAsync((Func<IQueryable<Item>, IQueryable<Item>>)null);

        Assert.Equal(new[] { "/api/items?$filter=Active&$top=2", "/api/items?$orderby=Name", "/api/items?$skip=4", "/api/items", "/api/items" },
            _stub.Requests.Select(i => i.Request.RequestUri.PathAndQuery));
    }

    [Fact]
    public async Task ApiClientVerbsReadContentAndValidationErrors()
    {
        // VerbClient exposes ApiClient's protected verb helpers; the paths resolve against the
        // base address.
        var client = new VerbClient(new HttpClient(_stub) { BaseAddress = new Uri("http://api.test/") });
        var item = new Item { Name = "Pizza" };
        // The body echoes the HTTP method, so each Content shows which verb was sent.
        _stub.Respond = request => Json(HttpStatusCode.OK, new { name = request.Method.Method });

        Assert.Equal("GET", (await client.Get("/get")).Content.Name);
        Assert.Equal("POST", (await client.Post(item)).Content.Name);
        Assert.True((await client.Put(item)).Success);
        Assert.Equal("PATCH", (await client.Patch(item)).Content.Name);
        Assert.True((await client.Delete()).Success);
        Assert.True((await client.PostEmpty()).Success);
        Assert.Equal(new[] { "GET /get", "POST /post", "PUT /put", "PATCH /patch", "DELETE /delete", "POST /empty" },
            _stub.Requests.Select(i => $"{i.Request.Method} {i.Request.RequestUri.AbsolutePath}"));

        // ApiClient does not throw on a 400: Content is null and the messages are read from the
        // "errors" property into ValidationErrors.
        _stub.Respond = _ => Json(HttpStatusCode.BadRequest, new { errors = new Dictionary<string, string[]> { ["Name"] = new[] { "required" } } });
        var invalid = await client.Post(item);
        Assert.Null(invalid.Content);
        Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
        Assert.Equal(new[] { "required" }, invalid.ValidationErrors["Name"]);

        // A 500 leaves Content null even though its body would parse, and ValidationErrors is
        // null; EnsureSuccessStatusCode then throws.
        _stub.Respond = _ => Json(HttpStatusCode.InternalServerError, new { name = "x" });
        var failed = await client.Get("/get");
        Assert.Null(failed.Content);
        Assert.Null(failed.ValidationErrors);
        Assert.Throws<HttpRequestException>(() => failed.EnsureSuccessStatusCode());

        // An unparsable body on a 200 gives null Content rather than an exception, and the raw
        // text is still available through GetContentAsync.
        _stub.Respond = _ => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent("not json") };
        var unreadable = await client.Get("/get");
        Assert.Null(unreadable.Content);
        Assert.Equal("not json", await unreadable.GetContentAsync());
    }

    [Fact]
    public async Task BodyLessVerbsSendAnEmptyBody()
    {
        var client = new VerbClient(new HttpClient(_stub) { BaseAddress = new Uri("http://api.test/") });
        _stub.Respond = request => Json(HttpStatusCode.OK, new { name = request.Method.Method });

        Assert.Equal("POST", (await client.PostNothing()).Content.Name);
        Assert.Equal("PUT", (await client.PutNothing()).Content.Name);
        Assert.True((await client.PutEmpty()).Success);
        Assert.True((await client.PatchEmpty()).Success);
        Assert.Equal(new[] { "POST ", "PUT ", "PUT ", "PATCH " }, _stub.Requests.Select(i => $"{i.Request.Method} {i.Body}"));
    }
}
