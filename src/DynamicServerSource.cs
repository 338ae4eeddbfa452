using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using UnityEngine;

/// <summary>
/// Keeps live values current from the asset server. Every Interval seconds while connected, and while
/// anything is registered, it asks "http://&lt;WebURL&gt;/api/values?since=N&amp;keys=K1,K2" (signed) for the
/// keys of the variables added with AddData. The server answers &lt;values last="M"&gt; holding &lt;value
/// key="K"&gt;text&lt;/value&gt; for the keys it knows, and &lt;message code="C"&gt;text&lt;/message&gt; for
/// each message after number N (M is the last one's number). Values go to the variables bound to their
/// key; an animated number moves to its new value over one interval. Messages go to the handlers in the
/// order they were registered, until one returns true.
/// </summary>
public class DynamicServerSource : MonoBehaviour
{
    public float Interval = 1.0f;

    class Binding
    {
        public SharedVariable Variable;
        public string Key;
        public bool Animate;
        public string Target;
        public float From, To, Began;
    }

    List<Binding> Bindings = new List<Binding>();
    List<Func<string, string, bool>> Handlers = new List<Func<string, string, bool>>();
    int Last;
    string Server = string.Empty;

    public void AddData(SharedVariable Variable, string Key, bool Animate)
    {
        Bindings.Add(new Binding { Variable = Variable, Key = Key, Animate = Animate });
    }

    public void RegisterOOBHandler(Func<string, string, bool> Handler)
    {
        Handlers.Add(Handler);
    }

    IEnumerator Start()
    {
        ARDIServer Srv = GetComponent<ARDIServer>();
        while (true)
        {
            yield return new WaitForSeconds(Interval);
            Bindings.RemoveAll(B => B.Variable == null);
            if (!Srv.Connected || (Bindings.Count == 0 && Handlers.Count == 0))
                continue;
            if (Srv.WebURL != Server)
            {
                Server = Srv.WebURL;
                Last = 0;
            }

            string Keys = string.Join(",", Bindings.Select(B => B.Key).Distinct().ToArray());
            WWW www = new WWW(Srv.Sign("http://" + Srv.WebURL + "/api/values?since=" + Last + "&keys=" + Uri.EscapeDataString(Keys)));
            yield return www;
            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.Log("Live values failed: " + www.error);
                continue;
            }
            XmlDocument Doc = new XmlDocument();
            Doc.XmlResolver = null;
            try
            {
                Doc.LoadXml(www.text);
            }
            catch (XmlException e)
            {
                Debug.Log("Live values failed: " + e.Message);
                continue;
            }

            foreach (XmlElement V in Doc.GetElementsByTagName("value"))
                foreach (Binding B in Bindings)
                    if (B.Key == V.GetAttribute("key") && B.Variable != null)
                        Set(B, V.InnerText);
            foreach (XmlElement M in Doc.GetElementsByTagName("message"))
                Hand(M.GetAttribute("code"), M.InnerText);
            int.TryParse(Doc.DocumentElement.GetAttribute("last"), out Last);
        }
    }

    void Set(Binding B, string Value)
    {
        float F, T;
        if (B.Animate && float.TryParse(B.Variable.Value, out F) && float.TryParse(Value, out T) && F != T)
        {
            B.From = F;
            B.To = T;
            B.Began = Time.time;
            B.Target = Value;
        }
        else
        {
            B.Variable.Value = Value;
            B.Target = null;
        }
    }

    // A handler whose object is gone handles nothing.
    void Hand(string Code, string Value)
    {
        Handlers.RemoveAll(H => H.Target is UnityEngine.Object && (UnityEngine.Object)H.Target == null);
        foreach (Func<string, string, bool> H in Handlers.ToArray())
            if (H(Code, Value))
                return;
    }

    void Update()
    {
        foreach (Binding B in Bindings)
        {
            if (B.Target == null || B.Variable == null)
                continue;
            float Done = (Time.time - B.Began) / Interval;
            B.Variable.Value = Done >= 1 ? B.Target : Mathf.Lerp(B.From, B.To, Done).ToString();
            if (Done >= 1)
                B.Target = null;
        }
    }
}
