/*
 * Shows a scrolling credits list built once from localized section titles and plain name lines.
 * Show builds the list on first use, turns on this screen's two toolkits and turns off the options
 * screen's toolkit. The back button does the reverse, so the two screens swap by toolkit
 * activation alone. AddTitle and AddLine append to _creditsScroll using the fonts init creates,
 * and OnGUI ties an IMGUI scrollbar and the mouse wheel to the list's scroll position.
 */
using System;
using UnityEngine;

public class CreditsScreen : MonoBehaviour {

	public UIToolkit toolkit;
	public UIToolkit DimboToolkit;
	public GameObject optionsScreen;
	
	private UIScrollableVerticalLayout _creditsScroll;
	private UIFont _titleFont;
	private UIFont _lineFont;

	public AudioClip BackButtonSound;
	
	private bool _needsInit = true;
	
	public void Show () {
		if (_needsInit)
		{
			init();
		}
		
		toolkit.gameObject.SetActive(true);
		DimboToolkit.gameObject.SetActive(true);
		UIToolkit optionsToolkit = optionsScreen.GetComponent<OptionsScreen>().toolkit;
		optionsToolkit.gameObject.SetActive(false);
		// Each opening scrolls the list back to position 2.
		_creditsScroll.scrollTo(2);
	}
	
	/// <summary>
	/// Each heading is preceded by an empty text at half scale, which leaves a blank gap above it
	/// in the list.
	/// </summary>
	private void AddTitle(string title)
	{
		UIText no_title = _titleFont.addTextInstance(string.Empty, 0, 0);
		no_title.textScale = 0.5f;
		no_title.updateText();
		_creditsScroll.addChild(no_title);
		
		UIText title_text = _titleFont.addTextInstance(title, 0, 0);
		title_text.textScale = 0.6f;
		title_text.kerningScale = .9f;
		title_text.updateText();
		_creditsScroll.addChild(title_text);
	}
	
	/// <summary>
	/// Lines are white, centred text at scale 1, appended after the current last child, so call
	/// order is display order.
	/// </summary>
	private void AddLine(string line)
	{
		UIText lineText = _lineFont.addTextInstance(line, 0, 0, 1, 1, Color.white, UIText.AlignMode.Center);
		lineText.updateText();
		_creditsScroll.addChild(lineText);
	}
	
	private void init() {
		
		UIFont dimbo_orange = new UIFont(DimboToolkit,"dimbo_orange","dimbo_orange.png");
		UIFont dimbo_red = new UIFont(DimboToolkit,"dimbo_red","dimbo_red.png");
		int pixel_mult = UIRelative.pixelDensityMultiplier();
		
		// build back button
		JiggleButton back = JiggleButton.create(toolkit, "back.png");
		back.centerize();
		back.xPercentage(0.1f, UIxAnchor.Center).yPercentage(0.1f, UIyAnchor.Center);
		back.onActivate += (JiggleButton sender) => {
			optionsScreen.GetComponent<OptionsScreen>().toolkit.gameObject.SetActive(true);
			toolkit.gameObject.SetActive(false);
			DimboToolkit.gameObject.SetActive(false);
		};
		back.activationSound = BackButtonSound;
		// Stored for OnGUI, which puts the scrollbar this far from the right edge, mirroring the
		// back button's distance from the left.
		valorX = back.position.x;
		UIText back_text = dimbo_red.addTextInstance(Localization.Get("BACK"), 0, 0);
		back_text.kerningScale = .8f;
       	back_text.textScale = .6f;
		back_text.alignMode = UIText.AlignMode.Center;
		back_text.updateText();
		back_text.parent = back;
		back_text.pixelsFromCenter(5, 3);
	
		// build title
		UIText title = dimbo_orange.addTextInstance(Localization.Get("CREDITS"), 0, 0);
		title.kerningScale = 0.75f;
		title.textScale = 1f;
		title.alignMode = UIText.AlignMode.Center;
		title.updateText();
		title.xPercentage(0.5f, UIxAnchor.Center).yPercentage(0.125f, UIyAnchor.Center);

		UISprite hr = toolkit.addSprite("separator.png");
		hr.scale = new Vector2(4, 1);
		hr.xPercentage(0.5f, UIxAnchor.Center).yPercentage(0.2f, UIyAnchor.Center);
		// create the credits list
		_creditsScroll = new UIScrollableVerticalLayout(toolkit, 20);
		_creditsScroll.alignMode = UIAbstractContainer.UIContainerAlignMode.Center;
		// This list is shifted 165 pixels right and 720 wide, and its layout is created with 20
		// where the achievements list uses 5.
		_creditsScroll.position = new Vector2(165, hr.position.y + (6 * pixel_mult));
		_creditsScroll.setSize(720, Screen.height - _creditsScroll.position.y);
		_creditsScroll.depth = 3;
		_creditsScroll.beginUpdates();

		// Both fonts have to exist before the first AddTitle or AddLine call below, since those
		// methods read them.
		_titleFont = new UIFont(DimboToolkit,"dimbo_red","dimbo_red.png");
		_lineFont = new UIFont(DimboToolkit,"dimbo_white","dimbo_white.png");
	
		AddTitle(Localization.Get("CREDITS_DEVELOPED"));
		AddTitle(Localization.Get("CREDITS_PUBLISHED"));
		AddTitle(Localization.Get("CREDITS_ZALVOTOR"));
		AddLine("Alan Reed");
		AddLine("Carl Benton");
		AddLine("Gary Dunmore");
		AddLine("Harold Winter");
		AddLine("Jake Morrow");
		AddLine("Neil Porter");
		AddLine("Martin Fable");
		AddLine("Oscar Bell");
		AddLine("Owen Sharp");
		AddLine("Tom Ashby");
		AddLine("Victor Lane");
		AddLine("Vance Holt"); 
		AddLine("Yann Cole");

		AddTitle(Localization.Get("CREDITS_SPLASH_ICON"));
		AddLine("Ray Dalton");

		AddTitle(Localization.Get("CREDITS_SOUND"));
		AddLine("Sam Pryor");

		AddTitle(Localization.Get("CREDITS_VOICE_FX"));
		AddLine("Carl Benton");
		AddLine("Greg Carver");
		AddLine("Oscar Bell");
		AddLine("Oliver Kent");
		AddLine("Pam Fisher");
		AddLine("Ron Baxter");
		AddLine("Sam Pryor");
		AddLine("Victor Lane");
		AddLine("Vance Holt");
		
		AddTitle(Localization.Get("CREDITS_BETA"));
		AddLine("Cole Brandt");
		AddLine("Frank Ellis");
		AddLine("Fred Norris");
		AddLine("Gary Dunmore");
		AddLine("Glen Harper");
		AddLine("Mark Tully");
		AddLine("Miles Grant");
		AddLine("Oliver Kent");
		AddLine("Todd Wells");
		AddLine("Vera Stone");
		AddLine("Hank Dorsey");
	
		AddTitle(Localization.Get("CREDITS_THANKS"));
		AddLine("Alice Monroe");
		
		_creditsScroll.endUpdates();
		// The flag is cleared only after the list is complete, so an exception during the build
		// leaves init to run again on the next Show.
		_needsInit = false;
		DimboToolkit.gameObject.SetActive(true);
	}

	private void OnGUI()
	{
		// Any exception, such as the list not existing before init, is caught, and that GUI event
		// changes nothing.
		try
		{
			// The scrollbar range runs from 10 to 2.6 times the screen width rather than following
			// the content height, so at 1024 pixels wide it tops out at 2662.4. The value is
			// negated both ways against ScrollPosition.
			vScrollbarValue = GUI.VerticalScrollbar(new Rect(Screen.width - valorX, 220, 100, Screen.height - 250), -_creditsScroll.ScrollPosition, 100.0F, 10.0F, Screen.width * 2.6F);
			// The cast happens before the negation; both steps truncate toward zero, so 123.7
			// becomes -123.
			int scroll = (int) vScrollbarValue*-1;
			// The wheel is applied on the repaint, once a frame, not on each GUI event.
			int rollPosition = Event.current.type == EventType.Repaint ? (int)(Input.GetAxis("Mouse ScrollWheel")*200) : 0;
			scroll+=rollPosition;
			_creditsScroll.scrollTo(scroll);
		}
		catch (Exception)
		{
		}
	}

	private float valorX;
	private float vScrollbarValue;
}
