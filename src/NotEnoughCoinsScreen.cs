/*
 * Shows two modal panels. Show is a coroutine that builds the coin-shortfall dialog once through
 * init, writes the coin count into its message, and yields each frame until either button clears
 * runDialog, then hides both toolkits. ShowMessageScreen builds a separate panel on the message
 * toolkits, with dots trailing the text that AnimateDots cycles. HideMessageScreen, wired to that
 * panel's close button, stops the animation and destroys what ShowMessageScreen created.
 */
using System.Collections;
using UnityEngine;
 
public class NotEnoughCoinsScreen : MonoBehaviour
{
    public UIToolkit toolkit;
    public UIToolkit DimboToolkit;
    public UIToolkit MessageToolkit;
    public UIToolkit DimboMessageToolkit;
    
    /// <summary>
    /// Cleared by init, so the sprites and fonts are built on the first Show only and reused by
    /// later calls.
    /// </summary>
    private bool needsInit = true;
    /// <summary>
    /// Polled by the loop in Show; both dialog buttons set it false to end that loop.
    /// </summary>
    private bool runDialog = false;
    private UISprite dialogBackground;
    private UIText text_wave_title;
    private UIText text_coin_balance;
    private UISprite _overlay;
    public UIToolkit uitoolkitToDisable;
    private UIText _coinMessage, _message;
    private JiggleButton _backButton;

    private UISprite _overlayLoading;
    private UISprite _loadingBg;
    private UIText _dots;


    public AudioClip BackButtonSound, ButtonSound;


    private void init()
    {
        _overlay = toolkit.addSprite( "background.png", 0, 0 );
        _overlay.pixelsFromTopLeft( -8, -8 );
        // The scale follows the screen size: an 800x480 screen gives (102, 62).
        _overlay.scale = new Vector2( Screen.width / 8f + 2, Screen.height / 8f + 2 );

        UISprite overlaySprite = toolkit.addSprite( "cannons_bg.png", 0 ,0 );
        overlaySprite.pixelsFromCenter( 0, 0 );
        overlaySprite.centerize();
        overlaySprite.scale = new Vector2( 1.2f, 0.8f  );

        UIFont whiteFont = new UIFont( DimboToolkit, "dimbo_white", "dimbo_white.png" );
        UIFont redFont = new UIFont( DimboToolkit, "dimbo_red", "dimbo_red.png" );
        UIFont orangeFont = new UIFont( DimboToolkit, "dimbo_orange", "dimbo_orange.png" );

        //close
        JiggleButton backB = JiggleButton.create( toolkit, "close_upgrade.png", 0, 0 );
        backB.pixelsFromCenter( -80, -112 );
        // Clearing runDialog lets the waiting Show coroutine leave its loop on its next frame and
        // hide the dialog.
        backB.onActivate += delegate( JiggleButton sender ) {
                UIToolkit.ReleaseTouches();
                runDialog = false;
        };
        backB.activationSound = BackButtonSound;

        //ok btn
        JiggleButton okButton = JiggleButton.create( toolkit, "but_price.png", 0, 0);

        okButton.pixelsFromCenter( 44, 0 );

        okButton.activationSound = ButtonSound;
        
        // Does the same as the close button; no coins change here.
        okButton.onActivate += delegate( JiggleButton b ) {
            runDialog = false;
            UIToolkit.ReleaseTouches();
        };
        
        UIText okText = redFont.addTextInstance( "OK", 0, 0 );
        okText.kerningScale = 0.7f;
        okText.textScale = 0.5f;
        okText.alignMode = UIText.AlignMode.Left;
        okText.updateText();
        okText.parent = okButton;
        okText.pixelsFromCenter( 3, 0, UIyAnchor.Bottom, UIxAnchor.Right );
        
        UIText notEnoughTitle = orangeFont.addTextInstance( Localization.Get( "NOT_ENOUGH_COINS" ), 0, 0 );
        notEnoughTitle.kerningScale = 0.7f;
        notEnoughTitle.textScale = 0.8f;
        notEnoughTitle.alignMode = UIText.AlignMode.Center;
        notEnoughTitle.updateText();
        notEnoughTitle.pixelsFromCenter( -35, -3 );
        
        _coinMessage = whiteFont.addTextInstance( string.Empty, 0, 0 );
        _coinMessage.textScale = 0.7f;
        _coinMessage.lineWrapWidth = 180;
        _coinMessage.wrapMode = UIText.LineWrapMode.Tokenized;
        _coinMessage.alignMode = UIText.AlignMode.Left;
        _coinMessage.updateText();
        _coinMessage.pixelsFromCenter(0, 0);

        needsInit = false;
        DimboToolkit.gameObject.SetActive(true);
    }
    
    
    public IEnumerator Show(int coinsRequired)
    {
        // Touches are blocked before the first-time build and stay blocked until a button calls
        // ReleaseTouches.
        UIToolkit.BlockTouches( toolkit );
        if( needsInit )
        {
            init();
        }
        toolkit.gameObject.SetActive( true );
        DimboToolkit.gameObject.SetActive( true );
        // Callers pass the shortfall, not the price: a price of 150 with a balance of 100 arrives
        // as 50.
        int missingCoins = coinsRequired;

        // Emptying and redrawing first resets the text from an earlier Show before the new message
        // is drawn.
        _coinMessage.text = string.Empty;
        _coinMessage.updateText();
        _coinMessage.text = Localization.Get( "NOT_ENOUGH_COINS_TEXT" ).Replace( "{missingCoins}", "" + missingCoins );
        // Text between '[' and ']' in the localized string is drawn in yellow, such as the coin
        // count.
        _coinMessage.ColorizeSection( Color.yellow, '[', ']' );
        _coinMessage.updateText();

        runDialog = true;
        //wait for buttons to bring us out of the loop.
        while( runDialog )
        {
            // Yields one frame per pass, so Show only works when started with StartCoroutine.
            yield return null;
        }
        toolkit.gameObject.SetActive( false );
        DimboToolkit.gameObject.SetActive( false );
        UnityEngine.Debug.Log( "Closing not enough coins screen" );
    }

    public void ShowMessageScreen( string message )
    {
        // Blocks touches while the panel is built; the block is released again at the end of this
        // method.
        UIToolkit.BlockTouches(new UIToolkit[] {MessageToolkit, DimboMessageToolkit});
        UIFont orangeFont = new UIFont( DimboMessageToolkit, "dimbo_orange", "dimbo_orange.png" );

        _overlayLoading = MessageToolkit.addSprite( "background.png", 0, 0 );
        _overlayLoading.pixelsFromTopLeft( -8, -8 );
        _overlayLoading.scale = new Vector2( Screen.width / 8f + 2, Screen.height / 8f + 2 );

        _loadingBg = MessageToolkit.addSprite( "getmorecoins_bg.png", 0 ,0 );
        _loadingBg.positionCenter();
        _loadingBg.scale = 0.6f * Vector2.one;

        int bgWidth = (int)_loadingBg.width;

        _message = orangeFont.addTextInstance( string.Empty, 0, 0 );
        _message.parent = _loadingBg;
        _message.alignMode = UIText.AlignMode.Center;
        _message.wrapMode = UIText.LineWrapMode.Tokenized;
        // Wraps at 90% of the scaled background width, so the text stays inside the panel.
        _message.lineWrapWidth = bgWidth * 0.9f;
        _message.kerningScale = 0.8f;
        _message.lineSpacing = 1.1f;
        _message.textScale = 1f;
        _message.updateText();
        _message.pixelsFromCenter( 0, 0, UIyAnchor.Bottom, UIxAnchor.Right );

        _dots = orangeFont.addTextInstance( ".", 0, 0 );
        _dots.parent = _message;
        _dots.alignMode = UIText.AlignMode.Left;
        _dots.kerningScale = 0.8f;
        _dots.textScale = 1f;
        _dots.updateText();

        // The dots coroutine starts while _dots is visible and keeps running until
        // HideMessageScreen stops it.
        StartCoroutine( "AnimateDots" );

        _message.text = message;
        _message.updateText();

        _message.pixelsFromCenter( 56, 84, UIyAnchor.Bottom, UIxAnchor.Right );
        // Parenting the dots to the last glyph sprite places them after the final character; this
        // needs a message that yields at least one glyph sprite, since an empty list gives index
        // -1.
        _dots.parent = _message.textSprites[_message.textSprites.Count - 1];
        _dots.pixelsFromBottomRight( 0, -4, UIyAnchor.Bottom, UIxAnchor.Left );

        // The button is kept in _backButton so HideMessageScreen can destroy it.
        JiggleButton closeButton = _backButton = JiggleButton.create(MessageToolkit, "but_close.png");
        closeButton.parent = _loadingBg;
        closeButton.pixelsFromTopLeft(-10, -10);
        closeButton.onActivate += (but) => {
            HideMessageScreen();
        };
        UIToolkit.ReleaseTouches();

    }

    /// <summary>
    /// Expects ShowMessageScreen to have run first, since every field it destroys is set there.
    /// </summary>
    public void HideMessageScreen()
    {
        // AnimateDots is stopped before the dots are destroyed; sprites are hidden before they are
        // destroyed.
        StopCoroutine( "AnimateDots" );
        _overlayLoading.visible = false;
        _overlayLoading.destroy();
        _loadingBg.visible = false;
        _dots.visible = false;
        _message.visible = false;
        _loadingBg.destroy();
        _dots.destroy();
        _message.destroy();
        _backButton.destroy();
        UIToolkit.ReleaseTouches();
    }
    
    IEnumerator AnimateDots()
    {
        int nDots = 0, newDots = 0;
        // The loop ends once _dots is hidden; Hide also stops the coroutine by name before
        // destroying it.
        while( _dots.visible )
        {
            yield return new WaitForEndOfFrame();
            // Cycles through 1 to 3 dots, one step per second: at Time.time 7.4, 7 % 3 is 1, so 2
            // dots.
            newDots = ((int)Time.time % 3) + 1;

            // The text is rebuilt only when the count changes, not on every frame.
            if( newDots != nDots )
            {
                nDots = newDots;
                _dots.text = string.Empty;
                for( int i = 0; i < nDots; ++i ) _dots.text += '.';
                _dots.updateText();
            }
        }
        // Leaves a single dot once the loop ends.
        _dots.text = ".";
        _dots.updateText();
    }
}
