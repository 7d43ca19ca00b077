/*
 * Lays out a string as a block of FancyLabel lines inside a box of given width and height,
 * centered on the box position. NewString removes any old labels, and WrapText splits the string
 * into lines that fit the width. The lines are then stacked downward from the top until the next
 * one would fall below the bottom padding. Update forwards frame time to every label.
 */
using System;

using UnityEngine;
using System.Collections.Generic;

public class TextBox : FContainer
{
    private float width, height;
    private List<FancyLabel> text;
    private char alignment;
    
    public static int CHARHEIGHT = 21;
    public static int CHARSPACING = 2;
    public static int PADY = 2;
    public static int PADX = 2;
    
    public TextBox(char align, float xcenter, float ycenter, float wd, float ht, String s, String fname)
    {
        x = xcenter; y = ycenter;
        width = wd; height = ht;
        text = new List<FancyLabel>();
        alignment = align;
        NewString(s,fname);
    }
    
    public void NewString(String s, String fname)
    {
        if (text.Count > 0)
        {
            for (int q=0; q<text.Count; q++)
                RemoveChild(text[q]);
            text.Clear();
        }
        float by = height/2 - CHARHEIGHT/2 + 2;
        List<String> wrapped = WrapText(s,fname);
        int m = 0;
        float bx;
        // 'l' starts lines at the left edge; 'c' and any other value start them at 0.
        if (alignment == 'c')
            bx = 0;
        else if (alignment == 'l')
            bx = -width/2;
        else
            bx = 0;
        foreach (String l in wrapped)
        {
            text.Add(new FancyLabel(alignment, fname, l, bx, by, m));
            AddChild(text[text.Count-1]);
            // Each label's LastMode becomes the starting mode of the next line.
            m = text[text.Count-1].LastMode;
            by -= CHARHEIGHT + CHARSPACING;
            if (by < -height/2 + PADY)
                break;
        }
    }

    /// <summary>
    /// Each word is measured with its trailing space. The first word on a line is always placed,
    /// even if it is wider than the target. Any word containing a backtick starts a new line and is
    /// itself left out; e.g. "a ` b" gives the lines "a" and "b".
    /// </summary>
    private List<String> WrapText(String s, String fname)
    {
        List<String> lines = new List<String>();
        float linespace = 0;
        float targ = width-2*PADX;
        String[] words = s.Split(' ');
        lines.Add(String.Empty);
        for (int q=0; q<words.Length; q++)
        {
            words[q] += " ";
            if (words[q].Contains("`"))
            {
                lines.Add(String.Empty);
                linespace = 0;
            }
            else if (linespace == 0 || linespace + FancyLabel.Length(words[q],fname) <= targ)
            {
                lines[lines.Count-1] += words[q];
                linespace += FancyLabel.Length(words[q],fname);
            }
            else
            {
                linespace = FancyLabel.Length(words[q],fname);
                lines.Add(words[q]);
            }
        }
        for (int q=0; q<lines.Count; q++)
            lines[q] = lines[q].Trim();
        return lines;
    }

    public void Update(float dtime)
    {
        foreach (FancyLabel l in text)
            l.Update(dtime);
    }
}
