using System.Net;
using Microsoft.Extensions.DependencyInjection;

namespace Blazor.Components.Tests;

/// <summary>
/// Serves the components' HTTP clients in tests: answers each request with the JSON body that the test's function gives
/// (404 where it gives none), and keeps the requests.
/// </summary>
public class TestHandler(Func<HttpRequestMessage, string?> answer) : HttpMessageHandler
{
    /// <summary>
    /// Every client shares this handler, so the list holds all requests in the order sent, and
    /// tests tell them apart by host.
    /// </summary>
    public List<HttpRequestMessage> Requests { get; } = new();

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Requests.Add(request);
        string? body = answer(request);
        // A null answer yields a 404 with no body.
        return Task.FromResult(body == null
            ? new HttpResponseMessage(HttpStatusCode.NotFound)
            : new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json") });
    }
}

public static class TestClients
{
    /// <summary>
    /// Registers the page's HttpClient (https://site.test/) and the named clients that Program registers (https://{name}.test/), served by <paramref name="handler"/>.
    /// </summary>
    public static void AddTestClients(this IServiceCollection services, TestHandler handler, params string[] names)
    {
        services.AddScoped(_ => new HttpClient(handler) { BaseAddress = new Uri("https://site.test/") });
        foreach (string name in names)
        {
            services.AddHttpClient(name, client => client.BaseAddress = new Uri($"https://{name.ToLowerInvariant()}.test/"))
                .ConfigurePrimaryHttpMessageHandler(() => handler);
        }
    }
}
