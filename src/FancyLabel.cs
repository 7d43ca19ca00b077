/*
 * Draws a string as a row of FLabel children inside one container, where numbers between '|'
 * markers switch a mode that sets each piece's color and, for mode 1, an animated wave. The
 * constructor splits the string, measures widths with FontData.charlen to place pieces
 * left-aligned or centered, and builds the labels through NewLabel and AddSublabel. Update must
 * then run each frame to advance per-label tickers, which DoEffect turns into vertical offsets.
 * FontData.ParseString swaps characters missing from the width table for '?' so Length can measure
 * every character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FancyLabel : FContainer
{
    Game1 game;
    /// <summary>
    /// Parallel lists: entry i of labels, labeltypes and labeltickers describe the same child, and
    /// AddSublabel is the only place that appends, which keeps them in step.
    /// </summary>
    List<FLabel> labels;
    List<int> labeltypes;
    List<float> labeltickers;
    /// <summary>
    /// Kept between NewLabel calls, so a mode with no color branch, such as 1, reuses the previous
    /// piece's color, or white at first.
    /// </summary>
    Color clr = Color.white;
    char alignment;

    public FancyLabel(char align, string fontname, string s, float xpos, float ypos, int initmode)
    {
        alignment = align;
        labels = new List<FLabel>();
        labeltypes = new List<int>();
        labeltickers = new List<float>();
        x = xpos;
        y = ypos;

        float startpos;

        // For centering, start at minus half the whole string's width; this still counts the '|'
        // markers and mode digits, which the loop below takes back out.
        if (alignment == 'c') startpos = -(Length(s, fontname) / 2);
        else startpos = 0;

        string[] tokens = s.Split('|');

        if (alignment == 'c')
        {
            for (int i = 0; i < tokens.Length; i++)
            {
                // Example: "ab|2|cd" measures 68, so the start is -34; "||2" measures 20, and
                // adding half of it gives -24, half of the 48 wide visible text.
                if (i % 2 == 1) startpos += Length("||" + tokens[i], fontname) / 2f;
            }
        }

        int currentmode = initmode;
        for (int i = 0; i < tokens.Length; i++)
        {
            // Odd tokens are mode numbers, and Convert.ToInt32 throws if one is not numeric.
            if (i % 2 == 1) currentmode = Convert.ToInt32(tokens[i]);
            else
            {
                // Centered pieces sit at their midpoint, so the position moves half a width before
                // and half after; in the example "ab" lands at -12 and "cd" at 12. With an
                // alignment other than 'c' or 'l' the position never moves.
                if(alignment == 'c') startpos += Length(tokens[i], fontname) / 2f;
                NewLabel(tokens[i], currentmode, fontname, startpos);
                if (alignment == 'c') startpos += Length(tokens[i], fontname) / 2f;
                else if (alignment == 'l') startpos += Length(tokens[i], fontname);
            }
        }
    }

    /// <summary>
    /// Mode of the most recently added sublabel; the indexer throws when no label exists, as with
    /// empty text in mode 1.
    /// </summary>
    public int LastMode { get { return labeltypes[labeltypes.Count - 1]; } }

    void NewLabel(string s, int labeltype, string fontname, float startpos)
    {
        if (labeltype == 0) clr = Color.white;
        else if (labeltype == 2) clr = Color.cyan;
        else if (labeltype == 3) clr = new Color(1, 0.6353f, 0);
        else if (labeltype == 4) clr = new Color(1, 0.1922f, 0.3255f);
        else if (labeltype == 5) clr = Color.green;
        else if (labeltype == 6) clr = new Color(0.8f, 0.5f, 0.8471f);
        else if (labeltype == 7) clr = new Color(0.85f, 0.85f, 0.85f);

        if (labeltype == 1)
        {
            float charstartpos;
            if (alignment == 'c') charstartpos = startpos - (Length(s, fontname) / 2);
            else charstartpos = startpos;

            // Mode 1 makes one label per character with tickers counting down by 0.18, so "abc"
            // gets 0.54, 0.36 and 0.18 and the wave runs along the word.
            float currentticker = 0.18f * s.Length;

            for (int i = 0; i < s.Length; i++)
            {
                if (alignment == 'c') charstartpos += Length(s[i].ToString(), fontname) / 2f;
                AddSublabel(s[i].ToString(), labeltype, currentticker, fontname, charstartpos);
                labels[labels.Count - 1].color = clr;
                if (alignment == 'c')
                {
                    labels[labels.Count - 1].alignment = FLabelAlignment.Center;
                    charstartpos += Length(s[i].ToString(), fontname) / 2f;
                }
                else if (alignment == 'l')
                {
                    labels[labels.Count - 1].alignment = FLabelAlignment.Left;
                    charstartpos += Length(s[i].ToString(), fontname);
                }
                currentticker -= 0.18f;
            }
        }
        else {
            AddSublabel(s, labeltype, 0, fontname, startpos);
            labels[labels.Count - 1].color = clr;
            if (alignment == 'c') labels[labels.Count - 1].alignment = FLabelAlignment.Center;
            else if (alignment == 'l') labels[labels.Count - 1].alignment = FLabelAlignment.Left;
        }
    }

    void AddSublabel(string s, int modeid, float initticker, string fontname, float xpos)
    {
        labels.Add(new FLabel(fontname, s));
        labels[labels.Count - 1].x = xpos;
        AddChild(labels[labels.Count - 1]);
        labeltypes.Add(modeid);
        labeltickers.Add(initticker);
    }

    public static float Length(string s, string fontname)
    {
        float len = 0;
        for (int i = 0; i < s.Length; i++)
        {
            // Each table width is doubled; a character missing from the table makes the dictionary
            // lookup throw, so text should pass through ParseString first.
            len += FontData.charlen[s[i]] * 2;
        }
        return len;
    }

    void DoEffect(int effect, int slot)
    {
        if (effect == 1)
        {
            // For a ticker t in [0, 0.5) the inner term is 0 at t=0 and t=0.5 and peaks at t=0.25
            // with 4.5 raised to 0.75; the second half of each cycle is mirrored below the
            // baseline.
            labels[slot].y = Mathf.Pow(Mathf.Abs(Mathf.Abs(0.25f - (labeltickers[slot] % 0.5f)) - 0.25f) * 18, 0.75f);
            if (labeltickers[slot] >= 0.5f) labels[slot].y *= -1;
            // Only 1 is subtracted per call, so a ticker that started above 1, as with strings of
            // six or more characters, is brought back into range on the next frames.
            if (labeltickers[slot] >= 1) labeltickers[slot] -= 1;
        }
    }

    public void Update(float dtime)
    {
        for (int i = 0; i < labels.Count; i++)
        {
            // Mode 0 labels stay still; other modes advance their ticker, but DoEffect moves only
            // mode 1 labels.
            if (labeltypes[i] != 0)
            {
                labeltickers[i] += dtime;
                // Mode 1 tickers run at 1.75 times real time, so one full up-and-down cycle takes
                // about 0.57 seconds.
                if (labeltypes[i] == 1) labeltickers[i] += dtime * 0.75f;
                if (labeltickers[i] >= 0) DoEffect(labeltypes[i], i);
            }
        }
    }
}

public class FontData
{
    public static Dictionary<int, int> charlen = new Dictionary<int, int>() {
        {32, 4}, {33, 3}, {34, 6}, {35, 7}, {36, 6}, {37, 9}, {38, 7}, {39, 3},
        {40, 4}, {41, 4}, {42, 6}, {43, 7}, {44, 3}, {45, 4}, {46, 3}, {47, 4},
        {48, 6}, {49, 4}, {50, 6}, {51, 6}, {52, 7}, {53, 6}, {54, 6}, {55, 6},
        {56, 6}, {57, 6}, {58, 3}, {59, 3}, {60, 6}, {61, 6}, {62, 6}, {63, 6},
        {64, 8}, {65, 8}, {66, 7}, {67, 7}, {68, 7}, {69, 6}, {70, 6}, {71, 7},
        {72, 7}, {73, 3}, {74, 7}, {75, 7}, {76, 6}, {77, 8}, {78, 7}, {79, 7},
        {80, 6}, {81, 7}, {82, 7}, {83, 6}, {84, 7}, {85, 7}, {86, 8}, {87, 8},
        {88, 8}, {89, 7}, {90, 6}, {91, 4}, {92, 4}, {93, 4}, {94, 7}, {95, 6},
        {96, 4}, {97, 6}, {98, 6}, {99, 6}, {100, 6}, {101, 6}, {102, 5}, {103, 6},
        {104, 6}, {105, 3}, {106, 4}, {107, 6}, {108, 3}, {109, 8}, {110, 6}, {111, 6},
        {112, 6}, {113, 6}, {114, 5}, {115, 5}, {116, 5}, {117, 6}, {118, 6}, {119, 8},
        {120, 6}, {121, 6}, {122, 5}, {123, 5}, {124, 2}, {125, 5}, {126, 7}};
    
    public static string ParseString(string instr)
    {
        // Every character code is checked, so nothing outside the table reaches Length.
        for (int i = 0; i <= char.MaxValue; i++)
        {
            // The replacement '?' is itself a key in the table, so replaced characters measure
            // normally.
            if (instr.Contains(((char)i).ToString()) && !charlen.ContainsKey(i))
                instr = instr.Replace(Convert.ToChar(i), '?');
        }
        return instr;
    }
}
