/*
 * Keeps downloaded sprites per URL for the whole run, in a static dictionary. LoadSprite answers
 * from it at once when it can. Otherwise it downloads the texture, wraps it in a centred-pivot
 * sprite covering the whole texture, stores it and hands it over. Every failure hands over null
 * and stores nothing, so a later call tries again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public static class RemoteImageCache
{
    // Sprites já descarregados, por URL
    private static Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    /// <summary>
    /// True only for a non-null cached sprite; blank URLs always give false.
    /// </summary>
    public static bool TryGetSprite(string url, out Sprite sprite)
    {
        sprite = null;

        if (string.IsNullOrWhiteSpace(url))
            return false;

        return sprites.TryGetValue(url, out sprite) && sprite != null;
    }

    // Descarrega a imagem (ou usa a cache) e entrega o sprite; null se falhar
    public static IEnumerator LoadSprite(string url, Action<Sprite> onDone, int timeoutSeconds)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            onDone?.Invoke(null);
            yield break;
        }

        Sprite cached;
        if (TryGetSprite(url, out cached))
        {
            onDone?.Invoke(cached);
            yield break;
        }

        using (UnityWebRequest req = UnityWebRequestTexture.GetTexture(url))
        {
            // In seconds; for UnityWebRequest, 0 means no timeout.
            req.timeout = timeoutSeconds;
            yield return req.SendWebRequest();

            if (req.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning("[RemoteImageCache] Falha ao carregar imagem: " + url + " | Erro: " + req.error);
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

            // A later successful download of the same URL overwrites the entry.
            sprites[url] = sp;
            onDone?.Invoke(sp);
        }
    }
}
