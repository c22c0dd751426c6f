// Part of the plain stand-in for the UI toolkit library the game uses (written from the game's
// calls only): bitmap fonts and the text instances made with them.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>A bitmap font of a toolkit; it makes text instances in that toolkit.</summary>
public class UIFont
{
	internal readonly UIToolkit _manager;
	internal readonly string _fontName;
	internal readonly string _textureFilename;

	public UIFont(UIToolkit manager, string fontName, string textureFilename)
	{
		_manager = manager;
		_fontName = fontName;
		_textureFilename = textureFilename;
	}

	public UIText addTextInstance(string text, float xPos = 0f, float yPos = 0f, float scale = 1f, int depth = 1)
	{
		return addTextInstance(text, xPos, yPos, scale, depth, new Color(1f, 1f, 1f, 1f), UIText.AlignMode.Left);
	}

	public UIText addTextInstance(string text, float xPos, float yPos, float scale, int depth, Color color, UIText.AlignMode alignMode)
	{
		return new UIText(this, text, xPos, yPos, scale, depth, color, alignMode);
	}
}

/// <summary>
/// A text instance: one placeholder glyph sprite (textSprites) per visible character, laid out in
/// lines. The placeholder font's cell is GlyphWidth x GlyphHeight pixels at textScale 1; the
/// advance from one character to the next is GlyphWidth * textScale * kerningScale, and lines are
/// GlyphHeight * textScale * lineSpacing apart. With a wrap mode and a lineWrapWidth (in points,
/// times the pixel density) lines wrap at spaces ("anywhere": at any character); '\n' always
/// breaks. Lines are aligned left, centred or right within the widest line. ColorizeSection
/// colours the characters between its delimiters, which are then not shown.
/// </summary>
public class UIText : UIObject
{
	public enum AlignMode
	{
		Left,
		Center,
		Right,
		JustifyLeft = Left,
		ALIGN_TOP_LEFT = Left,
		Centered = Center,
		center = Center,
		JustifyCenter = Center,
		ALIGN_MIDDLE_CENTER = Center,
	}

	public enum LineWrapMode
	{
		None,
		Word,
		anywhere,
		WordWrap = Word,
		Wrap = Word,
		WrapContent = Word,
		Tokenized = Word,
		DelimiterOrThreshold = Word,
		RESTRICT_LINEBREAKS = Word,
		PADDLOCK_CHARACTER = Word,
	}

	internal const float GlyphWidth = 24f;
	internal const float GlyphHeight = 48f;

	internal readonly UIFont _font;
	private string _text;
	private float _textScale;
	private float _kerningScale = 1f;
	private float _lineSpacing = 1f;
	private AlignMode _alignMode;
	private LineWrapMode _wrapMode;
	private float _lineWrapWidth;
	private bool _hasSection;
	private char _sectionOpen, _sectionClose;
	private bool _hasSectionColor;
	private Color _sectionColor;
	private readonly List<UISprite> _glyphs = new List<UISprite>();
	private readonly List<bool> _glyphInSection = new List<bool>();

	internal UIText(UIFont font, string text, float xPos, float yPos, float scale, int depth, Color color, AlignMode alignMode)
	{
		_font = font;
		_manager = font._manager;
		_text = text ?? string.Empty;
		_position = new Vector2(xPos, yPos);
		_textScale = scale;
		_depth = depth;
		_color = color;
		_alignMode = alignMode;
		rebuild();
	}

	public string text
	{
		get { return _text; }
		set
		{
			_text = value ?? string.Empty;
			rebuild();
		}
	}

	public float textScale
	{
		get { return _textScale; }
		set
		{
			_textScale = value;
			rebuild();
		}
	}

	public float kerningScale
	{
		get { return _kerningScale; }
		set
		{
			_kerningScale = value;
			rebuild();
		}
	}

	public float lineSpacing
	{
		get { return _lineSpacing; }
		set
		{
			_lineSpacing = value;
			rebuild();
		}
	}

	public AlignMode alignMode
	{
		get { return _alignMode; }
		set
		{
			_alignMode = value;
			rebuild();
		}
	}

	public LineWrapMode wrapMode
	{
		get { return _wrapMode; }
		set
		{
			_wrapMode = value;
			rebuild();
		}
	}

	public float lineWrapWidth
	{
		get { return _lineWrapWidth; }
		set
		{
			_lineWrapWidth = value;
			rebuild();
		}
	}

	/// <summary>The glyph sprites, children of the text, in reading order.</summary>
	public List<UISprite> textSprites
	{
		get { return _glyphs; }
	}

	public override Color color
	{
		get { return _color; }
		set
		{
			_color = value;
			applyGlyphColors();
		}
	}

	public override bool visible
	{
		get { return _visible; }
		set
		{
			_visible = value;
			foreach (UISprite glyph in _glyphs)
				glyph.visible = value;
		}
	}

	/// <summary>Lays the text out again and, when it is anchored, puts it back on its anchor.</summary>
	public void updateText()
	{
		rebuild();
		refreshPosition();
	}

	public void setColorForAllLetters(Color color)
	{
		_hasSectionColor = false;
		this.color = color;
	}

	public void ColorizeSection(Color color, char startChar, char endChar)
	{
		_hasSection = true;
		_sectionOpen = startChar;
		_sectionClose = endChar;
		_hasSectionColor = true;
		_sectionColor = color;
		rebuild();
	}

	internal override void originChanged()
	{
		rebuild();
	}

	private struct Glyph
	{
		public char c;
		public bool section;
	}

	private void rebuild()
	{
		float s = _textScale;
		float cell = GlyphWidth * s;
		float advance = cell * _kerningScale;
		float lineHeight = GlyphHeight * s;
		bool wrap = _wrapMode != LineWrapMode.None && _lineWrapWidth > 0f;
		float maxWidth = _lineWrapWidth * UIRelative.pixelDensityMultiplier();

		// Characters to show, split into paragraphs; section delimiters are dropped.
		List<List<Glyph>> paragraphs = new List<List<Glyph>>();
		List<Glyph> current = new List<Glyph>();
		bool inSection = false;
		foreach (char c in _text)
		{
			if (_hasSection && !inSection && c == _sectionOpen)
			{
				inSection = true;
				continue;
			}
			if (_hasSection && inSection && c == _sectionClose)
			{
				inSection = false;
				continue;
			}
			if (c == '\n')
			{
				paragraphs.Add(current);
				current = new List<Glyph>();
				continue;
			}
			if (c == '\r')
				continue;
			current.Add(new Glyph { c = c, section = inSection });
		}
		paragraphs.Add(current);

		Func<int, float> lineWidth = n => n <= 0 ? 0f : (n - 1) * advance + cell;

		List<List<Glyph>> lines = new List<List<Glyph>>();
		foreach (List<Glyph> paragraph in paragraphs)
		{
			if (!wrap)
			{
				lines.Add(paragraph);
			}
			else if (_wrapMode == LineWrapMode.anywhere)
			{
				List<Glyph> line = new List<Glyph>();
				foreach (Glyph g in paragraph)
				{
					if (line.Count > 0 && lineWidth(line.Count + 1) > maxWidth)
					{
						lines.Add(line);
						line = new List<Glyph>();
						if (g.c == ' ')
							continue;
					}
					line.Add(g);
				}
				lines.Add(line);
			}
			else
			{
				List<Glyph> line = new List<Glyph>();
				List<Glyph> word = new List<Glyph>();
				Action flushWord = () =>
				{
					int needed = line.Count == 0 ? word.Count : line.Count + 1 + word.Count;
					if (line.Count > 0 && lineWidth(needed) > maxWidth)
					{
						lines.Add(line);
						line = new List<Glyph>();
					}
					if (line.Count > 0)
						line.Add(new Glyph { c = ' ' });
					line.AddRange(word);
					word = new List<Glyph>();
				};
				foreach (Glyph g in paragraph)
				{
					if (g.c == ' ')
						flushWord();
					else
						word.Add(g);
				}
				flushWord();
				lines.Add(line);
			}
		}

		float blockWidth = 0f;
		foreach (List<Glyph> line in lines)
			blockWidth = Math.Max(blockWidth, lineWidth(line.Count));
		_width = blockWidth;
		_height = lineHeight * (1f + (lines.Count - 1) * _lineSpacing);

		// Glyph sprites are reused in order, so objects parented to a glyph stay attached.
		int index = 0;
		_glyphInSection.Clear();
		for (int i = 0; i < lines.Count; i++)
		{
			List<Glyph> line = lines[i];
			float lw = lineWidth(line.Count);
			float x0 = _alignMode == AlignMode.Center ? (blockWidth - lw) / 2f : _alignMode == AlignMode.Right ? blockWidth - lw : 0f;
			float y = i * lineHeight * _lineSpacing;
			for (int j = 0; j < line.Count; j++)
			{
				if (char.IsWhiteSpace(line[j].c))
					continue;
				UISprite glyph;
				if (index < _glyphs.Count)
				{
					glyph = _glyphs[index];
				}
				else
				{
					glyph = new UISprite(new Rect(0f, 0f, 0f, 0f), _depth, new UIUVRect(_font._textureFilename));
					glyph._manager = _manager;
					glyph.parent = this;
					_glyphs.Add(glyph);
				}
				glyph._position = new Vector2(frameLeft + x0 + j * advance, frameTop + y);
				glyph._width = cell;
				glyph._height = lineHeight;
				glyph._visible = _visible;
				_glyphInSection.Add(line[j].section);
				index++;
			}
		}
		for (int i = _glyphs.Count - 1; i >= index; i--)
		{
			UISprite extra = _glyphs[i];
			_glyphs.RemoveAt(i);
			extra.destroy();
		}
		applyGlyphColors();
	}

	private void applyGlyphColors()
	{
		for (int i = 0; i < _glyphs.Count; i++)
		{
			if (_hasSectionColor && i < _glyphInSection.Count && _glyphInSection[i])
				_glyphs[i]._color = new Color(_sectionColor.r, _sectionColor.g, _sectionColor.b, _sectionColor.a * _color.a);
			else
				_glyphs[i]._color = _color;
		}
	}

	public override void destroy()
	{
		base.destroy();
		_glyphs.Clear();
	}
}
