// Part of the plain stand-in for the UI toolkit library the game uses (written from the game's
// calls only): the anchor enums, the anchor record and the small value types.
using UnityEngine;

/// <summary>Horizontal anchor. The scripts use several spellings of the same three points.</summary>
public enum UIxAnchor
{
	Left,
	Center,
	Right,
	LEFT = Left,
	LEFTEDGE = Left,
	CENTER = Center,
}

/// <summary>Vertical anchor, y counting down from the top.</summary>
public enum UIyAnchor
{
	Top,
	Center,
	Bottom,
	TOP = Top,
	CENTER = Center,
	BOTTOM = Bottom,
}

/// <summary>
/// Where an object sits relative to its parent (the screen when it has none). The origin anchors
/// say which point of the object its position refers to (top-left unless centerized); the offsets
/// are pixels from the parent's anchor point, counted inward from a right or bottom edge.
/// </summary>
public struct UIAnchorInfo
{
	public UIxAnchor OriginUIxAnchor;
	public UIyAnchor OriginUIyAnchor;
	public float OffsetX;
	public float OffsetY;

	internal UIxAnchor ParentX;
	internal UIyAnchor ParentY;
	internal UIxAnchor OwnX;
	internal UIyAnchor OwnY;
}

/// <summary>Padding inside a layout container: top, left, bottom, right.</summary>
public struct UIEdgeInsets
{
	internal int top, left, bottom, right;

	public UIEdgeInsets(int top, int left, int bottom, int right)
	{
		this.top = top;
		this.left = left;
		this.bottom = bottom;
		this.right = right;
	}
}

/// <summary>How far a button's touch frame reaches beyond its sprite: top, left, bottom, right.</summary>
public struct UIEdgeOffsets
{
	internal int top, left, bottom, right;

	public UIEdgeOffsets(int top, int left, int bottom, int right)
	{
		this.top = top;
		this.left = left;
		this.bottom = bottom;
		this.right = right;
	}
}

/// <summary>An atlas frame's texture coordinates; here it only remembers which image it names.</summary>
public struct UIUVRect
{
	internal string filename;

	internal UIUVRect(string filename)
	{
		this.filename = filename;
	}
}

/// <summary>An atlas entry: its frame (pixel size) and its texture coordinates.</summary>
public struct UITextureInfo
{
	public Rect frame;
	public UIUVRect uvRect;
}
