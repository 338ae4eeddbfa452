// The asset server stand-in's shared files (see AssetServer.cs): an upload to /s/<site>/share/attachfile, a
// multipart form with the file as "upload", is stored in the site's share folder under a new name ending in the
// file's own; the reply is its path, where the file is then served.
public static partial class AssetServer
{
    static void MapShare(WebApplication app)
    {
        app.MapPost("/s/{site}/share/attachfile", async (string site, HttpRequest r) =>
        {
            IFormFile file = r.HasFormContentType ? (await r.ReadFormAsync()).Files["upload"] : null;
            if (Site(site) == null || file == null) return Results.NotFound();
            string name = Guid.NewGuid().ToString("N").Substring(0, 8) + "_" + Path.GetFileName(file.FileName.Replace('\\', '/'));
            Directory.CreateDirectory(Path.Combine(Data, site, "share"));
            using (FileStream f = File.Create(Path.Combine(Data, site, "share", name))) await file.CopyToAsync(f);
            return Results.Text("/s/" + site + "/share/" + name);
        });
        app.MapGet("/s/{site}/share/{file}", (string site, string file) =>
        {
            string path = Path.Combine(Data, site, "share", file);
            return File.Exists(path) ? Results.File(path, "image/jpeg") : Results.NotFound();
        });
    }
}
