/*
 * Starts the WebAssembly host and exposes five components as custom HTML elements, so they can be
 * embedded in ordinary pages. It also registers the HTTP clients those components resolve. A
 * default scoped HttpClient points at the host's base address. Seven named clients take their base
 * addresses from configuration keys of the same name.
 */
using Blazor.Components;
using Blazor.Components.Finance.BusinessLicenseTaxCalculator;
using Blazor.Components.Finance.FeesRates;
using Blazor.Components.RentControl;

using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using Microsoft.Extensions.DependencyInjection;

using System;
using System.Net.Http;
using System.Threading.Tasks;




namespace Blazor.Components
{
    internal class Program
    {
        private static async Task Main(string[] args)
        {
            var builder = WebAssemblyHostBuilder.CreateDefault(args);

            builder.RootComponents.RegisterCustomElement<CkanKpi>("ckan-kpi");
            // Pages use the tag name, not the class name, for example
            // <business-license-tax-calculator>.
            builder.RootComponents.RegisterCustomElement<MainComponent>("business-license-tax-calculator");
            builder.RootComponents.RegisterCustomElement<FeesRatesComponent>("fees-rates");
            builder.RootComponents.RegisterCustomElement<MaximumAllowableRentsComponent>("maximum-allowable-rents");
            builder.RootComponents.RegisterCustomElement<UrbanRunoffMitigationLocations>("urban-runoff-mitigation-locations");
            // Unnamed client injected as HttpClient. The urban runoff component uses it to request
            // /api/urban-runoff-token relative to the site.
            builder.Services.AddScoped(_ => new HttpClient()
            { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });

            builder.Services.AddHttpClient("ArcGISAuth", client =>
            {
                // The null-forgiving operator only silences the compiler warning. If the key is
                // missing, new Uri throws when this client is first created.
                client.BaseAddress = new Uri(builder.Configuration["ArcGISAuth"]!);
            });

            builder.Services.AddHttpClient("ArcGIS", client =>
            {
                client.BaseAddress = new Uri(builder.Configuration["ArcGIS"]!);
            });

            builder.Services.AddHttpClient("ArcGISPortal", client =>
            {
                client.BaseAddress = new Uri(builder.Configuration["ArcGISPortal"]!);
            });

            builder.Services.AddHttpClient("DatastoreSearch", client =>
            {
                client.BaseAddress = new Uri(builder.Configuration["DatastoreSearch"]!);
            });

            builder.Services.AddHttpClient("ResourceShow", client =>
            {
                client.BaseAddress = new Uri(builder.Configuration["ResourceShow"]!);
            });

            builder.Services.AddHttpClient("PackageSearch", client =>
            {
                client.BaseAddress = new Uri(builder.Configuration["PackageSearch"]!);
            });

            builder.Services.AddHttpClient("DatastoreSearchSQL", client =>
            {
                client.BaseAddress = new Uri(builder.Configuration["DatastoreSearchSQL"]!);
            });


            // No services can be registered after Build; RunAsync starts the app and its custom
            // elements.
            await builder.Build().RunAsync();
        }
    }
}
