/*
 * A button used as a drag handle for a sliding panel. Its height is Screen.height minus its y
 * position, kept between minHeight and maxHeight, and onHandleMoved reports it as a 0 to 1
 * fraction of that range. Touch began records where the finger grabbed the handle and touch moved
 * follows the finger. Touch ended picks max or min from the release speed or position and slides
 * there with animateMove; a new touch stops a running slide through abortMove.
 */
using System.Collections;
using UnityEngine;
using Easing;

public class UIPanelHandle : UIButton
{
	public int minHeight;
	public int maxHeight;
	public float slideAnimSpeed;
	
	/// <summary>
	/// Finger-to-handle offset fixed at touch start, so the handle keeps its grab point instead of
	/// jumping to the finger.
	/// </summary>
	private float touchOffset;
	private bool abortMove = false;
	
	private float lastHeight;
	
	/// <summary>
	/// Height change of the last drag step and the time it happened; onTouchEnded divides them to
	/// estimate the release speed.
	/// </summary>
	private float velocityDelta;
	private float velocityDeltaTime;

	private float startingHeight;
	
	public UIPanelHandle(UIToolkit manager, Rect frame, int depth, UIUVRect uvFrame, UIUVRect highlightedUVframe) : base(manager, frame, depth, uvFrame, highlightedUVframe)
	{
	}
	
	public delegate void HandleMovedDelegate(UIPanelHandle sender, float height);
	public event HandleMovedDelegate onHandleMoved;
	
	public static new UIPanelHandle create(string filename, string highlightedFilename, int xPos, int yPos)
	{
		return create(UI.firstToolkit, filename, highlightedFilename, xPos, yPos);
	}
	
	
	public static new UIPanelHandle create(UIToolkit manager, string filename, string highlightedFilename, int xPos, int yPos)
	{
		return create(manager, filename, highlightedFilename, xPos, yPos, 1);
	}
	
	public static new UIPanelHandle create(UIToolkit manager, string filename, string highlightedFilename, int xPos, int yPos, int depth)
	{
		UITextureInfo textureInfo = manager.textureInfoForFilename(filename);
		
		Rect frame = new Rect(xPos, yPos, textureInfo.frame.width, textureInfo.frame.height);
		
		UITextureInfo highlightedTextureInfo = manager.textureInfoForFilename(highlightedFilename);
		
		return new UIPanelHandle(manager, frame, depth, textureInfo.uvRect, highlightedTextureInfo.uvRect);
	}
	
	/// <summary>
	/// Progress grows by slideAnimSpeed per second under a quartic ease-out, so a speed of 2
	/// finishes in half a second; it stops early when abortMove is set, and clears the flag when
	/// done.
	/// </summary>
	private IEnumerator animateMove(UIPanelHandle obj, float start_height, float target_height)
	{
		abortMove = false;
		
		float anim_progress = 0;
		while (!abortMove && anim_progress < 1)
		{
			anim_progress += slideAnimSpeed * Time.deltaTime;
			anim_progress = Mathf.Clamp01(anim_progress);
			float curved_progress = Quartic.easeOut(anim_progress);
			
			float height = Mathf.Lerp (start_height, target_height, curved_progress);
			
			position = new Vector2(Screen.width / 2, Screen.height - height);
			
			if (onHandleMoved != null)
			{
				onHandleMoved(this, Mathf.InverseLerp(minHeight, maxHeight, height));
			}
			yield return null;
		}
		
		abortMove = false;
	}
	
	// move the panel while the handle is touched and dragged
	public override void onTouchBegan(UIFakeTouch touch, Vector2 touchPos)
	{
		// abort any handle animation
		abortMove = true;
		
		// calc the offset between the touch pos and the center of the button
		touchOffset = Screen.height - touch.position.y - position.y;
		
		// calc which height the handle should be set to
		float direct_height = Screen.height - touch.position.y - touchOffset;
		// At touch start this equals the current height, because direct_height works out to
		// position.y; with Screen.height 480 and position.y 400 it gives 80.
		float target_height = Mathf.Clamp(Screen.height - direct_height, minHeight, maxHeight);
		
		startingHeight = target_height;
		
		lastHeight = target_height;
		
		velocityDelta = 0;
		
		velocityDeltaTime = 1;
		
		base.onTouchBegan(touch, touchPos);
	}
	
	public override void onTouchMoved(UIFakeTouch touch, Vector2 touchPos)
	{
		// calc which height the handle should be set to
		float direct_height = Screen.height - touch.position.y - touchOffset;
		float target_height = Mathf.Clamp(Screen.height - direct_height, minHeight, maxHeight);
		
		velocityDelta = target_height - lastHeight;
		// The release speed is this step's change over the time since it, so pausing before
		// lifting the finger lowers it.
		velocityDeltaTime = Time.time;
		
		lastHeight = target_height;
		
		position = new Vector2(Screen.width / 2, Screen.height - target_height);
		if (onHandleMoved != null)
		{
			onHandleMoved(this, Mathf.InverseLerp(minHeight, maxHeight, target_height));
		}
	}
	
	// if the user takes his finger off the screen, do a nice tweened slide to either the full max or min height
	public override void onTouchEnded(UIFakeTouch touch, Vector2 touchPos, bool touchWasInsideTouchFrame)
	{
		// calc which height the handle should be set to
		float direct_height = Screen.height - touch.position.y - touchOffset;
		float target_height = Mathf.Clamp(Screen.height - direct_height, minHeight, maxHeight);
		
		// Speed in height units per second; if the finger never moved after touch began,
		// velocityDelta is 0 and so is the speed.
		float velocity = velocityDelta / (Time.time - velocityDeltaTime);
		int targetIndex = 0;
		// A flick faster than 10 per second goes to max when rising and to min when falling.
		if (Mathf.Abs(velocity) > 10)
		{
			targetIndex = velocity > 0 ? 1 : -1;
		}
		else
		{
			// A slow release below two thirds of the range goes to max, otherwise to min, reversed
			// if the handle moved more than 10 from its start; with range 100 to 400, start 100
			// and release 250, max becomes min.
			if (target_height < minHeight + (maxHeight - minHeight) * (2f / 3))
			{
				targetIndex = 1;
			}
			else
			{
				targetIndex = -1;
			}
			
			if (Mathf.Abs(target_height - startingHeight) > 10)
			{
				targetIndex = -targetIndex;
			}
		}
		
		if (targetIndex == 1)
		{
			UI.instance.StartCoroutine(animateMove(this, target_height, maxHeight));
		}
		else if (targetIndex == -1)
		{
			UI.instance.StartCoroutine(animateMove(this, target_height, minHeight));
		}
		
		base.onTouchEnded(touch, touchPos, touchWasInsideTouchFrame);
	}
}
