/*
 * Downloads images from URLs and shows them as sprites on UI Images, with each Add call starting
 * one coroutine. Sprites are cached per original URL for this loader, so a repeated URL is served
 * without a new request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System.IO;

public class WebSpriteLoader : MonoBehaviour
{
    /// <summary>
    /// Only successful downloads are stored, so a URL that failed is fetched again on its next Add.
    /// </summary>
    Dictionary<string, Sprite> WebSpriteCache = new Dictionary<string, Sprite>();

    IEnumerator FindTexture(Image Target, string URL)
    {
        if (WebSpriteCache.ContainsKey(URL))
        {
            Target.sprite = WebSpriteCache[URL];
        }
        else
        {
            // Only spaces are escaped, so "a b.png" becomes "a%20b.png".
            string EscapedURL = URL.Replace(" ", "%20");
            WWW www = new WWW(EscapedURL);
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
                // The sprite covers the whole texture with its pivot at the bottom-left corner.
                Target.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
                WebSpriteCache[URL] = Target.sprite;
            }
        }
    }

    public void Add(Image Target, string URL)
    {

        StartCoroutine(FindTexture(Target, URL));
    }
}
