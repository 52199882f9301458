using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace Utilities
{
    // Keeps downloaded files under RootPath/CacheName: a file is fetched from the web once, then served from the disk.
    public class WebFileCache : MonoBehaviour
    {
        public string RootPath;
        public string CacheName;

        /// <summary>
        /// Gives the local URL of baseUrl + path, stored under the key (and the file's own name, so the variants of
        /// one key don't mix); downloads it first when it is not on the disk yet.
        /// </summary>
        public IEnumerator GetFile(string key, string baseUrl, string path, Action<string> onSuccess, Action<string> onError)
        {
            string folder = Path.Combine(RootPath, CacheName);
            string localPath = Path.Combine(folder, SafeName(key) + "_" + SafeName(Path.GetFileName(path)));

            if (File.Exists(localPath))
            {
                onSuccess?.Invoke(ToLocalUrl(localPath));
                yield break;
            }

            string error = null;
            using (UnityWebRequest www = UnityWebRequest.Get(baseUrl + path))
            {
                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.Success)
                {
                    error = www.error;
                }
                else
                {
                    try
                    {
                        Directory.CreateDirectory(folder);
                        string partPath = localPath + ".part";
                        File.WriteAllBytes(partPath, www.downloadHandler.data);
                        File.Move(partPath, localPath, true);
                    }
                    catch (Exception e)
                    {
                        error = e.Message;
                    }
                }
            }

            if (error != null)
            {
                Debug.LogError($"[WebFileCache] {key}: {baseUrl + path} not cached: {error}");
                onError?.Invoke(error);
                yield break;
            }

            onSuccess?.Invoke(ToLocalUrl(localPath));
        }

        private static string ToLocalUrl(string localPath)
        {
            return new Uri(Path.GetFullPath(localPath)).AbsoluteUri;
        }

        private static string SafeName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return "file";

            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name.Replace('/', '_').Replace('\\', '_');
        }
    }
}
