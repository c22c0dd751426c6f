/*
 * A touchable sprite that shrinks to 90% when pressed and grows back to full size when released
 * inside its frame, then plays an optional sound and raises onActivate. Press and release run as
 * coroutines on the manager. If the touch ends before the shrink finishes, the alreadyReleased
 * flag keeps the release until the press coroutine can run it. A static flag shared by every
 * JiggleButton stops a second button from starting a press while one is already pressed. A release
 * outside the frame cancels the press and restores the scale without activating.
 */
using UnityEngine;
using System.Collections;

public class JiggleButton : UITouchableSprite
{
    public AudioClip activationSound;
    
    public event System.Action<JiggleButton> onActivate = null;
    
    public JiggleButton( UIToolkit manager, Rect frame, int depth, UIUVRect uvFrame ) : base( frame, depth, uvFrame )
    {
        manager.addTouchableSprite( this );
        this.autoRefreshPositionOnScaling = false;
    }


    /// <summary>
    /// Uses UI.firstToolkit as the manager and passes on to the overload that sets depth 1.
    /// </summary>
    public static JiggleButton create( string filename, int xPos = 0, int yPos = 0 )
    {
        return create( UI.firstToolkit, filename, xPos, yPos );
    }
    
    
    public static JiggleButton create( UIToolkit manager, string filename )
    {
        return create( manager, filename, 0, 0, 1 );
    }
    
    
    public static JiggleButton create( UIToolkit manager, string filename, int xPos, int yPos )
    {
        return create( manager, filename, xPos, yPos, 1 );
    }
    
    
    /// <summary>
    /// The button takes its size from the texture's frame and is centred after it is built.
    /// </summary>
    public static JiggleButton create( UIToolkit manager, string filename, int xPos, int yPos, int depth )
    {
        UITextureInfo info = manager.textureInfoForFilename( filename );
        Rect rect = new Rect( xPos, yPos, info.frame.width, info.frame.height );
        JiggleButton jiggleButton = new JiggleButton( manager, rect, depth, info.uvRect );
        
        jiggleButton.centerize();
        return jiggleButton;
    }
    
    
    /// <summary>
    /// Static, so it is shared by all buttons; it is set when a press starts and cleared when a
    /// release starts or a touch ends outside.
    /// </summary>
    private static bool globalPressed = false;
    private bool beingHeld = false;
    /// <summary>
    /// Set when the touch ends inside the frame before the shrink animation has finished.
    /// </summary>
    private bool alreadyReleased = false;
    /// <summary>
    /// Stays true from the start of the press until the onActivate handlers have run, so new
    /// touches on this button are ignored until then.
    /// </summary>
    private bool clickInProgress = false;


    public override void onTouchBegan( UIFakeTouch touch, Vector2 touchPos )
    {
        manager.StartCoroutine( touchBeganCo() );
     }
     
     
    private IEnumerator touchBeganCo()
    {
        // A touch that arrives while this button is mid-click, or while any other button is
        // pressed, is dropped.
        if ( clickInProgress || globalPressed )
            yield break;
        
        clickInProgress = true;
        alreadyReleased = false;
        globalPressed = true;
        
        UIAnimation anim = this.scaleTo( 0.1f, Vector3.one * 0.9f, Easing.Linear.easeIn );
        
        yield return anim.chain();
        
        beingHeld = true;
        
        // The finger lifted during the shrink, so the release runs as soon as the shrink ends.
        if ( alreadyReleased )
        {
            yield return manager.StartCoroutine( doButtonRelease() );
        }
    }
    
    private IEnumerator doButtonRelease()
    {
        beingHeld = false;
        alreadyReleased = false;
        // globalPressed is cleared before the grow-back animation, so other buttons can be pressed
        // while this one finishes.
        globalPressed = false;
        
        UIAnimation anim = this.scaleTo( 0.1f, Vector3.one, Easing.Linear.easeIn );
        
        yield return anim.chain();
        yield return new WaitForSeconds( 0.001f );
        
        if ( activationSound != null )
        {
            UI.instance.playSound( activationSound );
        }
        
        if ( onActivate != null )
            onActivate( this );
        
        // Cleared only after the sound and handlers, so a touch during the grow-back animation
        // does not start a second click.
        clickInProgress = false;
    }


    public override void onTouchEnded( UIFakeTouch touch, Vector2 touchPos, bool touchWasInsideTouchFrame )
    {
        // The touch ended outside the frame, so the press is cancelled: the scale goes back to
        // full and no sound or event follows.
        if ( touchWasInsideTouchFrame == false )
        {
            beingHeld = false;
            clickInProgress = false;
            globalPressed = false;

            this.scaleTo( 0.1f, Vector3.one, Easing.Linear.easeIn );
        }
        else if ( beingHeld == true )
        {
            manager.StartCoroutine( doButtonRelease() );
        }
        else
        {
            // The shrink is still running; touchBeganCo sees this flag and runs the release when
            // the shrink ends.
            alreadyReleased = true;
        }
    }
    
    /// <summary>
    /// Removes every subscriber from onActivate at once.
    /// </summary>
    public void onActivateClear()
    {
        onActivate = null;
    }
}
