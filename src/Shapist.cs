/*
 * Acts as the game's central singleton: static properties expose the scene's manager components,
 * and the object boots the game in one of four modes chosen by startStatus. Start initializes
 * purchases, begins connection polling and launches the chosen start coroutine; each start path
 * loads a level and sets the status to Running. In webplayer mode the page drives the rest:
 * StartGameFromWebplayer and CloseGameFromWebplayer move the status from Starting to Running to
 * Closing to Closed, and each ignores calls made in the wrong status. Update turns dragging off
 * while a level is loaded but not active, and handles the Escape key.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Shapist : Singleton<Shapist> {
	public enum StartStatus {
		Default,
		Fast,
		Webplayer,
		Editor
	}
	public enum Status {
		NotStarted,
		Starting,
		Running,
		Closing,
		Closed
	}
	public StartStatus startStatus;
	public Status _status;
	public bool levelsAreLooped;
	[SerializeField] CameraController _cameraController;
	/// <summary>
	/// Reads and writes the instance's _status; only this class can assign it through the property,
	/// though the field itself is public.
	/// </summary>
	public static Status status {
		get { return instance._status; }
		private set { instance._status = value; }
	}
	/// <summary>
	/// Set to true in Start, then refreshed every 2 s by CheckInternetConnection while the menu is
	/// open and the full game isn't bought.
	/// </summary>
	public static bool connectionIsOn {
		get;
		private set;
	}
	public int version = 1;
	public string defaultCloseParams = "back, 1.5";
	[SerializeField] Stool.PoolManager poolManager;
	[SerializeField] Logo _logo;
	[SerializeField] Progression _progression;
	public static CameraController cameraController {
		get { return Instance._cameraController; }
	}
	public static Progression progression {
		get { return Instance._progression; }
	}
	[SerializeField] Menu _menu;
	public static Menu menu {
		get { return Instance._menu; }
	}
	[SerializeField] LevelManager _levelManager;
	/// <summary>
	/// Calls Initialize on the manager on every access, before returning it.
	/// </summary>
	public static LevelManager levelManager {
		get { 
			Instance._levelManager.Initialize();
			return Instance._levelManager; }
	}
	[SerializeField] SoundManager _soundManager;
	public static SoundManager soundManager {
		get { return Instance._soundManager; }
	}
	[SerializeField] FPSManager _fpsManager;
	public static FPSManager fpsManager {
		get { return Instance._fpsManager; }
	}
	[SerializeField] Purchase _purchase;
	public static Purchase purchase {
		get { return Instance._purchase; }
	}
	[SerializeField] SecretAccess _secret;
	public static SecretAccess secret {
		get { return Instance._secret; }
	}
	IEnumerator InitSoomlaInSec(float seconds) {
		yield return new WaitForSeconds(seconds);
		_purchase.Initialize();
	}
	void Start() {
		if (_purchase == null) {
			_purchase = GetComponent<Purchase>();
		}
		_purchase.Initialize();
		// The polling coroutine waits 2 s before its first check, so the assignment below leaves
		// the connection treated as on until then.
		StartCoroutine(CheckInternetConnection());
		
		connectionIsOn = true;
		// Turns a pre-bought flag into a bought one, so later checks need only look at
		// fullGameIsBought.
		if (progression.fullGameIsPreBought && !progression.fullGameIsBought) {
			progression.fullGameIsBought = true;
		}
		float framerate = 150;
		
		progression.version = version;
		Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Small);
		if (framerate > 0) {
			fpsManager.fixedFrameRate = framerate;
		}
		_status = Status.Starting;
		switch (startStatus) {
		case StartStatus.Default:
			StartCoroutine(StartGameDefault());
			break;
		case StartStatus.Fast:
			StartCoroutine(StartGameFast());
			break;
		case StartStatus.Webplayer:
			StartCoroutine(PreStartGameFromWebplayer());
			break;
		case StartStatus.Editor:
			StartCoroutine(StartLevelEditor());
			break;
		}
	}
	
	void Update() {
		// Dragging stays on when no level is loaded; it is off only for a loaded level whose
		// status isn't Active.
		if (levelManager.currentLevel && levelManager.currentLevel.status != Level.Status.Active) {
			DragManager.isActive = false;
		} else {
			DragManager.isActive = true;
		}
		
		if (Input.GetKeyDown(KeyCode.Escape)) {
			// Escape opens the menu only from an active level with the menu closed; in every other
			// state it quits the application.
			if (menu.status == Menu.Status.Closed && levelManager.currentLevel != null && levelManager.currentLevel.status == Level.Status.Active) {
				menu.Open();
			} else {
				Application.Quit();
			}
		}
	}

	/// <summary>
	/// Returns the last started level by name; an unknown name falls back to levels[0], and a level
	/// past the paywall falls back to lastLevelForTrial unless the full game is bought.
	/// </summary>
	Level GetLevelOnStart() {
		string lastStartedLevel = progression.currentLevelName;
		Level targetLevel = levelManager.GetLevel(lastStartedLevel);
		if (targetLevel == null) {
			targetLevel = levelManager.levels[0];
		} else if (!progression.fullGameIsBought && levelManager.LevelIsBeyondPaywall(targetLevel)) {
			targetLevel = levelManager.lastLevelForTrial;
		}
		return targetLevel;
	}
	IEnumerator StartGameDefault() {
		// A density of 1 with white background and fog color renders the scene as plain white
		// until SetFog thins the fog.
		RenderSettings.fog = true;
		RenderSettings.fogDensity = 1;
		_cameraController.camera.clearFlags = CameraClearFlags.SolidColor;
		_cameraController.camera.backgroundColor = Color.white;
		RenderSettings.fogColor = _cameraController.camera.backgroundColor;
		_logo.gameObject.SetActive(false);
		yield return new WaitForSeconds(1f);
		
		_logo.gameObject.SetActive(true);
		levelManager.SetLevel(GetLevelOnStart());
		levelManager.currentLevel.SetAsReadyForPlaying();
		_status = Status.Running;
		// Example: with a logo length of 10, the logo sits 210 units above the level's camera
		// center and the camera 420 above it.
		Vector3 aboveTheLevel = levelManager.currentLevel.cameraCenterPosition + Vector3.up * (200f + _logo.length);
		_logo.transform.position = aboveTheLevel;
		_cameraController.transform.position = aboveTheLevel + Vector3.up * (200f + _logo.length);
		// The background fades from white to black over 2 s, during the wait below.
		StartCoroutine(SetCameraBackground(Color.black));
		yield return new WaitForSeconds(2f);
		
		Hashtable optional = new Hashtable();
		optional.Add("ease", LeanTweenType.easeInOutQuint);
		// The camera descends onto the level over 7 s; the fog is thinned 1 s into the descent.
		LeanTween.move(_cameraController.transform.gameObject, levelManager.currentLevel.cameraCenterPosition, 7f, optional);
		_logo.SetDoor(_cameraController.camera, 3f);
		
		yield return new WaitForSeconds(1f);
		StartCoroutine(SetFog(0.0001f));
		yield return new WaitForSeconds(1f);
		// A debris cloud appears 100 units above the level center, except when the current level
		// is the last in the list.
		if (DebrisManager.isDefined && levelManager.levels[levelManager.levels.Count - 1] != levelManager.currentLevel) {
			Vector3 debrisCenterPosition = levelManager.currentLevel.centerPosition + Vector3.up * 100f;
			DebrisManager.GetRandomCloud().Construct(debrisCenterPosition);
		}
		
		yield return new WaitForSeconds(5f);
		_logo.gameObject.SetActive(false);
		_cameraController.status = CameraController.Status.Busy;
		yield return new WaitForSeconds(2f);
		// The logo has been hidden for 2 s by now; the debris is then removed.
		DebrisManager.DeconstructAll();
	}
	/// <summary>
	/// Skips the intro and puts the camera straight at the last started level, or at level 0 when
	/// that name is unknown, or at the trial's last level when that level is past the paywall.
	/// </summary>
	IEnumerator StartGameFast() {
		if (_logo != null) {
			_logo.gameObject.SetActive(false);
		}
		RenderSettings.fogDensity = 0.0001f;
		yield return new WaitForSeconds(1f);
		
		// Like the default start, this applies the trial paywall check from GetLevelOnStart.
		_status = Status.Running;
		//Use last started level
		levelManager.SetLevel(GetLevelOnStart());
		if (_cameraController != null) {
			_cameraController.transform.position = levelManager.currentLevel.cameraCenterPosition;
			_cameraController.status = CameraController.Status.Busy;
		}
	}
	
	IEnumerator StartLevelEditor() {
		RenderSettings.fogDensity = 0.0001f;
		
		yield return new WaitForSeconds(0.5f);
		
		_status = Status.Running;
		
		levelManager.SetLevelInLevelEditor();
	}
	
	public void StartGameFromWebplayer(string param) {
		if (_status != Status.Starting) {
			return;
		}
		// Set before the coroutine starts, so a repeated page call is ignored.
		_status = Status.Running;
		StartCoroutine(StartGameFromWebplayerCo());
	}
	public void CloseGameFromWebplayer(string param) {
		if (_status != Status.Running) {
			return;
		}
		// Closing blocks repeated close calls; Closed follows once the camera move ends.
		_status = Status.Closing;
		if (string.IsNullOrEmpty(param)) {
			param = defaultCloseParams;
		}
		// Example: the default "back, 1.5" splits and trims to direction "back" and duration
		// "1.5".
		string[] paramsArray = param.Split(',');
		string dir = paramsArray.Length >= 1 ? paramsArray[0].Trim() : string.Empty;
		string dur = paramsArray.Length >= 2 ? paramsArray[1].Trim() : string.Empty;
		StartCoroutine(CloseGameFromWebplaerCo(dir, dur));
	}
	public void SetCloseParams(string param) {
		defaultCloseParams = param;
	}
	IEnumerator CloseGameFromWebplaerCo(string directionName, string durationString) {
		Vector3 direction = Vector3.left;
		float defaultDuration = 1.5f;
		float duration = !string.IsNullOrEmpty(durationString) ? float.Parse(durationString, System.Globalization.CultureInfo.InvariantCulture) : defaultDuration;
		// An empty duration text or a value of zero or below both fall back to 1.5 s.
		duration = duration <= 0 ? (defaultDuration) : duration;
		// An unrecognized name keeps the initial left direction.
		switch (directionName) {
			case "left":
				direction = Vector3.left;
				break;
			case "forward":
				direction = Vector3.forward;
				break;
			case "right":
				direction = Vector3.right;
				break;
			case "back":
				direction = Vector3.back;
				break;
		}
		float distance = 999f;
		Vector3 targetPosition = Vector3.zero;
		if (levelManager.currentLevel != null) {
			levelManager.currentLevel.status = Level.Status.Locked;
			distance = Vector3.Distance(levelManager.currentLevel.centerPosition, cameraController.transform.position);
			// The camera moves against the direction by twice its distance to the level center;
			// for "back" at distance 50 it travels 100 units along +z.
			targetPosition = cameraController.transform.position - direction * (distance * 2f);
		} else if (menu.status != Menu.Status.Closed) {
			Chapter chapter = menu.GetClosestChapterToCamera();
			Vector3 depth = cameraController.transform.position + cameraController.transform.forward * 100f;
			// Without a level but with the menu open, the target lies 100 units ahead of the
			// camera, with x set to 20 past the closest chapter; with neither, the target stays at
			// the origin.
			Vector3 shift = new Vector3(chapter.transform.position.x + 20f,
			                            depth.y,
			                            depth.z);
			targetPosition = shift;
		}
		cameraController.status = CameraController.Status.Free;
		// Cancels tweens already running on the camera, so they don't compete with the closing
		// move.
		LeanTween.cancel(cameraController.gameObject);
		Hashtable optional = new Hashtable();
		optional.Add("ease", LeanTweenType.easeInQuart);
		LeanTween.move(cameraController.gameObject, targetPosition, duration, optional);
		// The extra 0.1 s lets the tween finish before the page's onGameClosed function is called.
		yield return new WaitForSeconds(duration + 0.1f);
		_status = Status.Closed;
		Application.ExternalCall("onGameClosed", string.Empty);
	}
	IEnumerator StartGameFromWebplayerCo() {
		LoadingIndicator indicator = _logo.GetComponent<LoadingIndicator>();
		if (indicator != null) {
			indicator.Deconstruct();
		}
		
		yield return new WaitForSeconds(2f);
		_cameraController.status = CameraController.Status.Busy;
		Hashtable optional = new Hashtable();
		optional.Add("ease", LeanTweenType.easeInOutCubic);
		optional.Add("orientToPath", true);
		LeanTween.move(_cameraController.transform.gameObject, 
		               levelManager.currentLevel.cameraCenterPosition, 
		               3f, optional);
	}
	IEnumerator PreStartGameFromWebplayer() {
		RenderSettings.fogDensity = 0.0001f;
		levelManager.SetLevel(GetLevelOnStart());
		// The logo sits 425 units above the level's camera center and the camera 40 above that,
		// for 465 in all.
		Vector3 aboveTheLevel = levelManager.currentLevel.cameraCenterPosition + Vector3.up * 425f;
		_logo.gameObject.SetActive(true);
		_logo.transform.position = aboveTheLevel;
		cameraController.transform.position = aboveTheLevel + Vector3.up * 40f;
		
		yield return new WaitForSeconds(0.5f);
		// Goes through the same Starting check as a page call, so a later call from the page is
		// ignored.
		StartGameFromWebplayer(string.Empty);
	}
	IEnumerator SetCameraBackground(Color color) {
		float duration = 2f;
		float startTime = Time.time;
		float t = 0f;
		Color initColor = _cameraController.camera.backgroundColor;
		// t is the elapsed share of 2 s; Color.Lerp clamps t, so the final pass with t above 1
		// sets exactly the target color.
		while (t <= 1f) {
			yield return new WaitForEndOfFrame();
			t = (Time.time - startTime) / duration;
			_cameraController.camera.backgroundColor = Color.Lerp(initColor, color, t);
			RenderSettings.fogColor = _cameraController.camera.backgroundColor;
		}
	}
	/// <summary>
	/// Over a quarter second, each frame moves fog density toward the target by a growing share of
	/// the gap, the last one onto the target.
	/// </summary>
	IEnumerator SetFog(float fogDensity) {
		float smooth = 0f;
		while (smooth <= 1f) {
			yield return new WaitForEndOfFrame();
			smooth += Time.deltaTime * 4f;
			RenderSettings.fogDensity = Mathf.Lerp(RenderSettings.fogDensity, fogDensity, smooth);
		}
	}
	IEnumerator CheckInternetConnection() {
		// Stops once the full game is bought; connectionIsOn then keeps its last value.
		while (!progression.fullGameIsBought) {
			yield return new WaitForSeconds(2f);
			if (menu.status != Menu.Status.Closed) {
				bool isReachable = Application.internetReachability != NetworkReachability.NotReachable;
				connectionIsOn = isReachable;
			}
		}
	}
	public UTCInterval timeIntervalWhenItsAllFree;

	public SimpleMessage simpleMessage;
}
