using System;
using System.Collections;
using System.IO;
using Meldaren.Data;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.Video;
using Utilities;

/// <summary>
/// Wraps one VideoPlayer whose audio goes to AudioSource. Only one clip or url is loaded at a time
/// and id tracks which one; each load ends with a temporary RenderTexture sized to the video.
/// </summary>
public class VideoObject : MonoBehaviour
{
    [SerializeField]
    private VideoPlayer videoPlayer;

    public AudioSource AudioSource;

    public Action loopPointReached;
    /// <summary>
    /// "not-loaded" means nothing is prepared. Release resets id to it, and a load whose key equals
    /// id only hands back the current texture.
    /// </summary>
    private string id = "not-loaded";
    private bool isPrepared;
    private bool hasError;
    /// <summary>
    /// Kept so that Release, or a clip that failed to prepare, can give the addressable back; each
    /// new attempt overwrites it.
    /// </summary>
    private AsyncOperationHandle<VideoClip> clipHandle;

    // Track transient remote prepare failures (format/codec issues) and retry limited times
    private const int maxRemoteTries = 3;
    
    // Caching for videos
    private WebFileCache videoCache;
    
    // Function to get device pixel ratio (similar to JavaScript's window.devicePixelRatio)
    private float GetDevicePixelRatio()
    {
        // In Unity, we can use Screen.dpi as a proxy for device pixel ratio
        // Screen.dpi gives us dots per inch, and we can calculate a ratio based on that
        // For most mobile devices, this is a good approximation
        float devicePixelRatio = 1.0f;
        
        // Screen.dpi is 0 when the platform cannot report it, so the ratio stays 1. Example: 480
        // dpi / 160 gives 3.
        if (Screen.dpi > 0)
        {
            // Calculate a ratio based on DPI (assuming 160 DPI as baseline)
            devicePixelRatio = Screen.dpi / 160.0f;
        }
        
        // Log the current screen info for debugging
        Debug.Log($"Screen dpr is {devicePixelRatio}");
        
        return devicePixelRatio;
    }

    public bool isLooping
    {
        get => videoPlayer.isLooping;
        set => videoPlayer.isLooping = value;
    }

    public bool isPlaying => videoPlayer.isPlaying;

    public double length => videoPlayer.length;

    public double time
    {
        get => videoPlayer.time;
        set => videoPlayer.time = value;
    }

    public bool HasAudio => videoPlayer.audioTrackCount > 0;

    private void Awake()
    {
        // Audio routing and event hooks are set up before any Prepare, because the load coroutines
        // wait on the flags these handlers set.
        videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
        videoPlayer.SetTargetAudioSource(0, AudioSource);
        videoPlayer.prepareCompleted += OnPrepareCompleted;
        videoPlayer.loopPointReached += OnLoopPointReached;
        videoPlayer.errorReceived += OnErrorReceived;
    }

    // Called when the video player has finished preparing
    private void OnPrepareCompleted(VideoPlayer source)
    {
        isPrepared = true;
    }

    // Called when the video player has reached the end of the video
    private void OnLoopPointReached(VideoPlayer source)
    {
        loopPointReached?.Invoke();
    }

    // Called when the video end on error when playing
    private void OnErrorReceived(VideoPlayer source, string message)
    {
        // Set on any error, including one during Prepare, so the WaitUntil in the load coroutines
        // ends.
        hasError = true;

        // Only an error during playback stops the player and raises loopPointReached, so listeners
        // see it as the end of the video. Errors while preparing are left to the load coroutines.
        if (isPrepared && videoPlayer.isPlaying)
        {
            Debug.LogError($"Video playback error: {message}");

            videoPlayer.Stop();

            loopPointReached?.Invoke();
        }
    }

    public void LoadAndPrepareFromAddressable(string key, Action<Texture> onSuccess, Action<string> onError)
    {
        StartCoroutine(LoadAndPrepareAddressable(key, onSuccess, onError));
    }

    private IEnumerator LoadAndPrepareAddressable(string key, Action<Texture> onSuccess, Action<string> onError)
    {

        // Check if video id already exists
        if (id == key)
        {
            // A repeated key skips loading and returns the existing target texture.
            Debug.Log($"Video {key} is already loaded");
            onSuccess?.Invoke(videoPlayer.targetTexture);
            yield break;
        }

        // For low-density screens, always try to load the fallback version first
        string[] keysToTry;
        // Low-density screens try only the fallback key. Others try the default key first, then
        // the fallback.
        if (IsLowDensityScreen())
        {
            keysToTry = new string[] { "Videos/Fallback/" + key };
        }
        else
        {
            keysToTry = new string[] { "Videos/Default/" + key, "Videos/Fallback/" + key };
        }
        foreach (string tryKey in keysToTry)
        {
            // Reset the status booleans
            isPrepared = false;
            // Both flags are reset on every attempt, since a stale error from the previous key
            // would end the wait below at once.
            hasError = false;

            clipHandle = Addressables.LoadAssetAsync<VideoClip>(tryKey);
            yield return clipHandle;

            if (clipHandle.Status == AsyncOperationStatus.Succeeded)
            {
                VideoClip clip = clipHandle.Result;

                // Assign the source and clip to the player
                videoPlayer.source = VideoSource.VideoClip;
                videoPlayer.clip = clip;

                // Initialize the returning texture for this video
                videoPlayer.Prepare();

                // Wait until the video prepares or an error occurs
                yield return new WaitUntil(() => isPrepared || hasError);

                // Check if video is prepared
                if (isPrepared)
                {
                    // Assign video id to the instance variable
                    id = key;
                    
                    // Video is prepared
                    Debug.Log($"Loaded video " + id);
                    
                    // Wait for video dimensions to be available (with timeout)
                    yield return WaitForVideoDimensions();
                    
                    // The texture is made after the dimensions are known so it matches the video
                    // size.
                    videoPlayer.targetTexture = GetVideoRenderTexture();
                    
                    onSuccess?.Invoke(videoPlayer.targetTexture);
                    yield break;
                }
                else if (clipHandle.IsValid())
                {
                    // A clip that loaded but did not prepare is released before the next key
                    // overwrites clipHandle.
                    Addressables.Release(clipHandle);
                }
            }
        }

        // Reached only when every key failed, because success leaves through yield break.
        if (!isPrepared)
        {
            onError?.Invoke("Loading video " + key + " failed");
        }
    }

    public void LoadAndPrepareFromUrl(string key, string path, Action<Texture> onSuccess, Action<string> onError)
    {
        StartCoroutine(LoadAndPrepareUrl(key, path, onSuccess, onError));
    }

    private IEnumerator LoadAndPrepareUrl(string cacheKey, string videoPath, Action<Texture> onSuccess, Action<string> onError)
    {
        // Check if video id already exists
        if (id == cacheKey)
        {
            Debug.Log($"Video {cacheKey} is already loaded");
            onSuccess?.Invoke(videoPlayer.targetTexture);
            yield break;
        }
        
        // Initialize cache if needed
        if (videoCache == null)
        {
            // The cache component is added on the first url load and reused afterwards, with root
            // persistentDataPath and cache name video_cache.
            videoCache = gameObject.AddComponent<WebFileCache>();
            videoCache.RootPath = Application.persistentDataPath;
            videoCache.CacheName = "video_cache";
        }
        
        // For low-density screens, always try to load the fallback version first
        string[] kindsToTry;
        Debug.Log("IsLowDensityScreen :" + IsLowDensityScreen().ToString());
        if (IsLowDensityScreen())
        {
            kindsToTry = new string[] { GetSmallVideoPath(videoPath) };
        }
        else
        {
            kindsToTry = new string[] { videoPath, GetSmallVideoPath(videoPath) };
        }

        bool fileError = false;
        foreach(string kind in kindsToTry)
        {
            string fileUrl = null;

            // Reset the status booleans
            isPrepared = false;
            hasError = false;
            // Reset per variant so that a failed download of the first variant does not count
            // against the second.
            fileError = false;

            yield return videoCache.GetFile(
                           cacheKey, 
                           Constants.STORAGE_HOST_BASE_URL, 
                           Utilities.TextUtils.WebFriendly(kind),
                           (string localUrl) => { fileUrl = localUrl; fileError = false; },
                           (string err) => { fileError = true; }
                        );

            if (!fileError)
            {
                // Assign the source and clip to the player
                videoPlayer.source = VideoSource.Url;
                videoPlayer.url = fileUrl;

                // Initialize the returning texture for this video
                videoPlayer.Prepare();

                // Wait until the video prepares or an error occurs
                yield return new WaitUntil(() => isPrepared || hasError);

                // Check if video is prepared
                if (isPrepared)
                {
                    // Assign video id to the instance variable
                    id = cacheKey;

                    // Video is prepared
                    Debug.Log($"Loaded video " + id + " from " + fileUrl);

                    // Wait for video dimensions to be available (with timeout)
                    yield return WaitForVideoDimensions();
                  
                    videoPlayer.targetTexture = GetVideoRenderTexture();

                    onSuccess?.Invoke(videoPlayer.targetTexture);
                    yield break;
                }
            }
        }

        // The flags are reset on each pass, so only the last variant's outcome decides whether
        // onError fires.
        if (fileError || hasError)
        {
            onError?.Invoke("Loading video " + cacheKey + " failed");
        }
    }

    public void LoadAndPrepareFromUrl(string path, Action<Texture> onSuccess, Action<string> onError)
    {
        StartCoroutine(LoadAndPrepareUrl(path, onSuccess, onError));
    }

    private IEnumerator LoadAndPrepareUrl(string videoPath, Action<Texture> onSuccess, Action<string> onError)
    {
        // Check if video id already exists
        if (id == videoPath)
        {
            Debug.Log($"Video {videoPath} is already loaded");
            onSuccess?.Invoke(videoPlayer.targetTexture);
            yield break;
        }

        // Setup the network url and request a number of tries
        videoPlayer.source = VideoSource.Url;
        // The same url is prepared on every try; only the attempt count changes, up to
        // maxRemoteTries.
        videoPlayer.url = Constants.STORAGE_HOST_BASE_URL + Utilities.TextUtils.WebFriendly(videoPath);
        int tries = 1;

        // Attempt to prepare the remote video using the default url
        while (tries <= maxRemoteTries)
        {
            // Reset the status booleans
            isPrepared = false;
            // Reset per try so that the WaitUntil waits for this try's outcome.
            hasError = false;

            // Initialize the returning texture for this video
            videoPlayer.Prepare();

            // Wait until the video prepares or an error occurs
            yield return new WaitUntil(() => isPrepared || hasError);

            // Check if the remote video prepared
            if (isPrepared)
            {
                // Assign video id to the instance variable
                id = videoPath;

                // Video is prepared
                Debug.Log($"Loaded video " + id + " from " + videoPlayer.url);

                // Wait for video dimensions to be available (with timeout)
                yield return WaitForVideoDimensions();
                
                // update target texture according to the dimensions of the (just loaded) video
                videoPlayer.targetTexture = GetVideoRenderTexture();

                onSuccess?.Invoke(videoPlayer.targetTexture);

                // Stop retrying
                break;
            }
            
            // Increment the remote tries counter
            tries++;
        }
    
        // All possible urls have been attempted and remotly preparing failed
        if (hasError)
        {
            // A success breaks out with hasError false, so this is reached only when the final try
            // failed.
            onError?.Invoke($"Loading video {videoPath} from {videoPlayer.url} failed after {maxRemoteTries} tries");
        }
    }


    // Function to play the video
    public void Play()
    {
        videoPlayer.Play();
    }

    // Function to stop the video
    public void Stop()
    {
        videoPlayer.Stop();
    }

    public void MoveVideoForward(double skip)
    {        
        // Move forward
        videoPlayer.Pause();
        // Playback is paused while time is moved, then resumed from the new position.
        videoPlayer.time += skip;
        videoPlayer.Play();
    }

    public void MoveVideoBackward(double skip)
    {
        // Move backward
        videoPlayer.Pause();
        videoPlayer.time -= skip;
        videoPlayer.Play();
    }

    // Function to generate url with small/downsampled(720p max) videos for low density screens
    private string GetSmallVideoPath(string videoPath)
    {
        if (!string.IsNullOrEmpty(videoPath))
        {
            string extension = Path.GetExtension(videoPath);
            // Inserts "_s" before the extension, e.g. "clips/intro.mp4" becomes
            // "clips/intro_s.mp4".
            return videoPath.Replace(extension, "_s" + extension);
        }
        // A null or empty path is returned unchanged.
        return videoPath;
    }

    // Unity function to cleanup script and assets after destruction
    private void OnDestroy()
    {
        // unsubscribe to clean-up
        videoPlayer.prepareCompleted -= OnPrepareCompleted;
        videoPlayer.loopPointReached -= OnLoopPointReached;
        videoPlayer.errorReceived -= OnErrorReceived;

        Release();
    }

    public void Pause()
    {
        videoPlayer.Pause();
    }

    public void Release()
    {
        // Stops first so the player is no longer reading the clip and texture released below.
        videoPlayer.Stop();

        // Release video clip
        if (clipHandle.IsValid())
        {
            Addressables.Release(clipHandle);
        }

        // Release video texture
        RenderTexture.ReleaseTemporary(videoPlayer.targetTexture);
        // Texture, url and clip are all cleared so the next load starts with no source.
        videoPlayer.targetTexture = null;
        videoPlayer.url = null;
        videoPlayer.clip = null;

        Debug.Log("Released video " + id);

        // Resetting id lets the same key load again instead of returning the released texture.
        id = "not-loaded";
    }

    // Wait for video dimensions to be available with timeout
    private IEnumerator WaitForVideoDimensions()
    {
        // About 3 seconds of frames, summed from Time.deltaTime; at 60 fps that is roughly 180
        // frames.
        float timeout = 3.0f;
        float elapsed = 0f;

        while ((videoPlayer.width == 0 || videoPlayer.height == 0) && elapsed < timeout)
        {
            elapsed += Time.deltaTime;
            yield return null;
        }

        // The loop can end with a zero size; GetVideoRenderTexture then uses 960x540.
        if (videoPlayer.width == 0 || videoPlayer.height == 0)
        {
            Debug.LogWarning($"Video {id} dimensions not available after {timeout}s");
        }
    }

    // Get the render texture to be used for a specific video
    private RenderTexture GetVideoRenderTexture()
    {
        // width and height are unsigned; a value past int.MaxValue turns negative here and is
        // caught by the check below.
        int width = (int)videoPlayer.width;
        int height = (int)videoPlayer.height;

        // Handle negative or zero dimensions - Unity allocates memory based on dimensions,
        // so WIDTH and HEIGHT must be positive numbers. NaN becomes 0, negative becomes a problem.
        if (width <= 0 || height <= 0)
        {
            // Issue an error on the console to see the error
            Debug.LogWarning($"Video {id} has invalid dimensions ({width}x{height}), using fallback 960x540");
            width = 960;
            height = 540;
        }

        // Comes from Unity's temporary pool; Release returns it with ReleaseTemporary.
        return RenderTexture.GetTemporary(width, height);
    }
    
    // Check if device has low pixel density or memory constraints
    private bool IsLowDensityScreen()
    {
        return false;
    }
    
    // Check if device has memory constraints
    private bool IsLowMemoryDevice()
    {
        return false;
    }
}
