// The asset server stand-in's asset cards (see AssetServer.cs). An asset of a site's assets.xml holds its card's
// details as child elements, which the reply copies after the asset's <id> and <name>: <description>,
// <fullname>, <properties> (an <artag> among them, whose <tagid> is the marker the asset is on), <alerts>,
// <isolation>, <upstreamalerts>, <zeroenergy>, <relationships>, <media>, <behaviours>. The live values are the
// ones these hold: a property's element whose node attribute names the value, an alert's status.
using Microsoft.AspNetCore.StaticFiles;
using System.Xml.Linq;

public static partial class AssetServer
{
    // The text properties as last seen (site>asset>property), and the changes noted, in order, with their site.
    static readonly Dictionary<string, string> Texts = new Dictionary<string, string>();
    static readonly List<KeyValuePair<string, string>> Changes = new List<KeyValuePair<string, string>>();

    static void MapCards(WebApplication app)
    {
        app.MapGet("/s/{site}/api/getardetails", Details);
        app.MapGet("/s/{site}/api/values", Values);
        app.MapGet("/s/{site}/clients", (string site, string platform, string client) => Site(site) is XElement doc
            ? Xml(new XElement("clients", doc.Elements("client").Where(c => (string)c.Attribute("name") == client && (string)c.Attribute("platform") == platform)))
            : Results.NotFound());
        app.MapGet("/media/warnings/{file}", (string file) => DataFile("media", "warnings", file));
        app.MapGet("/s/{site}/scripts/{file}", (string site, string file) => DataFile(site, "scripts", file));
        app.MapGet("/s/{site}/proxy/scriptitem/{asset}/{file}", (string site, string asset, string file) => DataFile(site, "scripts", asset, file));
    }

    // The assets on marker artag, or the asset numbered asset; an error when there is none.
    static IResult Details(string site, int? artag, int? asset)
    {
        if (Site(site) == null) return Results.NotFound();
        XElement[] all = Assets(site);
        Notice(site, all);
        XElement[] found = all.Where(a => asset != null ? (int)a.Attribute("id") == asset
            : a.Elements("properties").Elements("artag").Elements("tagid").Any(t => (int)t == artag)).ToArray();
        if (found.Length == 0)
            return Xml(new XElement("error", new XElement("message", asset != null ? "Unknown asset" : "Unknown tag")));
        return Xml(new XElement("response", found.Select(a => new XElement("asset",
            new XElement("id", (string)a.Attribute("id")), new XElement("name", (string)a.Attribute("name")), a.Elements()))));
    }

    // The values of the keys ("source:property:node", or "asset:-1:alert"), and the changes after number since.
    static IResult Values(string site, string keys, int since)
    {
        if (Site(site) == null) return Results.NotFound();
        XElement[] all = Assets(site);
        Notice(site, all);
        XElement reply = new XElement("values");
        foreach (string key in (keys ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            string[] k = key.Split(':');
            string value = null;
            if (k.Length == 3 && k[1] == "-1")
                value = (string)all.Elements("alerts").Elements().FirstOrDefault(a => (string)a.Attribute("id") == k[2])?.Attribute("status");
            else if (k.Length == 3)
            {
                XElement p = all.Elements("properties").Elements().FirstOrDefault(x => (string)x.Attribute("id") == k[1] && (string)x.Attribute("source") == k[0]);
                value = (string)(p?.Elements().FirstOrDefault(e => (string)e.Attribute("node") == k[2]) ?? p?.Element(k[2]));
            }
            if (value != null) reply.Add(new XElement("value", new XAttribute("key", key), value));
        }
        lock (Changes)
        {
            reply.Add(new XAttribute("last", Changes.Count));
            reply.Add(Changes.Skip(Math.Max(since, 0)).Where(c => c.Key == site).Select(c => new XElement("message", new XAttribute("code", "pchange"), c.Value)));
        }
        return Xml(reply);
    }

    // Notes each TEXT property whose text differs from when it was last seen as a "pchange": asset>property>text.
    static void Notice(string site, XElement[] assets)
    {
        lock (Changes)
            foreach (XElement a in assets)
                foreach (XElement p in a.Elements("properties").Elements().Where(p => (string)p.Attribute("type") == "TEXT"))
                {
                    string change = (string)a.Attribute("id") + ">" + (string)p.Attribute("id") + ">", text = (string)p.Element("text");
                    if (Texts.TryGetValue(site + ">" + change, out string old) && old != text)
                        Changes.Add(new KeyValuePair<string, string>(site, change + text));
                    Texts[site + ">" + change] = text;
                }
    }

    static XElement[] Assets(string site)
    {
        string file = Path.Combine(Data, site, "assets.xml");
        return File.Exists(file) ? XElement.Load(file).Elements("asset").ToArray() : new XElement[0];
    }

    // A file of the data folder.
    static IResult DataFile(params string[] path)
    {
        string file = Path.Combine(Data, Path.Combine(path));
        if (!File.Exists(file)) return Results.NotFound();
        return Results.File(file, new FileExtensionContentTypeProvider().TryGetContentType(file, out string type) ? type : "application/octet-stream");
    }
}
