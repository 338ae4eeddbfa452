/*
 * Client for a video server over HTTP. GetDevices downloads systeminfo.xml from ServerURL and
 * turns each camera element into an XProtectCamera added to Cameras. It authenticates with a Basic
 * header, or with Negotiate/NTLM credentials when the username contains a domain separator. With
 * Windows authentication it then calls GetLoginToken, which posts a SOAP Login request to the
 * ServerAPI command service and keeps the returned Token text as AuthToken. Both calls block on
 * the network. GetDevices appends to Cameras, so calling it again adds duplicate entries.
 */
using UnityEngine;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

public class XProtectServer
{
	public enum ServerType
	{
		Unknown,
		Corp,
		Ent
	}

	public enum XProtectAuthMethod
	{
		Basic,
		Windows
	}

	public XProtectAuthMethod AuthMethod;
	public MilestoneCameras Base;
	public ServerType Server;
    public string ServerURL = "http://video-server.example";
    public string Username = "viewer";
    public string Password = "PASSWORD_PLACEHOLDER";
	/// <summary>
	/// This stays empty until a login response containing a Token element is parsed.
	/// </summary>
	string m_AuthTok = string.Empty;
	public List<XProtectCamera> Cameras = new List<XProtectCamera>();

	public XProtectServer()
	{
		
	}

	public string AuthToken { get { return m_AuthTok; } }

	public void GetLoginToken()
	{
		//create webrequest object
		string ReqURI = ServerURL;
		int SlashPos = ServerURL.LastIndexOf ('/');
		if (SlashPos > 7)
		{
			ReqURI = ServerURL.Substring (0, SlashPos);
		}
        ReqURI += "/ServerAPI";
		ReqURI += "/ServerCommandService.asmx";
		
		HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(ReqURI);
		Console.WriteLine("Grabbing Authenticating Details From " + ReqURI);

		CredentialCache Cache = new CredentialCache ();
		string Domain = string.Empty;
		string U = Username;
		string P = Password;
		SlashPos = Username.IndexOf ('/');
		if (SlashPos > -1)
		{
			U = Username.Substring (SlashPos + 1);
			Domain = Username.Substring (0, SlashPos);
		}
		SlashPos = Username.IndexOf ('\\');
		if (SlashPos > -1) 
		{
			U = Username.Substring (SlashPos + 1);
			Domain = Username.Substring (0, SlashPos);
		}

		// The same credentials are registered for both Negotiate and NTLM. An empty domain uses
		// the two-argument NetworkCredential constructor.
		Cache.Add (new Uri (ReqURI), "Negotiate", Domain==null || Domain==string.Empty? new NetworkCredential (U, P) :new NetworkCredential (U, P, Domain));
		Cache.Add (new Uri (ReqURI), "NTLM", Domain==null || Domain==string.Empty? new NetworkCredential (U, P) :new NetworkCredential (U, P, Domain));
		webrequest.Credentials = Cache;
		webrequest.CookieContainer = new CookieContainer ();
		webrequest.Headers.Add("SOAPAction"," http://videoos.net/2/XProtectCSServerCommand/Login");
		webrequest.ContentType="text/xml; charset=utf-8";
		webrequest.Accept="text/xml";
		webrequest.Method="POST";

		string SOAPRequest="<?xml version=\"1.0\" encoding=\"utf - 8\"?>\r\n<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">";

		// Each call sends a new GUID as instanceId and an empty currentToken.
		SOAPRequest+="<soap:Body><Login xmlns=\"http://videoos.net/2/XProtectCSServerCommand\"><instanceId>"+System.Guid.NewGuid()+"</instanceId><currentToken></currentToken>";

		SOAPRequest+="</Login></soap:Body></soap:Envelope>";

		Console.WriteLine (SOAPRequest);

		byte[] byteArray=Encoding.UTF8.GetBytes(SOAPRequest);
		// The body is written before GetResponse. Exceptions thrown here reach the caller, because
		// only the response phase below is caught and logged.
		using (Stream stream = webrequest.GetRequestStream())
		{ 
			stream.Write(byteArray, 0, byteArray.Length);
		}
		
		try
		{	
			HttpWebResponse webresponse=(HttpWebResponse)webrequest.GetResponse();
			string responseFromServer = new StreamReader (webresponse.GetResponseStream ()).ReadToEnd ();
			SlashPos = responseFromServer.IndexOf ("<Token>");
			if (SlashPos != -1)
			{
				int StringEnd = responseFromServer.IndexOf ("</Token>");
				// Adding 7 skips the "<Token>" tag itself, and only the first occurrence is used.
				// If "</Token>" is missing, Substring throws, and the catch below logs the error.
				SlashPos = SlashPos + 7;
				m_AuthTok = responseFromServer.Substring (SlashPos, StringEnd - SlashPos);
				Console.WriteLine ("Authentication Token received");
			}
		}
		catch (Exception e)
		{
			Debug.LogError (e.Message + " / " + e.StackTrace);
		}
	}

	public void GetDevices()
	{
        string ReqURI = ServerURL+"/systeminfo.xml";
		HttpWebRequest webrequest = (HttpWebRequest)WebRequest.Create(ReqURI);
		Debug.Log("Requesting Milestone XProtect Camera List From " + ReqURI);

		// Any slash or backslash switches to Windows authentication. Otherwise AuthMethod keeps
		// its current value, which is Basic by default.
		if (Username.IndexOf ("\\") > -1 || Username.IndexOf ("/") > -1)
			AuthMethod = XProtectAuthMethod.Windows;
		
		if (AuthMethod == XProtectAuthMethod.Basic)
		{
			// The Basic header is the base64 of "user:password" encoded as ISO-8859-1.
			string username_password = Convert.ToBase64String (Encoding.GetEncoding ("ISO-8859-1").GetBytes (Username + ":" + Password));
			webrequest.Headers.Add ("Authorization", "Basic " + username_password);
		}
		else
		{
			CredentialCache Cache = new CredentialCache ();
			string Domain = string.Empty;
			string U = Username;
			string P = Password;
			int SlashPos = Username.IndexOf ('/');
			if (SlashPos > -1)
			{
				U = Username.Substring (SlashPos + 1);
				Domain = Username.Substring (0, SlashPos);
			}
			SlashPos = Username.IndexOf ('\\');
			if (SlashPos > -1) 
			{
				U = Username.Substring (SlashPos + 1);
				Domain = Username.Substring (0, SlashPos);
			}

			// CredentialCache matches by URI prefix, so entries stored for ServerURL also cover
			// the systeminfo.xml request.
			Cache.Add (new Uri (ServerURL), "Negotiate", Domain==null || Domain==string.Empty? new NetworkCredential (U, P) :new NetworkCredential (U, P, Domain));
			Cache.Add (new Uri (ServerURL), "NTLM", Domain==null || Domain==string.Empty? new NetworkCredential (U, P) :new NetworkCredential (U, P, Domain));
			webrequest.Credentials = Cache;
			webrequest.CookieContainer = new CookieContainer ();
		}

		// HTTP errors make GetResponse throw, and nothing here catches them.
		HttpWebResponse webresponse = (HttpWebResponse)webrequest.GetResponse();
		
		TextReader tr = new StreamReader (webresponse.GetResponseStream ());
		string Response = tr.ReadToEnd ();
		tr.Close();
		Debug.Log("Milestone Response: " + Response);

		XmlDocument doc = new XmlDocument ();
		doc.LoadXml (Response);
		// GetElementsByTagName matches camera elements at any depth. A camera element without a
		// cameraid attribute makes the next lines throw.
		XmlNodeList nl = doc.GetElementsByTagName ("camera");
		foreach (XmlNode x in nl)
		{
			Console.WriteLine(x.InnerText);
			XProtectCamera XC = new XProtectCamera ();
			XC.Name = x.Attributes ["cameraid"].Value;
			foreach (XmlNode y in x.ChildNodes)
			{
				if (y.Name == "guid")
				{
					XC.Guid = y.InnerText;
				}
				if (y.Name == "hostname")
				{
					XC.Host = y.InnerText;
				}
				if (y.Name == "port")
				{
					try
					{
						// A port that is not a number is skipped, and Port stays unchanged. Child
						// elements with other names are ignored.
						XC.Port = int.Parse (y.InnerText);
					}
					catch
					{
					}
				}
			}
			XC.Parent = this;
			Cameras.Add (XC);
		}

		// The token is requested only for Windows authentication, and only after the camera list
		// has been parsed.
		if (AuthMethod != XProtectAuthMethod.Basic)
			GetLoginToken ();
	}
}
