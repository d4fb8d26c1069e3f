using Blazor.Components;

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
            builder.Services.AddScoped(_ => new HttpClient()
            { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });

            builder.Services.AddHttpClient("ArcGISAuth", client =>
            {
                client.BaseAddress = new Uri("https://www.arcgis.com/sharing/rest/oauth2/token");
            });

            builder.Services.AddHttpClient("ArcGIS", client =>
            {
                client.BaseAddress = new Uri("https://services1.arcgis.com/");
            });

            builder.Services.AddHttpClient("ArcGISPortal", client =>
            {
                client.BaseAddress = new Uri("https://gis.city.example/");
            });

            builder.Services.AddHttpClient("DatastoreSearch", client =>
            {
                client.BaseAddress = new Uri("https://data.city.example/api/3/action/datastore_search");
            });

            builder.Services.AddHttpClient("PackageSearch", client =>
            {
                client.BaseAddress = new Uri("https://data.city.example/api/3/action/package_search");
            });

            builder.Services.AddHttpClient("DatastoreSearchSQL", client =>
            {
                client.BaseAddress = new Uri("https://data.city.example/api/3/action/datastore_search_sql");
            });


            await builder.Build().RunAsync();
        }
    }
}
