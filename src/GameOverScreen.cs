/*
 * Runs the end-of-round screen: Show lays out score, coin totals, wave reached and buttons on the
 * main toolkit, then starts the slideIn coroutine. slideIn slides the toolkit across in two eased
 * stages and, when mission rewards are pending, shows a reward overlay that ShowRewardNotification
 * animates until the close button is pressed. Only at the end of slideIn are _shown and
 * _startCountingTime set, which lets Update count the displayed score up from 0 with a
 * rising-pitch tick and then submit it once. The stages share state only through fields such as
 * _finalScore, _score, _blocker and the reward sprite lists.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameOverScreen : MonoBehaviour
{
	/// <summary>
	/// Duration in seconds of the score count-up; Update scales both the displayed score and the
	/// tick pitch by the elapsed fraction of this value.
	/// </summary>
	public const float TotalCountingTime = 2f;
	
	/// <summary>
	/// Holds the background, buttons, game-over text and touch blocker; slideIn moves this
	/// toolkit's transform, so everything added to it slides together.
	/// </summary>
	public UIToolkit toolkit;
    public UIToolkit DimboToolkit;
	public UIToolkit TournamentDimboToolkit;
	
	/// <summary>
	/// Toolkits for the mission-reward overlay; slideIn disables all of these together once the
	/// overlay is closed.
	/// </summary>
	public UIToolkit RewardsNotifierToolkit;
	public UIToolkit RewardsNotifierDimboToolkit;
	/// <summary>
	/// Cannon, powerup and theme reward icons are added to their own toolkits; any other reward
	/// type uses RewardsNotifierToolkit.
	/// </summary>
	public UIToolkit RewardsNotifierCannonsToolkit;
	public UIToolkit RewardsPowerupsToolkit;
	public UIToolkit RewardsThemeToolkit;
	
	public UIToolkit ButtonsToolkit;
	public UIToolkit DimboButtonsToolkit;

    private UIText _score;

	/// <summary>
	/// Extra horizontal distance beyond one screen width, used both in the game-over text position
	/// and in both slide stages so the two line up.
	/// </summary>
	public int gameOverMessageSpacing = 500;
	/// <summary>
	/// Update calls init on its first shown frame; init only clears this flag.
	/// </summary>
	public bool needInit = true;
	
	public AudioClip GameOverSound = null;
	public AudioClip PointCountingSound = null;
	public AudioClip PlayButtonSound = null;
	public AudioClip MenuButtonSound = null;
	public AudioClip ButtonSound = null;
	
	public MissionsScreen MissionsScreen = null;
	
	/// <summary>
	/// Set by slideIn to 0.2 s after the slide ends; Update shows nothing but "0" until Time.time
	/// reaches it.
	/// </summary>
	private float _startCountingTime = 0.0f;
	private bool _startedCounting = false;
	private bool _doneCounting = false;
	/// <summary>
	/// Gates Update entirely; set to true only at the end of slideIn, after the overlay (if any)
	/// has closed.
	/// </summary>
	public bool _shown = false;
	/// <summary>
	/// Score captured once in Show; the count-up runs from 0 to this value.
	/// </summary>
	private int _finalScore = 0;
	/// <summary>
	/// Next time a counting tick may play; advanced by a fixed 0.08 s per tick rather than reset
	/// from the current time.
	/// </summary>
	private float _nextTimeToPlayCountingSound = 0.0f;
	private AudioSource _audioSource = null;

	/// <summary>
	/// Full-screen touch area enabled for the duration of slideIn so taps during the animation are
	/// absorbed, and disabled again when it ends.
	/// </summary>
	private UITouchableArea _blocker = null;
	private UIText _connectText = null;

	private UISprite _rewardsBackground = null;
	private UIText _rewardsTitle = null;
	private UIText _rewardsYourReward = null;
	private List<UISprite> _rewardsIcons = null;
	private List<UISprite> _rewardsIconsGlow = null;
	private List<UIText> _rewardsDescriptions = null;
	private UIText _rewardsPoints1 = null;
	private UIText _rewardsPoints2 = null;
	private UIText _rewardUnlockLabelLeft = null;
	private UIText _rewardEarnedLabelRight = null;
	private UIText _rewardEarnedLabelCenter = null;
	
	/// <summary>
	/// Three mission rows built by slideIn and refilled on each pass of ShowRewardNotification and
	/// by its closing loop.
	/// </summary>
	private MissionsScreen.MissionEntry[] _rewardsMissionEntries = null;

    /// <summary>
    /// Points at the most recently enabled instance and is cleared on disable, so it is null while
    /// no screen is active.
    /// </summary>
    public static GameOverScreen instance = null;
	
	private void OnEnable ()
	{
		instance = this;
	}

	private void OnDisable ()
	{
		instance = null;
	}

    public float LevelMultiplier
    {
        get
        {
            return 0.0f;
        }
    }
	
	/// <summary>
	/// Does nothing until slideIn has set _shown; after that it runs the timed count-up and then
	/// submits the result exactly once.
	/// </summary>
	public void Update ()
	{
		if(_shown == false)
		{
			return;
		}
		
		if(needInit == true)
		{
			init();
		}
		
		// After counting finishes, _score.text holds _finalScore as a plain integer, so it parses
		// back to the final score; clearing ok stops the submission and salvaDados from repeating
		// on later frames.
		if(_doneCounting == true && ok == true)
		{
			int score = Convert.ToInt32 (_score.text);
			Kongregate.instance.SubmitStatistic ("Score", score);
			Kongregate.instance.salvaDados ();

			ok = false;
			// Returning here skips the updateText call below for this single frame only.
			return;
		}
		
		if(_startCountingTime <= Time.time)
		{
			// The AudioSource is fetched on the first counting frame, so the GameObject must carry
			// one or the clip assignment fails.
			if(_startedCounting == false)
			{
				_audioSource = GetComponent<AudioSource>();
				_audioSource.clip = PointCountingSound;
				_audioSource.loop = false;
				
				_nextTimeToPlayCountingSound = Time.time;
				_startedCounting = true;
			}
			
            // Finishes when 2 s have elapsed or when the final score is 0; a zero score therefore
            // jumps straight to "0" and marks counting done without playing any tick.
            if (_startCountingTime + TotalCountingTime <= Time.time || _finalScore == 0)
			{
				// Writing the exact final value here corrects any shortfall left by the floored
				// intermediate values.
				_score.text = _finalScore.ToString();
				_doneCounting = true;
			}
			else
			{
				if(_nextTimeToPlayCountingSound <= Time.time)
				{
					// Pitch rises linearly from 1.5 at the start to 4.0 at the end; after 1 s of
					// the 2 s count it is 1.5 + 2.5 * 0.5 = 2.75.
					_audioSource.pitch = 1.5f + 2.5f * ((Time.time - _startCountingTime) / TotalCountingTime);
					_audioSource.Play();
					// At most one tick plays per frame, so when frames take longer than 0.08 s the
					// schedule lags behind and a tick plays on every frame.
					_nextTimeToPlayCountingSound += 0.08f;
				}
				
				// Floored share of the final score by elapsed fraction; with a final score of 1000
				// and 0.5 s elapsed this shows floor(1000 * 0.25) = 250.
				int currentScore = Mathf.FloorToInt(_finalScore * ((Time.time - _startCountingTime) / TotalCountingTime));
				
				_score.text = currentScore.ToString();
			}
		}

        // Reached on every shown frame except the submission frame, so text set in either branch
        // above appears on screen.
        _score.updateText();
	}
	
	public void init()
	{
		needInit = false;
	}
	
	/// <summary>
	/// Builds every element of the screen and starts the slide; _score and _finalScore are only set
	/// here, so Update cannot do useful work before Show has run.
	/// </summary>
	public void Show()
	{
		if(gameObject.activeSelf == false)
		{
			gameObject.SetActive(true);
		}
		
		MusicControl.instance.StartIngameStoreMusic();
		
		// The background is centred, and most elements below are parented to it, so their pixel
		// offsets are measured from its centre.
		UISprite bg = toolkit.addSprite("bg_gameover.png", 0, 0);
		bg.centerize();
		bg.pixelsFromCenter(0, 0);

        // Read once, so points scored after Show are not reflected in the count-up.
        _finalScore = ScoreControl.instance.score;

        //Fonts
        UIFont orangeFont = new UIFont(DimboToolkit, "dimbo_orange", "dimbo_orange.png");
        UIFont redFont = new UIFont(DimboToolkit, "dimbo_red", "dimbo_red.png");
        // Kept in a field because AddLine creates its text with this font.
        whiteFont = new UIFont(DimboToolkit, "dimbo_white", "dimbo_white.png");
	
        // Starts at "0"; Update replaces the text during the count-up.
        _score = redFont.addTextInstance("0", 0, 0);
		_score.parent = bg;
		_score.kerningScale = 0.8f;
		_score.textScale = 1.3f;
		_score.alignMode = UIText.AlignMode.Center;
		_score.updateText();

		_score.pixelsFromCenter(-84, -102);

		// Empty white text kept in the uiText field, which AddLine later overwrites with each new
		// line it creates.
		uiText = whiteFont.addTextInstance(string.Empty, 0f, 0f, 1f, 1);
		uiText.parent = bg;
		uiText.updateText();

		UIText scored = orangeFont.addTextInstance(Localization.Get("GAME_OVER_YOUR_COINS"), 0f, 0f);
		scored.parent = bg;
		scored.textScale = 0.5f;
		scored.kerningScale = 0.75f;
		scored.updateText();
		
		scored.pixelsFromCenter(16, -104, UIyAnchor.Center, UIxAnchor.Center);

		UISprite coin = toolkit.addSprite("moedas.png", 0, 0);
		coin.parent = bg;
		coin.pixelsFromCenter(44, -126);
		
		// Coins for this round are the collected coins plus the current coin bonus, summed before
		// conversion to text.
		string coins = (ScoreControl.instance.coinsCollected + ScoreControl.instance.GetCurrentCoinBonus()).ToString();
		
		UIText coinScore = orangeFont.addTextInstance(coins, 0f, 0f);
		coinScore.parent = coin;
		coinScore.textScale = 0.6f;
		coinScore.kerningScale = 0.75f;
		coinScore.alignMode = UIText.AlignMode.Left;
		coinScore.updateText();
		
		// The coin count is parented to the coin sprite, so it moves with that sprite rather than
		// directly with the background.
		coinScore.pixelsFromBottomRight(-6, 0, UIyAnchor.Bottom, UIxAnchor.Left);

		UISprite totalCoin = toolkit.addSprite("moedas.png", 0, 0);
		totalCoin.parent = bg;
		totalCoin.pixelsFromCenter(-136, 126);
		totalCoin.scale = Vector2.one * 0.9f;
		
		// Shows the store's coin balance as it is when Show runs; it is not refreshed afterwards.
		UIText totalCoinScore = orangeFont.addTextInstance(StoreInfo.Get().coinBalance.ToString(), 0f, 0f);
		totalCoinScore.parent = totalCoin;
		totalCoinScore.textScale = 0.5f;
		totalCoinScore.kerningScale = 0.75f;
		totalCoinScore.alignMode = UIText.AlignMode.Left;
		totalCoinScore.updateText();
		
		totalCoinScore.pixelsFromBottomRight(4, -4, UIyAnchor.Center, UIxAnchor.Left);

        // Same inset used for the left and right bottom buttons and the centre bottom button.
        int sidePadding = 18;

        //Main Menu Holder
        JiggleButton mainMenu = JiggleButton.create(this.toolkit, "but_gameover.png");
		mainMenu.parent = bg;
		mainMenu.pixelsFromBottomLeft(sidePadding, 34);
        
        //Main Menu
        mainMenu.onActivate += (JiggleButton button) =>
        {
			// Leaves the game-over screen by loading the "MainMenu" scene through the loading
			// screen.
			GameLoader.LoadSceneWithLoadingScreen("MainMenu");
        };

		mainMenu.activationSound = MenuButtonSound;

        UIText mainMenuText = redFont.addTextInstance(Localization.Get("GAME_OVER_MAIN_MENU"), 0, 0);
        mainMenuText.textScale = 0.5f;
        mainMenuText.kerningScale = 0.8f;
		mainMenuText.updateText();
        mainMenuText.parent = mainMenu;
		
		mainMenuText.pixelsFromCenter(3, 0);

		//Missions Button
		JiggleButton missionsButton = JiggleButton.create(toolkit, "but_gameover.png");
		missionsButton.parent = bg;
		missionsButton.pixelsFromBottom(sidePadding);
		missionsButton.onActivate += (JiggleButton button) =>
		{
			// Clears showTournament before opening the missions screen; MissionsScreen.Show runs
			// as a coroutine owned by this component.
			showTournament = false;
			StartCoroutine(MissionsScreen.Show());
		};

		missionsButton.activationSound = MenuButtonSound;

		UIText missionsText = redFont.addTextInstance(Localization.Get("MISSIONS"), 0, 0);
		missionsText.textScale = 0.5f;
		missionsText.kerningScale = 0.8f;
		missionsText.updateText();
		missionsText.parent = missionsButton;
		
		missionsText.pixelsFromCenter(3, 0);

        //Play Button Holder
        JiggleButton playAgain = JiggleButton.create(this.toolkit, "but_gameover.png");
		playAgain.parent = bg;
		playAgain.pixelsFromBottomRight(sidePadding, 32);
        
        //Play Button
        playAgain.onActivate += (JiggleButton button) =>
        {
			// Replays whatever level name StoreInfo reports as equipped at the time of the tap.
			GameLoader.LoadSceneWithLoadingScreen(StoreInfo.Get().equippedLevel);
        };

		playAgain.activationSound = PlayButtonSound;

        UIText playAgainText = redFont.addTextInstance(Localization.Get("GAME_OVER_PLAY_AGAIN"), 0, 0);
        playAgainText.textScale = 0.4f;
        playAgainText.kerningScale = 0.8f;
        playAgainText.updateText();
        playAgainText.parent = playAgain;
		playAgainText.pixelsFromCenter(3, 0);

        //Game Over message at outside
        UIText gameOverText = redFont.addTextInstance(Localization.Get("GAME_OVER"), 0, 0);
		// This text is not parented to the background, so it is positioned in toolkit space from
		// its own centre.
		gameOverText.anchorInfo = new UIAnchorInfo
		{
			OriginUIxAnchor = UIxAnchor.Center,
			OriginUIyAnchor = UIyAnchor.Center,
		};
        gameOverText.updateText();
        // Placed 1.5 screen widths plus spacing to the right; once slideIn's first stage shifts
        // the toolkit by -(width + spacing), the text sits at 0.5 * width, the screen centre, e.g.
        // 1.5 * 800 + 500 - 800 - 500 = 400 on an 800 px wide screen.
        gameOverText.position = new Vector2(Screen.width * 3f * 0.5f + gameOverMessageSpacing, Screen.height * 0.5f);
	
		// Created disabled; slideIn turns it on while the screen is animating.
		_blocker = new UITouchableArea(toolkit, new Rect(-8f, -8f, Screen.width + 16, Screen.width + 16));
		_blocker.disabled = true;

        //YOU SCORED text
        UIText youScoredText = orangeFont.addTextInstance(Localization.Get("GAME_OVER_YOU_SCORED"), 0, 0);
        youScoredText.parent = bg;
        youScoredText.textScale = 0.5f;
        youScoredText.kerningScale = 0.75f;
        youScoredText.updateText();
        youScoredText.pixelsFromCenter(-128, -104, UIyAnchor.Center, UIxAnchor.Center);

        //YOU REACHED text
		UIText youReachedText = orangeFont.addTextInstance(Localization.Get("GAME_OVER_YOU_REACHED"), 0, 0);
        youReachedText.parent = bg;
        youReachedText.textScale = 0.5f;
        youReachedText.kerningScale = 0.75f;
		youReachedText.lineSpacing = 0.6f;
		youReachedText.alignMode = UIText.AlignMode.Center;
        youReachedText.updateText();
        youReachedText.pixelsFromCenter(-50, -102, UIyAnchor.Center, UIxAnchor.Center);

        //WAVE NUMBER
		int waveNumber = GameControl.instance.waveController.currentWave + 1;
		UIText waveNumberText = redFont.addTextInstance(Localization.Get("GAME_OVER_WAVE_NUMBER").Replace("{wave}", waveNumber.ToString()), 0, 0);
        waveNumberText.parent = bg;
        waveNumberText.textScale = 0.7f;
        waveNumberText.kerningScale = 0.75f;
		waveNumberText.lineSpacing = 0.6f;
		waveNumberText.alignMode = UIText.AlignMode.Center;
        waveNumberText.updateText();
        waveNumberText.pixelsFromCenter(-22, -102, UIyAnchor.Center, UIxAnchor.Center);

		but_share = JiggleButton.create (toolkit, "but_facebook.png");
		but_share.parent = bg;
		
		but_share.pixelsFromCenter(-90, -40);
		
		// Blocks touches before calling Brag.
		but_share.onActivate += delegate {
			UIToolkit.BlockTouches();
			Brag ();
		};
		
		but_share.activationSound = ButtonSound;
        
        // Started last so every sprite and text it animates already exists.
        StartCoroutine(slideIn());
	}

	/// <summary>
	/// One-shot flag for the score submission in Update.
	/// </summary>
	private bool ok = true;
	
	UIText uiText;
	UIFont whiteFont;

	/// <summary>
	/// Public flag that this class only ever clears, from the missions button handler.
	/// </summary>
	public bool showTournament = false;

	private JiggleButton but_share;
    
    /// <summary>
    /// Moves the main toolkit in two half-second eased stages separated by a 1.5 s pause,
    /// optionally runs the reward overlay until it is closed, and finally starts the score count-up
    /// by setting _startCountingTime and _shown.
    /// </summary>
    IEnumerator slideIn()
    {
		_blocker.disabled = false;

		AudioSource.PlayClipAtPoint(GameOverSound, Camera.main.transform.position);

		bool running = true;
        float startTime = Time.time;

		float easPos;
        while (running)
        {
            float currentTime = Time.time;

			// Easing is sin(t * pi / 2), fast at first and slowing to a stop; at 0.25 s, t = 0.5
			// and easPos is about 0.707.
			if(startTime + 0.5f > currentTime)
			{
				easPos = Mathf.Clamp01((currentTime - startTime) / 0.5f);
				easPos = Mathf.Sin(easPos * Mathf.PI * 0.5f);

				// Stage one moves the toolkit from -(2 * width + spacing) to -(width + spacing),
				// carrying the game-over text from half a screen off the left edge to the centre;
				// with easPos 0.707 the toolkit is at -1.293 * width - spacing.
				toolkit.gameObject.transform.position = new Vector3(-Screen.width * (2f - easPos) - this.gameOverMessageSpacing, 0f, 0f);
			}
			else
			{
				// Snaps to the exact end position, since the last eased frame usually stops short
				// of easPos 1.
				toolkit.gameObject.transform.position = new Vector3(-Screen.width - this.gameOverMessageSpacing, 0f, 0f);
				running = false;
			}

			// No wait on the final frame, so the loop exits in the same frame it snaps.
			if(running)
			{
				yield return new WaitForEndOfFrame();
			}
        }

		// Holds the centred game-over text on screen for 1.5 s.
		yield return new WaitForSeconds(1.5f);

		running = true;
        startTime = Time.time;
        while (running)
        {
            float currentTime = Time.time;
            if (startTime + 0.5f > currentTime)
            {
				easPos = Mathf.Clamp01((currentTime - startTime) / 0.5f);
				easPos = Mathf.Sin(easPos * Mathf.PI * 0.5f);

				// Stage two goes from -(width + spacing) to 0, so the game-over text leaves to the
				// right while the background arrives at its centred position.
				toolkit.gameObject.transform.position = new Vector3((Screen.width + this.gameOverMessageSpacing) * (easPos - 1f), 0f, 0f);
			}
			else
			{
				toolkit.gameObject.transform.position = new Vector3(0f, 0f, 0f);
                running = false;
            }

			if(running)
			{
				yield return new WaitForEndOfFrame();
			}
        }
		
		// The reward overlay is built only when missions have rewards waiting; otherwise the
		// count-up starts straight after the slide.
		if(MissionsControl.Instance.HasMissionRewardsToNotify == true)
		{
			UIFont rewardsRedFont = new UIFont(RewardsNotifierDimboToolkit, "dimbo_red", "dimbo_red.png");
			UIFont rewardsOrangeFont = new UIFont(RewardsNotifierDimboToolkit, "dimbo_orange", "dimbo_orange.png");
			UIFont rewardsWhiteFont = new UIFont(RewardsNotifierDimboToolkit, "dimbo_white", "dimbo_white.png");
			
			// Paired with the ReleaseTouches call after the overlay is hidden.
			UIToolkit.BlockTouches(RewardsNotifierToolkit);
	
			UISprite rewardsOverlay = RewardsNotifierToolkit.addSprite("background.png", 0, 0);
			rewardsOverlay.pixelsFromTopLeft(-8, -8);
			// Scale grows with screen size; a 1024 x 768 screen gives 130 x 98, with the -8, -8
			// offset pulling the overlay past the top-left corner.
			rewardsOverlay.scale = new Vector2(Screen.width / 8f + 2f, Screen.height / 8f + 2f);
			
			_rewardsBackground = RewardsNotifierToolkit.addSprite("getmorecoins_bg.png", 0, 0);
			_rewardsBackground.scale = Vector2.one * 0.9f;
			_rewardsBackground.pixelsFromCenter(0, 0);
			
			JiggleButton rewardsCloseButton = JiggleButton.create(RewardsNotifierToolkit, "but_close.png");
			rewardsCloseButton.parent = _rewardsBackground;
			rewardsCloseButton.pixelsFromTopRight(-20, -55);
			
			// Captured by the close button's delegate; the wait loop below runs until that
			// delegate sets it to false.
			bool runRewards = false;
			
			rewardsCloseButton.onActivate += delegate {
				runRewards = false;
			};
			
			rewardsCloseButton.activationSound = ButtonSound;
			
			_rewardsTitle = rewardsOrangeFont.addTextInstance(string.Empty, 0f, 0f);
			_rewardsTitle.textScale = 0.8f;
			_rewardsTitle.kerningScale = 0.85f;
			_rewardsTitle.parent = _rewardsBackground;
			_rewardsTitle.pixelsFromTop(24, 10);
			_rewardsTitle.setColorForAllLetters(Color.green);
			
			_rewardUnlockLabelLeft = rewardsWhiteFont.addTextInstance(Localization.Get("YOU_UNLOCKED"), 0f, 0f);
			_rewardUnlockLabelLeft.parent = _rewardsBackground;
			_rewardUnlockLabelLeft.updateText();
			_rewardUnlockLabelLeft.pixelsFromTopLeft(90, 40, UIyAnchor.Center, UIxAnchor.Left);
			_rewardUnlockLabelLeft.visible = false;
			
			_rewardEarnedLabelRight = rewardsWhiteFont.addTextInstance(Localization.Get("YOU_EARNED"), 0f, 0f);
			_rewardEarnedLabelRight.parent = _rewardsBackground;
			_rewardEarnedLabelRight.updateText();
			_rewardEarnedLabelRight.pixelsFromTopLeft(90, 230, UIyAnchor.Center, UIxAnchor.Left);
			_rewardEarnedLabelRight.visible = false;
			
			_rewardEarnedLabelCenter = rewardsWhiteFont.addTextInstance(Localization.Get("YOU_EARNED"), 0f, 0f);
			_rewardEarnedLabelCenter.parent = _rewardsBackground;
			_rewardEarnedLabelCenter.updateText();
			_rewardEarnedLabelCenter.pixelsFromCenter(-28, 14);
			_rewardEarnedLabelCenter.visible = false;
			
			_rewardsIcons = new List<UISprite>();
			_rewardsDescriptions = new List<UIText>();
			_rewardsIconsGlow = new List<UISprite>();
			
			_rewardsPoints1 = rewardsRedFont.addTextInstance(string.Empty, 0f, 0f);
			_rewardsPoints1.textScale = 0.5f;
			_rewardsPoints1.kerningScale = 0.8f;
			_rewardsPoints1.parent = _rewardsBackground;
			_rewardsPoints1.pixelsFromCenter(100, -6);
			
			_rewardsPoints2 = rewardsRedFont.addTextInstance(string.Empty, 0f, 0f);
			_rewardsPoints2.textScale = 0.7f;
			_rewardsPoints2.kerningScale = 0.8f;
			_rewardsPoints2.parent = _rewardsPoints1;
			_rewardsPoints2.pixelsFromBottomRight(-4, -8, UIyAnchor.Bottom, UIxAnchor.Left);
			
			UISprite levelBarBg = RewardsNotifierToolkit.addSprite("levelbar_bg.png", 0, 0);
			levelBarBg.parent = _rewardsBackground;
			levelBarBg.pixelsFromCenter(-60, 10);
			
			UISprite levelBar = RewardsNotifierToolkit.addSprite("levelbar_front.png", 0, 0);
			levelBar.parent = _rewardsBackground;
			
			// Clip width is the bar width times the current level progress, so a progress of 0.25
			// on a 200 px bar leaves 50 px visible.
			levelBar.clipToRect(new Rect(levelBar.globalPosition.x, levelBar.globalPosition.y, levelBar.width * MissionsControl.Instance.CurrentLevelProgress, levelBar.height), true);
			
			levelBar.pixelsFromCenter(-60, 10);
			
			UIText levelText = rewardsWhiteFont.addTextInstance(Localization.Get("MISSIONS_LEVEL").Replace("{level}", MissionsControl.Instance.Level.ToString()), 0f, 0f);
			levelText.textScale = 0.75f;
			levelText.kerningScale = 0.95f;
			levelText.parent = _rewardsBackground;
			levelText.updateText();
			
			levelText.pixelsFromCenter(-60, 10);
			
			// Exactly three rows are built; every later loop indexes 0 to 2, so the objective
			// arrays read later need at least three entries.
			this._rewardsMissionEntries = new MissionsScreen.MissionEntry[3];
			
			for(int missionIndex = 0; missionIndex < 3; missionIndex++)
			{
				MissionsScreen.MissionEntry entry = new MissionsScreen.MissionEntry();
				entry.ObjectiveIndex = missionIndex;
				
				entry.Background = RewardsNotifierToolkit.addSprite("background_missions.png", 0, 0);
				entry.Background.parent = this._rewardsBackground;
				// Each row's offset grows by 50: -3, 47 and 97 for rows 0, 1 and 2.
				entry.Background.pixelsFromCenter(-3 + missionIndex * 50, 0);
				
				entry.Indicator = RewardsNotifierToolkit.addSprite("indicador_missions.png", 0, 0);
				entry.Indicator.parent = entry.Background;
				entry.Indicator.pixelsFromLeft(0, 8);
				
				// Row labels "1" to "3", formatted with the invariant culture so they do not vary
				// with the device locale.
				entry.IndicatorNumber = rewardsRedFont.addTextInstance((missionIndex + 1).ToString(CultureInfo.InvariantCulture), 0f, 0f);
				entry.IndicatorNumber.textScale = 0.8f;
				entry.IndicatorNumber.updateText();
				entry.IndicatorNumber.parent = entry.Indicator;
				entry.IndicatorNumber.pixelsFromCenter(7, 1);
				
				entry.IndicatorComplete = RewardsNotifierToolkit.addSprite("objective_complete.png", 0, 0);
				entry.IndicatorComplete.parent = entry.Indicator;
				entry.IndicatorComplete.pixelsFromCenter(0, 0);
				
				entry.Description = rewardsWhiteFont.addTextInstance(string.Empty, 0f, 0f);
				entry.Description.textScale = 0.8f;
				entry.Description.wrapMode = UIText.LineWrapMode.DelimiterOrThreshold;
				entry.Description.lineWrapWidth = 210f;
				entry.Description.updateText();
				entry.Description.parent = entry.Background;
				entry.Description.pixelsFromLeft(54);
				
				this._rewardsMissionEntries[missionIndex] = entry;
			}
			
			if (MissionsControl.Instance.HasMissionRewardsToNotify == true)
			{
				// Started by name so StopCoroutine can later stop it by the same name.
				StartCoroutine("ShowRewardNotification");
				
				runRewards = true;
				
				// Yields one frame at a time until the close button clears runRewards.
				while (runRewards)
				{
					yield return null;
				}
				
				// Stops the notification wherever it has reached, including partway through an
				// animation, so closing does not wait for it to finish.
				StopCoroutine("ShowRewardNotification");
			}
			
			// Hides and disables all of the overlay's toolkits before touches are released.
			this.RewardsPowerupsToolkit.renderer.enabled = this.RewardsPowerupsToolkit.enabled = this.RewardsThemeToolkit.renderer.enabled = this.RewardsThemeToolkit.enabled = this.RewardsNotifierCannonsToolkit.renderer.enabled = this.RewardsNotifierCannonsToolkit.enabled = this.RewardsNotifierDimboToolkit.renderer.enabled = this.RewardsNotifierDimboToolkit.enabled = this.RewardsNotifierToolkit.renderer.enabled = RewardsNotifierToolkit.enabled = false;
			UIToolkit.ReleaseTouches();
		}
		
        // The count-up begins 0.2 s after this point; _shown is set at the same time, so Update
        // starts acting from here.
        _startCountingTime = Time.time + 0.2f;
        _shown = true;

		// Touches reach the buttons again only after the slide and any reward overlay are over.
		_blocker.disabled = true;
    }
	
	/// <summary>
	/// Each pass of the loop reads the pending rewards and objectives afresh, rebuilds the icons
	/// and descriptions, and plays a fixed sequence: mission rows fade in, show completion, fade
	/// out, then rewards and the multiplier fade in and pulse, followed by a 2 s hold. The loop
	/// ends when HasMissionRewardsToNotify becomes false, after which the closing section fades the
	/// rewards and shows the current mission's objectives; slideIn may stop it at any point.
	/// </summary>
	IEnumerator ShowRewardNotification ()
	{
		UIFont rewardsOrangeFont = new UIFont(RewardsNotifierDimboToolkit, "dimbo_orange", "dimbo_orange.png");
		
		while(MissionsControl.Instance.HasMissionRewardsToNotify == true)
		{
			List<MissionsControl.MissionReward> rewardToNotify = MissionsControl.Instance.MissionRewardToNotify;
			MissionsControl.ObjectiveDefinition[] ods = MissionsControl.Instance.ObjectivesToNotify;
			
			// Assumes ObjectivesToNotify holds at least three objectives.
			for (int i = 0; i < 3; i++)
			{
				_rewardsMissionEntries[i].Description.text = ods[i].DescriptiveString;
				_rewardsMissionEntries[i].Description.updateText();
				_rewardsMissionEntries[i].ObjectiveIndex = i;
			}
			
			// The title and multiplier use the first reward's level, so the reward list must not
			// be empty.
			int rewardLevel = rewardToNotify[0].Level;
			
			// Levels above 20 use the title without a level number; otherwise {level} is replaced,
			// e.g. 7.
			_rewardsTitle.text = rewardLevel > 20 ? Localization.Get("MISSIONS_REWARD_NOTIFIER_TITLE_NO_LEVEL") : Localization.Get("MISSIONS_REWARD_NOTIFIER_TITLE").Replace("{level}", rewardLevel.ToString());
			_rewardsTitle.updateText();
			
			bool cannonReward = false;
			bool powerupReward = false;
			bool themeReward = false;
			
			// Sprites and texts from the previous pass are destroyed and the lists cleared, so the
			// lists hold only the current pass's rewards.
			foreach (UISprite icon in _rewardsIcons)
			{
				icon.visible = false;
				icon.destroy();
			}
			_rewardsIcons.Clear();
			
			foreach (UISprite glow in _rewardsIconsGlow)
			{
				glow.visible = false;
				glow.destroy();
			}
			_rewardsIconsGlow.Clear();
			
			foreach (UIText desc in _rewardsDescriptions)
			{
				desc.visible = false;
				desc.text = string.Empty;
				desc.destroy();
			}
			_rewardsDescriptions.Clear();
			
			int unlocked_i = 0;
			int earned_i = 0;
			int pxFromTopVar = 40;
			
			// Centre layout is used only when no reward is a cannon, theme, powerup or RunnersWiki
			// unlock; then a single centred label is shown instead of the left and right pair.
			bool center = rewardToNotify.Any(d => d.Type == MissionsControl.MissionReward.RewardType.CannonUnlock || d.Type == MissionsControl.MissionReward.RewardType.ThemeUnlock || d.Type == MissionsControl.MissionReward.RewardType.PowerupUnlock || d.Type == MissionsControl.MissionReward.RewardType.RunnersWikiUnlock) == false;
			
			if (center)
			{
				_rewardEarnedLabelCenter.visible = true;
				_rewardUnlockLabelLeft.visible = false;
				_rewardEarnedLabelRight.visible = false;
			}
			else
			{
				_rewardEarnedLabelCenter.visible = false;
				_rewardUnlockLabelLeft.visible = true;
				_rewardEarnedLabelRight.visible = true;
			}
			
			foreach (MissionsControl.MissionReward reward in rewardToNotify)
			{
				cannonReward = reward.Type == MissionsControl.MissionReward.RewardType.CannonUnlock;
				powerupReward = reward.Type == MissionsControl.MissionReward.RewardType.PowerupUnlock;
				themeReward = reward.Type == MissionsControl.MissionReward.RewardType.ThemeUnlock;
				
				// Chooses the toolkit whose atlas holds this reward type's icon: cannons, powerups
				// and themes each have their own, all other types use the notifier toolkit.
				UIToolkit iconToolkit = cannonReward ? RewardsNotifierCannonsToolkit : powerupReward ? RewardsPowerupsToolkit : themeReward ? RewardsThemeToolkit : RewardsNotifierToolkit;
				
				string iconName = string.Empty;
				
				// Several types build the name from type plus modifier, so ExtraLives with a
				// modifier of "3" looks up "ExtraLives3.png"; a type without a case here leaves
				// the name empty.
				switch (reward.Type)
				{
				case MissionsControl.MissionReward.RewardType.CannonUnlock:
					iconName = reward.Modifier.ToLowerInvariant() + ".png";
					break;
				case MissionsControl.MissionReward.RewardType.Coins:
					iconName = "moeda_4.png";
					break;
				case MissionsControl.MissionReward.RewardType.DoubleCoinPowerup:
					iconName = reward.Type.ToString() + reward.Modifier + ".png";
					break;
				case MissionsControl.MissionReward.RewardType.ExtraLives:
					iconName = reward.Type.ToString() + reward.Modifier + ".png";
					break;
				case MissionsControl.MissionReward.RewardType.LastResortPowerup:
					iconName = reward.Type.ToString() + reward.Modifier + ".png";
					break;
				case MissionsControl.MissionReward.RewardType.PowerupUnlock:
					iconName = "powerup_icons/" + reward.Modifier.ToLowerInvariant() + ".png";
					break;
				case MissionsControl.MissionReward.RewardType.RunnersWikiUnlock:
					iconName = reward.Type.ToString() + reward.Modifier + ".png";
					break;
				case MissionsControl.MissionReward.RewardType.ThemeUnlock:
					iconName = reward.Modifier.ToLowerInvariant() == "pirates" ? "pirate.png" : "medieval.png";
					break;
				}
				
				UISprite rewardIcon = iconToolkit.addSprite(iconName, 0, 0);
				rewardIcon.parent = _rewardsBackground;
				
				// A second copy of the same image, later pulsed with an autoreversing fade to act
				// as a glow.
				UISprite rewardIconGlow = iconToolkit.addSprite(iconName, 0, 0);
				if (cannonReward)
				{
					// Cannon icons and their glows are drawn at 0.75 scale.
					rewardIcon.scale = rewardIconGlow.scale = Vector3.one * 0.75f;
				}
				rewardIconGlow.parent = _rewardsBackground;
				
				// Coins, double-coin, extra-life and last-resort rewards go in the right-hand
				// column, but only in the split layout; unlocks and RunnersWiki rewards go left.
				bool right = (reward.Type == MissionsControl.MissionReward.RewardType.Coins || reward.Type == MissionsControl.MissionReward.RewardType.DoubleCoinPowerup || reward.Type == MissionsControl.MissionReward.RewardType.ExtraLives || reward.Type == MissionsControl.MissionReward.RewardType.LastResortPowerup) && center == false;
				if (right)
				{
					// Each further reward in the same column is offset by 40 more: 110, 150, 190.
					rewardIcon.pixelsFromTopLeft(110 + earned_i * pxFromTopVar, 230);
					rewardIconGlow.pixelsFromTopLeft(110 + earned_i * pxFromTopVar, 230);
				}
				else if (center)
				{
					// In the centre layout every icon uses the same offset, so several rewards
					// would overlap.
					rewardIcon.pixelsFromCenter(14, 10);
					rewardIconGlow.pixelsFromCenter(14, 10);
				}
				else
				{
					rewardIcon.pixelsFromTopLeft(110 + unlocked_i * pxFromTopVar, 40);
					rewardIconGlow.pixelsFromTopLeft(110 + unlocked_i * pxFromTopVar, 40);
				}
				
				// Multiplier is 1 + 0.5 per level above 1, clamped to 0 to 10: level 1 gives 1.0,
				// level 5 gives 3.0 and level 19 or higher gives 10.
				float mult = Mathf.Clamp(1.0f + 0.5f * (rewardLevel - 1), 0.0f, 10.0f);
				
				_rewardsPoints1.text = rewardLevel > 20 ? Localization.Get("MISSIONS_REWARD_NOTIFIER_MULTIPLIER_NO_LEVEL") : Localization.Get("MISSIONS_REWARD_NOTIFIER_MULTIPLIER");
				_rewardsPoints1.updateText();
				
				// Above level 20 the multiplier value is left empty, matching the no-level label
				// above.
				_rewardsPoints2.text = rewardLevel > 20 ? string.Empty : "x " + mult.ToString();
				_rewardsPoints2.updateText();
				
				// The key is the prefix plus the upper-cased type and modifier, e.g. ExtraLives
				// with modifier "3" gives MISSIONS_REWARD_NOTIFIER_DESCRIPTION_EXTRALIVES3, and
				// {quantity} is replaced with the reward's quantity.
				UIText rewardDescription = rewardsOrangeFont.addTextInstance((Localization.Get("MISSIONS_REWARD_NOTIFIER_DESCRIPTION_" + (reward.Type.ToString() + reward.Modifier).ToUpperInvariant())).Replace("{quantity}", reward.Quantity.ToString()), 0f, 0f);
				rewardDescription.kerningScale = 0.8f;
				if (center)
				{
					rewardDescription.parent = rewardIcon;
					// Parented to the icon in the centre layout, so it takes the inverse of the
					// icon's scale: under a 0.75 cannon icon it gets about 1.333, which cancels
					// the inherited shrink.
					rewardDescription.scale = new Vector2(1.0f / rewardIcon.scale.x, 1.0f / rewardIcon.scale.y);
					rewardDescription.pixelsFromBottom(-24, 4);
				}
				else
				{
					rewardDescription.parent = _rewardsBackground;
					if (right)
					{
						rewardDescription.pixelsFromLeft(56, 230);
					}
					else
					{
						rewardDescription.pixelsFromLeft(56, 40);
					}
				}
				
				rewardDescription.textScale = 0.5f;
				rewardDescription.updateText();
				
				_rewardsIcons.Add(rewardIcon);
				_rewardsDescriptions.Add(rewardDescription);
				_rewardsIconsGlow.Add(rewardIconGlow);
				
				// Separate counters keep each column's vertical offsets independent.
				if (right)
				{
					earned_i ++;
				}
				else
				{
					unlocked_i ++;
				}
			}

			// Every row and reward element is made fully transparent at once, through direct
			// colours or zero-length fades, so the sequence below starts from nothing visible.
			foreach (MissionsScreen.MissionEntry rewardsMissionEntry in _rewardsMissionEntries)
			{
				rewardsMissionEntry.Background.color = new Color(0f, 0f, 0f, 0f);
				rewardsMissionEntry.Indicator.color = new Color(0f, 0f, 0f, 0f);
				rewardsMissionEntry.IndicatorNumber.color = new Color(0f, 0f, 0f, 0f);
				rewardsMissionEntry.IndicatorComplete.color = new Color(0f, 0f, 0f, 0f);
				rewardsMissionEntry.Description.color = new Color(0f, 0f, 0f, 0f);
			}
			
			_rewardsPoints1.colorTo(0f, new Color(0f, 0f, 0f, 0f), Easing.Linear.easeInOut);
			_rewardsPoints2.colorTo(0f, new Color(0f, 0f, 0f, 0f), Easing.Linear.easeInOut);
			foreach (UIText description in _rewardsDescriptions)
			{
				description.colorTo(0f, new Color(0f, 0f, 0f, 0f), Easing.Linear.easeInOut);
			}
			foreach (UISprite icon in _rewardsIcons)
			{
				icon.colorTo(0f, new Color(0f, 0f, 0f, 0f), Easing.Linear.easeInOut);
			}
			foreach (UISprite glow in _rewardsIconsGlow)
			{
				glow.colorTo(0f, new Color(0f, 0f, 0f, 0f), Easing.Linear.easeInOut);
			}
			
			if (center)
			{
				_rewardEarnedLabelCenter.colorTo(0f, new Color(0f, 0f, 0f, 0f), Easing.Linear.easeInOut);
			}
			else
			{
				_rewardEarnedLabelRight.colorTo(0f, new Color(0f, 0f, 0f, 0f), Easing.Linear.easeInOut);
				_rewardUnlockLabelLeft.colorTo(0f, new Color(0f, 0f, 0f, 0f), Easing.Linear.easeInOut);
			}
			// Rows fade in one after another, since yielding the chained description fade waits
			// 0.2 s per row; completed objectives show the completion sprite and grey text, the
			// others their number.
			foreach (MissionsScreen.MissionEntry rewardsMissionEntry in _rewardsMissionEntries)
			{
				rewardsMissionEntry.Background.colorTo(0.2f, new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut);
				rewardsMissionEntry.Indicator.colorTo(0.2f, new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut);
				if (ods[rewardsMissionEntry.ObjectiveIndex].IsComplete)
				{
					rewardsMissionEntry.IndicatorComplete.colorTo(0.2f, new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut);
				}
				else
				{
					rewardsMissionEntry.IndicatorNumber.colorTo(0.2f, new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut);
				}
				yield return rewardsMissionEntry.Description.colorTo(0.2f, ods[rewardsMissionEntry.ObjectiveIndex].IsComplete ? Color.gray : Color.white, Easing.Sinusoidal.easeInOut).chain();
			}
			
			// Every row then turns to its completed look, again one row at a time.
			foreach (MissionsScreen.MissionEntry rewardsMissionEntry in _rewardsMissionEntries)
			{
				rewardsMissionEntry.IndicatorNumber.colorTo(0.2f, new Color(0f, 0f, 0f, 0f), Easing.Sinusoidal.easeInOut);
				rewardsMissionEntry.IndicatorComplete.colorTo(0.2f, new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut);
				yield return rewardsMissionEntry.Description.colorTo(0.3f, Color.gray, Easing.Sinusoidal.easeInOut).chain();
			}
	
			yield return new WaitForSeconds(2f);
	
			// After a 2 s hold, rows fade out one at a time before the rewards appear.
			foreach (MissionsScreen.MissionEntry rewardsMissionEntry in _rewardsMissionEntries)
			{
				rewardsMissionEntry.Background.colorTo(0.2f, new Color(0f, 0f, 0f, 0f), Easing.Sinusoidal.easeInOut);
				rewardsMissionEntry.Indicator.colorTo(0.2f, new Color(0f, 0f, 0f, 0f), Easing.Sinusoidal.easeInOut);
				rewardsMissionEntry.IndicatorNumber.colorTo(0.2f, new Color(0f, 0f, 0f, 0f), Easing.Sinusoidal.easeInOut);
				rewardsMissionEntry.IndicatorComplete.colorTo(0.2f, new Color(0f, 0f, 0f, 0f), Easing.Sinusoidal.easeInOut);
				yield return rewardsMissionEntry.Description.colorTo(0.2f, new Color(0f, 0f, 0f, 0f), Easing.Sinusoidal.easeInOut).chain();
			}
		
			// Holds the last animation started in each batch; every animation in a batch has the
			// same duration, so waiting on the last one waits for the whole batch.
			UIAnimation anim = null;
			
			if (center)
			{
				_rewardEarnedLabelCenter.colorFromTo(1f, new Color(0f, 0f, 0f, 0f), new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut);
			}
			else
			{
				_rewardEarnedLabelRight.colorFromTo(1f, new Color(0f, 0f, 0f, 0f), new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut);
				_rewardUnlockLabelLeft.colorFromTo(1f, new Color(0f, 0f, 0f, 0f), new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut);
			}
			
			foreach (UISprite icon in _rewardsIcons)
			{
				anim = icon.colorFromTo(1f, new Color(0f, 0f, 0f, 0f), new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut);
			}
			yield return anim.chain();
			
			// The 2 s autoreversing glow pulses are not waited on, so the descriptions fade in
			// while they run.
			foreach (UISprite glow in _rewardsIconsGlow)
			{
				anim = glow.colorFromTo(2f, new Color(0f, 0f, 0f, 0f), new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut);
				anim.autoreverse = true;
			}
			
			foreach (UIText description in _rewardsDescriptions)
			{
				anim = description.colorFromTo(1f, new Color(0f, 0f, 0f, 0f), new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut);
			}
			yield return anim.chain();
			
			// A quarter-second autoreversing fade on each description, waited on through the last
			// one started.
			foreach (UIText description in _rewardsDescriptions)
			{
				anim = description.colorTo(0.25f, new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeOut);
				anim.autoreverse = true;
			}
			
			yield return anim.chain();
			
			// Both multiplier texts start together and only the second is waited on, since they
			// share the same duration.
			_rewardsPoints1.colorFromTo(1f, new Color(0f, 0f, 0f, 0f), new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut).chain();
			yield return _rewardsPoints2.colorFromTo(1f, new Color(0f, 0f, 0f, 0f), new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut).chain();
			
			// Afterwards each multiplier text fades towards half opacity and autoreverses back.
			_rewardsPoints1.colorTo(0.25f, new Color(1f, 1f, 1f, 0.5f), Easing.Sinusoidal.easeOut).autoreverse = true;
			_rewardsPoints2.colorTo(0.25f, new Color(1f, 1f, 1f, 0.5f), Easing.Sinusoidal.easeOut).autoreverse = true;

			// Holds the finished reward display for 2 s before the loop checks for further
			// rewards.
			yield return new WaitForSeconds(2f);
		}

		// out
		foreach (UISprite icon in _rewardsIcons)
		{
			icon.colorTo(0.15f, new Color(0f, 0f, 0f, 0f), Easing.Sinusoidal.easeInOut);
		}
		foreach (UISprite glow in _rewardsIconsGlow)
		{
			glow.colorTo(0.15f, new Color(0f, 0f, 0f, 0f), Easing.Sinusoidal.easeInOut);
		}
		foreach (UIText desc in _rewardsDescriptions)
		{
			desc.colorTo(0.15f, new Color(0f, 0f, 0f, 0f), Easing.Sinusoidal.easeInOut);
		}
		// Only the labels made visible by the last layout are faded.
		if (_rewardEarnedLabelRight.visible)
		{
			_rewardEarnedLabelRight.colorTo(0.15f, new Color(0f, 0f, 0f, 0f), Easing.Sinusoidal.easeInOut);
		}
		if (_rewardUnlockLabelLeft.visible)
		{
			_rewardUnlockLabelLeft.colorTo(0.15f, new Color(0f, 0f, 0f, 0f), Easing.Sinusoidal.easeInOut);
		}
		if (_rewardEarnedLabelCenter.visible)
		{
			_rewardEarnedLabelCenter.colorTo(0.15f, new Color(0f, 0f, 0f, 0f), Easing.Sinusoidal.easeInOut);
		}
		_rewardsPoints1.colorTo(0.15f, new Color(0f, 0f, 0f, 0f), Easing.Sinusoidal.easeInOut);
		yield return _rewardsPoints2.colorTo(0.15f, new Color(0f, 0f, 0f, 0f), Easing.Sinusoidal.easeInOut).chain();
		
		// Shows the current mission's first three objectives, not the notified ones, so
		// CurrentMission.Objectives must hold at least three; rows appear one at a time, 0.2 s
		// each.
		for (int missionIndex = 0; missionIndex < 3; missionIndex++)
		{
			MissionsControl.ObjectiveDefinition objective = MissionsControl.Instance.CurrentMission.Objectives[missionIndex];
			
			bool complete = objective.IsComplete;
			
			_rewardsMissionEntries[missionIndex].Description.text = objective.DescriptiveString;
			_rewardsMissionEntries[missionIndex].Description.updateText();
			_rewardsMissionEntries[missionIndex].IndicatorNumber.visible = !complete;
			_rewardsMissionEntries[missionIndex].IndicatorComplete.visible = complete;
			// The colour is set before the fade below so completed objectives end grey and open
			// ones white.
			_rewardsMissionEntries[missionIndex].Description.color = complete ? Color.gray : Color.white;
			
			_rewardsMissionEntries[missionIndex].Background.colorTo(0.2f, new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut);
			_rewardsMissionEntries[missionIndex].Indicator.colorTo(0.2f, new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut);
			_rewardsMissionEntries[missionIndex].IndicatorNumber.colorTo(0.2f, new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut);
			_rewardsMissionEntries[missionIndex].IndicatorComplete.colorTo(0.2f, new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut);

			yield return _rewardsMissionEntries[missionIndex].Description.colorTo(0.2f, complete ? Color.gray : Color.white, Easing.Sinusoidal.easeInOut).chain();
		}
	}

	void Brag() {
	}
	
	/// <summary>
	/// Each call creates a new centred white text at the given position and stores it in uiText,
	/// replacing the reference held there before.
	/// </summary>
	private void AddLine (string text, float x, float y)
	{
		uiText = whiteFont.addTextInstance(text, x, y, 1f, 1, Color.white, UIText.AlignMode.Center);
		uiText.updateText ();
	}
}
