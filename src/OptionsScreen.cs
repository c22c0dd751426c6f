/*
 * Builds an options menu in Start, all on UI toolkits, with three sensitivity buttons that exclude
 * one another, music and sound-effect toggles, a tutorial reset, credits and a back button. Every
 * setting is read from and written to the shared GameOptions object. Each handler changes that
 * object and then calls updateButtonImages so the sprites match the flags. When a GameControl
 * instance exists, the menu is drawn over a running game: Start hides the toolkits under the
 * object tagged "PreviousUI", and the back button destroys the options objects and re-enables
 * those toolkits. Without a GameControl instance, the back button just switches the parent
 * UIBundleGroup to "MainMenu".
 */
using UnityEngine;
using System.Collections.Generic;
using Parse;

public class OptionsScreen : MonoBehaviour
	{
	public UIToolkit toolkit;
	public UIToolkit DimboToolkit;

	/// <summary>
	/// The field initializer runs when the component is created, before Start, so every handler
	/// below shares this one options object.
	/// </summary>
	GameOptions options = GameOptions.Get();

	/// <summary>
	/// Kept as fields rather than locals so updateButtonImages can swap their sprites after Start
	/// has returned.
	/// </summary>
	JiggleButton but_slow;
	JiggleButton but_smedium;
	JiggleButton but_shigh;
	JiggleButton but_keyboard;
	JiggleButton but_mouse;
	JiggleButton but_music;
	JiggleButton but_soundfx;
		
	public GameObject creditsScreen;
	public MessageScreen MessageScreen;
	public AudioClip BackButtonSound;
	public AudioClip MenuButtonSound;
	public AudioClip ButtonSound;
	public UIText _test;

	/// <summary>
	/// The first three checks make the sensitivity flags exclusive, and the earliest true flag
	/// wins: with Low and High both true, the first block clears Medium and High, so the later
	/// checks find only Low still set.
	/// </summary>
	private void Start()
		{
		if(options.SensibilityLow)
			{
			options.SensibilityMedium = false;
			options.SensibilityHigh = false;
			}
		if(options.SensibilityMedium)
			{
			options.SensibilityLow = false;
			options.SensibilityHigh = false;
			}
		if(options.SensibilityHigh)
			{
			options.SensibilityLow = false;
			options.SensibilityMedium = false;
			}
		
		// These stay null when no GameControl instance exists; the back handler closes over them
		// and reads them only in its GameControl branch.
		HashSet<GameObject> gameObjectsToReactivateOnClose = null;
		HashSet<UIToolkit> toolkitsToEnableOnClose = null;
		HashSet<Renderer> renderersToEnableOnClose = null;
		Transform previousUI = null;
		
		// The menu is opening over a game, so each toolkit and renderer under the previous UI that
		// is enabled now is recorded and turned off; on close only those recorded ones are
		// re-enabled, and items that were already off stay off.
		if(GameControl.instance != null)
			{
			gameObjectsToReactivateOnClose = new HashSet<GameObject>();
			toolkitsToEnableOnClose = new HashSet<UIToolkit>();
			renderersToEnableOnClose = new HashSet<Renderer>();
			
			// An object tagged "PreviousUI" must exist here, because FindGameObjectWithTag returns
			// null when none is found and reading .transform on null throws.
			previousUI = GameObject.FindGameObjectWithTag("PreviousUI").transform;
			foreach(UIToolkit xtoolkit in previousUI.GetComponentsInChildren<UIToolkit>())
				{
				if(xtoolkit.enabled)
					{
					toolkitsToEnableOnClose.Add(xtoolkit);
					xtoolkit.enabled = false;
					}
				if(xtoolkit.renderer.enabled)
					{
					renderersToEnableOnClose.Add(xtoolkit.renderer);
					xtoolkit.renderer.enabled = false;
					}
				}
			}
		
		// With i running from 1 to 4, the separators land at 20%, 40%, 60% and 80% of the height,
		// between the rows at 30%, 50%, 71% and 90%; each is stretched four times wider.
		for(int i = 1; i <= 4; i ++)
			{
			var separator = toolkit.addSprite("separator.png");
			separator.scale = new Vector2(4, 1);
			separator.xPercentage(0.5f).yPercentage(i * .2f);
			}
	
		// Both fonts take their glyph images from DimboToolkit, while all sprites and buttons go
		// through toolkit.
		UIFont dimbo_red = new UIFont(DimboToolkit, "dimbo_red", "dimbo_red.png");
		UIFont dimbo_orange = new UIFont(DimboToolkit, "dimbo_orange", "dimbo_orange.png");
		
		JiggleButton backButton = JiggleButton.create(toolkit, "back.png");
		backButton.centerize();
		backButton.xPercentage(0.1f).yPercentage(0.1f);
		// The handler checks GameControl.instance again when it runs, so the path it takes depends
		// on the state at click time and not at Start.
		backButton.onActivate += delegate (JiggleButton sender)
			{
			if(GameControl.instance == null)
				{
			    gameObject.transform.parent.GetComponent<UIBundleGroup>().SwitchTo("MainMenu");
				}
			else
				{
				// Every object tagged "OptionsScreen" is destroyed at once, rather than at the end
				// of the frame, before the hidden previous UI is turned back on.
				GameObject[] objects = GameObject.FindGameObjectsWithTag("OptionsScreen");
				foreach(GameObject xobj in objects)
					{
					DestroyImmediate (xobj);
					}
				foreach (GameObject xgo in gameObjectsToReactivateOnClose)
					{
					xgo.SetActive(true);
					}
				foreach (UIToolkit xToolkit in toolkitsToEnableOnClose)
					{
					xToolkit.enabled = true;
					}
				foreach (Renderer xRenderer in renderersToEnableOnClose)
					{
					xRenderer.enabled = true;
					}
				// UI.instance is pointed again at the object named "UI", now that the previous UI
				// is visible.
				UI.instance = GameObject.Find("UI").GetComponent<UI>();
				}
			};
		backButton.activationSound = BackButtonSound;

		UIText backText = dimbo_red.addTextInstance(Localization.Get("BACK"), 0, 0);
		backText.kerningScale = .8f;
		backText.textScale = .6f;
		backText.alignMode = UIText.AlignMode.Centered;
		backText.updateText();
		// The text is parented to the button and then offset 5 and 3 pixels from its center, so it
		// stays on the button as the button moves.
		backText.parent = backButton;
		backText.pixelsFromCenter(5, 3);
		
		UIText titleText = dimbo_orange.addTextInstance(Localization.Get("OPTIONS"), 0, 0);
		titleText.kerningScale = .75f;
		titleText.textScale = 1f;
		titleText.alignMode = UIText.AlignMode.Centered;
		titleText.updateText();
		titleText.xPercentage(.5f).yPercentage(0.125f);
		
		UISprite leftoptionsicon = toolkit.addSprite("options_icon.png");
		// Both icons are parented to the title and placed against its right and left edges, so
		// they flank the title wherever it goes.
		leftoptionsicon.parent = titleText;
		leftoptionsicon.pixelsFromRight(-6, -48);
		
		UISprite rightoptionsicon = toolkit.addSprite("options_icon.png");
		rightoptionsicon.parent = titleText;
		rightoptionsicon.pixelsFromLeft(-6, -48);
		
		UISprite controlsIcon = toolkit.addSprite("controls_icon.png");
		controlsIcon.xPercentage(0.1f).yPercentage(.3f);
		
		UIText optionstext_sensibility = dimbo_red.addTextInstance(Localization.Get("OPTIONS_SENSIBILITY"), 0, 0);
		optionstext_sensibility.kerningScale = .8f;
		optionstext_sensibility.textScale = .6f;
		optionstext_sensibility.alignMode = UIText.AlignMode.Centered;
		optionstext_sensibility.updateText();
		optionstext_sensibility.xPercentage(0.175f, UIxAnchor.LEFTEDGE).yPercentage(.315f);

		but_slow = JiggleButton.create(toolkit, "but_control.png");
		but_slow.setSize(70, 70);
		but_slow.xPercentage(0.45f).yPercentage(0.31f);
		// Each sensitivity button sets its own flag and clears the other two, so no more than one
		// stays true; the guard skips the work when that level is already selected.
		but_slow.onActivate += delegate (JiggleButton sender) 
			{
			if(!options.SensibilityLow)
				{
				options.SensibilityLow = true;
				options.SensibilityMedium = false;
				options.SensibilityHigh = false;
				updateButtonImages();
				}
			};
		but_slow.activationSound = ButtonSound;

		UIText optionstext_slow = dimbo_orange.addTextInstance(Localization.Get("OPTIONS_SLOW"), 0, 0);
		optionstext_slow.kerningScale = .7f;
		optionstext_slow.textScale = .6f;
		optionstext_slow.alignMode = UIText.AlignMode.Centered;
		optionstext_slow.updateText();
		optionstext_slow.xPercentage(0.49f, UIxAnchor.LEFTEDGE).yPercentage(.315f);

		but_smedium = JiggleButton.create(toolkit, "but_control.png");
		but_smedium.setSize(70, 70);
		but_smedium.xPercentage(0.63f).yPercentage(0.31f);
		but_smedium.onActivate += delegate (JiggleButton sender) 
			{
			if(!options.SensibilityMedium)
				{
				options.SensibilityMedium = true;
				options.SensibilityLow = false;
				options.SensibilityHigh = false;
				updateButtonImages();
				}
			};
		but_smedium.activationSound = ButtonSound;

		UIText optionstext_smedium = dimbo_orange.addTextInstance(Localization.Get("OPTIONS_SMEDIUM"), 0, 0);
		optionstext_smedium.kerningScale = .7f;
		optionstext_smedium.textScale = .6f;
		optionstext_smedium.alignMode = UIText.AlignMode.Centered;
		optionstext_smedium.updateText();
		optionstext_smedium.xPercentage(0.67f, UIxAnchor.LEFTEDGE).yPercentage(.315f);
		
		but_shigh = JiggleButton.create(toolkit, "but_control.png");
		but_shigh.setSize(70, 70);
		but_shigh.xPercentage(0.83f).yPercentage(0.31f);
		but_shigh.onActivate += delegate (JiggleButton sender) 
			{
			if(!options.SensibilityHigh)
				{
				options.SensibilityHigh = true;
				options.SensibilityLow = false;
				options.SensibilityMedium = false;
				updateButtonImages();
				}
			};
		but_shigh.activationSound = ButtonSound;

		UIText optionstext_shigh = dimbo_orange.addTextInstance(Localization.Get("OPTIONS_SHIGH"), 0, 0);
		optionstext_shigh.kerningScale = .7f;
		optionstext_shigh.textScale = .6f;
		optionstext_shigh.alignMode = UIText.AlignMode.Centered;
		optionstext_shigh.updateText();
		optionstext_shigh.xPercentage(0.86f, UIxAnchor.LEFTEDGE).yPercentage(.315f);
	
		UISprite soundIcon = toolkit.addSprite("sound_icon.png");
		soundIcon.xPercentage(0.1f).yPercentage(.5f);

		UIText soundText = dimbo_red.addTextInstance(Localization.Get("OPTIONS_SOUND"), 0, 0);
		soundText.kerningScale = .8f;
		soundText.textScale = .75f;
		soundText.alignMode = UIText.AlignMode.Centered;
		soundText.updateText();
		soundText.xPercentage(0.175f, UIxAnchor.LEFTEDGE).yPercentage(.51f);

		but_music = JiggleButton.create(toolkit, "but_music.png");
		but_music.setSize(80, 80);
		but_music.xPercentage(0.45f).yPercentage(.5f);
		but_music.onActivate += delegate (JiggleButton sender) 
			{
			// The flag is flipped first, because MusicControl.UpdateAudioPreferences reads it to
			// apply the change; only then is the sprite refreshed.
			options.MusicEnabled = !options.MusicEnabled;
			MusicControl.UpdateAudioPreferences();
		    updateButtonImages();
			};
		but_music.activationSound = ButtonSound;

		UIText musicText = dimbo_orange.addTextInstance(Localization.Get("OPTIONS_MUSIC"), 0, 0);
		musicText.kerningScale = .75f;
		musicText.textScale = .65f;
		musicText.alignMode = UIText.AlignMode.Centered;
		musicText.updateText();
		musicText.xPercentage(0.5025f, UIxAnchor.LEFTEDGE).yPercentage(.51f);

		but_soundfx = JiggleButton.create(toolkit, "but_sfx.png");
		but_soundfx.setSize(80, 80);
		but_soundfx.xPercentage(0.7f).yPercentage(.5f);
		but_soundfx.onActivate += delegate (JiggleButton sender) 
			{
			// Works like the music toggle, but flips the sound-effect flag instead.
			options.SoundfxEnabled = !options.SoundfxEnabled;
			MusicControl.UpdateAudioPreferences();
		    updateButtonImages();
			};
		but_soundfx.activationSound = ButtonSound;

		UIText soundFxText = dimbo_orange.addTextInstance(Localization.Get("OPTIONS_SOUND_FX"), 0, 0);
		soundFxText.kerningScale = .75f;
		soundFxText.textScale = .65f;
		soundFxText.alignMode = UIText.AlignMode.Centered;
		soundFxText.updateText();
		soundFxText.xPercentage(0.7525f, UIxAnchor.LEFTEDGE).yPercentage(.51f);

		UISprite helptutorial = toolkit.addSprite("tutorial_icon.png");
		helptutorial.xPercentage(0.1f).yPercentage(.71f);

		UIText helptutorialtext = dimbo_red.addTextInstance(Localization.Get("TUTORIAL"), 0, 0);
		helptutorialtext.kerningScale = .8f;
		helptutorialtext.textScale = .75f;
		helptutorialtext.alignMode = UIText.AlignMode.Centered;
		helptutorialtext.updateText();
		helptutorialtext.xPercentage(0.175f, UIxAnchor.LEFTEDGE).yPercentage(.71f);
		
		JiggleButton helptutorialbutton = JiggleButton.create(toolkit, "but_options.png");
		helptutorialbutton.xPercentage(0.65f).yPercentage(.7f);					
		// Writes tutorialDisabled as 0 to PlayerPrefs and runs the message as a coroutine on this
		// component, so the message needs this object to stay active.
		helptutorialbutton.onActivate += delegate { PlayerPrefs.SetInt("tutorialDisabled", 0); StartCoroutine(MessageScreen.Show(Localization.Get("TUTORIAL_PLAY_AGAIN"))); };
		helptutorialbutton.activationSound = ButtonSound;
	
		UIText helptutorialbuttontext = dimbo_red.addTextInstance(Localization.Get("OPTIONS_TUTORIAL_PLAY_AGAIN"), 0, 0);
		helptutorialbuttontext.kerningScale = .8f;
		helptutorialbuttontext.textScale = .6f;
		helptutorialbuttontext.alignMode = UIText.AlignMode.Centered;
		helptutorialbuttontext.updateText();
		helptutorialbuttontext.parent = helptutorialbutton;
		helptutorialbuttontext.pixelsFromCenter(3, 0);					

		UISprite credits_icon = toolkit.addSprite("credits_icon.png");
		credits_icon.xPercentage(0.1f).yPercentage(0.9f);
		
		JiggleButton creditsbutton = JiggleButton.create(toolkit, "but_options.png");
		creditsbutton.xPercentage(0.5f).yPercentage(0.9f);					
		// The credits button plays MenuButtonSound, where the setting buttons play ButtonSound.
		creditsbutton.onActivate += delegate { CreditsCallback(); };
		creditsbutton.activationSound = MenuButtonSound;

		UIText creditsbuttontext = dimbo_orange.addTextInstance(Localization.Get("CREDITS"), 0, 0);
		creditsbuttontext.kerningScale = .8f;
		creditsbuttontext.textScale = .6f;
		creditsbuttontext.alignMode = UIText.AlignMode.Centered;
		creditsbuttontext.updateText();
		creditsbuttontext.parent = creditsbutton;
		creditsbuttontext.pixelsFromCenter(3, 0);			
		
		// This call must come last, because updateButtonImages uses all five buttons it reads and
		// they must be created first.
		updateButtonImages();
		}

	private void CreditsCallback()
		{
		// creditsScreen must carry a CreditsScreen component, or GetComponent returns null and the
		// call throws.
		creditsScreen.GetComponent<CreditsScreen>().Show();
		}
	
	/// <summary>
	/// The three flags are checked in turn, so if more than one is true the last one wins on screen
	/// (High over Medium over Low). If none is true, the sensitivity sprites keep whatever they
	/// showed last.
	/// </summary>
	private void updateButtonImages()
		{
		if (options.SensibilityLow)
			{
			but_slow.setSpriteImage("but_control_selected.png");
			but_smedium.setSpriteImage("but_control.png");
			but_shigh.setSpriteImage("but_control.png");
			}
		if (options.SensibilityMedium)
			{
			but_slow.setSpriteImage("but_control.png");
			but_smedium.setSpriteImage("but_control_selected.png");
			but_shigh.setSpriteImage("but_control.png");
			}
		if (options.SensibilityHigh)
			{
			but_slow.setSpriteImage("but_control.png");
			but_smedium.setSpriteImage("but_control.png");
			but_shigh.setSpriteImage("but_control_selected.png");
			}
		
		// Each toggle shows its plain sprite when enabled and its "_off" sprite when disabled.
		but_music.setSpriteImage(options.MusicEnabled ? "but_music.png" : "but_music_off.png");
		but_soundfx.setSpriteImage(options.SoundfxEnabled ? "but_sfx.png" : "but_sfx_off.png");
		}
	}
