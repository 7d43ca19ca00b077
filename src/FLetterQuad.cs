/*
 * Groups one line's letter quads with their count and bounding Rect.
 */
using UnityEngine;

public struct FLetterQuadLine
{
    public Rect bounds;
    public int letterCount;
    public FLetterQuad[] quads;
}
