// Part of the plain stand-in for the UI toolkit library the game uses (written from the game's
// calls only): the base object with its layout (positions, parents, anchors, sizes) and its
// animations, and the empty placeholder object UIDummy.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Coordinates are pixels, x to the right and y DOWN from the top-left corner of the parent (of
/// the screen for an object without parent), as the scripts use them (they write
/// Screen.height - y into positions). position is the object's origin point (its top-left corner,
/// or its centre once centerized) relative to the parent's origin point; a parent's scale scales
/// its children. An object placed by pixelsFrom*, x/yPercentage or positionCenter stays anchored:
/// a scale change (autoRefreshPositionOnScaling), updateText, centerize and refreshPosition put it
/// back on its anchor; setting position directly ends that.
/// </summary>
public class UIObject
{
	private static int _creationCount;

	internal readonly int _order;
	internal UIObject _parent;
	internal readonly List<UIObject> _children = new List<UIObject>();
	internal Vector2 _position;
	internal Vector3 _scale = new Vector3(1f, 1f, 1f);
	internal Vector3 _eulerAngles;
	internal Color _color = new Color(1f, 1f, 1f, 1f);
	internal bool _visible = true;
	internal float _width;
	internal float _height;
	internal UIAnchorInfo _anchorInfo;
	internal bool _anchored;
	internal bool _autoRefreshPositionOnScaling = true;
	internal bool _destroyed;
	internal UIToolkit _manager;
	internal int _depth = 1;

	public UIObject()
	{
		_order = ++_creationCount;
	}

	public object userData;

	public int depth
	{
		get { return _depth; }
		set { _depth = value; }
	}

	public Vector2 position
	{
		get { return _position; }
		set
		{
			_position = value;
			_anchored = false;
		}
	}

	/// <summary>The origin point on the screen (y down), including the toolkit's transform.</summary>
	public Vector2 globalPosition
	{
		get
		{
			Vector2 origin, scale;
			globalTransform(out origin, out scale);
			return origin;
		}
	}

	public Vector3 scale
	{
		get { return _scale; }
		set
		{
			_scale = value;
			if (_anchored && _autoRefreshPositionOnScaling)
				refreshPosition();
		}
	}

	public virtual Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public virtual bool visible
	{
		get { return _visible; }
		set { _visible = value; }
	}

	/// <summary>Size with the object's own scale applied.</summary>
	public float width
	{
		get { return _width * _scale.x; }
	}

	public float height
	{
		get { return _height * _scale.y; }
	}

	public UIObject parent
	{
		get { return _parent; }
		set
		{
			if (_parent == value)
				return;
			if (_parent != null)
				_parent._children.Remove(this);
			_parent = value;
			if (value != null)
				value._children.Add(this);
		}
	}

	public IEnumerable<UIObject> children
	{
		get { return _children.ToArray(); }
	}

	/// <summary>Calls the visitor on every descendant, parents before their children.</summary>
	public void VisitChildren(Action<UIObject> visitor)
	{
		foreach (UIObject child in _children.ToArray())
		{
			visitor(child);
			child.VisitChildren(visitor);
		}
	}

	public UIAnchorInfo anchorInfo
	{
		get { return _anchorInfo; }
		set
		{
			_anchorInfo = value;
			originChanged();
		}
	}

	public virtual void setSize(float width, float height)
	{
		_width = width;
		_height = height;
	}

	/// <summary>Puts an anchored object back on its anchor (for example after anchorInfo changed).</summary>
	public virtual void refreshPosition()
	{
		if (!_anchored)
			return;
		refreshX();
		refreshY();
	}

	/// <summary>Removes the object, and everything parented to it, from its parent and toolkit.</summary>
	public virtual void destroy()
	{
		if (_destroyed)
			return;
		_destroyed = true;
		foreach (UIObject child in _children.ToArray())
			child.destroy();
		parent = null;
		if (_manager != null)
			_manager.forget(this);
	}

	// ---------------------------------------------------------------- anchoring

	public void pixelsFromTop(int top, int xOffset = 0, UIyAnchor yAnchor = UIyAnchor.Top, UIxAnchor xAnchor = UIxAnchor.Center)
	{
		anchor(UIxAnchor.Center, UIyAnchor.Top, xAnchor, yAnchor, xOffset, top);
	}

	public void pixelsFromBottom(int bottom, int xOffset = 0, UIyAnchor yAnchor = UIyAnchor.Bottom, UIxAnchor xAnchor = UIxAnchor.Center)
	{
		anchor(UIxAnchor.Center, UIyAnchor.Bottom, xAnchor, yAnchor, xOffset, bottom);
	}

	public void pixelsFromLeft(int left)
	{
		pixelsFromLeft(0, left);
	}

	/// <summary>top is the offset down from the parent's vertical centre.</summary>
	public void pixelsFromLeft(int top, int left, UIyAnchor yAnchor = UIyAnchor.Center, UIxAnchor xAnchor = UIxAnchor.Left)
	{
		anchor(UIxAnchor.Left, UIyAnchor.Center, xAnchor, yAnchor, left, top);
	}

	public void pixelsFromRight(int right)
	{
		pixelsFromRight(0, right);
	}

	/// <summary>top is the offset down from the parent's vertical centre.</summary>
	public void pixelsFromRight(int top, int right, UIyAnchor yAnchor = UIyAnchor.Center, UIxAnchor xAnchor = UIxAnchor.Right)
	{
		anchor(UIxAnchor.Right, UIyAnchor.Center, xAnchor, yAnchor, right, top);
	}

	/// <summary>Offsets down and right from the parent's centre.</summary>
	public void pixelsFromCenter(int yOffset, int xOffset, UIyAnchor yAnchor = UIyAnchor.Center, UIxAnchor xAnchor = UIxAnchor.Center)
	{
		anchor(UIxAnchor.Center, UIyAnchor.Center, xAnchor, yAnchor, xOffset, yOffset);
	}

	public void pixelsFromTopLeft(int top, int left, UIyAnchor yAnchor = UIyAnchor.Top, UIxAnchor xAnchor = UIxAnchor.Left)
	{
		anchor(UIxAnchor.Left, UIyAnchor.Top, xAnchor, yAnchor, left, top);
	}

	public void pixelsFromTopRight(int top, int right, UIyAnchor yAnchor = UIyAnchor.Top, UIxAnchor xAnchor = UIxAnchor.Right)
	{
		anchor(UIxAnchor.Right, UIyAnchor.Top, xAnchor, yAnchor, right, top);
	}

	public void pixelsFromBottomLeft(int bottom, int left, UIyAnchor yAnchor = UIyAnchor.Bottom, UIxAnchor xAnchor = UIxAnchor.Left)
	{
		anchor(UIxAnchor.Left, UIyAnchor.Bottom, xAnchor, yAnchor, left, bottom);
	}

	public void pixelsFromBottomRight(int bottom, int right, UIyAnchor yAnchor = UIyAnchor.Bottom, UIxAnchor xAnchor = UIxAnchor.Right)
	{
		anchor(UIxAnchor.Right, UIyAnchor.Bottom, xAnchor, yAnchor, right, bottom);
	}

	/// <summary>Puts the object's centre on its parent's centre.</summary>
	public void positionCenter()
	{
		anchor(UIxAnchor.Center, UIyAnchor.Center, UIxAnchor.Center, UIyAnchor.Center, 0, 0);
	}

	/// <summary>Places the given point of the object at a fraction of the parent's width.</summary>
	public UIObject xPercentage(float percentage, UIxAnchor xAnchor = UIxAnchor.Center)
	{
		float left, top, w, h;
		parentFrame(out left, out top, out w, out h);
		_anchorInfo.ParentX = UIxAnchor.Left;
		_anchorInfo.OwnX = xAnchor;
		_anchorInfo.OffsetX = percentage * w;
		_anchored = true;
		refreshX();
		return this;
	}

	/// <summary>Places the given point of the object at a fraction of the parent's height.</summary>
	public UIObject yPercentage(float percentage, UIyAnchor yAnchor = UIyAnchor.Center)
	{
		float left, top, w, h;
		parentFrame(out left, out top, out w, out h);
		_anchorInfo.ParentY = UIyAnchor.Top;
		_anchorInfo.OwnY = yAnchor;
		_anchorInfo.OffsetY = percentage * h;
		_anchored = true;
		refreshY();
		return this;
	}

	private void anchor(UIxAnchor parentX, UIyAnchor parentY, UIxAnchor ownX, UIyAnchor ownY, int xOffset, int yOffset)
	{
		int density = UIRelative.pixelDensityMultiplier();
		_anchorInfo.ParentX = parentX;
		_anchorInfo.ParentY = parentY;
		_anchorInfo.OwnX = ownX;
		_anchorInfo.OwnY = ownY;
		_anchorInfo.OffsetX = xOffset * density;
		_anchorInfo.OffsetY = yOffset * density;
		_anchored = true;
		refreshX();
		refreshY();
	}

	internal static float fraction(UIxAnchor anchor)
	{
		return anchor == UIxAnchor.Left ? 0f : anchor == UIxAnchor.Center ? 0.5f : 1f;
	}

	internal static float fraction(UIyAnchor anchor)
	{
		return anchor == UIyAnchor.Top ? 0f : anchor == UIyAnchor.Center ? 0.5f : 1f;
	}

	/// <summary>Left edge of the unscaled frame, relative to the origin point.</summary>
	internal float frameLeft
	{
		get { return -fraction(_anchorInfo.OriginUIxAnchor) * _width; }
	}

	internal float frameTop
	{
		get { return -fraction(_anchorInfo.OriginUIyAnchor) * _height; }
	}

	/// <summary>The frame that anchors refer to, in the parent's coordinates (the screen without parent).</summary>
	private void parentFrame(out float left, out float top, out float w, out float h)
	{
		if (_parent == null)
		{
			left = 0f;
			top = 0f;
			w = Screen.width;
			h = Screen.height;
		}
		else
		{
			left = _parent.frameLeft;
			top = _parent.frameTop;
			w = _parent._width;
			h = _parent._height;
		}
	}

	internal void refreshX()
	{
		float left, top, w, h;
		parentFrame(out left, out top, out w, out h);
		UIAnchorInfo a = _anchorInfo;
		float x = left + fraction(a.ParentX) * w + (a.ParentX == UIxAnchor.Right ? -a.OffsetX : a.OffsetX);
		float own = (fraction(a.OwnX) - fraction(a.OriginUIxAnchor)) * _width;
		_position.x = x - _scale.x * own;
	}

	internal void refreshY()
	{
		float left, top, w, h;
		parentFrame(out left, out top, out w, out h);
		UIAnchorInfo a = _anchorInfo;
		float y = top + fraction(a.ParentY) * h + (a.ParentY == UIyAnchor.Bottom ? -a.OffsetY : a.OffsetY);
		float own = (fraction(a.OwnY) - fraction(a.OriginUIyAnchor)) * _height;
		_position.y = y - _scale.y * own;
	}

	/// <summary>Called when the origin anchors changed.</summary>
	internal virtual void originChanged()
	{
	}

	// ---------------------------------------------------------------- screen geometry

	internal UIToolkit rootManager()
	{
		UIObject o = this;
		while (o._parent != null)
			o = o._parent;
		return o._manager != null ? o._manager : _manager;
	}

	/// <summary>Origin point and accumulated scale on the screen (y down).</summary>
	internal void globalTransform(out Vector2 origin, out Vector2 scale)
	{
		if (_parent == null)
		{
			float ox = 0f, oy = 0f;
			if (_manager != null)
			{
				Vector3 p = _manager.transform.position;
				ox = p.x;
				oy = -p.y;
			}
			origin = new Vector2(ox + _position.x, oy + _position.y);
			scale = new Vector2(_scale.x, _scale.y);
		}
		else
		{
			Vector2 po, ps;
			_parent.globalTransform(out po, out ps);
			origin = new Vector2(po.x + ps.x * _position.x, po.y + ps.y * _position.y);
			scale = new Vector2(ps.x * _scale.x, ps.y * _scale.y);
		}
	}

	/// <summary>The object's rectangle on the screen (y down).</summary>
	internal void globalFrame(out float x0, out float y0, out float x1, out float y1)
	{
		Vector2 o, s;
		globalTransform(out o, out s);
		float ax = o.x + s.x * frameLeft;
		float bx = o.x + s.x * (frameLeft + _width);
		float ay = o.y + s.y * frameTop;
		float by = o.y + s.y * (frameTop + _height);
		x0 = Math.Min(ax, bx);
		x1 = Math.Max(ax, bx);
		y0 = Math.Min(ay, by);
		y1 = Math.Max(ay, by);
	}

	internal bool frameContains(Vector2 point)
	{
		float x0, y0, x1, y1;
		globalFrame(out x0, out y0, out x1, out y1);
		return x1 > x0 && y1 > y0 && point.x >= x0 && point.x <= x1 && point.y >= y0 && point.y <= y1;
	}

	// ---------------------------------------------------------------- animations

	public UIAnimation positionTo(float duration, Vector2 target, Func<float, float> ease)
	{
		return positionFromTo(duration, _position, target, ease);
	}

	public UIAnimation positionFromTo(float duration, Vector2 start, Vector2 target, Func<float, float> ease)
	{
		return new UIAnimation(this, duration, ease, t =>
			position = new Vector2(lerp(start.x, target.x, t), lerp(start.y, target.y, t)));
	}

	public UIAnimation scaleTo(float duration, Vector3 target, Func<float, float> ease)
	{
		return scaleFromTo(duration, _scale, target, ease);
	}

	public UIAnimation scaleFromTo(float duration, Vector3 start, Vector3 target, Func<float, float> ease)
	{
		return new UIAnimation(this, duration, ease, t =>
			scale = new Vector3(lerp(start.x, target.x, t), lerp(start.y, target.y, t), lerp(start.z, target.z, t)));
	}

	public UIAnimation colorTo(float duration, Color target, Func<float, float> ease)
	{
		return colorFromTo(duration, color, target, ease);
	}

	public UIAnimation colorFromTo(float duration, Color start, Color target, Func<float, float> ease)
	{
		return new UIAnimation(this, duration, ease, t =>
			color = new Color(lerp(start.r, target.r, t), lerp(start.g, target.g, t), lerp(start.b, target.b, t), lerp(start.a, target.a, t)));
	}

	public UIAnimation alphaFromTo(float duration, float start, float target, Func<float, float> ease)
	{
		return new UIAnimation(this, duration, ease, t =>
		{
			Color c = color;
			color = new Color(c.r, c.g, c.b, lerp(start, target, t));
		});
	}

	public UIAnimation eulerAnglesFromTo(float duration, Vector3 start, Vector3 target, Func<float, float> ease)
	{
		return new UIAnimation(this, duration, ease, t =>
			_eulerAngles = new Vector3(lerp(start.x, target.x, t), lerp(start.y, target.y, t), lerp(start.z, target.z, t)));
	}

	internal static float lerp(float a, float b, float t)
	{
		return a + (b - a) * t;
	}
}

/// <summary>An invisible object of a given size, used as a row or page holder.</summary>
public class UIDummy : UIObject
{
	public UIDummy(float width, float height)
	{
		_width = width;
		_height = height;
	}
}
