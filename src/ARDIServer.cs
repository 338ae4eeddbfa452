using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using UnityEngine;

/// <summary>
/// The connection to the asset-information server. Addresses are "[user:password@]host[:port][/s/site]",
/// with no scheme. Connecting asks "http://host[:port][/s/site]/api/connect", with "?user=U&amp;password=P"
/// when the address names a user. The server answers &lt;site name url token&gt; holding &lt;setting
/// name&gt;value&lt;/setting&gt; and &lt;service name/&gt; (connected), &lt;sites&gt; holding &lt;site name
/// url/&gt; (several sites and none named: choose one), or &lt;error&gt;&lt;message&gt; (sign-in refused).
/// </summary>
public class ARDIServer : MonoBehaviour
{
	public enum ConnectionStatus { none, searching, connecting, failed, badversion, selecting, authrequired, connected }

	public class Subsite
	{
		public string Name;
		public string URL;
	}

	public class Service
	{
		public string Name;
	}

	/// <summary>
	/// The oldest server version this client works with. OnlyForVersion takes a server that reports no
	/// version as this one.
	/// </summary>
	public const string MinimumVersion = "0.9.7";

	public ConnectionStatus Connection = ConnectionStatus.none;

	public string WebURL = string.Empty;
	public string WebServerURL = string.Empty;
	public string HostName = string.Empty;
	public string Username = string.Empty;
	public string Password = string.Empty;

	public List<Subsite> SubSites;
	public List<Service> Services = new List<Service>();
	public Dictionary<string, string> Settings = new Dictionary<string, string>();

	string Token = string.Empty;
	bool Demo = false;

	public bool Connected {
		get { return Connection == ConnectionStatus.connected; }
	}

	void Start()
	{
		// Nothing asked for yet: look for the most recently saved server.
		if (Connection != ConnectionStatus.none)
			return;

		int Count = int.Parse (PlayerPrefs.GetString ("ServerNameCount", "0"));
		if (Count > 0)
			Begin (PlayerPrefs.GetString ("AddressList" + (Count - 1), string.Empty), false, ConnectionStatus.searching);
	}

	/// <summary>
	/// Demo connections are not added to the saved server list.
	/// </summary>
	public void Connect(string url, bool demo)
	{
		Begin (url, demo, ConnectionStatus.connecting);
	}

	public void ConnectSite(string url)
	{
		Begin (url, Demo, ConnectionStatus.connecting);
	}

	void Begin(string url, bool demo, ConnectionStatus status)
	{
		StopAllCoroutines ();
		WebURL = Split (url, out Username, out Password);
		HostName = WebURL.Split ('/') [0];
		WebServerURL = string.Empty;
		SubSites = null;
		Services = new List<Service> ();
		Settings = new Dictionary<string, string> ();
		Token = string.Empty;
		Demo = demo;
		Connection = status;
		StartCoroutine (Request (url));
	}

	IEnumerator Request(string url)
	{
		WWW www = new WWW (ConnectURL (WebURL, Username, Password));
		yield return www;

		XmlElement Root = string.IsNullOrEmpty (www.error) ? Load (www.text) : null;
		if (Root == null) {
			Debug.Log ("Failed To Connect To " + WebURL + ": " + www.error);
			Connection = ConnectionStatus.failed;
		} else if (Root.Name == "error") {
			Connection = ConnectionStatus.authrequired;
		} else if (Root.Name == "sites") {
			SubSites = new List<Subsite> ();
			foreach (XmlElement S in Root.GetElementsByTagName ("site"))
				SubSites.Add (new Subsite { Name = S.GetAttribute ("name"), URL = S.GetAttribute ("url") });
			WebServerURL = HostName;
			Connection = ConnectionStatus.selecting;
		} else if (Root.Name == "site") {
			foreach (XmlElement S in Root.GetElementsByTagName ("setting"))
				Settings [S.GetAttribute ("name")] = S.InnerText;
			foreach (XmlElement S in Root.GetElementsByTagName ("service"))
				Services.Add (new Service { Name = S.GetAttribute ("name") });

			Version V;
			if (Version.TryParse (GetSetting ("version", MinimumVersion), out V) && V < new Version (MinimumVersion)) {
				Connection = ConnectionStatus.badversion;
				yield break;
			}
			Token = Root.GetAttribute ("token");
			WebURL = HostName + "/s/" + Root.GetAttribute ("url");
			WebServerURL = WebURL;
			if (!Demo)
				Remember (url);
			Connection = ConnectionStatus.connected;
		} else {
			Connection = ConnectionStatus.failed;
		}
	}

	/// <summary>
	/// Asks the server at once: "" when the address works, else the reason it does not.
	/// </summary>
	public string ValidateConnectInfo(string url)
	{
		string User, Pass;
		string Address = Split (url, out User, out Pass);
		string Reply;
		try {
			HttpWebRequest Req = (HttpWebRequest)WebRequest.Create (ConnectURL (Address, User, Pass));
			Req.Timeout = 10000;
			using (WebResponse Res = Req.GetResponse ())
			using (StreamReader R = new StreamReader (Res.GetResponseStream ()))
				Reply = R.ReadToEnd ();
		} catch (Exception e) when (e is WebException || e is UriFormatException) {
			return "Connection Failed";
		}

		XmlElement Root = Load (Reply);
		if (Root != null && Root.Name == "error")
			return "Authentication Required";
		if (Root == null || (Root.Name != "site" && Root.Name != "sites"))
			return "Unexpected Response";
		return string.Empty;
	}

	/// <summary>
	/// Adds the session's sign-in to a URL, for a WWW request or a browser; unchanged without one.
	/// </summary>
	public string Sign(string url)
	{
		if (Token == string.Empty)
			return url;
		return url + (url.Contains ("?") ? "&" : "?") + "token=" + Token;
	}

	public string GetSetting(string name, string def)
	{
		string Value;
		return Settings.TryGetValue (name, out Value) ? Value : def;
	}

	// Splits "[user:password@]address" into its parts.
	static string Split(string url, out string User, out string Pass)
	{
		User = Pass = string.Empty;
		int At = url.LastIndexOf ('@');
		if (At == -1)
			return url;
		string[] Credentials = url.Substring (0, At).Split (new char[] { ':' }, 2);
		User = Credentials [0];
		if (Credentials.Length > 1)
			Pass = Credentials [1];
		return url.Substring (At + 1);
	}

	static string ConnectURL(string Address, string User, string Pass)
	{
		string URL = "http://" + Address + "/api/connect";
		if (User != string.Empty)
			URL += "?user=" + Uri.EscapeDataString (User) + "&password=" + Uri.EscapeDataString (Pass);
		return URL;
	}

	// The reply's root element, or null when it is no XML.
	static XmlElement Load(string Reply)
	{
		XmlDocument Doc = new XmlDocument ();
		Doc.XmlResolver = null;
		try {
			Doc.LoadXml (Reply);
		} catch (XmlException) {
			return null;
		}
		return Doc.DocumentElement;
	}

	// Adds a server that connected to the saved list that ServerBrowser shows, once.
	void Remember(string url)
	{
		int Count = int.Parse (PlayerPrefs.GetString ("ServerNameCount", "0"));
		for (int i = 0; i < Count; i++)
			if (PlayerPrefs.GetString ("AddressList" + i, string.Empty) == url)
				return;
		PlayerPrefs.SetString ("AddressList" + Count, url);
		PlayerPrefs.SetString ("ServerNameCount", (Count + 1).ToString ());
		PlayerPrefs.Save ();
	}
}
