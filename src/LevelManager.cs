/*
 * Keeps the ordered list of playable levels built from the chapters, tracks which level is
 * current, and switches between levels. Initialize runs once from Start. It flattens chapter
 * levels into levels, marks the free-version levels, restores saved tile progress from JSON and
 * stacks the chapters vertically. SetLevel must read the old currentLevel before replacing it,
 * because currentChapter is found through it. Unlock and paywall checks compare positions in
 * levels against the trial's last level and the saved name of the latest unlocked level.
 */
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelManager : MonoBehaviour
{
	#region Fields
	
	public List<Chapter> chapters = new List<Chapter>();
	public List<Level> levels = new List<Level>();
	public Material levelMaterialFree;
	public Material levelMaterialNotFree;
	public Transform activeLevelZone;
	public Level lastLevelForTrial;
	
	private Level _currentLevel;
	private bool isInitialized = false;
	private float levelStartTime;
	private Level lastStartedLevel;
	
	#endregion
	
	#region Properties
	
	/// <summary>
	/// Returns null whenever levels is empty, even if a level was assigned earlier.
	/// </summary>
	public Level currentLevel {
		get {
			if (levels.Count == 0) {
				return null;
			}
			
			return _currentLevel;
		}
		set {
			// The start time is stamped only for a non-null level that differs from both the
			// current level and the last started one, so returning to the level last started keeps
			// its original start time.
			if (value != _currentLevel && value != lastStartedLevel && value != null) {
				lastStartedLevel = value;
				levelStartTime = Time.time;
			}

			_currentLevel = value;
		}
	}
	
	/// <summary>
	/// With levels A, B, C: from A this gives C when looping is on and null otherwise; from C it
	/// gives B.
	/// </summary>
	public Level prevLevel {
		get {
			if (currentLevel == null) {
				return null;
			}
			
			if (currentLevel == levels.First()) {
				if (!Shapist.Instance.levelsAreLooped) {
					return null;
				}
					
				return levels.Last();
			} else {
				int currentLevelIndex = levels.IndexOf(currentLevel);
				return levels[currentLevelIndex - 1];
			}
		}
	}
	
	/// <summary>
	/// Scans the chapters in order and returns the first one whose list holds the current level, or
	/// null if none does.
	/// </summary>
	public Chapter currentChapter {
		get {
			foreach (var chapter in chapters) {
				if (chapter.levels.Find(l => l == currentLevel) != null) {
					return chapter;
				}
			}
			
			return null;
		}
	}
	
	public Level GetLevel( int index )
	{
		if (levels.Count == 0) {
			return null;
		}
		
		return levels[index];
	}
	
	
	public Level GetLevel( string name )
	{
		if (levels.Count == 0) {
			return null;
		}
		
		// Find returns null when no level has that name, and SetLevel then does nothing.
		return levels.Find(l => l.name == name);
	}
	
	/// <summary>
	/// When looping, the last level's index is replaced by -1 so that +1 wraps to level 0. Both the
	/// leaving level and the entering level have their progress reset before the switch.
	/// </summary>
	public void NextLevel()
	{
		int currentLevelIndex = levels.IndexOf(currentLevel);
		if (currentLevel == levels.Last())
		{
			if (!Shapist.Instance.levelsAreLooped) {
				Debug.LogWarning("You couldn't go to the next level, becouse the current level is the last one.");
				return;
			} else {
				currentLevelIndex = -1;
			}
		} 
		
		currentLevel.ResetProgress();
		levels[currentLevelIndex + 1].ResetProgress();
		
		SetLevel(currentLevelIndex + 1);
	}
	
	/// <summary>
	/// Unlike prevLevel, this never wraps: on the first level it does nothing.
	/// </summary>
	public void SetPrevLevel()
	{
		if (currentLevel == levels.First()) {
			return;
		} 
		
		int currentLevelIndex = levels.IndexOf(currentLevel);
		SetLevel(currentLevelIndex - 1);
	}
	
	public void SetLevel( int index )
	{
		SetLevel(GetLevel(index));
	}
	
	public void SetLevel( string name )
	{		
		SetLevel(GetLevel(name));
	}
	
	private int _numOfLevelsPlayedSinceStartOfTheGame = 0;
	public int numOfLevelsPlayedSinceStartOfTheGame {
		get  {	
			return _numOfLevelsPlayedSinceStartOfTheGame;
		}
	}

	public void SetLevel( Level targetLevel )
	{	
		if (targetLevel == null) {
			return;
		}

		// Counts every non-null request, including a switch to the level that is already current.
		_numOfLevelsPlayedSinceStartOfTheGame++;

		// constructing target level
		if (!(targetLevel is LevelEditor)) {
			targetLevel.Construct();
		}
		
		// deconstracting current level
		if (currentLevel != null) {
			// currentChapter is looked up through the old currentLevel here, so this must run
			// before the assignment below. The old level is only marked inactive and is not
			// deconstructed.
			currentLevel.status = Level.Status.Inactive;
			
			if (currentChapter.avatar != null) {
				currentChapter.avatar.ResetToDefault();
				currentChapter.avatar.gameObject.SetActive(false);
			}
		}
		
		currentLevel = targetLevel;
		
		Shapist.progression.currentLevelName = targetLevel.name;
	}
	
	/// <summary>
	/// Takes the first level directly and activates it, with no construction and no camera changes.
	/// </summary>
	public void SetLevelInLevelEditor() {
		currentLevel = levels[0];
		currentLevel.status = Level.Status.Active;
	}
	
	/// <summary>
	/// Instant variant of SetLevel. It deconstructs the old level, places the target at its center
	/// position, snaps the camera there, and turns off doorway following and perspective. It does
	/// not increase the play counter.
	/// </summary>
	public void SetLevelImmediately( Level targetLevel )
	{
		if (targetLevel == null) {
			return;
		}
		
		// constructing target level
		if (!(targetLevel is LevelEditor)) {
			targetLevel.Construct();
		}
		
		// deconstracting current level
		if (currentLevel != null) {
			currentLevel.status = Level.Status.Inactive;
			currentLevel.Deconstruct();
		}
		
		targetLevel.transform.position = targetLevel.centerPosition;
		currentLevel = targetLevel;
		
		Shapist.cameraController.transform.position = currentLevel.cameraCenterPosition;
		Shapist.cameraController.followDoorwayPosition = false;
		
		World.Instance.cameraPerspectiveOn = false;
		
		Shapist.progression.currentLevelName = targetLevel.name;
	}
	
	public Level latestUnlockedLevel {
		get {
			string lastUnlockedLevelName = Shapist.progression.latestUnlockedLevelName;
			
			// Falls back to the first level when the saved name matches no level.
			Level result = GetLevel(lastUnlockedLevelName);
			if (result == null) {
				result = levels[0];
			}
			
			return result;
		}
	}
	
	#endregion
	
	#region Methods
	
	/// <summary>
	/// Chapters are placed top-down: the first at the origin and each later one at the previous
	/// chapter's bottomPosition. exceptLevel is passed through to each chapter's Construct.
	/// </summary>
	public void ConstructChapters( Level exceptLevel = null )
	{
		// constructing and setuping in-world
		// list representation of chapters
		
		int lastUnlockedLevelIndex = levels.IndexOf(latestUnlockedLevel);		
		
		Chapter prevChapter = null;
		foreach (var chapter in chapters) {
			
			if (prevChapter != null) {
				chapter.transform.position
					= prevChapter.bottomPosition;
			} else {
				chapter.transform.position = Vector3.zero;
			}
			
			chapter.Construct(exceptLevel);
			
			// highlight with transparency if needed
			if (chapter.avatar != null) {
				// An avatar is bright when its chapter's first level is at most one past the
				// latest unlocked level and is free or the full game is bought. For example, a
				// latest unlocked index of 4 makes a chapter starting at index 5 bright and one
				// starting at index 6 dim.
				if (lastUnlockedLevelIndex + 1 >= levels.IndexOf(chapter.levels[0])
					&& (chapter.levels[0].isIncludedInAFreeVersion || Shapist.progression.fullGameIsBought)) {
					
					chapter.avatar.isDim = false; 
					
				} else {
					
					// Dimmed avatars use the free material when the chapter is reachable but still
					// locked, and the not-free material otherwise.
					if (chapter.levels[0].isIncludedInAFreeVersion || Shapist.progression.fullGameIsBought) {
						chapter.avatar.dimMaterial = levelMaterialFree;
					} else {
						chapter.avatar.dimMaterial = levelMaterialNotFree;
					}
					chapter.avatar.isDim = true;
				}
			}
			
			prevChapter = chapter;
		}
	}
	
	#endregion
	
	#region MonoBehaviour
	
	private void Start()
	{
		Initialize();
	}
	
	#region Initialization
	
	public void Initialize()
	{
		// The flag stops a second run, which would append the chapter levels to levels again.
		if (isInitialized) {
			return;
		}
		
		isInitialized = true;

		foreach (var chapter in chapters) {
			levels.AddRange(chapter.levels);
		}
		
		// Levels up to and including the trial's last level are marked free and every level after
		// it not free. With A, B, C and B as the last trial level, A and B are free and C is not.
		// Null entries are skipped.
		bool isIncludedInAFreeVersion = true;
		foreach (Level level in levels) {
			if (level == null) {
				continue;
			}
			
			if (isIncludedInAFreeVersion) {
				level.isIncludedInAFreeVersion = true;
			} else {
				level.isIncludedInAFreeVersion = false;
			}
			
			if (level == Shapist.levelManager.lastLevelForTrial) {
				isIncludedInAFreeVersion = false;
			}
			
			level.Initialize();
		}

		// Saved progress is a JSON object with a "level" name and a "tiles" array; each tile gives
		// position, rotation and options. The progress is attached only when a level with that
		// name exists.
		if (Shapist.progression.currentLevelProgress != null
			&& Shapist.progression.currentLevelProgress != string.Empty)
		{
			JSONObject progressObject = new JSONObject(Shapist.progression.currentLevelProgress, -2, false, false);
			
			string levelName = progressObject["level"].str;
			Level level = levels.Find(l => l.name == levelName);
			if (level != null) {
				List<TileData> tilesData = new List<TileData>();
	
				JSONObject tilesArray = progressObject["tiles"];
				foreach (var tileObject in tilesArray.list)
	            {
					TileData tileData = new TileData();
					tilesData.Add(tileData);
					
					tileData.transform = new TransformData();
					tileData.transform.position = JSONTemplates.ToVector3(tileObject["position"]);
					tileData.transform.rotation = JSONTemplates.ToQuaternion(tileObject["rotation"]);
					
					tileData.options = new List<OptionData>();
					
						
					var optionsArray = tileObject["options"];
					foreach (var optionObject in optionsArray.list) {
						OptionData option = new OptionData();
						tileData.options.Add(option);
						
						// Each option object's first key becomes the option name, and its value is
						// kept as text.
						string keyName = optionObject.keys[0];
		                option.name = keyName;
		                option.value = optionObject[keyName].ToString();
					}
				}
		
		                level.tilesProgress = tilesData;
						level.progressData = progressObject;
			}
            
        }			
		
		// Uses the same vertical stacking as ConstructChapters and also links each level back to
		// its chapter.
		Chapter prevChapter = null;
		foreach (var chapter in chapters) {
			if (prevChapter != null) {
				chapter.transform.position
					= prevChapter.bottomPosition;
			} else {
				chapter.transform.position = Vector3.zero;
			}
			
			foreach (var level in chapter.levels) {
				level.chapter = chapter;
			}
			
			prevChapter = chapter;
		}
	}
	
	#endregion
	
	#region Serialization
	
	public void SaveData()
	{
	}
	
	[ContextMenu ("Re-Save All Levels' Geometry")]
	public void ResaveAllLevelsGeometry() {
	}
	
	#endregion
	
	#region Unlocking Animation
	
	public void GoFromTheLastFreeLevel()
	{
		StartCoroutine(GoFromTheLastFreeLevelCo());
	}
	
	/// <summary>
	/// Plays the move out of the last free level. The progression moves on to the next level, and a
	/// debris cloud spawns 100 units above the doorway. The chapters are then rebuilt without the
	/// last started level, and the menu opens.
	/// </summary>
	private IEnumerator GoFromTheLastFreeLevelCo()
	{
		Level level = currentLevel;
		int currentLevelIndex = levels.IndexOf(level);
		Level newlyOpenedLevel = levels[currentLevelIndex + 1];
		Shapist.progression.currentLevelName = newlyOpenedLevel.name;
		
		level.doorwayCenterPosition = new Vector3(0, 225,
				Shapist.menu.verticalAxisBottomBorder - 1f);
		Shapist.cameraController.transform.position = level.cameraCenterPosition;
		

		var debrisCenterPosition
			= (level.doorwayCenterPosition
				+ Vector3.up * 100);
		var debrisCloud = DebrisManager.GetRandomCloud();
		debrisCloud.Construct(debrisCenterPosition, transform);
		
		Shapist.levelManager.ConstructChapters(lastStartedLevel);

		Shapist.menu.status = Menu.Status.Openning;
			
		level.isDeconstractingWhenNotInViewAndMenuIsOpen = false;
		Shapist.cameraController.visibleArea.size = new Vector3(50, 200, 700);
		
        var optional = new System.Collections.Hashtable();
		float animTime = 0.7f;
		LeanTween.move(Shapist.cameraController.gameObject, level.cameraDoorwayPosition, animTime, optional);
		
		// The first camera move ran with an empty option table; clearing it and then adding an
		// ease makes the two later moves use easeInOutCubic.
		optional.Clear();
		
		yield return new WaitForSeconds(animTime);
		
		Shapist.cameraController.transform.position = level.cameraDoorwayPosition;

		level.status = Level.Status.Inactive;
		
		optional.Add("ease", LeanTweenType.easeInOutCubic);
		LeanTween.move(Shapist.cameraController.gameObject,
			Shapist.levelManager.currentLevel.cameraDoorwayPosition
						    - Vector3.up * 90,
			5, optional);
		
		yield return new WaitForSeconds(5);
		
		// This 15-second move is waited on for 10 seconds before the level is deconstructed and
		// for 5 more before the menu opens, so it ends about when the menu becomes open. Meanwhile
		// the visible area shrinks in steps.
		LeanTween.move(Shapist.cameraController.gameObject,
			newlyOpenedLevel.centerPosition
			+ Vector3.up * 45,
		15, optional);
		
		yield return new WaitForSeconds(10);
		
		Shapist.cameraController.visibleArea.size = new Vector3(50, 100, 400);

		level.Deconstruct();
		level.SetInChapter();
		level.isDeconstractingWhenNotInViewAndMenuIsOpen = true;

		DebrisManager.DeconstructAll();
		
		yield return new WaitForSeconds(5);
		
		Shapist.cameraController.visibleArea.size = new Vector3(50, 50, 300);

		Shapist.menu.status = Menu.Status.Open;	
	}
	
	/// <summary>
	/// IndexOf gives -1 for a missing level. If the trial's last level is not in levels, every
	/// listed level counts as beyond the paywall, and a level that is not in the list never does.
	/// </summary>
	public bool LevelIsBeyondPaywall(Level level) {
		int indexOfLastFreeLevel = levels.IndexOf(Shapist.levelManager.lastLevelForTrial);
		int indexOfThisLevel = levels.IndexOf(level);
		
		return indexOfThisLevel > indexOfLastFreeLevel;
	}
	
	public Level firstNotFreeLevel
	{
		get {
			int indexOfLastFreeLevel = levels.IndexOf(Shapist.levelManager.lastLevelForTrial);
			// Reads the index after the trial's last level, so that level must not be the final
			// one in levels.
			Level firstNotFreeLevel = levels[indexOfLastFreeLevel + 1];
			return firstNotFreeLevel;	
		}
	}
	
	#endregion
	
	#endregion
}
