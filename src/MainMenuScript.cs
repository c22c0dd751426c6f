/*
 * The main menu. Start builds a button for each entry in buttonImages, each with its own
 * screen-switching action, and moves each one to y = Screen.height plus half its height before
 * animating it back to its laid-out spot with a random delay. The play button shakes on touch and,
 * after 0.25 s, switches to the level-select bundle. Once its slide-in ends, a loop gives it
 * random glow, wobble and pulse effects. The Runners Wiki button is enabled only when the
 * unlockRunnersWiki preference is nonzero.
 */
using System.Collections;
using UnityEngine;

public class MainMenuScript : MonoBehaviour
{
    public string[] buttonImages;

    public AchievementsScreen AchievementsScreen;
    public IngameStoreScreen StoreScreen;

    public AudioClip PlayButtonSound;
    public AudioClip MenuButtonSound;

    /// <summary>
    /// Set in Start to the button at index 3; OnBecameVisible reads it, so Start must have run
    /// first.
    /// </summary>
    private JiggleButton _runnersWikiButton;

    public RunnerWikiScreen RunnerWikiScreen;

    public UIToolkit DimboToolkit;

    private UISprite _playButtonGlow;

    private UIAnimation _playButtonGlowAnimation;
    private UIAnimation _playButtonScaleAnimation;
    private UIAnimation _playButtonRotationAnimation;

    /// <summary>
    /// Set when the play button's slide-in ends; PlayButtonEffectsCoroutine waits for it before
    /// starting any effect.
    /// </summary>
    private bool _playButtonReadyToAnimate;
    private void OnBecameVisible()
    {
    	var unlockWiki = true;
    	// A missing key reads as 0, which means the wiki stays locked.
    	if(PlayerPrefs.GetInt("unlockRunnersWiki", 0) == 0 ){
    		unlockWiki = false;
    	}
    	
    	_runnersWikiButton.disabled = !unlockWiki;
    	
    	// A locked wiki button is greyed and made partly transparent, with 0.25 in every channel.
    	float tint = unlockWiki? 1 : 0.25f;
    	_runnersWikiButton.color = new Color(tint, tint, tint, tint);
    
    	// Its return value is not used.
    	StoreInfo.Get();
	}

    private void Start()
    {
        JiggleButton jiggleButton;

        // Matched by index with buttonImages and positionsFromBottom. Both arrays hold four
        // entries, so buttonImages may have at most four items.
        System.Action<JiggleButton>[] highlightedActions = new System.Action<JiggleButton>[]
        {
            sender => ShowOptions(),
            sender => ShowAchievementsScreen(),
            sender => ShowStore(),
            sender => ShowRunnersWiki(),
        };

        var toolkit = GetComponent<UIToolkit>();
        // Horizontal offsets set evenly on either side of the centre, leaving the middle free for
        // the play button.
        int[] positionsFromBottom = new int[] { -148, -82, 82, 148 };

        for (int i = 0; i < buttonImages.Length; ++i)
        {
            jiggleButton = JiggleButton.create(toolkit, buttonImages[i], 0, 0);
            jiggleButton.pixelsFromBottom(40, positionsFromBottom[i], UIyAnchor.Center, UIxAnchor.Center);
            if (highlightedActions[i] != null)
            {
                jiggleButton.onActivate += highlightedActions[i];
            }
            jiggleButton.activationSound = MenuButtonSound;
            // The fourth button is the one given ShowRunnersWiki, so the unlock check in
            // OnBecameVisible applies to it.
            if (i == 3)
            {
                _runnersWikiButton = jiggleButton;
            }
            // A random duration of 1 to 1.4 s and delay of 1 to 1.2 s so the buttons arrive at
            // different times.
            StartCoroutine(SlideSpriteInFromBottom(jiggleButton, 1 + Random.Range(0, .4f), 1 + Random.Range(0, 0.2f)));
        }

        var play_button = UIButton.create( toolkit, "but_play.png", "but_play.png", 0, 0 );
        play_button.centerize();
        play_button.pixelsFromBottom( 100, 0, UIyAnchor.Center, UIxAnchor.Center );

        // Two handlers run on touch down: the shake animation and the delayed switch to level
        // select.
        play_button.onTouchDown += sender => shake(play_button);
        play_button.onTouchDown += doSurvivalMode;

        play_button.touchDownSound = PlayButtonSound;
        
        // Only this slide passes true, so the play button's arrival is what starts the ambient
        // effects.
        StartCoroutine(SlideSpriteInFromBottom(play_button, 1.8f, .7f, true));

        // A second copy of the play image, parented to the play button so it follows it; its
        // alpha, scale and rotation are animated separately for the glow.
        _playButtonGlow = toolkit.addSprite("but_play.png", 0, 0);
        _playButtonGlow.centerize();
        _playButtonGlow.parent = play_button;
        _playButtonGlow.pixelsFromCenter(0, 0);
        _playButtonGlow.color = new Color(1, 1, 1, 1);
        
        //Update audio preferences, just for incase
        MusicControl.UpdateAudioPreferences();

        MissionsControl.Instance.UpdateTime();
        
        StartCoroutine(PlayButtonEffectsCoroutine());
    }

    private IEnumerator SlideSpriteInFromBottom(UISprite uiSprite, float duration, float delay, bool startPlayButtonAnimationWhenDone = false)
    {
        // The laid-out position is remembered before the sprite is moved, because the animation
        // returns to it.
        var originalPosition = uiSprite.position;
        uiSprite.position = new Vector2(uiSprite.position.x, Screen.height + uiSprite.height / 2);
        yield return new WaitForSeconds(delay);
        var anim = uiSprite.positionFromTo(duration, uiSprite.position, originalPosition, Easing.Exponential.easeOut);
        
        // Only the play button waits for the animation to end; the other calls return without
        // waiting.
        if (startPlayButtonAnimationWhenDone)
        {
            yield return anim.chain();
            _playButtonReadyToAnimate = true;
        }
    }

    private void ShowAchievementsScreen()
    {
        gameObject.transform.parent.GetComponent<UIBundleGroup>().SwitchTo("Achievements");
        AchievementsScreen.Show();
    }

    private void ShowStore()
    {
        gameObject.transform.parent.GetComponent<UIBundleGroup>().SwitchTo("IngameStore");
        StoreScreen.Show();
    }

    private void ShowOptions()
    {
    	
        gameObject.transform.parent.GetComponent<UIBundleGroup>().SwitchTo("Options");
        
    }
    
    private void ShowRunnersWiki(){
        gameObject.transform.parent.GetComponent<UIBundleGroup>().SwitchTo("RunnersWiki");
        RunnerWikiScreen.Show();
    }
    
    
    //The duration of animation in seconds
    public float shakeDuration;
	//The max shake angle (ex: 5 -> -5...5)
	public float shakeDegrees;
	
	
	private void shake( UIObject sender )
	{
		this.StartCoroutine(shakeCoroutine(sender));
	}
	
	private IEnumerator shakeCoroutine( UIObject sender )
	{	
		// Scales down to 0.75 and, with autoreverse, back to 1 over shakeDuration*2 seconds.
		var anim = sender.scaleFromTo(shakeDuration * 2, Vector3.one, Vector3.one * 0.75f, Easing.Sinusoidal.easeInOut);
		anim.autoreverse = true;
        yield return anim.chain();
    }
	

    private void doSurvivalMode(ITouchable sender)
    {
        AudioSource.PlayClipAtPoint(PlayButtonSound, new Vector3());
        StartCoroutine(launchGameCoroutine());
    }

    private IEnumerator launchGameCoroutine()
    {
        yield return new WaitForSeconds(0.25f);
        gameObject.transform.parent.GetComponent<UIBundleGroup>().SwitchTo("LevelSelect");
    }

    private void Update()
    {
    }
    
    private IEnumerator PlayButtonEffectsCoroutine()
    {
        // Checks once per frame until the play button has finished sliding in.
        while (!_playButtonReadyToAnimate)
        {
            yield return null;
        }

        while (true)
        {
            // Every 0.5 to 1.5 s, each of the three effects gets a 50% chance to start if it is
            // not already running.
            yield return new WaitForSeconds(Random.Range(0.5f, 1.5f));
            
            // Nothing starts while the toolkit is disabled, but the loop keeps running.
            if (!GetComponent<UIToolkit>().enabled)
            {
                continue;
            }
            
            if ((_playButtonGlowAnimation == null || !_playButtonGlowAnimation.running) && Random.Range(0f, 1f) < 0.5f)
            {
                _playButtonGlowAnimation = _playButtonGlow.colorFromTo(0.5f, new Color(1, 1, 1, 1f), new Color(1, 1, 1, 0f), Easing.Sinusoidal.easeInOut);
                _playButtonGlowAnimation.autoreverse = true;
            }

            if ((_playButtonRotationAnimation == null || !_playButtonRotationAnimation.running) && Random.Range(0f, 1f) < 0.5f)
            {
                StartCoroutine(PlayButtonShakingEffectCoroutine());
            }

            if ((_playButtonScaleAnimation == null || !_playButtonScaleAnimation.running) && Random.Range(0f, 1f) < 0.5f)
            {
                // The button scales to 1.25 and the glow to 1.3, both over 0.15 s and back, so the
                // glow sticks out a little past the button.
                _playButtonScaleAnimation = _playButtonGlow.parent.scaleFromTo(0.15f, Vector3.one, Vector3.one * 1.25f, Easing.Linear.easeIn);
                _playButtonScaleAnimation.autoreverse = true;

                var glowScaleAnimation = _playButtonGlow.scaleFromTo(0.15f, Vector3.one, Vector3.one * 1.3f, Easing.Linear.easeIn);
                glowScaleAnimation.autoreverse = true;
            }
        }
    }

    private IEnumerator PlayButtonShakingEffectCoroutine()
    {
        // Tilts the button and its glow 15° and back over 0.05 s, then waits for that before
        // tilting -15° and back.
        _playButtonRotationAnimation = _playButtonGlow.parent.eulerAnglesFromTo(0.05f, Vector3.zero, 15 * Vector3.forward, Easing.Linear.easeIn);
        _playButtonRotationAnimation.autoreverse = true;
        var anim = _playButtonGlow.eulerAnglesFromTo(0.05f, Vector3.zero, 15 * Vector3.forward, Easing.Linear.easeIn);
        anim.autoreverse = true;
        
        yield return _playButtonRotationAnimation.chain();
        
        _playButtonRotationAnimation = _playButtonGlow.parent.eulerAnglesFromTo(0.05f, Vector3.zero, -15 * Vector3.forward, Easing.Linear.easeIn);
        _playButtonRotationAnimation.autoreverse = true;
        anim = _playButtonGlow.eulerAnglesFromTo(0.05f, Vector3.zero, -15 * Vector3.forward, Easing.Linear.easeIn);
        anim.autoreverse = true;
    }
}
