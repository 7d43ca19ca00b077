// Replacement for the sprite framework's sprites, labels and atlas elements (FSprite, FWipeSprite,
// FLabel, FAtlasElement, FLetterQuad). The node properties work for real; drawing is a plain stand-in
// (nothing is drawn), and the missing atlas art is a blank placeholder element of one fixed size.
using System;
using UnityEngine;

public class FAtlasElement
{
    public string name;
    // Size in pixels of the image the element stands for.
    public Vector2 sourceSize;
    public Vector2 uvTopLeft;
    public Vector2 uvTopRight;
    public Vector2 uvBottomLeft;
    public Vector2 uvBottomRight;

    public FAtlasElement Clone()
    {
        return (FAtlasElement)MemberwiseClone();
    }
}

public class FSprite : FNode
{
    private FAtlasElement _element;
    public Color color = Color.white;
    public float anchorX = 0.5f;
    public float anchorY = 0.5f;
    // Set after the element's uv fields are edited; nothing redraws here.
    public bool IsMeshDirty;

    public FSprite(string elementName)
    {
        _element = Futile.atlasManager.GetElementWithName(elementName);
    }

    public FAtlasElement element
    {
        get { return _element; }
        set { _element = value; }
    }

    public void SetElementByName(string elementName)
    {
        _element = Futile.atlasManager.GetElementWithName(elementName);
    }

    public float width
    {
        get { return _element.sourceSize.x * Math.Abs(scaleX); }
        set { scaleX = value / _element.sourceSize.x; }
    }

    public float height
    {
        get { return _element.sourceSize.y * Math.Abs(scaleY); }
        set { scaleY = value / _element.sourceSize.y; }
    }
}

public class FWipeSprite : FSprite
{
    public float wipeLeftAmount = 1f;
    public float wipeBottomAmount = 1f;

    public FWipeSprite(string elementName) : base(elementName)
    {
    }
}

public class FLabel : FNode
{
    // The placeholder font: every glyph is this many pixels wide, every line this many tall.
    public const float GLYPH_WIDTH = 8f;
    public const float LINE_HEIGHT = 16f;

    public string text;
    public Color color = Color.white;
    public FLabelAlignment alignment = FLabelAlignment.Center;

    public FLabel(string fontName, string text)
    {
        this.text = text;
    }

    // The text's bounds around the label's origin, before x and y: centred for Center, starting
    // at 0 for Left, ending at 0 for Right; vertically centred; scaled by scaleX and scaleY.
    public Rect textRect
    {
        get
        {
            string[] lines = (text ?? "").Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.Length);
            float w = longest * GLYPH_WIDTH * scaleX;
            float h = lines.Length * LINE_HEIGHT * scaleY;
            float left = -w / 2;
            if (alignment == FLabelAlignment.Left)
                left = 0;
            else if (alignment == FLabelAlignment.Right)
                left = -w;
            return new Rect(left, -h / 2, w, h);
        }
    }
}

public class FLetterQuad
{
}
