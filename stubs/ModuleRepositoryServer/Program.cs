// Stands in for module repository servers, which this project can't have: a small ASP.NET Core
// minimal API that serves every folder under its data folder (setting --data, default the data/
// beside the program) as one repository at /{folder}, with the REST routes that the library's
// ModuleRepositoryClient calls.
using System.Text.Json.Nodes;

StubServer.Build(args).Run();

public static class StubServer
{
    /// <summary>
    /// Builds the server from its arguments (--urls, --data); Program runs it, the tests start it
    /// in-process.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.Create(args);
        var dataFolder = Path.GetFullPath(app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"));

        // Each repository is a folder; one holding an api-key file wants that key as a Bearer token.
        var repository = app.MapGroup("/{repo}/api").AddEndpointFilter(async (context, next) =>
        {
            var request = context.HttpContext.Request;
            var folder = Path.Combine(dataFolder, (string)request.RouteValues["repo"]!);
            if (!Directory.Exists(folder))
            {
                return Results.NotFound();
            }

            var keyFile = Path.Combine(folder, "api-key");
            if (File.Exists(keyFile) && request.Headers.Authorization != $"Bearer {File.ReadAllText(keyFile).Trim()}")
            {
                return Results.Unauthorized();
            }

            context.HttpContext.Items["folder"] = folder;
            return await next(context);
        });

        repository.MapGet("/health", () => Results.Ok());
        repository.MapGet("/modules", (HttpContext http) => Newest(http));
        // Name or one of the tags contains the query, ignoring case; an empty query gives all.
        repository.MapGet("/modules/search", (HttpContext http, string? q) =>
            Newest(http).Where(module => Contains(module["name"], q) || module["tags"]!.AsArray().Any(tag => Contains(tag, q))));
        repository.MapGet("/modules/{id}", (HttpContext http, string id) =>
            Newest(http).FirstOrDefault(module => (string)module["id"]! == id) is { } found ? Results.Ok(found) : Results.NotFound());
        repository.MapGet("/modules/{id}/versions", (HttpContext http, string id) =>
            Versions(http).Where(module => (string)module["id"]! == id));
        repository.MapGet("/modules/{id}/{version}/download", (HttpContext http, string id, string version) =>
        {
            var package = Path.Combine((string)http.Items["folder"]!, "packages", $"{id}.{version}.nupkg");
            return File.Exists(package) ? Results.File(package, "application/octet-stream") : Results.NotFound();
        });

        return app;
    }

    /// <summary>
    /// Every module version that the repository's modules.json holds.
    /// </summary>
    private static IEnumerable<JsonObject> Versions(HttpContext http) =>
        JsonNode.Parse(File.ReadAllText(Path.Combine((string)http.Items["folder"]!, "modules.json")))!
            .AsArray().Select(module => module!.AsObject());

    /// <summary>
    /// The most recently published version of each module.
    /// </summary>
    private static IEnumerable<JsonObject> Newest(HttpContext http) =>
        Versions(http).GroupBy(module => (string)module["id"]!)
            .Select(versions => versions.MaxBy(module => (DateTime)module["publishedDate"]!)!);

    private static bool Contains(JsonNode? text, string? query) =>
        ((string)text!).Contains(query ?? string.Empty, StringComparison.OrdinalIgnoreCase);
}
