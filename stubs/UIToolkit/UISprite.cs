// Part of the plain stand-in for the UI toolkit library the game uses (written from the game's
// calls only): sprites and the touchable kinds (touchable sprite, button, touchable area).
using System;
using UnityEngine;

/// <summary>An atlas image. Every atlas frame is a blank placeholder of one size (UIToolkit.FrameSize).</summary>
public class UISprite : UIObject
{
	internal UIUVRect _uvFrame;
	internal Rect _clipRect;
	internal bool _clipped;
	internal bool _clipFlag;

	internal UISprite(Rect frame, int depth, UIUVRect uvFrame)
	{
		_position = new Vector2(frame.x, frame.y);
		_width = frame.width;
		_height = frame.height;
		_depth = depth;
		_uvFrame = uvFrame;
	}

	/// <summary>The toolkit that holds the sprite.</summary>
	public UIToolkit manager
	{
		get { return _manager; }
	}

	public UIUVRect uvFrame
	{
		get { return _uvFrame; }
		set { _uvFrame = value; }
	}

	/// <summary>When true (the default) an anchored sprite goes back on its anchor after a scale change.</summary>
	public bool autoRefreshPositionOnScaling
	{
		get { return _autoRefreshPositionOnScaling; }
		set { _autoRefreshPositionOnScaling = value; }
	}

	public bool hidden
	{
		get { return !visible; }
		set { visible = !value; }
	}

	/// <summary>Corners in world units (y up): top-left, bottom-left, bottom-right, top-right.</summary>
	public Vector3[] meshVerts
	{
		get
		{
			float x0, y0, x1, y1;
			globalFrame(out x0, out y0, out x1, out y1);
			return new Vector3[]
			{
				new Vector3(x0, -y0, 0f),
				new Vector3(x0, -y1, 0f),
				new Vector3(x1, -y1, 0f),
				new Vector3(x1, -y0, 0f),
			};
		}
	}

	/// <summary>Makes the position refer to the sprite's centre.</summary>
	public void centerize()
	{
		_anchorInfo.OriginUIxAnchor = UIxAnchor.Center;
		_anchorInfo.OriginUIyAnchor = UIyAnchor.Center;
		refreshPosition();
	}

	public void setSpriteImage(string filename)
	{
		_uvFrame = _manager != null ? _manager.uvRectForFilename(filename) : new UIUVRect(filename);
	}

	public void EnableClipping(Rect clipRect)
	{
		_clipRect = clipRect;
		_clipped = true;
	}

	public void clipToRect(Rect clipRect, bool flag = false)
	{
		_clipRect = clipRect;
		_clipped = true;
		_clipFlag = flag;
	}
}

/// <summary>Implemented by everything that takes touches.</summary>
public interface ITouchable
{
}

/// <summary>
/// A touch as handed to touchables: position is the engine's touch (or mouse) position, in
/// pixels with y up from the bottom of the screen.
/// </summary>
public class UIFakeTouch
{
	public Vector2 position;

	internal int fingerId;
	internal Vector2 deltaPosition;
}

/// <summary>
/// A sprite that the toolkit sends touches to. touchPos, in the handlers, is the touch point in
/// the toolkit's coordinates (pixels, y down from the top).
/// </summary>
public class UITouchableSprite : UISprite, ITouchable
{
	public bool disabled;
	public UIEdgeOffsets normalTouchOffsets;
	public UIEdgeOffsets highlightedTouchOffsets;

	internal bool _highlighted;

	public UITouchableSprite(Rect frame, int depth, UIUVRect uvFrame) : base(frame, depth, uvFrame)
	{
	}

	/// <summary>The area that takes touches, on the screen (y down): the sprite plus its touch offsets.</summary>
	public Rect touchFrame
	{
		get
		{
			float x0, y0, x1, y1;
			globalFrame(out x0, out y0, out x1, out y1);
			if (x1 <= x0 || y1 <= y0)
				return new Rect(x0, y0, 0f, 0f);
			UIEdgeOffsets o = _highlighted ? highlightedTouchOffsets : normalTouchOffsets;
			return new Rect(x0 - o.left, y0 - o.top, (x1 - x0) + o.left + o.right, (y1 - y0) + o.top + o.bottom);
		}
	}

	internal bool hitTest(Vector2 point)
	{
		Rect r = touchFrame;
		if (r.width <= 0f || r.height <= 0f)
			return false;
		if (point.x < r.x || point.x > r.x + r.width || point.y < r.y || point.y > r.y + r.height)
			return false;
		// A layout container that clips to its bounds hides the parts of its children outside it.
		for (UIObject o = _parent; o != null; o = o._parent)
		{
			UIAbstractContainer container = o as UIAbstractContainer;
			if (container != null && container._clipToBounds && !container.frameContains(point))
				return false;
		}
		return true;
	}

	public virtual void onTouchBegan(UIFakeTouch touch, Vector2 touchPos)
	{
	}

	public virtual void onTouchMoved(UIFakeTouch touch, Vector2 touchPos)
	{
	}

	public virtual void onTouchEnded(UIFakeTouch touch, Vector2 touchPos, bool touchWasInsideTouchFrame)
	{
	}
}

/// <summary>
/// A button: highlighted while pressed; raises onTouchDown (after playing touchDownSound) when
/// pressed and onTouchUpInside when released inside its touch frame.
/// </summary>
public class UIButton : UITouchableSprite
{
	public event Action<UIButton> onTouchDown;
	public event Action<UIButton> onTouchUpInside;

	public AudioClip touchDownSound;

	internal UIUVRect _highlightedUVframe;

	public UIButton(UIToolkit manager, Rect frame, int depth, UIUVRect uvFrame, UIUVRect highlightedUVframe) : base(frame, depth, uvFrame)
	{
		_highlightedUVframe = highlightedUVframe;
		manager.addTouchableSprite(this);
	}

	public static UIButton create(UIToolkit manager, string filename, string highlightedFilename, int xPos = 0, int yPos = 0, int depth = 1)
	{
		UITextureInfo info = manager.textureInfoForFilename(filename);
		Rect frame = new Rect(xPos, yPos, info.frame.width, info.frame.height);
		return new UIButton(manager, frame, depth, info.uvRect, manager.uvRectForFilename(highlightedFilename));
	}

	public override void onTouchBegan(UIFakeTouch touch, Vector2 touchPos)
	{
		_highlighted = true;
		if (touchDownSound != null && UI.instance != null)
			UI.instance.playSound(touchDownSound);
		if (onTouchDown != null)
			onTouchDown(this);
	}

	public override void onTouchMoved(UIFakeTouch touch, Vector2 touchPos)
	{
		_highlighted = hitTest(touchPos);
	}

	public override void onTouchEnded(UIFakeTouch touch, Vector2 touchPos, bool touchWasInsideTouchFrame)
	{
		_highlighted = false;
		if (touchWasInsideTouchFrame && onTouchUpInside != null)
			onTouchUpInside(this);
	}
}

/// <summary>
/// An invisible touchable rectangle (frame in toolkit pixels, y down). It lies above the
/// toolkits' sprites (depth 0), so it catches every touch over it while enabled.
/// </summary>
public class UITouchableArea : UITouchableSprite
{
	public event Action<UITouchableArea> onTouchUpInside;

	public UITouchableArea(UIToolkit manager, Rect frame) : base(frame, 0, default(UIUVRect))
	{
		manager.addTouchableSprite(this);
	}

	public override void onTouchEnded(UIFakeTouch touch, Vector2 touchPos, bool touchWasInsideTouchFrame)
	{
		if (touchWasInsideTouchFrame && onTouchUpInside != null)
			onTouchUpInside(this);
	}
}
