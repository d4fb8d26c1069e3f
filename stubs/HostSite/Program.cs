// Stand-in for the city's website, which embeds the app's custom elements: it serves the app and its page,
// and stands in for the site's token endpoint, its CKAN data portal and the ArcGIS feature service.
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

app.UseBlazorFrameworkFiles();
app.UseStaticFiles();

// The city site gets a token for its ArcGIS account; this stand-in issues one that its ArcGIS stand-in accepts.
string token = Guid.NewGuid().ToString("N");
app.MapGet("/api/urban-runoff-token", () => token);
ArcGis.Map(app, token);
Ckan.Map(app);

// The fee schedule link shows an icon of the city site's theme; this stand-in serves a blank placeholder.
app.MapGet("/City.Theme/Icons/pdf (White).png", () => Results.File(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII="), "image/png"));

app.MapFallbackToFile("index.html");

app.Run();
