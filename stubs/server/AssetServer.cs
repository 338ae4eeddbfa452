// Stand-in for the asset-information server. Its data folder holds one folder per site, named as the site's
// address (/s/<folder>), each with a site.xml: <site name="..."> holding <setting name="...">value</setting>,
// <service name="..."/>, <user name="..." password="..."/> and <channel name="..."/> (the chat's). The routes
// are mapped in Run.
using System.Net;
using System.Xml.Linq;

public static partial class AssetServer
{
    static string Data;

    public static int Run(int port, string data)
    {
        Data = data;
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
        WebApplication app = builder.Build();
        app.MapGet("/api/connect", (HttpRequest r) => Connect(null, r));
        app.MapGet("/s/{site}/api/connect", (string site, HttpRequest r) => Connect(site, r));
        MapMaps(app);
        MapChat(app);
        MapCards(app);
        MapShare(app);
        Console.WriteLine("Asset server on http://127.0.0.1:" + port + "/ with the sites in " + data);
        app.Run();
        return 0;
    }

    // A site's site.xml, or null when there is no such site.
    static XElement Site(string site)
    {
        string file = Path.Combine(Data, site, "site.xml");
        return File.Exists(file) ? XElement.Load(file) : null;
    }

    // Connect and sign in: a site's name, settings and services, with a token when the site has users (a
    // named user must be one of them); the list of sites when none is named and there are several.
    static IResult Connect(string site, HttpRequest r)
    {
        if (site == null)
        {
            string[] sites = Directory.GetDirectories(Data).Select(Path.GetFileName).Where(s => Site(s) != null).Order().ToArray();
            if (sites.Length != 1)
                return Xml(new XElement("sites", sites.Select(s => new XElement("site", Site(s).Attribute("name"), new XAttribute("url", s)))));
            site = sites[0];
        }
        XElement doc = Site(site);
        if (doc == null) return Results.NotFound();

        string user = r.Query["user"], password = r.Query["password"], token = "";
        if (!string.IsNullOrEmpty(user) || doc.Elements("user").Any())
        {
            if (!doc.Elements("user").Any(u => (string)u.Attribute("name") == user && (string)u.Attribute("password") == password))
                return Xml(new XElement("error", new XElement("message", "Authentication Required")));
            token = Guid.NewGuid().ToString("N");
        }
        return Xml(new XElement("site", doc.Attribute("name"), new XAttribute("url", site), new XAttribute("token", token),
            doc.Elements("setting"), doc.Elements("service")));
    }

    static IResult Xml(XElement reply) => Results.Content(reply.ToString(), "text/xml");
}
