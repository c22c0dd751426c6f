// Part of the plain stand-in for the UI toolkit library the game uses (written from the game's
// calls only): layout containers that stack their children and scroll.
using System;
using UnityEngine;

/// <summary>
/// A container of setSize's size whose position is its top-left corner. It stacks its children
/// (addChild order) from the edge insets on, spacing pixels apart: top to bottom for the vertical
/// layout (aligned left or centred across), left to right for the horizontal one (aligned to the
/// top or centred). ContentSize is the stacked size with the insets. Scrolling moves the children
/// by ScrollPosition, which runs from 0 (start) down to -(content - view); dragging a touch over it
/// scrolls it, and on release it snaps to the nearest page when paging is enabled. Hiding it hides
/// everything in it. Between beginUpdates and endUpdates the layout waits.
/// </summary>
public abstract class UIAbstractContainer : UIObject
{
	public enum UIContainerAlignMode
	{
		Left,
		Center,
	}

	public enum UIContainerVerticalAlignMode
	{
		Top,
		CENTER,
	}

	public UIContainerAlignMode alignMode;
	public UIContainerVerticalAlignMode verticalAlignMode;
	public UIEdgeInsets edgeInsets;
	public bool pagingEnabled;
	public float PageSize;
	public AudioClip TouchReleaseSound;

	internal readonly bool _vertical;
	internal readonly float _spacing;
	internal bool _updating;
	internal float _scroll;
	internal Vector2 _contentSize;
	internal bool _clipToBounds;
	internal UIAnimation _scrollAnimation;

	internal UIAbstractContainer(UIToolkit manager, int spacing, bool vertical)
	{
		_manager = manager;
		_spacing = spacing;
		_vertical = vertical;
		if (manager != null)
			manager.addContainer(this);
	}

	public float ScrollPosition
	{
		get { return _scroll; }
	}

	public Vector2 ContentSize
	{
		get { return _contentSize; }
	}

	public override bool visible
	{
		get { return _visible; }
		set
		{
			_visible = value;
			VisitChildren(o => o.visible = value);
		}
	}

	public override void setSize(float width, float height)
	{
		base.setSize(width, height);
		layout();
	}

	public override void refreshPosition()
	{
		base.refreshPosition();
		layout();
	}

	public void beginUpdates()
	{
		_updating = true;
	}

	public void endUpdates()
	{
		_updating = false;
		layout();
	}

	public void addChild(UIObject child)
	{
		child.parent = this;
		layout();
	}

	public void removeChild(UIObject child, bool destroy)
	{
		if (child._parent == this)
			child.parent = null;
		if (destroy)
			child.destroy();
		layout();
	}

	/// <summary>Takes every child out of the container (they are not destroyed).</summary>
	public void Clear()
	{
		foreach (UIObject child in _children.ToArray())
			child.parent = null;
		layout();
	}

	public void clipToBounds(bool clip)
	{
		_clipToBounds = clip;
	}

	public void scrollTo(int offset, bool animated = false)
	{
		stopScrolling();
		float target = clampScroll(offset);
		if (animated)
			animateScroll(target, 0.3f);
		else
			setScroll(target);
	}

	/// <summary>Scrolls to -page * PageSize over duration seconds.</summary>
	public void scrollToPage(int page, float duration)
	{
		stopScrolling();
		animateScroll(clampScroll(-page * PageSize), duration);
	}

	internal bool canScroll
	{
		get { return minScroll() < 0f; }
	}

	internal float minScroll()
	{
		float view = _vertical ? _height : _width;
		float content = _vertical ? _contentSize.y : _contentSize.x;
		return Math.Min(0f, view - content);
	}

	internal float clampScroll(float value)
	{
		return Math.Max(minScroll(), Math.Min(0f, value));
	}

	internal void setScroll(float value)
	{
		_scroll = value;
		layout();
	}

	internal void stopScrolling()
	{
		if (_scrollAnimation != null)
		{
			_scrollAnimation.stop();
			_scrollAnimation = null;
		}
	}

	private void animateScroll(float target, float duration)
	{
		float start = _scroll;
		_scrollAnimation = new UIAnimation(this, duration, Easing.Sinusoidal.easeOut, t => setScroll(lerp(start, target, t)));
	}

	/// <summary>The end of a drag: snap to the nearest page when paging, and play TouchReleaseSound.</summary>
	internal void endDrag()
	{
		if (pagingEnabled && PageSize > 0f)
		{
			int page = (int)Math.Round(-_scroll / PageSize);
			animateScroll(clampScroll(-page * PageSize), 0.2f);
		}
		if (TouchReleaseSound != null && UI.instance != null)
			UI.instance.playSound(TouchReleaseSound);
	}

	internal void layout()
	{
		if (_updating)
			return;
		UIEdgeInsets insets = edgeInsets;
		float along = _vertical ? insets.top : insets.left;
		int count = 0;
		foreach (UIObject child in _children)
		{
			float w = child.width;
			float h = child.height;
			// Offset from the child's frame corner to its origin point.
			float ox = -child.frameLeft * child._scale.x;
			float oy = -child.frameTop * child._scale.y;
			float left, top;
			if (_vertical)
			{
				top = along + _scroll;
				left = alignMode == UIContainerAlignMode.Center
					? insets.left + (_width - insets.left - insets.right - w) / 2f
					: insets.left;
				along += h + _spacing;
			}
			else
			{
				left = along + _scroll;
				top = verticalAlignMode == UIContainerVerticalAlignMode.CENTER
					? insets.top + (_height - insets.top - insets.bottom - h) / 2f
					: insets.top;
				along += w + _spacing;
			}
			child._position = new Vector2(left + ox, top + oy);
			child._anchored = false;
			count++;
		}
		if (count > 0)
			along -= _spacing;
		along += _vertical ? insets.bottom : insets.right;
		_contentSize = _vertical ? new Vector2(_width, along) : new Vector2(along, _height);
	}
}

public class UIScrollableVerticalLayout : UIAbstractContainer
{
	public UIScrollableVerticalLayout(UIToolkit manager, int spacing) : base(manager, spacing, true)
	{
	}
}

public class UIScrollableHorizontalLayout : UIAbstractContainer
{
	public UIScrollableHorizontalLayout(UIToolkit manager, int spacing) : base(manager, spacing, false)
	{
	}
}
