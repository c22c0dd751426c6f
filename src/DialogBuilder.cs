/*
 * Tiles a rectangular dialog out of nine sprites named from a prefix. The dialog is a top row, as
 * many middle rows as fit, one middle row clipped to the leftover height and a bottom row pinned
 * to the lower edge. addRow lays one row of left cap, repeated centre tiles and right cap, adding
 * each sprite to the caller's list when one is given.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DialogBuilder {

	/// <summary>
	/// Each tile is placed one pixel back over its neighbour. The same value lowers the bottom row
	/// by one pixel and, passed as clip_height, means no clipping.
	/// </summary>
	private const int HorizontalOffset = -1;
	private const int VerticalOffset = -1;

	public static void BuildDialog(UIToolkit toolkit, string name_prefix, Vector3 pos, Vector2 size, List<UISprite> list) {
		string topleft = name_prefix + "top-left.png";
		string topright = name_prefix + "top-right.png";
		string bottomleft = name_prefix + "bottom-left.png";
		string bottomright = name_prefix + "bottom-right.png";
		string left = name_prefix + "left.png";
		string right = name_prefix + "right.png";
		string top = name_prefix + "top.png";
		string bottom = name_prefix + "bottom.png";
		string middle = name_prefix + "middle.png";

		Rect middleRect = toolkit.frameForFilename (middle);
		Rect bottomRect = toolkit.frameForFilename (bottom);

		Vector3 oppositeCorner = pos + new Vector3(size.x, size.y, 0);

		// pos is a struct, so addRow works on a copy, and the caller advances y itself from the
		// returned row height.
		pos.y += addRow(toolkit, pos, oppositeCorner, topleft, top, topright, list, HorizontalOffset);

		// Rows stop once another full middle row plus the bottom row would pass the lower edge.
		// For y 0, height 100 and all tiles 20 high, y goes 19, 38, 57, 76; the clipped row gets
		// 100 - 76 - 20 = 4 pixels, and the bottom row is drawn at 79.
		while (pos.y < oppositeCorner.y - middleRect.height - bottomRect.height)
		{
			pos.y += addRow(toolkit, pos, oppositeCorner, left, middle, right, list, HorizontalOffset);
		}

		float clip_height = oppositeCorner.y - pos.y - bottomRect.height;
		pos.y += addRow(toolkit, pos, oppositeCorner, left, middle, right, list, clip_height);
			
		pos.y = oppositeCorner.y - bottomRect.height + HorizontalOffset;
		addRow(toolkit, pos, oppositeCorner, bottomleft, bottom, bottomright, list, HorizontalOffset);
	}

	/// <summary>
	/// A clip_height of -1 leaves sprites unclipped; any other value clips every sprite in the row
	/// to that height.
	/// </summary>
	private static float addRow(UIToolkit toolkit, Vector3 pos, Vector3 opposite_corner, string left, string middle, string right, List<UISprite> list, float clip_height = -1) {
		Rect leftRect = toolkit.frameForFilename (left);
		Rect middleRect = toolkit.frameForFilename (middle);
		Rect rightRect = toolkit.frameForFilename (right);

		UISprite temp = toolkit.addSprite (left, (int)pos.x, (int)pos.y, (int)pos.z, false);
		pos.x += leftRect.width + HorizontalOffset;
		if (clip_height != -1)
			temp.EnableClipping(new Rect(0, 0, leftRect.width, clip_height));
		if (list != null)
			list.Add(temp);

		// Centre tiles repeat until they reach where the right cap starts. The cap is then placed
		// flush against the right edge, overlapping the last tile if it ran past.
		while (pos.x < opposite_corner.x - rightRect.width) {
			temp = toolkit.addSprite (middle, (int)pos.x, (int)pos.y, (int)pos.z, false);
			pos.x += middleRect.width + HorizontalOffset;
			if (clip_height != -1)
				temp.EnableClipping(new Rect(0, 0, middleRect.width, clip_height));
			if (list != null)
				list.Add(temp);
		}

		pos.x = opposite_corner.x - rightRect.width + HorizontalOffset;
		temp = toolkit.addSprite (right, (int)pos.x, (int)pos.y, (int)pos.z, false);
		pos.x += rightRect.width + HorizontalOffset;
		if (clip_height != -1)
			temp.EnableClipping(new Rect(0, 0, rightRect.width, clip_height));
		if (list != null)
			list.Add(temp);

		// The row advance is the centre tile's height less one pixel, so rows overlap by a pixel
		// just as tiles do.
		return middleRect.height + VerticalOffset;
	}
}
