/*
 * Builds and runs the achievements list screen. On the first Start or Show, it lays out a back
 * button, a title and a scrollable column with one row per entry of
 * AchievementControl.Achievements. It keeps each row's lock sprite and date text in dictionaries
 * keyed by achievement. UpdateAchievements later hides locks and rewrites dates from
 * AchievementControl, and Show calls it every time the screen opens. Whether a row gets a share
 * button is decided once, at build time, by position-indexed lookups into the Proezas table and
 * PlayerPrefs, while OnGUI keeps an IMGUI scrollbar and the mouse wheel in step with the list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Parse;

public class AchievementsScreen : MonoBehaviour {

	/// <summary>
	/// Set in Awake, so when more than one instance wakes, the last one to do so is the one
	/// referenced.
	/// </summary>
	public static AchievementsScreen instance = null;
	public UIToolkit toolkit;
	public UIToolkit DimboToolkit;
	public AudioClip ButtonSound;
	public GameObject ScreenToReactivate;

	/// <summary>
	/// Cleared as the first step of init, so init runs at most once, whichever of Start or Show
	/// reaches it first. UpdateAchievements returns early while it is still set, because the
	/// dictionaries are created inside init.
	/// </summary>
	private bool _needsInit = true;
	
	private UIScrollableVerticalLayout _achievementsScroll;
	private Dictionary<AchievementControl.Achievement, UISprite> _lockIcons;
	private Dictionary<AchievementControl.Achievement, UIText> _dates;

	private AchievementControl.Achievement _achievementToShare;

	public AudioClip BackButtonSound;
	
	private void OnLevelWasLoaded() {
		Debug.Log("OnLevelWasLoaded AchievementsScreen");
	}
	
	public void Awake() {
		// Assign a static reference in the instance to this object
		instance = this;
	}

	public void OnDestroy() {
	}

	// Use this for initialization
	public void Start () {
		if (_needsInit)
		{
			init();
		}
	}

    /// <summary>
    /// Achievement names grouped by era. The ids used by isCompleted and getName are positions in
    /// this table flattened in order, so id 0 is the first name of the first era and id 21 is the
    /// last name of the one era listed.
    /// </summary>
    private static readonly List<KeyValuePair<string, List<string> > > Proezas = new List<KeyValuePair<string, List<string>>>{
        new KeyValuePair<string, List<string>> ("medieval", new List<string> () {
                    "What_The_Heck_Was_That",
                    "Amateur_Cannoneer",
                    "Junior_Cannoneer",
                    "Trained_Cannoneer",
                    "Double_Or_Nothing",
                    "Head_Knocker",
                    "Its_Raining_Crates",
                    "Honey_I_Shrunk_Therunners",
                    "Leftys_Revenge",
                    "The_BB_Gun_Fiesta",
                    "Hat_Trick",
                    "Use_What_You_Get",
                    "Home_Run",
                    "Duck_Hunting",
                    "Cannon_Collector",
                    "I_Believe_You_Cant_Fly",
                    "With_A_Little_Help_Of_My_Tanks",
                    "I_Was_Bored",
                    "Fight_Fire_With_Fire",
                    "Atom_Split_Party",
                    "Desperate_Measures",
                    "Just_Like_Pinball"
        })
    };

	/// <summary>
	/// Walks the flattened table counting positions. The name whose position equals id loses its
	/// underscores and is appended to the achievementCompleted_ prefix, so id 1 reads the
	/// PlayerPrefs int achievementCompleted_AmateurCannoneer. Any non-zero value counts as
	/// completed, and a key never written reads as the default 0.
	/// </summary>
	public bool isCompleted(int id) {
		string key = "";
		int index = 0;
		foreach (var era in Proezas) {
			foreach (var proeza in era.Value) {
				if (id == index){
					key = proeza.Replace("_", "");
				}
				
				index ++;
			}
		}
		if (PlayerPrefs.GetInt("achievementCompleted_" + key, 0) != 0) {
			return true;
		}
		return false;
   	}
	
	/// <summary>
	/// Returns the name at flattened position id with its underscores kept, printing it first. When
	/// no position matches, it returns an empty string.
	/// </summary>
	string getName (int id) {
		int index = 0;
		foreach (var era in Proezas) {
			foreach (var proeza in era.Value) {
				if (index == id){
					print (proeza);
					return proeza;
				}
				index ++;
           	}
       	}
		return string.Empty;
   	}

    /// <summary>
    /// Releases the touches that the share button's handler blocked just before calling this.
    /// </summary>
    void Brag(int id, string name) {
		UIToolkit.ReleaseTouches();
    }

	/// <summary>
	/// Builds the screen on first use, then on every showing refreshes lock icons and dates and
	/// scrolls the list to position 2.
	/// </summary>
	public void Show () {
		if (_needsInit)
		{
			init();
		}
		
		UpdateAchievements();
		_achievementsScroll.scrollTo(2);
	}
	
	private void init() {
		_needsInit = false;
		
		UIFont dimbo_orange = new UIFont(DimboToolkit, "dimbo_orange", "dimbo_orange.png");
		UIFont dimbo_red = new UIFont(DimboToolkit, "dimbo_red", "dimbo_red.png");


		// Row sizes and the list's gap below the separator are multiplied by this, so the layout
		// scales with pixel density.
		int pixel_mult = UIRelative.pixelDensityMultiplier();
		
		_lockIcons = new Dictionary<AchievementControl.Achievement, UISprite>();
		_dates = new Dictionary<AchievementControl.Achievement, UIText>();
	
		// build back button
		JiggleButton back = JiggleButton.create(toolkit, "back.png");
		back.centerize();
		back.xPercentage(0.1f, UIxAnchor.Center).yPercentage(0.1f, UIyAnchor.Center);
		// Switches the parent's UIBundleGroup to MainMenu, so this object has to sit under a
		// parent carrying that component.
		back.onActivate += (JiggleButton sender) => {
			transform.parent.GetComponent<UIBundleGroup>().SwitchTo("MainMenu");
		};
		back.activationSound = BackButtonSound;
		// Kept for OnGUI, which places the scrollbar this far in from the right edge, mirroring
		// the back button's distance from the left.
		valorX = back.position.x;
		UIText back_text = dimbo_red.addTextInstance(Localization.Get("BACK"), 0, 0);
		back_text.kerningScale = .8f;
        back_text.textScale = .6f;
		back_text.alignMode = UIText.AlignMode.Center;
		back_text.updateText();
		back_text.parent = back;
		back_text.pixelsFromCenter(5, 3);
	
		// build title
		UIText title = dimbo_orange.addTextInstance(Localization.Get("ACHIEVEMENTS"), 0, 0);
		title.kerningScale = 0.8f;
		title.textScale = 1f;
		title.alignMode = UIText.AlignMode.Center;
		title.updateText();
		title.xPercentage(0.5f, UIxAnchor.Center).yPercentage(0.125f, UIyAnchor.Center);
		UISprite left = toolkit.addSprite("achievements_icon.png");
		left.parent = title;
		left.pixelsFromRight(-6, -48);
		UISprite right = toolkit.addSprite("achievements_icon.png");
		right.parent = title;
		right.pixelsFromLeft(-6, -48);

		UISprite hr = toolkit.addSprite("separator.png");
		hr.scale = new Vector2(4, 1);
		hr.xPercentage(0.5f, UIxAnchor.Center).yPercentage(0.2f, UIyAnchor.Center);
		// create the achievements list
		_achievementsScroll = new UIScrollableVerticalLayout(toolkit, 5);
		_achievementsScroll.alignMode = UIAbstractContainer.UIContainerAlignMode.Center;
		// The list starts 6 density-scaled pixels below the separator and runs to the bottom of
		// the screen; for example, separator y 120 with pixel_mult 2 gives y 132 and height
		// Screen.height - 132.
		_achievementsScroll.position = new Vector2(0, hr.position.y + (6 * pixel_mult));
		_achievementsScroll.setSize(900, Screen.height - _achievementsScroll.position.y);
		_achievementsScroll.depth = 3;
		// Pairs with endUpdates after the loop; every row and separator is added in between.
		_achievementsScroll.beginUpdates();

		UIFont rowTitleFont = new UIFont(DimboToolkit, "dimbo_red","dimbo_red.png");
		UIFont dimbo_white = new UIFont(DimboToolkit, "dimbo_white","dimbo_white.png");
		int i = 0;
		int completedAchievements = 0;
		// Row i is matched with Proezas position i through isCompleted, so the order of
		// AchievementControl.Achievements has to follow the flattened table order.
		foreach (var pair in AchievementControl.Achievements) {
			UIDummy achievement = new UIDummy(380 * pixel_mult, 65 * pixel_mult);
			UISprite icon = toolkit.addSprite("icones_achievements/" + pair.Value.SpriteName + ".png");
			icon.pixelsFromTopLeft(2, 4);
			icon.parent = achievement;
			
			// The lock sits at the same offset as the icon and covers it until UpdateAchievements
			// scales it to zero.
			UISprite lockIcon = toolkit.addSprite("icones_achievements/locked.png");
			lockIcon.pixelsFromTopLeft(2, 4);
			lockIcon.parent = achievement;
			
			_lockIcons[pair.Key] = lockIcon;
			
			UIText title_text = rowTitleFont.addTextInstance(pair.Value.Name, 0, 0);
			title_text.textScale = .5f;
			title_text.kerningScale = .75f;
			title_text.updateText();
			title_text.pixelsFromTopLeft(8, 80);
			title_text.parent = achievement;
			UIText description_text = dimbo_white.addTextInstance(pair.Value.Description, 0, 0);
			description_text.textScale = .8f;

			description_text.alignMode = UIText.AlignMode.Left;
			description_text.lineWrapWidth = 273;
			description_text.wrapMode = UIText.LineWrapMode.WrapContent;
			description_text.updateText();
			description_text.pixelsFromTopLeft(32, 80);
			description_text.parent = achievement;
			
			// The date text is parented to the icon and right-aligned. It starts empty and is
			// filled by UpdateAchievements.
			_dates[pair.Key] = dimbo_white.addTextInstance(string.Empty, 0, 0);
			_dates[pair.Key].textScale = 0.7f;
			_dates[pair.Key].alignMode = UIText.AlignMode.Right;
			_dates[pair.Key].parent = icon;
			_dates[pair.Key].updateText();
			_dates[pair.Key].pixelsFromTopLeft(25, 0,UIyAnchor.Top,UIxAnchor.Right);
			int local_id = i;
			// The share button is added only when the row was completed at build time, and since
			// init runs once, a later completion does not add one.
			if (isCompleted(local_id) )
			{
				JiggleButton createFaceBookPost = JiggleButton.create(toolkit, "but_facebook.png");
				createFaceBookPost.centerize();
				createFaceBookPost.parent = achievement;
				createFaceBookPost.pixelsFromRight(-15);
				createFaceBookPost.activationSound = ButtonSound;
				// rowIndex and spriteName are per-iteration copies, so each button's handler
				// passes its own row's values rather than the counters' final values.
				int rowIndex = completedAchievements;
				var spriteName = pair.Value.SpriteName;
				createFaceBookPost.onActivate += (JiggleButton sender) => {
					// Touches are blocked here and released inside Brag, so the two calls stay
					// paired.
					UIToolkit.BlockTouches(DimboToolkit);
					Brag(rowIndex,spriteName);
				};	
			}
			// This counter rises for every row, completed or not, so it always equals the row
			// index.
			completedAchievements ++;
				
			_achievementsScroll.addChild(achievement);
			// The pre-increment puts a separator between rows but not after the last one, so n
			// rows get n - 1 separators.
			if (++i < AchievementControl.Achievements.Count) {
				hr = toolkit.addSprite("separator.png");
				hr.scale = new Vector2(4, 1);
				_achievementsScroll.addChild(hr);
			}
		}
		
		_achievementsScroll.endUpdates();
	}
	
	public void UpdateAchievements()
	{
		if (_needsInit)
			return;
		
		foreach (var pair in _lockIcons)
		{
			// A completed achievement gets a lock scale of 0, which hides the lock and shows the
			// icon beneath; any other keeps scale 1.
			pair.Value.scale = Vector2.one * (AchievementControl.IsAchievementCompleted(pair.Key) ? 0 : 1);
		}
		
		foreach (var pair in _dates)
		{
			// Dates are rewritten for every row on each call, whether completed or not.
			pair.Value.text = AchievementControl.GetFormattedStringdate(pair.Key);
			pair.Value.updateText();
        }
	}

	/// <summary>
	/// Drives the list from an IMGUI scrollbar every GUI event, plus the mouse wheel once a frame, on
	/// the repaint. The scrollbar works in negated scroll positions, and one wheel unit moves 200
	/// pixels.
	/// </summary>
	private void OnGUI()
	{
		// Any exception here, such as the list not existing yet before init, is caught, and that
		// GUI event changes nothing.
		try
		{
			// The scrollbar spans 0 to the content height with a visible size of 100 and starts
			// 170 pixels from the top. A list ScrollPosition of -300 shows as 300, and the value
			// read back is negated again to -300.
			vScrollbarValue = GUI.VerticalScrollbar(new Rect(Screen.width - valorX, 170, 100, Screen.height - 250), -_achievementsScroll.ScrollPosition, 100.0F, 0.0F, _achievementsScroll.ContentSize.y);
			int scroll = (int) (vScrollbarValue*-1);
			int rollPosition = Event.current.type == EventType.Repaint ? (int)(Input.GetAxis("Mouse ScrollWheel")*200) : 0;
			scroll+=rollPosition;
		    _achievementsScroll.scrollTo(scroll);
		}
		catch (Exception)
		{
		}
	}

	private float valorX;
	private float vScrollbarValue;
}
