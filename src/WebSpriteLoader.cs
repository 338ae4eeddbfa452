using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System.IO;

public class WebSpriteLoader : MonoBehaviour
{
    Dictionary<string, Sprite> WebSpriteCache = new Dictionary<string, Sprite>();

    IEnumerator FindTexture(Image Sprite, string URL)
    {
        if (WebSpriteCache.ContainsKey(URL))
        {
            Sprite.sprite = WebSpriteCache[URL];
        }
        else
        {
            string URx = URL.Replace(" ", "%20");
            WWW www = new WWW(URx);
            yield return www;
            if (!String.IsNullOrEmpty(www.error))
            {
                Debug.LogError("Couldn't Download Texture - " + URL + " - " + www.error);
            }
            else
            {
                Texture2D tex = www.texture;
                tex.filterMode = FilterMode.Trilinear;
                tex.anisoLevel = 0;
                Sprite.sprite = UnityEngine.Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                WebSpriteCache[URL] = Sprite.sprite;
            }
        }
    }

    public void Add(Image Sprite, string URL)
    {

        StartCoroutine(FindTexture(Sprite, URL));
    }
}
