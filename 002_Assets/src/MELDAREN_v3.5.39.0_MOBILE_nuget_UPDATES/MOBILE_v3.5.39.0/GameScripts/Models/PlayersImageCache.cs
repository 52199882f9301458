/*
 * LoadPlayerImage answers at once from the sprite dictionary, or queues the callback in waiting
 * under the path and starts Load only for the first caller. Load tries the disk copy first and
 * falls back to the storage host, writing a PNG of what it downloads. It then builds a sprite and
 * calls and clears every queued callback for the path, with null on failure. The waiting entry
 * keeps two requests for one path from starting two downloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace Utilities
{
    // The players' profile pictures: each path is fetched from the storage host once, kept on the disk under
    // persistentDataPath and as a sprite in memory; callers waiting for the same path share one download.
    public class PlayersImageCache : MonoBehaviour
    {
        private const string CacheFolder = "players_image_cache";

        private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
        private readonly Dictionary<string, List<Action<Sprite>>> waiting = new Dictionary<string, List<Action<Sprite>>>();

        /// <summary>Calls onLoaded with the picture of the path, or with null when there is none.</summary>
        public void LoadPlayerImage(string path, Action<Sprite> onLoaded)
        {
            if (string.IsNullOrEmpty(path))
            {
                onLoaded?.Invoke(null);
                return;
            }

            if (sprites.TryGetValue(path, out Sprite sprite) && sprite != null)
            {
                onLoaded?.Invoke(sprite);
                return;
            }

            if (waiting.TryGetValue(path, out List<Action<Sprite>> callbacks))
            {
                callbacks.Add(onLoaded);
                return;
            }

            // The entry is added before the coroutine starts, so calls that arrive during the
            // download join this list.
            waiting[path] = new List<Action<Sprite>> { onLoaded };
            StartCoroutine(Load(path));
        }

        private IEnumerator Load(string path)
        {
            string folder = Path.Combine(Application.persistentDataPath, CacheFolder);
            // The whole path, with separators and invalid characters turned into underscores,
            // becomes one file name, so folders are flattened: a/b.png becomes a_b.png.
            string filePath = Path.Combine(folder, SafeName(path));
            Texture2D texture = null;

            if (File.Exists(filePath))
            {
                texture = new Texture2D(2, 2);
                // A file that does not decode is deleted, and the code falls through to the
                // download.
                if (!texture.LoadImage(File.ReadAllBytes(filePath)))
                {
                    Debug.LogError($"[PlayersImageCache] cached {path} is not an image");
                    File.Delete(filePath);
                    texture = null;
                }
            }

            if (texture == null)
            {
                string url = Constants.STORAGE_HOST_BASE_URL + path;
                using (UnityWebRequest www = UnityWebRequestTexture.GetTexture(url, false))
                {
                    yield return www.SendWebRequest();

                    if (www.result == UnityWebRequest.Result.Success)
                    {
                        texture = DownloadHandlerTexture.GetContent(www);
                        if (texture != null)
                        {
                            Directory.CreateDirectory(folder);
                            // Saved as PNG whatever format was downloaded.
                            File.WriteAllBytes(filePath, texture.EncodeToPNG());
                        }
                    }
                    else
                    {
                        Debug.LogError($"[PlayersImageCache] {www.error} for {url}");
                    }
                }
            }

            Sprite sprite = null;
            if (texture != null)
            {
                texture.name = path;
                sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                // Only successes are kept, so a failed path is tried again on the next request.
                sprites[path] = sprite;
            }

            List<Action<Sprite>> callbacks = waiting[path];
            // The entry is removed before the callbacks run, so a callback that asks for the same
            // path gets the stored sprite or starts a fresh load.
            waiting.Remove(path);
            foreach (Action<Sprite> callback in callbacks)
            {
                callback?.Invoke(sprite);
            }
        }

        private static string SafeName(string path)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                path = path.Replace(c, '_');
            return path.Replace('/', '_').Replace('\\', '_');
        }
    }
}
