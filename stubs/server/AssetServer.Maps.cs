// The asset server stand-in's floor maps (see AssetServer.cs). A site's site.xml also holds the world rectangle
// that its maps cover, <bounds minx miny width height/> (y grows downward), and its levels, top first, as
// <map name image [tlx tly brx bry] [current]/>, whose images lie in the site's maps folder. The site's
// assets.xml places its assets: <assets><asset id name x y level/></assets>, where level names a map.
using System.Xml.Linq;

public static partial class AssetServer
{
    static void MapMaps(WebApplication app)
    {
        app.MapGet("/s/{site}/api/getmaps", Maps);
        app.MapGet("/s/{site}/maps/{file}", (string site, string file) =>
        {
            string path = Path.Combine(Data, site, "maps", file);
            return File.Exists(path) ? Results.File(path, file.EndsWith(".png") ? "image/png" : "image/jpeg") : Results.NotFound();
        });
    }

    // The maps for asset id: the bounds, the levels with their images, and the positions of the asset and of the
    // other asset named, in that order. An asset that no map places has no maps.
    static IResult Maps(string site, int id, int? asset)
    {
        XElement doc = Site(site);
        if (doc == null) return Results.NotFound();
        List<string> levels = doc.Elements("map").Select(m => (string)m.Attribute("name")).ToList();
        XElement[] pins = new[] { Asset(site, id), asset == null ? null : Asset(site, asset.Value) }
            .Where(a => a != null && levels.Contains((string)a.Attribute("level")))
            .Select(a => new XElement("asset", a.Attribute("name"), a.Attribute("id"), a.Attribute("x"), a.Attribute("y"),
                new XAttribute("onlevel", levels.IndexOf((string)a.Attribute("level")) + 1))).ToArray();
        XElement reply = new XElement("maps", doc.Element("bounds") ?? new XElement("bounds",
            new XAttribute("minx", 0), new XAttribute("miny", 0), new XAttribute("width", 0), new XAttribute("height", 0)));
        if (pins.Length > 0 && (int)pins[0].Attribute("id") == id)
            reply.Add(doc.Elements("map").Select(m => new XElement("map", m.Attributes().Where(a => a.Name != "image"),
                new XAttribute("src", "/s/" + site + "/maps/" + (string)m.Attribute("image")))), pins);
        return Xml(reply);
    }

    // An asset of a site's assets.xml, or null.
    static XElement Asset(string site, int id)
    {
        string file = Path.Combine(Data, site, "assets.xml");
        return File.Exists(file) ? XElement.Load(file).Elements("asset").FirstOrDefault(a => (int)a.Attribute("id") == id) : null;
    }
}
