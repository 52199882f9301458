/*
 * Owns nine VideoObject players and turns them into load, play and stop calls plus public Action
 * events for views to listen to. Init must run first: it attaches end-of-clip handlers, loads the
 * category intro data synchronously from Addressables, and fetches the analytics metrics that the
 * instruction and intro controls log through. Each Load coroutine pauses its player, waits, stops
 * it, and then prepares the new clip. The success or error callback sets that video's VideoState
 * and raises its event. OnDestroy detaches the same eight handlers that Init attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UMI;
using UnityEngine;
using Meldaren.Controllers;
using Meldaren.Data;
using Meldaren.Models;
using Meldaren.Models.Analytics;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.Video;

//on model add 'IModel' and 'using Meldaren.Models'
public class VideoModel : MonoBehaviour, Meldaren.Models.IModel
{
	/// <summary>
	/// Loading is set when a load coroutine starts, and the callbacks set Loaded or Error. The
	/// category intro never passes through Loading, and the question video has no state property.
	/// </summary>
	public enum VideoState
	{
		Unknown = 0,
		Loading,
		Loaded,
		Error
	}

	/// <summary>
	/// Init replaces whatever is assigned here with the Addressables asset named
	/// "CategoryIntroData".
	/// </summary>
	public CategoryIntroScriptableObject CategoryIntroVideoData;

	[SerializeField] private AudioModel audioModel;
	public VideoObject CategoryVideoPlayer;
	public VideoObject InstructionVideoPlayer;
	public VideoObject IntroVideoPlayer;
	public VideoObject StartGameVideoPlayer;
	public VideoObject GameSetupVideoPlayer;
	public VideoObject RingVideoPlayer;
	public VideoObject QuestionVideoPlayer;
	public VideoObject GoldenQuestionIntroVideoPlayer;
	public VideoObject GoldenQuestionWinVideoPlayer;

	public VideoState GameSetupVideoState { get; private set; } = VideoState.Unknown;
	public VideoState RingVideoState { get; private set; } = VideoState.Unknown;

	public VideoState InstructionsVideoState { get; private set; } = VideoState.Unknown;
	public VideoState IntroVideoState { get; private set; } = VideoState.Unknown;
	public VideoState StartGameVideoState { get; private set; } = VideoState.Unknown;
	public VideoState CategoryIntroVideoState { get; private set; } = VideoState.Unknown;
	public VideoState GoldenQuestionIntroVideoState { get; private set; } = VideoState.Unknown;
	public VideoState GoldenQuestionWinVideoState { get; private set; } = VideoState.Unknown;

	//Video Events
	public Action OnCloseVideoPlayer;

	/// <summary>
	/// Holds the path as passed to LoadInstructionVideo, before the {platform} replacement. The
	/// play, pause, stop and completion analytics entries log this value.
	/// </summary>
	private string currentInstructionVideoPath;

	/// <summary>
	/// Stays null until Init runs, so the instruction and intro control methods must not be called
	/// before Init.
	/// </summary>
	private ProductMetrics productMetrics;

	/// <summary>
	/// This amount is passed unchanged to MoveVideoForward and MoveVideoBackward for both the
	/// instruction and intro players.
	/// </summary>
	private int skipVideoTime = 10;

	#region Methods

	/// <summary>
	/// Exits early through OnInitFailed when the intro data is null. If no failure callback is
	/// given, execution continues and completion is still reported.
	/// </summary>
	public void Init(Action<IModel> OnInitCompleted, Action<IModel, string> OnInitFailed)
	{
		productMetrics = AnalyticsController.Instance.AnalyticModel.ProductMetrics;

		InstructionVideoPlayer.loopPointReached += OnInstructionVideoReachedEnd;
		CategoryVideoPlayer.loopPointReached += OnCategoryVideoReachedEnd;
		IntroVideoPlayer.loopPointReached += OnIntroVideoReachedEnd;
		StartGameVideoPlayer.loopPointReached += OnStartGameVideoReachedEnd;
		GameSetupVideoPlayer.loopPointReached += OnGameSetupVideoReachedEnd;
		RingVideoPlayer.loopPointReached += OnRingVideoReachedEnd;
		GoldenQuestionIntroVideoPlayer.loopPointReached += OnGoldenQuestionIntroReachedEnd;
		GoldenQuestionWinVideoPlayer.loopPointReached += OnGoldenQuestionWinReachedEnd;

		// WaitForCompletion blocks the calling thread until the asset has loaded, so Init returns
		// only after the data is available.
		CategoryIntroVideoData =
			Addressables.LoadAssetAsync<CategoryIntroScriptableObject>("CategoryIntroData").WaitForCompletion();
		if (CategoryIntroVideoData == null && OnInitFailed != null)
		{
			OnInitFailed(this, "CategoryIntroVideoData is null");
			return;
		}

		// Only the question player is forced to loop here. Category looping is set on each load.
		QuestionVideoPlayer.isLooping = true;

		if (OnInitCompleted != null)
		{
			OnInitCompleted(this);
		}
	}

	/// <summary>
	/// Returns the Video of the first HowToPlayConfig entry whose Id equals id, skipping null
	/// entries and null Ids. It returns null when nothing matches.
	/// </summary>
	public string GetInstructionsVideoPath(string id)
	{
		var instructionModel = GlobalConfigModel.GlobalConfig.HowToPlayConfig.FirstOrDefault(v =>
			v != null &&
			v.Id != null &&
			v.Id == id);
		return instructionModel?.Video;
	}

	/// <summary>
	/// Releases six of the players. The instruction, intro and game-setup players are left
	/// untouched.
	/// </summary>
	public void ReleaseGameplayVideos()
	{
		CategoryVideoPlayer.Release();
		QuestionVideoPlayer.Release();
		StartGameVideoPlayer.Release();
		RingVideoPlayer.Release();
		GoldenQuestionIntroVideoPlayer.Release();
		GoldenQuestionWinVideoPlayer.Release();
	}

	#region Category and Question intro

	/// <summary>
	/// The tags RANDOM, RING and FINALROUND look up an entry by tag. Any other tag looks up by
	/// categoryId and falls back to the entry tagged OTHER; for example, tag "SPORT" with id 7 uses
	/// the entry whose id is 7, or OTHER if none exists. CategoryIntro must contain a matching
	/// entry, because IntroVideo is read without a null check.
	/// </summary>
	public void LoadCategoryIntroVideo(string videoTag, int categoryId)
	{
		CategoryIntroData introVideo = new CategoryIntroData();

		if (videoTag != "RANDOM" && videoTag != "RING" && videoTag != "FINALROUND")
		{
			introVideo = CategoryIntroVideoData.CategoryIntro.Find(x => x.id == categoryId);

			if (introVideo == null)
			{
				introVideo = CategoryIntroVideoData.CategoryIntro.Find(x => x.Tag == "OTHER");
			}
		}
		else
		{
			introVideo = CategoryIntroVideoData.CategoryIntro.Find(x => x.Tag == videoTag);
		}

		var url = introVideo.IntroVideo;

		// FINALROUND plays once, and every other category intro loops.
		CategoryVideoPlayer.isLooping = !string.Equals(videoTag, "FINALROUND");

		// Stopping and releasing the player first discards the previous clip before the new one is
		// prepared.
		CategoryVideoPlayer.Stop();
		CategoryVideoPlayer.Release();
		CategoryVideoPlayer.LoadAndPrepareFromAddressable(url, videoTexture =>
		{
			CategoryIntroVideoState = VideoState.Loaded;
			// Listeners receive the tag of the resolved entry, which after the fallback can be
			// OTHER rather than the requested tag.
			OnLoadIntroVideoSuccessfull?.Invoke(videoTexture, introVideo.Tag);
		}, error =>
		{
			Debug.LogError(error);
			CategoryIntroVideoState = VideoState.Error;
			OnLoadIntroVideoError?.Invoke(introVideo.Tag);
		});
	}

	/// <summary>
	/// Must be run with StartCoroutine. After pausing it waits one second before stopping and
	/// loading. It sets no state property, and a failure raises OnErrorLoadingQuestionVideo with
	/// the URL and records an analytics entry.
	/// </summary>
	public IEnumerator LoadQuestionVideo(QuestionData questionData)
	{
		QuestionVideoPlayer.Pause();
		yield return new WaitForSeconds(1);
		QuestionVideoPlayer.Stop();
		QuestionVideoPlayer.LoadAndPrepareFromUrl(questionData.VideoURL, (videoTexture) =>
		{
			OnLoadQuestionVideoSuccessfull?.Invoke(videoTexture);
		}, (error) =>
		{
			Debug.LogError(error);
			OnErrorLoadingQuestionVideo?.Invoke(questionData.VideoURL);
			AnalyticsController.Instance.AnalyticModel.ProductMetrics
				.LogVideoQuestionNotLoaded(questionData);
		});
	}

	/// <summary>
	/// These events are public fields, so any caller can replace the delegate as well as add to it.
	/// </summary>
	public Action<Texture, string> OnLoadIntroVideoSuccessfull;
	public Action<string> OnLoadIntroVideoError;
	public Action OnPlayCategoryVideo;
	public Action OnStopCategoryVideo;
	public Action OnCompletedCategoryVideo;
	public Action<Texture> OnLoadQuestionVideoSuccessfull;
	public Action<string> OnErrorLoadingQuestionVideo;
	public Action OnPlayQuestionVideo;
	public Action OnStopQuestionVideo;

	#endregion

	#region Instructions

	/// <summary>
	/// The key parameter is not used in this method. The player is paused, and after one second it
	/// is stopped before the new URL loads.
	/// </summary>
	public IEnumerator LoadInstructionVideo(string key, string path)
	{
		InstructionsVideoState = VideoState.Loading;
		currentInstructionVideoPath = path;
		InstructionVideoPlayer.Pause();
		yield return new WaitForSeconds(1);
		InstructionVideoPlayer.Stop();
		// The placeholder is always replaced with "Windows_"; for example,
		// "clips/{platform}rules.mp4" becomes "clips/Windows_rules.mp4".
		if (path.Contains("{platform}"))
		{
			string platform = "";
			platform = "Windows_";
			path = path.Replace("{platform}", platform);
		}

		// The Preparing entry logs the resolved path at time 0, whereas later entries log the
		// stored unreplaced path.
		InstructionVideoPlayer.LoadAndPrepareFromUrl(path, (videoTexture) =>
		{
			InstructionsVideoState = VideoState.Loaded;
			AnalyticsController.Instance.AnalyticModel.ProductMetrics
				.LogInstructionsVideoAction(VideoAction.Preparing, 0, path);
			OnLoadInstructionVideoSuccessfull?.Invoke(videoTexture);
		}, (error) =>
		{
			Debug.LogError(error);
			// No error event exists for this video, so listeners learn of the failure only through
			// InstructionsVideoState.
			InstructionsVideoState = VideoState.Error;
		});
	}

	public Action<Texture> OnLoadInstructionVideoSuccessfull;
	public Action OnStopInstructionVideo;
	public Action OnInstructionVideoFullyWatched;

	#endregion

	#region Intro

	public Action<Texture> OnLoadHomeIntroVideoSuccessfull;
	public Action OnStopHomeIntroVideo;
	public Action OnCompletedHomeIntroVideo;
	public Action OnCompletedInstructionsVideo;

	#endregion

	#region Start Game

	/// <summary>
	/// Waits only until the end of the frame instead of one second, and uses the key-and-path
	/// overload.
	/// </summary>
	public IEnumerator LoadStartGameVideo(string key, string videoPath)
	{
		StartGameVideoState = VideoState.Loading;
		StartGameVideoPlayer.Pause();
		yield return new WaitForEndOfFrame();
		StartGameVideoPlayer.Stop();
		StartGameVideoPlayer.LoadAndPrepareFromUrl(key, videoPath, (videoTexture) =>
		{
			StartGameVideoState = VideoState.Loaded;
			OnLoadStartGameVideoSuccessfull?.Invoke(videoTexture);
		}, (error) =>
		{
			Debug.LogError(error);
			StartGameVideoState = VideoState.Error;
		});
	}

	public Action<Texture> OnLoadStartGameVideoSuccessfull;
	public Action OnCompletedStartGameVideo;

	#endregion

	#region Game Setup

	/// <summary>
	/// Follows the same pause, wait one second, stop and load sequence as the other loaders, and
	/// tracks it in GameSetupVideoState.
	/// </summary>
	public IEnumerator LoadGameSetupVideo(string key, string videoPath)
	{
		GameSetupVideoState = VideoState.Loading;
		GameSetupVideoPlayer.Pause();
		yield return new WaitForSeconds(1f);
		GameSetupVideoPlayer.Stop();
		GameSetupVideoPlayer.LoadAndPrepareFromUrl(key, videoPath, (videoTexture) =>
		{
			GameSetupVideoState = VideoState.Loaded;
			OnLoadGameSetupVideoSuccessfull?.Invoke(videoTexture);
		}, (error) =>
		{
			Debug.LogError(error);
			GameSetupVideoState = VideoState.Error;
		});
	}

	public Action<Texture> OnLoadGameSetupVideoSuccessfull;
	public Action OnCompletedGameSetupVideo;

	#endregion

	#region Intro Video

	/// <summary>
	/// On success, an analytics Preparing entry is logged at time 0 before
	/// OnLoadHomeIntroVideoSuccessfull is raised.
	/// </summary>
	public IEnumerator LoadIntroVideo(string key, string path)
	{
		IntroVideoState = VideoState.Loading;
		IntroVideoPlayer.Pause();
		yield return new WaitForSeconds(1);
		IntroVideoPlayer.Stop();
		IntroVideoPlayer.LoadAndPrepareFromUrl(key, path, (videoTexture) =>
		{
			IntroVideoState = VideoState.Loaded;
			AnalyticsController.Instance.AnalyticModel.ProductMetrics.LogIntroVideoAction(VideoAction.Preparing, 0);
			OnLoadHomeIntroVideoSuccessfull?.Invoke(videoTexture);
		}, (error) =>
		{
			Debug.LogError(error);
			IntroVideoState = VideoState.Error;
		});
	}

	#endregion

	#region Ring

	/// <summary>
	/// The clip location comes from RingsConfig.GetRingVideo(key), and the key is also passed to
	/// the player.
	/// </summary>
	public IEnumerator LoadRingVideo(string key)
	{
		RingVideoState = VideoState.Loading;
		RingVideoPlayer.Pause();
		yield return new WaitForEndOfFrame();
		RingVideoPlayer.Stop();
		var ringVideo = GlobalConfigModel.GlobalConfig.RingsConfig.GetRingVideo(key);
		RingVideoPlayer.LoadAndPrepareFromUrl(key, ringVideo, (videoTexture) =>
		{
			RingVideoState = VideoState.Loaded;
			OnLoadRingVideoSuccessfull?.Invoke(videoTexture);
		}, (error) =>
		{
			Debug.LogError(error);
			RingVideoState = VideoState.Error;
		});
	}

	public Action<Texture> OnLoadRingVideoSuccessfull;
	public Action OnCompletedRingVideo;

	#endregion

	#region Golden Question

	/// <summary>
	/// Unlike the instruction, start-game, setup and ring loaders, both golden loaders also raise
	/// an error event on failure.
	/// </summary>
	public IEnumerator LoadGoldenQuestionIntroVideo(string key, string videoPath)
	{
		GoldenQuestionIntroVideoState = VideoState.Loading;
		GoldenQuestionIntroVideoPlayer.Pause();
		yield return new WaitForSeconds(1f);
		GoldenQuestionIntroVideoPlayer.Stop();
		GoldenQuestionIntroVideoPlayer.LoadAndPrepareFromUrl(key, videoPath, (videoTexture) =>
		{
			GoldenQuestionIntroVideoState = VideoState.Loaded;
			OnLoadGoldenQuestionIntroVideoSuccessfull?.Invoke(videoTexture);
		}, (error) =>
		{
			Debug.LogError(error);
			GoldenQuestionIntroVideoState = VideoState.Error;
			OnLoadGoldenQuestionIntroVideoError?.Invoke();
		});
	}

	public IEnumerator LoadGoldenQuestionWinVideo(string key, string videoPath)
	{
		GoldenQuestionWinVideoState = VideoState.Loading;
		GoldenQuestionWinVideoPlayer.Pause();
		yield return new WaitForSeconds(1f);
		GoldenQuestionWinVideoPlayer.Stop();
		GoldenQuestionWinVideoPlayer.LoadAndPrepareFromUrl(key, videoPath, (videoTexture) =>
		{
			GoldenQuestionWinVideoState = VideoState.Loaded;
			OnLoadGoldenQuestionWinVideoSuccessfull?.Invoke(videoTexture);
		}, (error) =>
		{
			Debug.LogError(error);
			GoldenQuestionWinVideoState = VideoState.Error;
			OnLoadGoldenQuestionWinVideoError?.Invoke();
		});
	}

	public Action<Texture> OnLoadGoldenQuestionIntroVideoSuccessfull;
	public Action OnLoadGoldenQuestionIntroVideoError;
	public Action OnCompletedGoldenQuestionIntroVideo;

	public Action<Texture> OnLoadGoldenQuestionWinVideoSuccessfull;
	public Action OnLoadGoldenQuestionWinVideoError;
	public Action OnCompletedGoldenQuestionWinVideo;

	#endregion

	#region Category Controll

	/// <summary>
	/// OnPlayCategoryVideo is raised only when a player exists.
	/// </summary>
	public void PlayCategoryVideo()
	{
		if (CategoryVideoPlayer != null)
		{
			CategoryVideoPlayer.Play();
			OnPlayCategoryVideo?.Invoke();
		}
	}

	/// <summary>
	/// Pausing keeps the playback position. OnStopCategoryVideo is raised even when the player is
	/// missing.
	/// </summary>
	public void StopCategoryVideo()
	{
		if (CategoryVideoPlayer != null)
		{
			CategoryVideoPlayer.Pause();
		}

		OnStopCategoryVideo?.Invoke();
	}

	public void PauseCategoryVideo()
	{
		if (CategoryVideoPlayer != null)
		{
			CategoryVideoPlayer.Pause();
		}
	}

	#endregion

	#region Question Controll

	/// <summary>
	/// Is false when no question player is assigned.
	/// </summary>
	public bool QuestionVideoHasAudio => QuestionVideoPlayer != null && QuestionVideoPlayer.HasAudio;

	public void PlayQuestionVideo()
	{
		QuestionVideoPlayer.Play();
		OnPlayQuestionVideo?.Invoke();
	}

	/// <summary>
	/// Pauses rather than stops, so the position is kept. The event is raised whether or not the
	/// player exists.
	/// </summary>
	public void StopQuestionVideo()
	{
		if (QuestionVideoPlayer != null)
		{
			QuestionVideoPlayer.Pause();
		}

		OnStopQuestionVideo?.Invoke();
	}

	#endregion

	#region Instructions Controll

	/// <summary>
	/// Logs the position before Play starts, so the entry records where playback resumes.
	/// </summary>
	public void PlayInstructionVideo()
	{
		productMetrics.LogInstructionsVideoAction(VideoAction.Played, InstructionVideoPlayer.time,
			currentInstructionVideoPath);
		InstructionVideoPlayer.Play();
	}

	#endregion

	#region Home Start Game

	public void PlayStartGameVideo()
	{
		StartGameVideoPlayer.Play();
	}

	/// <summary>
	/// Raising the completed event here makes a manual stop look the same to listeners as reaching
	/// the end.
	/// </summary>
	public void StopStartGameVideo()
	{
		StartGameVideoPlayer.Stop();
		OnCompletedStartGameVideo?.Invoke();
	}

	#endregion

	#region Game Setup

	public void PlayGameSetupVideo()
	{
		GameSetupVideoPlayer.Play();
	}

	#endregion

	#region Golden Question

	public void PlayGoldenQuestionIntroVideo()
	{
		GoldenQuestionIntroVideoPlayer.Play();
	}

	public void PlayGoldenQuestionWinVideo()
	{
		GoldenQuestionWinVideoPlayer.Play();
	}

	#endregion

	#region Game Setup

	/// <summary>
	/// The rewind to 0 happens after listeners of OnCompletedGameSetupVideo have run, so they still
	/// see the end position.
	/// </summary>
	public void StopGameSetupVideo()
	{
		GameSetupVideoPlayer.Pause();
		OnCompletedGameSetupVideo?.Invoke();
		GameSetupVideoPlayer.time = 0;
	}

	#endregion

	#region Ring

	public void PlayRingVideo()
	{
		RingVideoPlayer.Play();
	}

	#endregion

	#region Button events

	public void PauseInstructionVideo()
	{
		productMetrics.LogInstructionsVideoAction(VideoAction.Paused, InstructionVideoPlayer.time,
			currentInstructionVideoPath);
		InstructionVideoPlayer.Pause();
	}

	/// <summary>
	/// The position is logged before Stop, which keeps the time at which the user stopped.
	/// </summary>
	public void StopInstructionVideo()
	{
		productMetrics.LogInstructionsVideoAction(VideoAction.Stopped, InstructionVideoPlayer.time,
			currentInstructionVideoPath);
		InstructionVideoPlayer.Stop();
		OnStopInstructionVideo?.Invoke();
	}

	public void GoForwardInstructionVideo()
	{
		InstructionVideoPlayer.MoveVideoForward(skipVideoTime);
	}

	public void GoBackwardInstructionVideo()
	{
		InstructionVideoPlayer.MoveVideoBackward(skipVideoTime);
	}

	/// <summary>
	/// Unlike PlayInstructionVideo, this logs after Play has been called.
	/// </summary>
	public void PlayHomeIntroVideo()
	{
		IntroVideoPlayer.Play();
		productMetrics.LogIntroVideoAction(VideoAction.Played, IntroVideoPlayer.time);
	}

	public void PauseHomeIntroVideo()
	{
		IntroVideoPlayer.Pause();
		productMetrics.LogIntroVideoAction(VideoAction.Paused, IntroVideoPlayer.time);
	}

	public void StopHomeIntroVideo()
	{
		productMetrics.LogIntroVideoAction(VideoAction.Stopped, IntroVideoPlayer.time);
		IntroVideoPlayer.Stop();
		OnStopHomeIntroVideo?.Invoke();
	}

	/// <summary>
	/// Only raises OnCloseVideoPlayer; no player is stopped here.
	/// </summary>
	public void CloseVideoPlayer()
	{
		OnCloseVideoPlayer?.Invoke();
	}

	public void GoForwardIntroVideo()
	{
		IntroVideoPlayer.MoveVideoForward(skipVideoTime);
	}

	public void GoBackwardIntroVideo()
	{
		IntroVideoPlayer.MoveVideoBackward(skipVideoTime);
	}

	/// <summary>
	/// Raises the completion event first and then logs the final position with the stored path.
	/// </summary>
	private void OnInstructionVideoReachedEnd()
	{
		OnCompletedInstructionsVideo?.Invoke();
		productMetrics.LogInstructionsVideoAction(VideoAction.Completed, InstructionVideoPlayer.time,
			currentInstructionVideoPath);
	}

	private void OnCategoryVideoReachedEnd()
	{
		OnCompletedCategoryVideo?.Invoke();
	}

	private void OnGoldenQuestionIntroReachedEnd()
	{
		OnCompletedGoldenQuestionIntroVideo?.Invoke();
	}

	private void OnGoldenQuestionWinReachedEnd()
	{
		OnCompletedGoldenQuestionWinVideo?.Invoke();
	}

	private void OnIntroVideoReachedEnd()
	{
		OnCompletedHomeIntroVideo?.Invoke();
		productMetrics.LogIntroVideoAction(VideoAction.Completed, IntroVideoPlayer.time);
	}

	private void OnStartGameVideoReachedEnd()
	{
		OnCompletedStartGameVideo?.Invoke();
	}

	private void OnGameSetupVideoReachedEnd()
	{
		OnCompletedGameSetupVideo?.Invoke();
	}

	private void OnRingVideoReachedEnd()
	{
		OnCompletedRingVideo?.Invoke();
	}

	#endregion

	/// <summary>
	/// Detaches the eight handlers that Init attached. The question player had none, so it is not
	/// listed.
	/// </summary>
	private void OnDestroy()
	{
		InstructionVideoPlayer.loopPointReached -= OnInstructionVideoReachedEnd;
		CategoryVideoPlayer.loopPointReached -= OnCategoryVideoReachedEnd;
		IntroVideoPlayer.loopPointReached -= OnIntroVideoReachedEnd;
		StartGameVideoPlayer.loopPointReached -= OnStartGameVideoReachedEnd;
		GameSetupVideoPlayer.loopPointReached -= OnGameSetupVideoReachedEnd;
		RingVideoPlayer.loopPointReached -= OnRingVideoReachedEnd;
		GoldenQuestionIntroVideoPlayer.loopPointReached -= OnGoldenQuestionIntroReachedEnd;
		GoldenQuestionWinVideoPlayer.loopPointReached -= OnGoldenQuestionWinReachedEnd;
	}

	#endregion

	/// <summary>
	/// Moves the playback position to the clip length, so the setup video jumps to its end.
	/// </summary>
	public void ForwardToEndGameSetupVideo()
	{
		GameSetupVideoPlayer.time = GameSetupVideoPlayer.length;
	}

	public void ForwardToEndStartGameVideo()
	{
		StartGameVideoPlayer.time = StartGameVideoPlayer.length;
	}

	/// <summary>
	/// Sets the question player's AudioSource volume, which Unity keeps within 0 to 1.
	/// </summary>
	public void SetQuestionVideoVolume(float volume)
	{
		QuestionVideoPlayer.AudioSource.volume = volume;
	}

	public void PauseQuestionVideo()
	{
		QuestionVideoPlayer.Pause();
	}
}
