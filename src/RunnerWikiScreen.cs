/*
 * Builds a wiki screen that lists enemy types by level, each with a sprite, a name, a Latin name,
 * a description, and speed and toughness stars. init builds every entry once and stores the
 * widgets in per-runner dictionaries; either Start or Show triggers it, and _needsInit guards it.
 * UpdateRunners refills the scroll layout with the chosen level's entries only. It shows a locked
 * placeholder until a PlayerPrefs flag marks the enemy as seen, and it rebuilds left and right
 * arrows that step between neighbouring level groups. OnGUI draws a scrollbar that drives the
 * layout's scroll position, together with the mouse wheel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class RunnerWikiScreen : MonoBehaviour 
{
	public UIToolkit toolkit;
	public UIToolkit DimboToolkit;
	public UIToolkit LevelDefaultToolkit;
	public GameObject ScreenToReactivate;
	
	/// <summary>
	/// Start and Show both check this flag, so init runs once whichever of them comes first.
	/// UpdateRunners returns early while the flag is still set, because none of its widgets exist
	/// yet.
	/// </summary>
	private bool _needsInit = true;
	
	private UIScrollableVerticalLayout _runnersScroll;
	private UIText _selectedLevel;
	private JiggleButton _selectLeft;
	private JiggleButton _selectRight;
	
	/// <summary>
	/// These dictionaries are filled once in init and keyed by runner name. UpdateRunners looks up
	/// every name listed in _runners, so each of those names needs an entry here.
	/// </summary>
	private Dictionary<string, UIDummy> _runnerHolders;
	private Dictionary<string, UISprite> _runnerSprites;
	private Dictionary<string, UIText> _runnerNames;
	private Dictionary<string, UIText> _runnerLatinNames;
	private Dictionary<string, UIText> _runnerDescriptions;
	/// <summary>
	/// Each array holds only the filled star sprites, stored left to right. Index 0 is the leftmost
	/// star, and the row's label is attached beside it.
	/// </summary>
	private Dictionary<string, UISprite[]> _runnerSpeedStars;
	private Dictionary<string, UISprite[]> _runnerToughnessStars;
	
	/// <summary>
	/// This list is ordered, and that order sets the left and right arrow navigation. Each key is
	/// also part of the localization key ITEM_NAME_LEVEL_ plus the key. With the single "default"
	/// group here, neither arrow is created.
	/// </summary>
	private static readonly List<KeyValuePair<string, List<string>>> _runners = new List<KeyValuePair<string, List<string>>>()
	{
		new KeyValuePair<string, List<string>>("default", new List<string>()
		{
			"NormalEnemy",
			"FatEnemy",
			"TallEnemy",
			"ToughGuy",
			"TreasureGuy",
			"ScubaGuy",
			"SpyGuy",
			"ToughParachuteGuy",
			"ToughBalloonsGuy",
			"SleepyGuy",
			"JetpackEnemy"
		}),
	};
	
	/// <summary>
	/// Key is the speed star count and Value is the toughness star count. Only three stars exist
	/// per row, so 0 shows none and anything above 3 shows all three. UpdateRunners indexes this
	/// dictionary for every unlocked runner, so each runner in _runners must appear here or the
	/// lookup throws.
	/// </summary>
	private static readonly Dictionary<string, KeyValuePair<int, int>> _runnerStats = new Dictionary<string, KeyValuePair<int, int>>()
	{
		{"NormalEnemy", new KeyValuePair<int, int>(2, 1)},
		{"FatEnemy", new KeyValuePair<int, int>(1, 2)},
		{"TallEnemy", new KeyValuePair<int, int>(3, 1)},
		{"ToughGuy", new KeyValuePair<int, int>(1, 3)},
		{"TreasureGuy", new KeyValuePair<int, int>(2, 0)},
		{"ScubaGuy", new KeyValuePair<int, int>(1, 1)},
		{"SpyGuy", new KeyValuePair<int, int>(3, 1)},
		{"ToughParachuteGuy", new KeyValuePair<int, int>(1, 2)},
		{"ToughBalloonsGuy", new KeyValuePair<int, int>(3, 2)},
		{"SleepyGuy", new KeyValuePair<int, int>(1, 1)},
		{"JetpackEnemy", new KeyValuePair<int, int>(2, 1)}
	};
	
	public AudioClip BackButtonSound;
	
	/// <summary>
	/// The back button's x position is captured in init and reused in OnGUI as the scrollbar's
	/// distance from the right screen edge.
	/// </summary>
	private float valorX;
	private float vScrollbarValue;

	public void Awake()
	{
	}
	
	public void Start()
	{
		if (_needsInit)
		{
			init();
		}
	}
	
	public void Show()
	{
		if (_needsInit)
		{
			init();
		}
		
		UpdateRunners("default");
	}
	
	private void init()
	{
		_needsInit = false;
		
		var dimboFontOrange = new UIFont(DimboToolkit, "dimbo_orange", "dimbo_orange.png");
		var dimboFontRed = new UIFont(DimboToolkit, "dimbo_red", "dimbo_red.png");
		
		int pixelMultiplier = UIRelative.pixelDensityMultiplier();
		
		_runnerHolders = new Dictionary<string, UIDummy>();
		_runnerSprites = new Dictionary<string, UISprite>();
		_runnerNames = new Dictionary<string, UIText>();
		_runnerLatinNames = new Dictionary<string, UIText>();
		_runnerDescriptions = new Dictionary<string, UIText>();
		_runnerSpeedStars = new Dictionary<string, UISprite[]>();
		_runnerToughnessStars = new Dictionary<string, UISprite[]>();
		
		var backButton = JiggleButton.create(toolkit, "back.png", 0, 0);
		backButton.centerize();
		backButton.xPercentage(0.1f, UIxAnchor.Center).yPercentage(0.1f, UIyAnchor.Center);
		backButton.onActivate += (sender) =>
		{
			// Going back requires the parent object to carry a UIBundleGroup that knows a
			// "MainMenu" entry.
			gameObject.transform.parent.GetComponent<UIBundleGroup>().SwitchTo("MainMenu");
		};
		
		backButton.activationSound = this.BackButtonSound;
		
		valorX = backButton.position.x;
	
		var backText = dimboFontRed.addTextInstance(Localization.Get("BACK"));
		backText.kerningScale = 0.8f;
		backText.textScale = 0.6f;
		backText.alignMode = UIText.AlignMode.Center;
		backText.updateText();
		backText.parent = backButton;
		backText.pixelsFromCenter(5, 3);
		
		// Level Title
		var levelTitle = dimboFontOrange.addTextInstance(Localization.Get("WIKI"));
		levelTitle.kerningScale = 0.75f;
		levelTitle.textScale = 1.0f;
		levelTitle.alignMode = UIText.AlignMode.Center;
		levelTitle.updateText();
		levelTitle.xPercentage(0.5f, UIxAnchor.Center).yPercentage(0.125f, UIyAnchor.Center);
		
		var titleIconLeft = toolkit.addSprite("runner_icon.png");
		titleIconLeft.parent = levelTitle;
		titleIconLeft.pixelsFromRight(-6, -44);
		
		var titleIconRight = toolkit.addSprite("runner_icon.png");
		titleIconRight.parent = levelTitle;
		titleIconRight.pixelsFromLeft(-6, -44);
		
		var sep = toolkit.addSprite("separator.png");
		sep.scale = new Vector2(4.0f, 1.0f);
		sep.xPercentage(0.5f, UIxAnchor.Center).yPercentage(0.15f, UIyAnchor.Center);
		
		// This text stays empty until UpdateRunners writes the selected level's localized name
		// into it.
		_selectedLevel = dimboFontOrange.addTextInstance(string.Empty);
		_selectedLevel.textScale = 0.65f;
		_selectedLevel.kerningScale = 0.8f;
		_selectedLevel.xPercentage(0.5f, UIxAnchor.Center).yPercentage(0.21f, UIyAnchor.Center);
		
		sep = toolkit.addSprite("separator.png");
		sep.scale = new Vector2(4.0f, 1.0f);
		sep.xPercentage(0.5f, UIxAnchor.Center).yPercentage(0.25f, UIyAnchor.Center);
		
		// Create the vertical scrollable
		_runnersScroll = new UIScrollableVerticalLayout(toolkit, 0);
		_runnersScroll.alignMode = UIAbstractContainer.UIContainerAlignMode.Center;
		// The layout starts 6 density-scaled pixels below the second separator and stretches down
		// to the bottom of the screen.
		_runnersScroll.position = new Vector2(0.0f, sep.position.y + 6*pixelMultiplier);
		_runnersScroll.setSize(900.0f, Screen.height - _runnersScroll.position.y);
		_runnersScroll.depth = 3;
		
		_runnersScroll.beginUpdates();
		
		var dimboFontWhite = new UIFont(DimboToolkit, "dimbo_white", "dimbo_white.png");
		
		foreach (var runnerList in _runners)
		{
			int runnerCount = 0;
			// Every group draws its sprites from this one atlas, whatever its key. Each sprite's
			// file name is the runner name plus ".png".
			var levelAtlas = LevelDefaultToolkit;
			
			foreach (var runner in runnerList.Value)
			{
				// The holder size scales with pixel density. For example, a multiplier of 2 gives
				// a 680 by 320 holder.
				var runnerHolder = new UIDummy(340 * pixelMultiplier, 160 * pixelMultiplier);
				_runnerHolders[runner] = runnerHolder;
				
				var runnerSprite = levelAtlas.addSprite(runner + ".png");
				runnerSprite.pixelsFromTopLeft(80, 330, UIyAnchor.Center, UIxAnchor.Center);
				runnerSprite.parent = runnerHolder;
				_runnerSprites[runner] = runnerSprite;
				
				// Name, Latin name and description start empty, because their text depends on the
				// unlock state that UpdateRunners checks.
				var runnerName = dimboFontOrange.addTextInstance(string.Empty);
				runnerName.textScale = 0.7f;
				runnerName.kerningScale = 0.85f;
				runnerName.pixelsFromTopLeft(8, 250, UIyAnchor.Top, UIxAnchor.Right);
				runnerName.parent = runnerHolder;
				_runnerNames[runner] = runnerName;
				
				var runnerLatinName = dimboFontOrange.addTextInstance(string.Empty);
				runnerLatinName.textScale = 0.5f;
				runnerLatinName.kerningScale = 0.8f;
				runnerLatinName.color = Color.green;
				// The widgets form a chain: name, then Latin name, then description, then the
				// stars. Each one is positioned relative to the one before it, so moving one
				// widget shifts everything below it.
				runnerLatinName.parent = runnerName;
				runnerLatinName.pixelsFromBottomRight(6, 0, UIyAnchor.Top, UIxAnchor.Right);
				_runnerLatinNames[runner] = runnerLatinName;
				
				var runnerDescription = dimboFontWhite.addTextInstance(string.Empty);
				runnerDescription.textScale = 0.8f;
				runnerDescription.alignMode = UIText.AlignMode.Right;
				runnerDescription.lineWrapWidth = 273;
				runnerDescription.wrapMode = UIText.LineWrapMode.WordWrap;
				runnerDescription.parent = runnerLatinName;
				runnerDescription.pixelsFromBottomRight(-6, 0, UIyAnchor.Top, UIxAnchor.Right);
				_runnerDescriptions[runner] = runnerDescription;
				
				_runnerSpeedStars[runner] = new UISprite[3];
				
				for (int starIdx = 0; starIdx < 3; ++starIdx)
				{
					var assetStar = toolkit.addSprite("star_off.png");
					assetStar.parent = runnerDescription;
					// Each step of starIdx moves the star 24 pixels further from the right edge.
					// As a result, starIdx 0 is the rightmost star.
					assetStar.pixelsFromBottomRight(-6, 24*starIdx, UIyAnchor.Top, UIxAnchor.Right);
					
					var fillStar = toolkit.addSprite("star_on.png");
					fillStar.parent = assetStar;
					fillStar.pixelsFromCenter(0, 0);
					
					// Storing at 2 minus starIdx reverses the order so that index 0 is the
					// leftmost star. Filling stars by index below the stat value then lights them
					// from the left.
					_runnerSpeedStars[runner][2-starIdx] = fillStar;
				}
				
				var starLabel = dimboFontOrange.addTextInstance(Localization.Get("WIKI_STATS_SPEED"));
				starLabel.textScale = 0.5f;
				starLabel.updateText();
				// The label is attached to the background of the leftmost star and placed to its
				// left.
				starLabel.parent = _runnerSpeedStars[runner][0].parent;
				starLabel.pixelsFromLeft(5, -3, UIyAnchor.Center, UIxAnchor.Right);
				
				_runnerToughnessStars[runner] = new UISprite[3];
				
				for (int starIdx = 0; starIdx < 3; ++starIdx)
				{
					var assetStar = toolkit.addSprite("star_off.png");
					assetStar.parent = runnerDescription;
					// An offset of -30 instead of -6 puts this row 24 pixels further from the
					// description than the speed row.
					assetStar.pixelsFromBottomRight(-30, 24*starIdx, UIyAnchor.Top, UIxAnchor.Right);
					
					var fillStar = toolkit.addSprite("star_on.png");
					fillStar.parent = assetStar;
					fillStar.pixelsFromCenter(0, 0);
					
					_runnerToughnessStars[runner][2-starIdx] = fillStar;
				}
				
				var toughLabel = dimboFontOrange.addTextInstance(Localization.Get("WIKI_STATS_TOUGHNESS"));
				toughLabel.textScale = 0.5f;
				toughLabel.updateText();
				toughLabel.parent = _runnerToughnessStars[runner][0].parent;
				toughLabel.pixelsFromLeft(5, -3, UIyAnchor.Center, UIxAnchor.Right);
				
				// runnerCount is incremented before the comparison, so every runner except the
				// last in a group gets a separator. With 11 runners, the first 10 get one.
				if (++runnerCount < runnerList.Value.Count)
				{
					sep = toolkit.addSprite("separator.png");
					sep.scale = new Vector2(4.0f, 1.0f);
					sep.parent = runnerHolder;
					sep.pixelsFromBottom(-5);
				}
			}
		}
		
		_runnersScroll.endUpdates();
	}
	
	public void Update()
	{
	}
	
	public void UpdateRunners(string levelToShow)
	{
		if (_needsInit)
			return;
		
		// The layout is emptied on every call. Only the chosen level's holders are added back
		// below.
		_runnersScroll.Clear();
		_runnersScroll.refreshPosition();
		_runnersScroll.beginUpdates();
		
		// The arrows from the previous call are destroyed and then cleared to null, so that stale
		// buttons never remain when the new level has no neighbour on a side.
		if (_selectLeft != null)
		{
			_selectLeft.disabled = true;
			_selectLeft.visible = false;
			_selectLeft.destroy();
		}
		
		if (_selectRight != null)
		{
			_selectRight.disabled = true;
			_selectRight.visible = false;
			_selectRight.destroy();
		}
		
		// nextLevel actually holds the key of the group visited just before the current one. Take
		// keys A, B and C while showing B. At B, nextLevel is A, so a left arrow leads to A. At C,
		// nextLevel is B, which equals levelToShow, so a right arrow leads to C.
		string nextLevel = null;
		
		_selectLeft = _selectRight = null;
		
		foreach (var runnerList in _runners)
		{
			if (runnerList.Key == levelToShow)
			{
				_selectedLevel.text = Localization.Get("ITEM_NAME_LEVEL_" + runnerList.Key);
				_selectedLevel.updateText();
				
				if (nextLevel != null)
				{
					_selectLeft = JiggleButton.create(toolkit, "seta_wiki_left.png");
					_selectLeft.parent = _selectedLevel;
					_selectLeft.pixelsFromLeft(-4, -6, UIyAnchor.Center, UIxAnchor.Right);
					
					// The key is copied into a local variable so the handler keeps this value.
					// Without the copy, it would see nextLevel, which keeps changing as the loop
					// goes on.
					string level = nextLevel;
					
					_selectLeft.onActivate += (JiggleButton button) =>
					{
						UpdateRunners(level);
					};
				}
			}
			else if (nextLevel == levelToShow)
			{
				_selectRight = JiggleButton.create(toolkit, "seta_wiki.png");
				_selectRight.parent = _selectedLevel;
				_selectRight.pixelsFromRight(-4, -6, UIyAnchor.Center, UIxAnchor.Left);
				
				string level = runnerList.Key;
				
				_selectRight.onActivate += (JiggleButton button) =>
				{
					UpdateRunners(level);
				};
			}
			
			foreach (var runner in runnerList.Value)
			{
				if (runnerList.Key != levelToShow)
				{
					// Holders of other levels are hidden by zero scale and are not added to the
					// layout.
					_runnerHolders[runner].scale = Vector3.zero;
				}
				else
				{
					_runnerHolders[runner].scale = Vector3.one;
					_runnersScroll.addChild(_runnerHolders[runner]);
					
					// If the flag is missing or 0, the runner is locked. It shows a black
					// silhouette, a placeholder name, no Latin name, a description with {level}
					// replaced by the level's name, and no stars.
					if (PlayerPrefs.GetInt("shownEnemyTip_" + runner, 0) == 0)
					{
						_runnerSprites[runner].color = Color.black;
						_runnerNames[runner].text = Localization.Get("WIKI_LOCKED_NAME");
						_runnerNames[runner].updateText();
						_runnerLatinNames[runner].text = string.Empty;
						_runnerLatinNames[runner].updateText();
						_runnerDescriptions[runner].text = Localization.Get("WIKI_LOCKED_DESCRIPTION").Replace("{level}", Localization.Get("ITEM_NAME_LEVEL_" + runnerList.Key));
						_runnerDescriptions[runner].updateText();
						
						for (int starIdx = 0; starIdx < 3; ++starIdx)
						{
							_runnerSpeedStars[runner][starIdx].scale = Vector3.zero;
							_runnerToughnessStars[runner][starIdx].scale = Vector3.zero;
						}
					}
					else
					{
						_runnerSprites[runner].color = Color.white;
						_runnerNames[runner].text = Localization.Get(runner + "_NAME");
						_runnerNames[runner].updateText();
						_runnerLatinNames[runner].text = Localization.Get(runner + "_LATINNAME");
						_runnerLatinNames[runner].updateText();
						_runnerDescriptions[runner].text = Localization.Get(runner + "_DESCRIPTION");
						_runnerDescriptions[runner].updateText();
						
						for (int starIdx = 0; starIdx < 3; ++starIdx)
						{
							// A star shows when its index is below the stat. For TallEnemy, speed
							// 3 shows all three stars and toughness 1 shows only the leftmost.
							_runnerSpeedStars[runner][starIdx].scale = starIdx < _runnerStats[runner].Key ? Vector3.one : Vector3.zero;
							_runnerToughnessStars[runner][starIdx].scale = starIdx < _runnerStats[runner].Value ? Vector3.one : Vector3.zero;
						}
					}
				}
			}
			
			nextLevel = runnerList.Key;
		}
		
		toolkit.StopAllCoroutines();
		
		_runnersScroll.endUpdates();
		// Each level change resets the scroll near the top.
		_runnersScroll.scrollTo(2, false);
	}
	
	private void OnGUI()
	{
		// The scrollbar sits valorX in from the right edge, spans the screen height minus 250, and
		// ranges from 10 to the layout's content height.
		vScrollbarValue = GUI.VerticalScrollbar(new Rect(Screen.width-valorX, 210f, 100f, Screen.height - 250), -_runnersScroll.ScrollPosition, 100, 10, _runnersScroll.ContentSize.y);

	    // The scrollbar works on the negated scroll position, so its value is negated back; the
	    // wheel adds 200 units per axis step, e.g. an axis of 0.1 scrolls 20, once a frame, on the
	    // repaint.
	    int Idx = (int)vScrollbarValue * -1;
	    int mouseScroll = Event.current.type == EventType.Repaint ? (int)(Input.GetAxis("Mouse ScrollWheel") * 200f) : 0;

        Idx = Idx + mouseScroll;

        // This runs on every OnGUI event, so the layout follows the scrollbar value plus the wheel
        // delta each time.
        _runnersScroll.scrollTo(Idx, false);

	}
}
