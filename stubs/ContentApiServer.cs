using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Stubs
{
    /// <summary>
    /// Stand-in for the sites' content API: serves the JSON files of a folder by the URL path that a service
    /// builds. The path "/company/1001" answers the file "company/1001.json"; a path with no file answers 404.
    /// </summary>
    public static class ContentApiServer
    {
        public static StubServer Start(string folder)
        {
            return new StubServer(app => app.MapGet("/{**path}", (string path) =>
            {
                string file = Path.Combine(folder, (path ?? "").TrimEnd('/') + ".json");
                return File.Exists(file)
                    ? Results.Text(File.ReadAllText(file), "application/json")
                    : Results.NotFound();
            }));
        }
    }
}
