/*
 * Turns a backend image path into a full URL and downloads it as a Unity sprite. Both coroutines
 * resolve the address through BuildFullImageUrl. LoadIntoImage writes the sprite straight into a
 * UI Image and applies an optional fallback sprite on a blank path, a failed request or a null
 * texture. LoadSprite instead passes the sprite, or null, to a callback. As iterators, both do
 * their work only while they are being stepped, typically through StartCoroutine on a
 * RemoteImageLoader.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;

public static class ApiImageHelper
{
    public const string BaseUrl = "https://game-backend.example";

    /// <summary>
    /// Returns null for blank input, and returns absolute http or https URLs (case-insensitive)
    /// only trimmed. Anything else is treated as relative, so "img\a.png" becomes "/img/a.png" and
    /// then BaseUrl followed by "/img/a.png".
    /// </summary>
    public static string BuildFullImageUrl(string rawPath)
    {
        if (string.IsNullOrWhiteSpace(rawPath))
            return null;

        string p = rawPath.Trim();

        if (p.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase) ||
            p.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase))
        {
            return p;
        }

        // Backslashes become URL separators, and the leading slash guarantees exactly one '/'
        // between base and path once TrimEnd strips any trailing slash from BaseUrl.
        p = p.Replace("\\", "/");
        if (!p.StartsWith("/"))
            p = "/" + p;

        return BaseUrl.TrimEnd('/') + p;
    }
}

public class RemoteImageLoader : MonoBehaviour
{
    public IEnumerator LoadIntoImage(Image target, string rawPath, Sprite fallback = null)
    {
        if (target == null)
            yield break;

        string finalUrl = ApiImageHelper.BuildFullImageUrl(rawPath);

        if (string.IsNullOrWhiteSpace(finalUrl))
        {
            // Without a fallback the Image keeps whatever sprite it already had.
            if (fallback != null)
            {
                target.sprite = fallback;
                target.preserveAspect = true;
            }
            yield break;
        }

        using (var req = UnityWebRequestTexture.GetTexture(finalUrl))
        {
            // Timeout is in seconds, so a stalled server ends as a non-success result after 10
            // seconds.
            req.timeout = 10;
            yield return req.SendWebRequest();

            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"[RemoteImageLoader] Falha ao carregar imagem: {finalUrl} | Erro: {req.error}");

                if (fallback != null)
                {
                    target.sprite = fallback;
                    target.preserveAspect = true;
                }

                yield break;
            }

            Texture2D tex = DownloadHandlerTexture.GetContent(req);
            if (tex == null)
            {
                if (fallback != null)
                {
                    target.sprite = fallback;
                    target.preserveAspect = true;
                }
                yield break;
            }

            // The rect spans the whole texture and the pivot is its centre.
            Sprite sp = Sprite.Create(
                tex,
                new Rect(0, 0, tex.width, tex.height),
                new Vector2(0.5f, 0.5f)
            );

            target.sprite = sp;
            target.preserveAspect = true;
            // Only the success path resets the tint to white; the fallback paths leave the colour
            // untouched.
            target.color = Color.white;
        }
    }

    public IEnumerator LoadSprite(string rawPathOrUrl, System.Action<Sprite> onDone)
    {
        string finalUrl = ApiImageHelper.BuildFullImageUrl(rawPathOrUrl);

        if (string.IsNullOrWhiteSpace(finalUrl))
        {
            // Every failure path reports null, so callers must null-check the sprite.
            onDone?.Invoke(null);
            yield break;
        }

        using (var req = UnityWebRequestTexture.GetTexture(finalUrl))
        {
            req.timeout = 10;
            yield return req.SendWebRequest();

            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning($"[RemoteImageLoader] Falha ao carregar sprite: {finalUrl} | Erro: {req.error}");
                onDone?.Invoke(null);
                yield break;
            }

            Texture2D tex = DownloadHandlerTexture.GetContent(req);
            if (tex == null)
            {
                onDone?.Invoke(null);
                yield break;
            }

            Sprite sp = Sprite.Create(
                tex,
                new Rect(0, 0, tex.width, tex.height),
                new Vector2(0.5f, 0.5f)
            );

            onDone?.Invoke(sp);
        }
    }
}
