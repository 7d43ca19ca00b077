/*
 * A lobby tab for one player slot that switches between idle, selected and ready looks.
 * SelectPlayer, Leave and Ready all go through SetTabState, which sets the info-text pose, button
 * art, tab colour and target height, then lays out the icon and text. Update has to run every
 * frame: it slides the tab toward its target height, fades the new tab art in over the old, and
 * refreshes the button when the info animation changes frame.
 */
using System.Linq;
using UnityEngine;

public class PlayerTab : FContainer
{
    FSprite tab;
    /// <summary>
    /// Overlay that fades in the next tab art; once it is opaque, its element is copied to tab and
    /// the overlay is hidden.
    /// </summary>
    FSprite tab2;
    FSprite icon;
    FSprite btn;
    AniManager infotext;

    int playerid;
    int costumeid;

    /// <summary>
    /// Frame of infotext before the latest Update; SetButton compares against it to skip redundant
    /// swaps.
    /// </summary>
    int lastframe;
    float targetheight;

    /// <summary>
    /// Tab states used by SetTabState: 0 is idle, 1 is selected, 2 is ready.
    /// </summary>
    public PlayerTab(int playerslot)
    {
        playerid = playerslot;

        tab = new FSprite("lobby-tab0");
        AddChild(tab);

        tab2 = new FSprite("lobby-tab0");
        tab2.isVisible = false;
        AddChild(tab2);

        icon = new FSprite("lobby-p" + playerid);
        // Before a player joins, the icon takes its slot's tint, so slot 1 shows the blue from
        // CostumeColor.
        SetSlotColor(playerslot);
        icon.y = tab.height / 2 + 8;
        AddChild(icon);

        infotext = new AniManager("lobby-tabtext", 4);
        infotext.AddPose("0,0", "1,1");
        infotext.AddPose("1,2", "1,1");
        infotext.AddPose("3,3", "1,1");
        AddChild(infotext);

        //Button goes at the end, because the scale should change independently
        btn = new FSprite("ui-acceptlg");
        btn.y = infotext.y;
        AddChild(btn);

        // Same height as SetTargetHeight gives state 0, so a new tab starts at rest.
        y = -Game1.HHEIGHT + tab.height / 2;
        targetheight = y;
    }

    private void SetTabState(int tabstate)
    {
        infotext.SetPose(tabstate);
        SetButton();
        SetTabColor(tabstate);
        SetTargetHeight(tabstate);

        if (tabstate != 2)
        {
            infotext.x = 0;
            infotext.y = tabstate == 1 ? 10 : 0;
            btn.y = infotext.y;
            icon.x = 0;
            icon.y = tab.height / 2 + 8;
        }
        else
        {
            // In the ready layout the text is centred on the tab's upper half and the icon moves
            // to the left.
            infotext.y = tab.height / 2 - infotext.height / 2;
            infotext.x = -35 + 50;
            icon.x = -52;
            icon.y = 46;
        }
    }

    private void SetTabColor(int tabstate)
    {
        tab2.alpha = 0;
        tab2.SetElementByName("lobby-tab" + tabstate);
        tab2.isVisible = true;
    }

    private void SetButton()
    {
        //If the frame hasn't changed, skip checking this.
        if (infotext.CurrentFrame == lastframe)
        {
            return;
        }

        if (infotext.CurrentFrame == 0)
        {
            btn.SetElementByName("ui-acceptlg");
        }
        else
        {
            btn.SetElementByName("ui-backlg");
        }

        // Frame 0 shows accept and frame 1 shows back; frame 2 onward hides the button.
        btn.isVisible = infotext.CurrentFrame < 2;
    }

    /// <summary>
    /// Idle shows half the tab above -HHEIGHT, selected 32 units, and ready sits 20 units below it.
    /// </summary>
    private void SetTargetHeight(int tabstate)
    {
        if (tabstate == 0)
        {
            targetheight = -Game1.HHEIGHT + tab.height / 2;
        }
        else if (tabstate == 1)
        {
            targetheight = -Game1.HHEIGHT + 32;
        }
        else
        {
            targetheight = -Game1.HHEIGHT - 20;
        }
    }

    public void SetSlotColor(int costume)
    {
        costumeid = costume;
        icon.color = CostumeColor(costumeid);
    }

    public void SetCostume(int costume)
    {
        costumeid = costume;
        icon.SetElementByName("lobby-fish" + costumeid);
    }

    public int GetCostume
    {
        get { return costumeid; }
    }

    /// <summary>
    /// Costumes 0 to 3 have their own tints; any other value, such as 4, gets the purple default.
    /// </summary>
    Color CostumeColor(int costume)
    {
        switch (costume){
            case 0:
                return new Color(1.00f, 0.4657f, 0.15f);
            case 1:
                return new Color(0.2157f, 0.6589f, 1f);
            case 2:
                return new Color(1.00f, 0.3275f, 0.3275f);
            case 3:
                return new Color(0.3059f, 0.8863f, 0.3059f);
        }

        return new Color(0.8667f, 0.3255f, 1.00f);
    }

    public void SelectPlayer()
    {
        // The costume art is shown untinted once the slot is taken.
        icon.color = Color.white;
        icon.SetElementByName("lobby-fish" + costumeid);
        SetTabState(1);
    }

    public void Leave()
    {
        // Restores the slot number art with the tint for the stored costume id.
        icon.SetElementByName("lobby-p" + playerid);
        icon.color = CostumeColor(costumeid);
        SetTabState(0);
    }

    public void Ready()
    {
        SetTabState(2);
    }

    public void Update(float dtime)
    {
        lastframe = infotext.CurrentFrame;
        infotext.Update(dtime);

        SetButton();

        // Moves 150 units per second toward targetheight; the Min and Max clamps stop exactly on
        // it.
        if (y < targetheight)
        {
            y = Mathf.Min(targetheight, y + 150 * dtime);
        }
        else if (y > targetheight)
        {
            y = Mathf.Max(targetheight, y - 150 * dtime);
        }

        if (tab2.isVisible)
        {
            // Fades in at 3 per second, about a third of a second, then hands the art to tab.
            tab2.alpha = Mathf.Min(1, tab2.alpha + 3 * dtime);
            if (tab2.alpha == 1)
            {
                tab.SetElementByName(tab2.element.name);
                tab2.isVisible = false;
            }
        }
    }
}
