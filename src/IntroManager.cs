/*
 * Intro scene controller that starts in-app purchasing when needed, activates Play Games and signs
 * the user in, then loads the menu through the LevelLoader scene. Loading waits for both the
 * sign-in callback and the end of the intro. If the intro ends first, the title fades in and stays
 * until sign-in completes, then fades out before loading begins.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using GooglePlayGames.OurUtils;

public class IntroManager : MonoBehaviour
{
	public TweenAlpha TitleTween;

	protected LocalPlayer _local;
	protected bool _canLoadLevel;
	protected bool _waiting;

	public void Awake()
	{
		Application.targetFrameRate = 30;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	public void Start()
	{
		_local = LocalPlayer.Instance();

		// Purchasing is started only when no save has been loaded and the biller is not yet ready.
		if (!_local.SaveGameLoaded && !PTSGlobals.BillerReady) IAPManager.Instance.Initialize(_local);

		PlayGamesClientConfiguration pgcc = new PlayGamesClientConfiguration.Builder().Build();
		PlayGamesPlatform.InitializeInstance(pgcc);
		PlayGamesPlatform.DebugLogEnabled = PTSGlobals.Beta;
		PlayGamesPlatform.Activate();

		Social.localUser.Authenticate((bool success) =>
		{
			_local.Services = success;

			Debug.Log("Authenticate " + success);
			if (success)
			{
				Debug.Log("Authenticated: " + Social.localUser.authenticated + ", ID: " + Social.localUser.id
					+ ", userName: " + Social.localUser.userName + ", State: " + Social.localUser.state.ToString());
			}
			// Set whether sign-in succeeded or failed, so a failure still lets loading go ahead.
			_local.ServiceInitializeCompleted = true;
		});
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape)) Application.Quit();

		if (_local.ServiceInitializeCompleted && _canLoadLevel)
		{
			// Disabling the component makes the scene load happen only once.
			enabled = false;
			PTSGlobals.NextLevelName = "Menu";
			SceneManager.LoadScene("LevelLoader");
		}

		// The title is reversed only after its forward fade has finished, since a running tween
		// stays enabled.
		if (_waiting && _local.ServiceInitializeCompleted && !TitleTween.enabled)
		{
			TitleTween.PlayReverse();
		}
	}

	public void OnIntroFinished()
	{
		if (_local.ServiceInitializeCompleted) _canLoadLevel = true;
		else TitleTween.PlayForward();
	}

	public void OnTitleFinished()
	{
		// The first call follows the fade-in; the second, after Update has reversed the tween,
		// allows loading.
		if (!_waiting) {
			_waiting = true;
		} else {
			_waiting = false;
			_canLoadLevel = true;
		}
	}
}
