// Part of the plain stand-in for the UI toolkit library the game uses (written from the game's
// calls only): the toolkit behaviour (an atlas with its sprites, buttons and texts) and the touch
// dispatch.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every frame the first toolkit to update reads the engine's Input: the touches, or when there
/// are none the left mouse button as a touch. A touch that begins goes to the topmost touchable
/// under it (lowest depth, then the newest) among the visible, not disabled touchables of the
/// active and enabled toolkits that are not blocked; that touchable then gets its moves and its
/// end, with whether the touch ended inside its touch frame. A touch that begins over a scrollable
/// layout and moves more than 10 pixels along it drags the layout instead (the touchable's press
/// ends as outside). BlockTouches(toolkits) lets only the given toolkits (none when called
/// without any) take new touches until ReleaseTouches.
/// </summary>
public class UIToolkit : MonoBehaviour
{
	/// <summary>Width and height of every (placeholder) atlas frame.</summary>
	internal const float FrameSize = 64f;
	private const int MouseFingerId = -1;
	private const float DragThreshold = 10f;

	private static readonly List<UIToolkit> _toolkits = new List<UIToolkit>();
	private static HashSet<UIToolkit> _allowedToolkits;
	private static int _lastInputFrame = -1;
	private static readonly Dictionary<int, TouchTrack> _tracks = new Dictionary<int, TouchTrack>();
	private static Vector2 _lastMousePosition;

	internal readonly List<UITouchableSprite> _touchables = new List<UITouchableSprite>();
	internal readonly List<UIAbstractContainer> _containers = new List<UIAbstractContainer>();
	internal bool _textureLoaded;

	private class TouchTrack
	{
		public UITouchableSprite target;
		public UIAbstractContainer scroller;
		public Vector2 start;
		public Vector2 last;
		public bool dragging;
		public float scrollStart;
	}

	private void Awake()
	{
		register();
		if (renderer == null)
			gameObject.AddComponent<MeshRenderer>();
	}

	private void OnDestroy()
	{
		_toolkits.Remove(this);
		_toolkits.RemoveAll(t => t == null);
		if (_toolkits.Count == 0)
		{
			// Nothing is left to touch (the host reset the engine): start afresh.
			_tracks.Clear();
			_allowedToolkits = null;
			_lastInputFrame = -1;
		}
	}

	private void Update()
	{
		if (Time.frameCount == _lastInputFrame)
			return;
		_lastInputFrame = Time.frameCount;
		readInput();
	}

	private void register()
	{
		if (!_toolkits.Contains(this))
			_toolkits.Add(this);
		if (UI.firstToolkit == null)
			UI.firstToolkit = this;
	}

	// ---------------------------------------------------------------- atlas and factories

	public UITextureInfo textureInfoForFilename(string filename)
	{
		UITextureInfo info;
		info.frame = new Rect(0f, 0f, FrameSize, FrameSize);
		info.uvRect = new UIUVRect(filename);
		return info;
	}

	public Rect frameForFilename(string filename)
	{
		return textureInfoForFilename(filename).frame;
	}

	public UIUVRect uvRectForFilename(string filename)
	{
		return textureInfoForFilename(filename).uvRect;
	}

	/// <summary>Nothing to load: the atlas is placeholders; only remembered.</summary>
	public void loadTextureAndPrepareForUse()
	{
		_textureLoaded = true;
	}

	public UISprite addSprite(string filename, int xPos = 0, int yPos = 0, int depth = 1, bool centered = false)
	{
		UITextureInfo info = textureInfoForFilename(filename);
		UISprite sprite = new UISprite(new Rect(xPos, yPos, info.frame.width, info.frame.height), depth, info.uvRect);
		sprite._manager = this;
		register();
		if (centered)
			sprite.centerize();
		return sprite;
	}

	public void addTouchableSprite(UITouchableSprite sprite)
	{
		sprite._manager = this;
		if (!_touchables.Contains(sprite))
			_touchables.Add(sprite);
		register();
	}

	internal void addContainer(UIAbstractContainer container)
	{
		if (!_containers.Contains(container))
			_containers.Add(container);
		register();
	}

	internal void forget(UIObject o)
	{
		UITouchableSprite touchable = o as UITouchableSprite;
		if (touchable != null)
			_touchables.Remove(touchable);
		UIAbstractContainer container = o as UIAbstractContainer;
		if (container != null)
			_containers.Remove(container);
	}

	// ---------------------------------------------------------------- touches

	public static void BlockTouches(params UIToolkit[] toolkitsStillTouchable)
	{
		_allowedToolkits = new HashSet<UIToolkit>();
		if (toolkitsStillTouchable == null)
			return;
		foreach (UIToolkit toolkit in toolkitsStillTouchable)
			if (toolkit != null)
				_allowedToolkits.Add(toolkit);
	}

	public static void ReleaseTouches()
	{
		_allowedToolkits = null;
	}

	private static bool isActive(UIToolkit toolkit)
	{
		return toolkit != null && toolkit.enabled && toolkit.gameObject.activeInHierarchy;
	}

	private static bool takesTouches(UIToolkit toolkit)
	{
		return isActive(toolkit) && (_allowedToolkits == null || _allowedToolkits.Contains(toolkit));
	}

	private static void readInput()
	{
		int count = Input.touchCount;
		if (count > 0)
		{
			for (int i = 0; i < count; i++)
			{
				Touch touch = Input.GetTouch(i);
				handle(touch.fingerId, touch.position, touch.phase);
			}
			return;
		}

		Vector3 mouse = Input.mousePosition;
		Vector2 mousePosition = new Vector2(mouse.x, mouse.y);
		if (Input.GetMouseButtonDown(0))
			handle(MouseFingerId, mousePosition, TouchPhase.Began);
		else if (Input.GetMouseButton(0) && (mousePosition.x != _lastMousePosition.x || mousePosition.y != _lastMousePosition.y))
			handle(MouseFingerId, mousePosition, TouchPhase.Moved);
		if (Input.GetMouseButtonUp(0))
			handle(MouseFingerId, mousePosition, TouchPhase.Ended);
		_lastMousePosition = mousePosition;
	}

	private static void handle(int fingerId, Vector2 screenPosition, TouchPhase phase)
	{
		// The toolkit's coordinates: y down from the top of the screen.
		Vector2 point = new Vector2(screenPosition.x, Screen.height - screenPosition.y);
		UIFakeTouch touch = new UIFakeTouch();
		touch.position = screenPosition;
		touch.fingerId = fingerId;

		TouchTrack track;
		_tracks.TryGetValue(fingerId, out track);
		if (track != null)
		{
			// Engine convention for the delta: y up.
			touch.deltaPosition = new Vector2(point.x - track.last.x, track.last.y - point.y);
			track.last = point;
		}

		switch (phase)
		{
			case TouchPhase.Began:
			{
				UITouchableSprite target = findTouchable(point);
				UIAbstractContainer scroller = findScroller(point, target);
				_tracks.Remove(fingerId);
				if (target == null && scroller == null)
					return;
				track = new TouchTrack { target = target, scroller = scroller, start = point, last = point };
				_tracks[fingerId] = track;
				if (target != null)
					target.onTouchBegan(touch, point);
				break;
			}
			case TouchPhase.Moved:
			{
				if (track == null)
					return;
				float along = track.scroller == null ? 0f : track.scroller._vertical ? point.y - track.start.y : point.x - track.start.x;
				if (track.scroller != null && !track.dragging && Math.Abs(along) > DragThreshold)
				{
					track.dragging = true;
					track.scroller.stopScrolling();
					track.scrollStart = track.scroller._scroll;
					UITouchableSprite pressed = track.target;
					track.target = null;
					if (pressed != null && !pressed._destroyed && isActive(pressed._manager))
						pressed.onTouchEnded(touch, point, false);
				}
				if (track.dragging)
					track.scroller.setScroll(track.scroller.clampScroll(track.scrollStart + along));
				else if (track.target != null && !track.target._destroyed && isActive(track.target._manager))
					track.target.onTouchMoved(touch, point);
				break;
			}
			case TouchPhase.Ended:
			case TouchPhase.Canceled:
			{
				if (track == null)
					return;
				_tracks.Remove(fingerId);
				UITouchableSprite target = track.target;
				if (target != null && !target._destroyed && isActive(target._manager))
					target.onTouchEnded(touch, point, phase == TouchPhase.Ended && target.hitTest(point));
				if (track.dragging)
					track.scroller.endDrag();
				break;
			}
		}
	}

	private static bool isAbove(UIObject candidate, UIObject best)
	{
		if (best == null)
			return true;
		if (candidate._depth != best._depth)
			return candidate._depth < best._depth;
		return candidate._order > best._order;
	}

	private static UITouchableSprite findTouchable(Vector2 point)
	{
		UITouchableSprite best = null;
		foreach (UIToolkit toolkit in _toolkits.ToArray())
		{
			if (!takesTouches(toolkit))
				continue;
			foreach (UITouchableSprite touchable in toolkit._touchables)
			{
				if (touchable._destroyed || !touchable.visible || touchable.disabled)
					continue;
				if (touchable.hitTest(point) && isAbove(touchable, best))
					best = touchable;
			}
		}
		return best;
	}

	/// <summary>The scrollable layout a touch at point can drag: the touched object's, or the topmost under it.</summary>
	private static UIAbstractContainer findScroller(Vector2 point, UITouchableSprite target)
	{
		if (target != null)
		{
			for (UIObject o = target._parent; o != null; o = o._parent)
			{
				UIAbstractContainer container = o as UIAbstractContainer;
				if (container != null && container.visible && container.canScroll && container.frameContains(point))
					return container;
			}
			return null;
		}
		UIAbstractContainer best = null;
		foreach (UIToolkit toolkit in _toolkits.ToArray())
		{
			if (!takesTouches(toolkit))
				continue;
			foreach (UIAbstractContainer container in toolkit._containers)
			{
				if (container._destroyed || !container.visible || !container.canScroll)
					continue;
				if (container.frameContains(point) && isAbove(container, best))
					best = container;
			}
		}
		return best;
	}
}
