/*
 * A loading screen that shows a localized loading label with dots cycling from one to three.
 * Unless the previous scene was MainMenu, it also shows a tip. The tip shown advances by one each
 * time and is saved in PlayerPrefs, wrapping back to the first tip when the next key does not
 * exist. IsReady turns true on the first Update. When GameLoader calls OnFinishedLoading, the
 * loading text is hidden and a pulsing tap-to-continue label appears, and a touch anywhere on the
 * screen calls GoToGame.
 */
using System.Collections;
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
    public UIToolkit toolkit;
    public UIToolkit DimboToolkit;

    public AudioClip DoneLoadingSound;

    private int _currentTipIndex;
    private bool _loadingStraight;

    // UI elements
    private UIText _loadingText;
    private UIText _loadingDots;
    private UIText _tapToContinue;

    private int _numDots = 3;

    public bool IsReady { get; private set; }

    private void Awake()
    {
        IsReady = false;
    }
    
    // Use this for initialization
    private void Start()
    {
       

        // The index is 0-based, but tip keys start at 1. If the last tip shown was 2, the index
        // becomes 3 and TIP_4 is checked. On a first run, -1+1 gives 0 and TIP_1 is checked.
        _currentTipIndex = PlayerPrefs.GetInt("lastTipPresented", -1) + 1;

        // If the next tip key is missing, the cycle goes back to TIP_1.
        if (!Localization.HasEntry("TIP_" + (_currentTipIndex + 1)))
        {
            _currentTipIndex = 0;
        }

        // The index is saved at once, so the next loading screen moves on to the following tip.
        PlayerPrefs.SetInt("lastTipPresented", _currentTipIndex);

        var editableFont = new UIFont(DimboToolkit, "dimbo_orange", "dimbo_orange.png");

        _loadingText = editableFont.addTextInstance(Localization.Get("LOADING"), 0, 0);
        _loadingText.kerningScale = 0.8f;
        _loadingText.textScale = 0.85f;
        _loadingText.updateText();
        _loadingText.pixelsFromBottom(90);

        _loadingDots = editableFont.addTextInstance("...", 0, 0);
        _loadingDots.kerningScale = 0.8f;
        _loadingDots.textScale = 0.85f;
        _loadingDots.updateText();
        _loadingDots.parent = _loadingText;
        _loadingDots.pixelsFromRight(0, -1, UIyAnchor.Center, UIxAnchor.Left);

        // When coming from MainMenu there is no tip, and DimboToolkit is not activated here.
        if (GameLoader.GetLastSceneLoadedByName() == "MainMenu")
        {
            return;
        }

        UIText tipText = editableFont.addTextInstance(Localization.Get("TIP") + ": ", 0, 0);
        tipText.kerningScale = 0.8f;
        tipText.textScale = 0.5f;
        tipText.updateText();

        tipText.pixelsFromBottom(89, -160, UIyAnchor.Top, UIxAnchor.Left);
        var tipDescriptionText = editableFont.addTextInstance(Localization.Get("TIP_" + (_currentTipIndex + 1)), 0, 0);
        tipDescriptionText.kerningScale = 0.8f;
        tipDescriptionText.textScale = 0.5f;
        // The description wraps within 420 minus the width of the "TIP: " label, converted by the
        // pixel-density multiplier, so both fit side by side.
        tipDescriptionText.lineWrapWidth = 420 - tipText.width / UIRelative.pixelDensityMultiplier();
        tipDescriptionText.wrapMode = UIText.LineWrapMode.PADDLOCK_CHARACTER;
        tipDescriptionText.updateText();
        tipDescriptionText.parent = tipText;
        tipDescriptionText.pixelsFromTopRight(0, -5, UIyAnchor.Top, UIxAnchor.Left);

        DimboToolkit.gameObject.SetActive(true);
    }

    // Update is called once per frame
    private void Update()
    {
        // Set on the first frame that Update runs.
        IsReady = true;
        // The dots are hidden once loading has finished, which stops the animation.
        if (!_loadingDots.visible)
        {
            return;
        }

        // Time.time modulo 3 is between 0 and 3, so the result cycles 1, 2, 3 once a second. For
        // example, at 7.4 s, 7.4 % 3 = 1.4, which gives 2 dots.
        int dots = (int)(Time.time% 3) + 1;

        // _numDots starts at 3, so the text is rebuilt only when the count changes.
        if (dots != _numDots)
        {
            _numDots = dots;

            _loadingDots.text = string.Empty;

            for (int i = 0; i < _numDots; ++i)
            {
                _loadingDots.text += ".";
            }

            _loadingDots.updateText();
        }
    }
    
    // Called by the GameLoader
    public void OnFinishedLoading(GameLoader gameLoader){
        _loadingText.visible = false;
        _loadingDots.visible = false;
        
        var editableFont = new UIFont( DimboToolkit, "dimbo_red", "dimbo_red.png" );
        _tapToContinue = editableFont.addTextInstance(Localization.Get("TIP_DONE_LOADING"), 0, 0);
        _tapToContinue.kerningScale = 0.8f;
        _tapToContinue.textScale = 0.75f;
        _tapToContinue.anchorInfo = new UIAnchorInfo{ OriginUIxAnchor = UIxAnchor.Center, OriginUIyAnchor = UIyAnchor.Center };
        _tapToContinue.updateText();
        _tapToContinue.pixelsFromBottom(90);
        
        //Add Screen touch to find out if the user has finished
        UITouchableArea touchableArea = new UITouchableArea( DimboToolkit, new Rect( -8, -8, Screen.width + 16, Screen.height + 16 ) );
        touchableArea.onTouchUpInside += delegate( UITouchableArea area )
        {
            gameLoader.GoToGame();
        };
        
        // Both animations loop forever on this component.
        StartTapToContinueRoutines();

        //Play the done loading sound
        
        AudioSource.PlayClipAtPoint(DoneLoadingSound, Camera.main.transform.position);
    }
    
    private void StartTapToContinueRoutines(){
        
         StartCoroutine(GlowRoutine());
         StartCoroutine( ScaleRoutine() );
    }
    
    /// <summary>
    /// Fades the label from fully transparent to opaque over 3 seconds and back, starting a new
    /// animation each time the chained one ends.
    /// </summary>
    private IEnumerator GlowRoutine(){
        while(true){
            var glowAnimation = _tapToContinue.alphaFromTo(3, 0 /*totally transparent*/, 1 , Easing.Sinusoidal.easeOut );
            glowAnimation.autoreverse = true;
            yield return glowAnimation.chain();
        }
    }

    private IEnumerator ScaleRoutine()
    {
        while ( true )
        {
            // Pulses the label's scale between 0.9 and 1.1 over one second and back, alongside the
            // fade.
            var scaleAnimation = _tapToContinue.scaleFromTo( 1, Vector3.one * 0.9f , Vector3.one * 1.1f, Easing.Sinusoidal.easeInOut);
            scaleAnimation.autoreverse = true;
            yield return scaleAnimation.chain();
        }
    }
}
