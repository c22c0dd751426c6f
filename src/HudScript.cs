/*
 * Builds and runs an in-game heads-up display on UIToolkit. Start creates the lives, score, coins,
 * powerup-slot, wave progress bar and level-multiplier elements, plus a separate last-resort
 * panel, then switches the main toolkits off until Enable is called. Each frame, Update eases
 * currentProgress toward the target set by SetProgress, redraws the bar, and refreshes the
 * multiplier and debug FPS text. Coroutines animate pickup icons, the coin counter and stacked
 * lives by polling GameControl, StoreInfo and powerup state. The Visible property slides elements
 * on or off screen, and the pickup coroutines wait while it is false.
 */
using UnityEngine;
using System.Collections;
using Parse;
using System;
using System.Collections.Generic;

public class HudScript : MonoBehaviour {
	/// <summary>
	/// Paddings in unscaled pixels, passed to the pixelsFrom* placement helpers.
	/// </summary>
	private const int leftPadding            = 12;
	private const int buttonsRightPadding    = 24;
	private const int topPadding             = 32;
	private const int bottomPadding          = 16;
	private const int statusbarRightPadding  = 4;
	public  bool pauseEnabled = true;
	/// <summary>
	/// Set in Start from UIRelative.pixelDensityMultiplier(); scales the raw pixel offsets in
	/// DisplayPickupIconCo and the hideElement helpers.
	/// </summary>
	int d;
	
	public UIToolkit toolkit, DimboToolkit, OverlayToolkit;
	public UIToolkit LastResortToolkit,LastResortDimboToolkit,CrashingBallToolkit;
	public MissionsScreen MissionsScreen;
	private UIButton pauseButton;
	public UISprite crosshair;
	[System.NonSerialized] public CannonScript cannon;
    //Health
    private UISprite livesSprite;
    private UISprite[] livesStackable;
    // Score
    private UISprite[] powerupSlots;
    private UISprite[] powerupSlotsBg;
    private UISprite pickupIcon, timedPowerupIcon;
	private UIFont orangeFont;
    private UIText text_score;
    private UIText text_fps;
    private UIFont redFont,whiteFont;
    /// <summary>
    /// Compared with MissionsControl's level each frame in Update to decide whether the multiplier
    /// text is rebuilt.
    /// </summary>
    private int _previousLevel = -1;	
    //Coins
    private int _previousCoinsValue = 0;
    private UISprite coins_icon;
    private UIText text_coins;
    //lives
    private UIText text_lives;
    /// <summary>
    /// Timings in seconds used by the pickup coroutines; the fields are public, so they can be set
    /// outside this class.
    /// </summary>
    public float pickupIconMoveDuration;
    public float pickupIconRestDuration;
    public float pickupIconPostMoveDuration;
    public float pickupIconFadeDuration;
    public float pickupTimerFlashDuration;
	//New Progress bar
	public UISprite progressBarBackground;
	public UISprite progressBar;
	public UISprite progressRunner;
	/// <summary>
	/// Both values are fractions of the bar width. Update moves currentProgress toward
	/// targetProgress, and UpdateProgressBar draws from currentProgress.
	/// </summary>
	public float currentProgress;
	public float targetProgress;
	private UIText _levelMultiplier;
	//LastResort
	public JiggleButton LastResortCloseButton;
	public JiggleButton LastResortSaveButton;
	public UIText LastResortCounter;
	public UIText LastResortCost;
	public UISprite LastResortProgressBar;


    /// <summary>
    /// Written only through Visible; both pickup coroutines hold their animations while this is
    /// false.
    /// </summary>
    private bool hudVisible = true;


    public void Awake () 
	{
	}

	public void Start () 
	{
		gameObject.SetActive(true);


		// cannonNeedsCrosshair reads this cannon's current info, so this lookup must come before
		// the crosshair setup below.
		cannon = (CannonScript)GameObject.FindObjectOfType ( typeof(CannonScript) );
		d =UIRelative.pixelDensityMultiplier();
			



        // These fonts draw on DimboToolkit, which Start disables at the end together with the main
        // toolkit.
        orangeFont = new UIFont(DimboToolkit, "dimbo_orange", "dimbo_orange.png");
        redFont = new UIFont(DimboToolkit, "dimbo_red", "dimbo_red.png");
        whiteFont = new UIFont(DimboToolkit, "dimbo_white", "dimbo_white.png");

        //MIDDLE CENTER ELEMENTS
        //MIDDLE CENTER ELEMENTS

        crosshair = toolkit.addSprite("crosshair.png",0,0);
        crosshair.xPercentage(0.5f).yPercentage(0.546f);
        crosshair.visible = cannonNeedsCrosshair();

        //TOP LEFT ELEMENTS
        //TOP LEFT ELEMENTS

        
        livesSprite = toolkit.addSprite("life.png",0,0);
        livesSprite.pixelsFromTopLeft(47, topPadding-24);

        // Three extra life icons are parented to livesSprite at 48, 96 and 144 px to its right, so
        // they move with it when Visible slides it.
        livesStackable = new UISprite[3];
        for(int i=0;i<3; i++)
        {
	        livesStackable[i] = toolkit.addSprite("life.png",0,0);
	        livesStackable[i].parent = livesSprite;
	        livesStackable[i].pixelsFromLeft(48 * (i+1));
        }
        
        text_lives = whiteFont.addTextInstance(string.Empty, 0, 0);
        text_lives.alignMode = UIText.AlignMode.JustifyCenter;
        text_lives.textScale = 0.75f;
        text_lives.kerningScale = 1.3f;
        // The life count rides on the third stacked icon and is only meant to show once lives
        // exceed 3.
        text_lives.parent = livesStackable[2];
        text_lives.pixelsFromCenter(0, -1, UIyAnchor.Center, UIxAnchor.Center);
        text_lives.kerningScale = 0.95f;
        // livesSprite is already assigned here, so UpdateLives passes its null guard and writes
        // the text.
        UpdateLives(3);
        
        // The third icon and the count start fully transparent; LifeStacker fades them in when the
        // life total changes.
        livesStackable[2].color = new Color(0f, 0f, 0f, 0f);
        text_lives.color = new Color (0f, 0f, 0f, 0f);

        // Pause button
        
        pauseButton = UIButton.create(toolkit, "pause_but.png", "pause_but.png", 0, 0);
        pauseButton.pixelsFromTopRight(topPadding, buttonsRightPadding + statusbarRightPadding, UIyAnchor.Center, UIxAnchor.Center);
        pauseButton.onTouchDown += pauseCallback;
        pauseButton.onTouchDown += (button) => { Debug.Log(this.gameObject); } ;
        pauseButton.touchDownSound = ButtonSound;

        powerupSlots = new UISprite[GameControl.MAX_POWERUP_SLOTS];
        powerupSlotsBg = new UISprite[GameControl.MAX_POWERUP_SLOTS];
        for (int i = 0; i < GameControl.MAX_POWERUP_SLOTS; i++)
        {
            // For slot i the offset is 52 + 42*i, and 24 more is added at placement, so slot 0
            // sits 76 px and slot 1 sits 118 px from the right edge.
            int offset = 48 + statusbarRightPadding + (buttonsRightPadding + 18) * i;
        
            //Slots background
            powerupSlotsBg[i] = toolkit.addSprite("powerup_slot.png", 0, 0);
            powerupSlotsBg[i].pixelsFromTopRight(topPadding, offset + buttonsRightPadding, UIyAnchor.Center, UIxAnchor.Center);
            // Backgrounds of slots at or beyond availablePowerupSlots are hidden. With 2 slots
            // available, index 2 and above stay hidden.
            powerupSlotsBg[i].hidden = (StoreInfo.Get().availablePowerupSlots<=i);
        
            //Powerup within slot
            powerupSlots[i] = toolkit.addSprite("slot_icons/chicken.png", 0, 0);
            powerupSlots[i].pixelsFromTopRight(topPadding, offset + buttonsRightPadding, UIyAnchor.Center, UIxAnchor.Center);
            // The placeholder image is swapped and revealed by UpdatePowerups once the queue holds
            // a powerup for this slot.
            powerupSlots[i].hidden = true;
        }
        
        // Score
        text_score = redFont.addTextInstance("0", 0, 0);
        text_score.pixelsFromTopLeft(topPadding, leftPadding, UIyAnchor.Center, UIxAnchor.Left);
        text_score.kerningScale = 1.1f;
        UpdateScore(0);
        //Coins
        coins_icon = toolkit.addSprite("coins_x.png",0,0);
        coins_icon.pixelsFromTopLeft(117,10);
        text_coins = orangeFont.addTextInstance(string.Empty, 0, 0);
        text_coins.textScale =0.6f;
        text_coins.alignMode = UIText.AlignMode.JustifyLeft;
        text_coins.parent = coins_icon;
        text_coins.pixelsFromLeft(6, 34);
        text_coins.kerningScale = 0.75f;
        
        // The stored previous balance starts at 0, so any non-zero balance restarts the coin pop
        // here.
        UpdateCoins();
        



        // Money pickup indicator
        pickupIcon = toolkit.addSprite("pickup_icons/money.png", 0, 0);
        pickupIcon.hidden = true;
        pickupIcon.centerize();
        // The pickup icon is scaled up from zero while DisplayPickupIconCo moves it, and this
        // setting is switched off for that icon.
        pickupIcon.autoRefreshPositionOnScaling = false;
        // Timed powerup pickup indicator
        timedPowerupIcon = toolkit.addSprite("pickup_icons/money.png", 0, 0);
        timedPowerupIcon.hidden = true;
        timedPowerupIcon.centerize();

        // FPS
        if (Debug.isDebugBuild)
        {
            text_fps = orangeFont.addTextInstance("00", 0, 0);
            text_fps.pixelsFromBottomLeft(-14, 0);
            text_fps.kerningScale = 1.1f;
            text_fps.setColorForAllLetters(Color.green);
        }

        // FloatingScore reads this static toolkit, so objects made by DisplayFloatingMessage draw
        // with the Dimbo fonts.
        FloatingScore.toolkit = DimboToolkit;
		
		UpdatePowerups(GameControl.instance.powerupQueue,false);



		//-------NEW PROGRESS BAR ---------
		currentProgress = 0;
		progressBarBackground = toolkit.addSprite("wave_progress_bar_bg.png",0,0);
		


		progressBar = toolkit.addSprite("wave_progress_bar_front.png",0,0);
		progressBar.parent = progressBarBackground;
		progressBar.pixelsFromCenter(0,0);

		// The runner image name includes the equipped level from StoreInfo.
		progressRunner = toolkit.addSprite("progress_runner_"+ StoreInfo.Get().equippedLevel +".png",0,0);
		progressRunner.centerize();
		// The runner is parented to the bar, so the offsets in UpdateProgressBar are relative to
		// the bar.
		progressRunner.parent = progressBar;

		progressBarBackground.pixelsFromTopLeft(95,10,UIyAnchor.Top,UIxAnchor.Left);

		//LEVEL MULTIPLIER 
		UISprite _multiplierBG = toolkit.addSprite("multiplier_bg.png",0,0);
		_multiplierBG.parent = text_score;
		// The multiplier badge is attached to the score text and moves with it.
		_multiplierBG.pixelsFromRight(-8,-8,UIyAnchor.Center,UIxAnchor.Left);
		
		_levelMultiplier = whiteFont.addTextInstance(string.Empty, 0, 0);
		_levelMultiplier.parent = _multiplierBG;
		_levelMultiplier.pixelsFromCenter(0,0);




		//LastResortScreen
		UISprite LastResortBackground = LastResortToolkit.addSprite("bg_lastResort.png",0,0);
		LastResortBackground.pixelsFromCenter(0,0);

		UIFont lastResortOrangeFont = new UIFont(LastResortDimboToolkit, "dimbo_orange", "dimbo_orange.png");
		UIText LastResortTitle = lastResortOrangeFont.addTextInstance(Localization.Get("LAST_RESORT"), 0, 0);
		LastResortTitle.textScale = 0.55f;
		LastResortTitle.kerningScale = 0.75f;
		LastResortTitle.updateText();
		LastResortTitle.parent = LastResortBackground;
		LastResortTitle.pixelsFromTop(15);

		LastResortProgressBar = LastResortToolkit.addSprite("wave_progress_front.png",0,0);
		LastResortProgressBar.pixelsFromCenter(-16,-26);

		LastResortCloseButton = JiggleButton.create(LastResortToolkit,"but_close.png");
		LastResortCloseButton.parent = LastResortBackground;
		LastResortCloseButton.pixelsFromTopRight(-25,-25);

		LastResortSaveButton = JiggleButton.create(LastResortToolkit,"but_gameover.png");
		LastResortSaveButton.parent = LastResortBackground;
		LastResortSaveButton.pixelsFromBottom(11);



		UIFont lastResortRedFont = new UIFont(LastResortDimboToolkit, "dimbo_red", "dimbo_red.png");
		UIText LastResortFreeTry = lastResortRedFont.addTextInstance(Localization.Get("LAST_RESORT_SAVE_ME"), 0, 0);
		LastResortFreeTry.textScale = 0.5f;
		LastResortFreeTry.kerningScale = 0.75f;
		LastResortFreeTry.updateText();
		LastResortFreeTry.parent = LastResortSaveButton;
		LastResortFreeTry.pixelsFromLeft(5,leftPadding);

		UISprite LastResortFreeSprite = LastResortToolkit.addSprite("lastresort.png",0,0);
		LastResortFreeSprite.parent = LastResortBackground;
		LastResortFreeSprite.pixelsFromTopRight(46,bottomPadding);


		LastResortCounter = lastResortRedFont.addTextInstance("3", 0, 0);
		LastResortCounter.textScale = 0.55f;
		LastResortCounter.kerningScale = 0.8f;
		LastResortCounter.updateText();
		LastResortCounter.parent = LastResortFreeSprite;
		LastResortCounter.pixelsFromRight(5,19);


		// The last-resort panel is built but kept invisible by disabling both of its toolkits and
		// their renderers.
		LastResortDimboToolkit.renderer.enabled = false;
		LastResortDimboToolkit.enabled = false;
		LastResortToolkit.renderer.enabled = false;
		LastResortToolkit.enabled = false;



		
		// Sprites added after the disable still belong to the disabled toolkit and stay hidden
		// with it.
		UISprite LastResortSaveSprite = LastResortToolkit.addSprite("lastresort.png",0,0);
		LastResortSaveSprite.parent = LastResortSaveButton;
		LastResortSaveSprite.pixelsFromRight(11);
		
		LastResortCost = lastResortOrangeFont.addTextInstance("2", 0, 0);
		LastResortCost.textScale = 0.5f;
		LastResortCost.updateText();
		LastResortCost.parent = LastResortSaveSprite;
		LastResortCost.pixelsFromRight(5,17);

        // The main HUD stays hidden until Enable turns these toolkits and renderers back on.
        toolkit.enabled = false;
        toolkit.renderer.enabled = false;
        DimboToolkit.enabled = false;
        DimboToolkit.renderer.enabled = false;

		// Started by name, so UpdateCoins can stop ShowCoinIndicator with StopCoroutine(string),
		// which only stops coroutines started by string.
		StartCoroutine("ShowCoinIndicator");
		StartCoroutine("LifeStacker");

    }

    public void UpdateMultiplier(float multiplier)
    {
    }
	
	/// <summary>
	/// An unchanged target returns early, so repeated calls with the same value do not keep
	/// restarting the runner shake.
	/// </summary>
	public void SetProgress(float progress, bool transition = true)
	{
		if (targetProgress == progress)		
		return;
		
		targetProgress = progress;
		
		StartCoroutine( ShakeProgressRunner() );
	}
	
	/// <summary>
	/// Two quick wobbles about z, to -25 and then +25 degrees, each 0.05 s and autoreversed.
	/// chain() makes the second wait for the first.
	/// </summary>
	private IEnumerator ShakeProgressRunner()
	{
		UIAnimation anim;
		anim = progressRunner.eulerAnglesFromTo(0.05f, Vector3.forward,Vector3.forward*-25, Easing.Linear.easeInOut);
		anim.autoreverse = true;
		yield return anim.chain();
		anim = progressRunner.eulerAnglesFromTo(0.05f, Vector3.forward,Vector3.forward*25, Easing.Linear.easeInOut);
		anim.autoreverse = true;
		yield return anim.chain();
	}
	
	/// <summary>
	/// The runner's x offset is currentProgress times the bar width, divided by density to give
	/// unscaled pixels. For example, a bar 200 px wide at density 2 with progress 0.5 gives 50. The
	/// clip rect starts at width*(1-p), so the visible fill grows from the bar's right edge; at p =
	/// 0.25 only the rightmost 50 of 200 px show.
	/// </summary>
	public void UpdateProgressBar()
	{	progressRunner.pixelsFromBottomRight(
			(int)(progressRunner.height/2f/UIRelative.pixelDensityMultiplier()),
			(int)(currentProgress * progressBar.width/UIRelative.pixelDensityMultiplier()),
			UIyAnchor.Center,
			UIxAnchor.Center
		);
		
		progressBar.clipToRect(
			new Rect(	progressBar.globalPosition.x + progressBar.width * (1-currentProgress),
						progressBar.globalPosition.y,
						progressBar.width * currentProgress,
						progressBar.height)	);
	}

	public void Enable()
	{
		toolkit.enabled = true;
		toolkit.renderer.enabled = true;
		DimboToolkit.enabled = true;
		DimboToolkit.renderer.enabled = true;
	}

	//*****************************************************************************
	
	int frameCount = 0;
	float timeAccum = 0f;

    #region Picking coins

    /// <summary>
    /// Waits while another pickup is on screen or the HUD is hidden, so pickups play one after
    /// another.
    /// </summary>
    public IEnumerator DisplayPickupIconCo(string powerup_id, Vector2 src_screen_pos, Vector2 dst_screen_pos, bool fadeout = true)
    {
        while (!pickupIcon.hidden || !hudVisible)	// wait if another coin is running the animation already
            yield return null;
        
        // The rest point is the horizontal screen center, 40 unscaled pixels up, scaled by d.
        Vector2 rest_pos = new Vector2(Screen.width / 2, 40 * d);
        // A daily token shows the image for the next token number, DailyTokens + 1.
        if( powerup_id =="dailyToken")
			pickupIcon.setSpriteImage("pickup_icons/" + powerup_id + (MissionsControl.Instance.DailyTokens+1) + ".png");
		else
			pickupIcon.setSpriteImage("pickup_icons/" + powerup_id + ".png");
        pickupIcon.position = src_screen_pos;
        pickupIcon.scale = Vector2.zero;
        pickupIcon.color = Color.white;
        pickupIcon.hidden = false;

        UIAnimation anim;
        // The icon grows from zero to full size while flying to the rest point. Both animations
        // share one duration, so chaining the move waits for both.
        anim = pickupIcon.positionTo(pickupIconMoveDuration, rest_pos, Easing.Quartic.easeIn);
        pickupIcon.scaleTo(pickupIconMoveDuration, Vector2.one, Easing.Quartic.easeIn);
        yield return anim.chain();
        yield return new WaitForSeconds(pickupIconRestDuration);

        anim = pickupIcon.positionTo(pickupIconPostMoveDuration, dst_screen_pos, Easing.Quartic.easeInOut);
        // With fadeout, anim is reassigned to the color animation, and the chain below waits on
        // it. All three animations share pickupIconPostMoveDuration.
        if (fadeout)
        {
            anim = pickupIcon.scaleTo(pickupIconPostMoveDuration, Vector2.one * 0.5f, Easing.Quartic.easeInOut);
            anim = pickupIcon.colorTo(pickupIconPostMoveDuration, Color.clear, Easing.Linear.easeIn);
        }
        yield return anim.chain();
        // Without fadeout the icon stays visible at its destination; DisplayTimedPickupCo relies
        // on this to take over its position.
        if (fadeout)
            pickupIcon.hidden = true;
    }

    public IEnumerator DisplayTimedPickupCo(string powerup_id, Vector2 src_screen_pos, Vector2 dst_screen_pos, PowerupBase powerup)
    {
        // Runs the normal pickup flight without fading, then hands the icon's final position to
        // the timed icon.
        yield return StartCoroutine(DisplayPickupIconCo(powerup_id, src_screen_pos, dst_screen_pos, false));

        while (!timedPowerupIcon.hidden || !hudVisible) // wait if another timedPickup is displayed already.
            yield return null;

        timedPowerupIcon.setSpriteImage("pickup_icons/" + powerup_id + ".png");
        timedPowerupIcon.position = pickupIcon.position;
        timedPowerupIcon.color = Color.white;
        timedPowerupIcon.hidden = false;

        // Hiding pickupIcon releases the wait loop in DisplayPickupIconCo, so the next pickup can
        // start while this timer runs.
        pickupIcon.hidden = true;

        // The icon stays steady until half the duration is left, flashes slowly until a quarter is
        // left, then flashes at 0.35 times the speed until 0.7 flash-lengths remain. With duration
        // 10 and flash 0.5, that is steady to 5 s, slow to 2.5 s, and fast until 0.35 s is left.
        float target1 = powerup.duration * 0.5f;
        // The Unity object check ends each phase loop once the powerup component has been
        // destroyed.
        while (powerup && powerup.timeLeft > target1)
            yield return null;

        float target2 = powerup.duration * 0.25f;
        while (powerup && powerup.timeLeft > target2)
        {
            yield return timedPowerupIcon.colorTo(pickupTimerFlashDuration, Color.clear, Easing.Linear.easeIn).chain();
            yield return timedPowerupIcon.colorTo(pickupTimerFlashDuration, Color.white, Easing.Linear.easeIn).chain();
        }
        yield return timedPowerupIcon.colorTo(pickupTimerFlashDuration * 0.35f, Color.clear, Easing.Linear.easeIn).chain();

        while (powerup && powerup.timeLeft > pickupTimerFlashDuration * 0.35f * 2)
        {
            yield return timedPowerupIcon.colorTo(pickupTimerFlashDuration * 0.35f, Color.white, Easing.Linear.easeIn).chain();
            yield return timedPowerupIcon.colorTo(pickupTimerFlashDuration * 0.35f, Color.clear, Easing.Linear.easeIn).chain();
        }

        timedPowerupIcon.hidden = true;
    }

    #endregion

    #region Health

    /// <summary>
    /// Returns quietly when called before Start has built the HUD.
    /// </summary>
    public void UpdateLives(int lives)
    {
        if (livesSprite == null) // called before HUD initialization
            return;
        
        text_lives.text = lives.ToString();
        text_lives.updateText();
    }

    #endregion

    /****** Score handling */

    public void UpdateScore(int score)
    {
        // Pads to six digits, so 42 shows as "000042"; larger scores print in full.
        text_score.text = string.Format("{0:000000}", score);
        text_score.updateText();
    }

    /****** Coins handling */

    public void UpdateCoins()
    {
        text_coins.text = "x " + StoreInfo.Get().coinBalance;
        text_coins.updateText();
        if (_previousCoinsValue != StoreInfo.Get().coinBalance)
        {
            _previousCoinsValue = StoreInfo.Get().coinBalance;
            StopCoroutine("ShowCoinIndicator");
            StartCoroutine("ShowCoinIndicator");
        }
    }

    /// <summary>
    /// Pops the coin icon to full size in 0.15 s, holds it for 2 s, then shrinks it to zero over 1
    /// s, so coins show only after a balance change.
    /// </summary>
    IEnumerator ShowCoinIndicator()
    {
        yield return coins_icon.scaleTo(0.15f, Vector3.one, Easing.Exponential.easeOut).chain();
        yield return new WaitForSeconds(2f);
        yield return coins_icon.scaleTo(1f, Vector3.zero, Easing.Exponential.easeIn);
    }

    IEnumerator LifeStacker()
    {
        // Checks lives at the end of each frame and animates only when the value changes. Changes
        // where both old and new values exceed 3 are skipped, since the stack already looks full.
        int previousLifeValue = GameControl.instance.lives;
        Color hiddenColor = new Color(0f,0f,0f,0f);
        int d = UIRelative.pixelDensityMultiplier();
        while(true)
        {
            yield return new WaitForEndOfFrame();

            int currentLives = GameControl.instance.lives;
            if(currentLives != previousLifeValue &&
                  !(previousLifeValue > 3 && currentLives > 3))
            {
                text_lives.colorTo(0.5f, currentLives > 3 ? Color.white : hiddenColor,Easing.Sinusoidal.easeOut);
                
                for(int i=0; i<3; i ++)
                {
                    // Icon i shows when i < lives-1, so 3 lives show the main sprite plus two
                    // stacked icons. At 4 or more lives all three show, along with the count text.
                    livesStackable[i].colorTo(0.5f,
                              (i<(currentLives-1)) ? Color.white : hiddenColor,
                              Easing.Sinusoidal.easeOut);

                    // Below 4 lives, icons spread 48 px apart; above that they bunch at 5 px so
                    // the count text can sit on them.
                    livesStackable[i].positionTo(0.5f,
                              new Vector3((currentLives < 4 ? 48 : 5)*d * (i+1),0),
                              Easing.Sinusoidal.easeOut);
                }
                previousLifeValue = currentLives;
            }
        }
    }

    #region Score handling

    public void DisplayScoreGet(int amount, Vector3 pos)
    {
        DisplayFloatingMessage(amount.ToString(), pos, Color.white);
    }

    /// <summary>
    /// Creates a scene object at the world position with a FloatingScore component, which draws
    /// using the toolkit set in Start.
    /// </summary>
    public void DisplayFloatingMessage(string msg, Vector3 pos, Color color)
    {
        GameObject go = new GameObject("Floating score");
        go.transform.position = pos;
        FloatingScore fscore = go.AddComponent<FloatingScore>();
        fscore.amount = msg;
        fscore.color = color;
    }

    #endregion

    void Update()
    {
        if (Debug.isDebugBuild)
        {
            if (frameCount == 30)
            {
                float dtime = Time.realtimeSinceStartup - timeAccum;
                int fps = Mathf.RoundToInt(Mathf.Clamp(30f / dtime, 0f, 999f));
                text_fps.text = fps.ToString();
                text_fps.updateText();
                timeAccum = Time.realtimeSinceStartup;

                frameCount = 0;
            }
            frameCount += 1;
        }
		//NEW BAR PROGRESS
		currentProgress += Time.deltaTime*4*(targetProgress-currentProgress);
		UpdateProgressBar();
		if(_previousLevel != MissionsControl.Instance.Level)
		{
                float currentMultiplier = Mathf.Clamp(1 + (0.5f * (MissionsControl.Instance.Level - 1)), 0, 10);
                _levelMultiplier.text = "x" + currentMultiplier.ToString();
                _levelMultiplier.updateText();
		}
        SetTimerStatus(ScoreControl.instance.GetTimeLeft());
    }

    public void SetTimerStatus(float value)
    {
    }
    public void UpdatePowerups(PowerupBase[] queue)
    {
    	UpdatePowerups(queue,true);
    }

    /// <summary>
    /// Indexes queue up to MAX_POWERUP_SLOTS, so the array must be at least that long. Slot
    /// backgrounds are refreshed from the current availablePowerupSlots.
    /// </summary>
    public void UpdatePowerups(PowerupBase[] queue, bool doPowerupButtonMovement)
    {
        for (int i = 0; i < GameControl.MAX_POWERUP_SLOTS; i++)
        {
            powerupSlotsBg[i].hidden = (StoreInfo.Get().availablePowerupSlots<=i);
            
            if (queue[i] == null)
            {
                powerupSlots[i].hidden = true;
            }
            else
            {
                powerupSlots[i].setSpriteImage("slot_icons/"+queue[i].id+".png");
                powerupSlots[i].hidden = false;
            }
        }
    }

    public void shootCallback(UIButton sender)
    {
        // Shooting is ignored during the tutorial step that asks the player to use a powerup.
        if (TutorialControl.instance.IsInTutorial() && TutorialControl.instance.tutorialInterface.CurrentStep == Tutorial.TutorialStep.UsePowerUp)
            return;

        GameControl.instance.Shoot();
    }

    public void shootSpecialCallback(UIButton sender)
    {
        GameControl.instance.ShootPowerup();
    }

	/// <summary>
	/// Moves relative to the current position, 150 unscaled pixels one way to show and the other
	/// way to hide. Show and hide calls must alternate, or elements drift.
	/// </summary>
	void hideElementUp(UIObject spr, bool show)
	{
		Vector2 targetPos = spr.position;
		targetPos.y += (show ? 150 : -150) * d;
		spr.positionTo(0.25f, targetPos, Easing.Circular.easeIn);
	}
	
	void hideElementRight(UIObject spr, bool show, float distance = 128f)
	{
		Vector2 targetPos = spr.position;
		targetPos.x += (show ? -distance : distance) * d;
		spr.positionTo(0.25f, targetPos, Easing.Circular.easeIn);
	}
    
    /// <summary>
    /// The setter acts only on a real change, which keeps the relative slides in hideElementUp
    /// paired.
    /// </summary>
    public bool Visible
    {
        get { return hudVisible; }
        set
        {
            if (hudVisible != value)
            {
                hudVisible = value;
                hideElementUp(coins_icon, value);
				hideElementUp(livesSprite, value);
                hideElementUp(text_score, value);
                foreach(UISprite spr in powerupSlots) hideElementUp(spr, value);
                foreach(UISprite spr in powerupSlotsBg) hideElementUp(spr, value);
				// Pause is disabled whenever the HUD is hidden.
				pauseButton.disabled = !value;
                hideElementUp(pauseButton, value);
                hideElementUp(progressBarBackground,value);
                // crosshair shows only if visible == true
                if (!value)
                { // hide it right now
                    crosshair.visible = false;

                }else if (cannonNeedsCrosshair())
                { 
                    crosshair.visible = true;
                }

				
                // Pickup icons are hidden at once rather than slid.
                if (!value)
                { // hide them right now
                    pickupIcon.hidden = true;
                    timedPowerupIcon.hidden = true;
                }
            }
        }
    }
	
	public void ShowCrosshair()
	{
		crosshair.visible = cannonNeedsCrosshair();
	}
	
	public void EnablePausing()
	{
		pauseEnabled = true;
		pauseButton.hidden = false;
		pauseButton.disabled = false;
		crosshair.visible = cannonNeedsCrosshair();
	}
	
	public void DisablePausing()
	{
		pauseEnabled = false;
		pauseButton.hidden = true;
		pauseButton.disabled = true;
		crosshair.hidden = true;
	}

    public void pauseCallback(UIButton sender)
    {
    	// Ignored while pausing is disabled; otherwise the missions screen runs as a coroutine on
    	// this behaviour.
    	if (!pauseEnabled) return;
    	
    	StartCoroutine( MissionsScreen.Show(true) );
    }

    public void OnPauseGame()
    {
        // The pause button is disabled while paused and re-enabled on unpause.
        pauseButton.disabled = true;
    }

    public void OnUnpauseGame()
    {
        pauseButton.disabled = false;
    }
	
	public AudioClip ButtonSound;
	
	bool cannonNeedsCrosshair()
	{
		return cannon.getCurrentCannonInfo().showHudCrosshair;
	}
	
	public void DisplayPreGamePowerups()
	{
		StartCoroutine(DisplayPreGamePowerupsCrt());
	}
	
	IEnumerator DisplayPreGamePowerupsCrt()
	{
		yield break;
	}
	
	private void DoubleCoinsButtonOnOnActivate(UIButton uiButton) 
	{
        // userData is cast to the UIText counter. The balance is spent and double coins are
        // switched on only when the balance is positive.
        if (StoreInfo.Get().doubleCoinsPowerupBalance > 0)
		{
			UIText counterText = (UIText)uiButton.userData;
			
			StoreInfo.Get().doubleCoinsPowerupBalance -= 1;
			counterText.text = ""+StoreInfo.Get().doubleCoinsPowerupBalance;
			((UIText)(uiButton.userData)).updateText();
			
			GameControl.instance.doubleCoinsPowerup = true;
		}

        // The button is disabled and slid to Screen.height plus its own height, whether or not a
        // powerup was spent.
        uiButton.disabled = true; 
        uiButton.positionTo(0.5f, new Vector2(uiButton.position.x, Screen.height + ((UISprite)uiButton).height), Easing.Exponential.easeInOut);
	}
	
	void LogGameObject(UIButton button)
	{
		Debug.Log(this.gameObject);
	}
}
