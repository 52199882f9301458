/*
 * Supplies thumbnail textures for URLs from three sources in turn: an in-memory list keyed by file
 * name without extension, copies in persistent storage validated by a timestamp manifest, and a
 * remote download. A download writes a PNG and its manifest to persistent storage and then adds
 * the texture to memory. A local load adds the texture to memory, and if that load fails it falls
 * back to downloading. ClearCache destroys the in-memory textures and empties the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Meldaren.Data;
using UnityEngine;

namespace Meldaren.Models
{
    public class ThumbnailsModel : MonoBehaviour, IModel
    {
        /// <summary>
        /// When false, local files are never read, so a memory miss always downloads, though
        /// downloads still write their files.
        /// </summary>
        [HideInInspector]
        public bool UsePersistentCache = true;
        
        // Model Data
        private List<ThumbnailData> Thumbnails = new List<ThumbnailData>();
        
        public void Init(Action<IModel> OnInitCompleted, Action<IModel,string> OnInitFailed)
        {
            OnInitCompleted?.Invoke(this);
        }

        /// <summary>
        /// The memory key is the file name without extension, so "img/cat.png" and "other/cat.jpg"
        /// share the key "cat". On disk the same URL maps to "/cat.manifest" and "/cat.png" under
        /// persistent storage.
        /// </summary>
        public void GetThumbnailImage(string url, string timeStamp, Action<Texture2D> OnSuccess)
        {
            var filename = Path.GetFileNameWithoutExtension(url);

            var data = GetThumbailFromCache(filename);
            if (data != null)
            {
                OnSuccess?.Invoke(data.Image);
                return;
            }

            var manifestFilename = "/" + filename + ".manifest";
            var imageFilename = "/" + Path.GetFileName(url);

            var available = false;
            if (IsThumbnailAvailableInLocal(manifestFilename, imageFilename))
            {
                var manifestData = ReadString(manifestFilename);
                // The local copy is used only when both timestamps are non-empty and equal, so an
                // empty timeStamp always leads to a download.
                if (manifestData != null && !String.IsNullOrEmpty(timeStamp) && !String.IsNullOrEmpty(manifestData.TimeStamp) && timeStamp.Equals(manifestData.TimeStamp))
                {
                    available = true;
                }
            }

            if (available)
            {
                GetThumbnailFromLocal(url, filename, timeStamp, (image) => {
                    OnSuccess?.Invoke(image);
                });
            }
            else
            {
                // OnSuccess is called only when the download yields a texture.
                GetThumbnailFromRemote(url, filename, timeStamp, (image) => {
                    
                    OnSuccess?.Invoke(image);
                });
            }
        }
        
        private ThumbnailData GetThumbailFromCache(string fileName)
        {
            return Thumbnails.Find(x => x.Name == fileName);
        }
        
        /// <summary>
        /// Replaces the image of an existing entry or adds a new one, then calls the callback
        /// synchronously.
        /// </summary>
        private void StoreThumbnailToCache(string filename, Texture2D image, Action OnSuccess)
        {
            if (Thumbnails.Exists(x => x.Name == filename))
            {
                Thumbnails.Find(x => x.Name == filename).Image = image;
            }
            else
            {
                var data = new ThumbnailData();
                data.Name = filename;
                data.Image = image;
            
                Thumbnails.Add(data);
            }
            
            OnSuccess?.Invoke();
        }
        
        /// <summary>
        /// The downloaded texture is written to disk before it is added to memory.
        /// </summary>
        private void GetThumbnailFromRemote(string url, string fileName, string timeStamp, Action<Texture2D> OnSuccess)
        {
            LoadRemoteThumbnailImage(url, (texture) => {
                if (texture != null)
                {
                    StoreThumbnailToLocalStorage(url, timeStamp, texture);
                
                    StoreThumbnailToCache(fileName, texture, () => {
                        OnSuccess?.Invoke(texture);
                    });
                }
            });
        }
        
        /// <summary>
        /// Runs the download as a coroutine on this component, so the component must be active for
        /// the download to proceed.
        /// </summary>
        private void LoadRemoteThumbnailImage(string path, Action<Texture2D> OnSuccess)
        {
            StartCoroutine(path.GetRemoteTexture((image) => {
                OnSuccess?.Invoke(image);
            }));
        }
        
        /// <summary>
        /// Both the manifest and the image file must exist for the local copy to be considered.
        /// </summary>
        private bool IsThumbnailAvailableInLocal(string fileName, string imageFile)
        {
            return UsePersistentCache 
                   && File.Exists(Application.persistentDataPath + fileName) 
                   && File.Exists(Application.persistentDataPath + imageFile);
        }
        
        /// <summary>
        /// A null result from the local load falls back to downloading from the URL.
        /// </summary>
        private void GetThumbnailFromLocal(string url, string fileName, string timeStamp, Action<Texture2D> OnSuccess)
        {
            LoadLocalThumbnailImage(url, (texture) => {
                if (texture != null)
                {
                    StoreThumbnailToCache(fileName, texture, () => {
                        OnSuccess?.Invoke(texture);
                    });
                }
                else
                {
                    GetThumbnailFromRemote(url, fileName, timeStamp, (image) => {
                        OnSuccess?.Invoke(image);
                    });
                }
            });
        }

        /// <summary>
        /// Only the URL's file name, extension included, is passed to GetLocalTexture.
        /// </summary>
        private void LoadLocalThumbnailImage(string url, Action<Texture2D> OnSuccess)
        {
            ExtenssionMethods.GetLocalTexture(Path.GetFileName(url), (image) => {
                OnSuccess?.Invoke(image);
            });
        }

        /// <summary>
        /// The file keeps the URL's file name and extension but always holds PNG-encoded bytes. The
        /// manifest is written only after the image write succeeds, and any exception is logged
        /// without stopping the in-memory store.
        /// </summary>
        private void StoreThumbnailToLocalStorage(string url, string timeStamp, Texture2D image)
        {
            string imagePath = Application.persistentDataPath + "/" + Path.GetFileName(url);
            try
            {
                File.WriteAllBytes(imagePath, image.EncodeToPNG());
                GenerateManifestFile(Path.GetFileNameWithoutExtension(url), timeStamp);
            }
            catch(Exception e)
            {
                Debug.LogError("[ThumbnailsModel] Can't save thumbnail image to local storage: " + e.Message);
            }
        }
        
        /// <summary>
        /// Only TimeStamp is compared when the manifest is read back; Version is a fixed value.
        /// </summary>
        private void GenerateManifestFile(string filename, string timeStamp)
        {
            string json = JsonConvert.SerializeObject(new ManifestData()
            {
                Version = "1.0.0",
                TimeStamp = timeStamp
            }, Formatting.None);

            if (!String.IsNullOrEmpty(json))
            {
                string manifestFile = "/" + filename + ".manifest";
                WriteString(json, manifestFile);
            }
        }

        /// <summary>
        /// Overwrites any existing file; a write failure is logged and otherwise ignored.
        /// </summary>
        private void WriteString(string data, string filePath)
        {
            var stringPath = Application.persistentDataPath + filePath;
            try
            {
                StreamWriter writer = new StreamWriter(stringPath, false);
                writer.WriteLine(data);
                writer.Flush();
                writer.Close();
            }
            catch (Exception e)
            {
                Debug.LogError("[ThumbnailsModel] Can't save manifest to local storage: " + e.Message);
            }
        }
        
        /// <summary>
        /// Returns null for a missing, empty or unreadable manifest, which leads GetThumbnailImage
        /// to download.
        /// </summary>
        private ManifestData ReadString(string filePath)
        {
            ManifestData manifestData = null;
            var stringPath = Application.persistentDataPath + filePath;

            try
            {
                StreamReader reader = new StreamReader(stringPath);
                string content = reader.ReadToEnd();
                reader.Close();

                if (!String.IsNullOrEmpty(content))
                {
                    manifestData = JsonConvert.DeserializeObject<ManifestData>(content);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("[ThumbnailsModel] Can't read manifest from local storage: " + e.Message);
            }

            return manifestData;
        }

        /// <summary>
        /// Destroys every cached texture, so textures handed out earlier through OnSuccess are
        /// destroyed as well.
        /// </summary>
        public void ClearCache()
        {
            foreach (var data in Thumbnails)
            {
                Destroy(data.Image);
            }
            
            Thumbnails.Clear();
        }
    }
}
