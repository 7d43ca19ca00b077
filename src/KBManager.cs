using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/**
 * Stores direciton keys for every supported player. Up to 4!
 */
public class KBManager
{
    /// <summary>
    /// One map per player id 0 to 3, keyed by action name. The -1 overloads below read all four
    /// maps.
    /// </summary>
    private Dictionary<string, KeyCode>[] keymap;

    public KBManager()
    {
        // Player 1 gets working defaults. Players 2 to 4 get every action bound to KeyCode.None,
        // so HasKey stays false for them until SetNewKey rebinds it.
        keymap = new Dictionary<string, KeyCode>[4];

        /*PLAYER 1. The default keyboard.*/
        keymap[0] = new Dictionary<string, KeyCode>();
        keymap[0].Add("Shoot", KeyCode.C);
        keymap[0].Add("Back", KeyCode.X);
        keymap[0].Add("Special", KeyCode.Z);
        keymap[0].Add("Pause", KeyCode.Space);
        keymap[0].Add("Up", KeyCode.UpArrow);
        keymap[0].Add("Down", KeyCode.DownArrow);
        keymap[0].Add("Left", KeyCode.LeftArrow);
        keymap[0].Add("Right", KeyCode.RightArrow);

        /*PLAYER 2. By default, this has no keys*/
        keymap[1] = new Dictionary<string, KeyCode>();
        keymap[1].Add("Shoot", KeyCode.None);
        keymap[1].Add("Back", KeyCode.None);
        keymap[1].Add("Special", KeyCode.None);
        keymap[1].Add("Pause", KeyCode.None);
        keymap[1].Add("Up", KeyCode.None);
        keymap[1].Add("Down", KeyCode.None);
        keymap[1].Add("Left", KeyCode.None);
        keymap[1].Add("Right", KeyCode.None);

        /*PLAYER 3. By default, this has no keys*/
        keymap[2] = new Dictionary<string, KeyCode>();
        keymap[2].Add("Shoot", KeyCode.None);
        keymap[2].Add("Back", KeyCode.None);
        keymap[2].Add("Special", KeyCode.None);
        keymap[2].Add("Pause", KeyCode.None);
        keymap[2].Add("Up", KeyCode.None);
        keymap[2].Add("Down", KeyCode.None);
        keymap[2].Add("Left", KeyCode.None);
        keymap[2].Add("Right", KeyCode.None);

        /*PLAYER 4. By default, this has no keys*/
        keymap[3] = new Dictionary<string, KeyCode>();
        keymap[3].Add("Shoot", KeyCode.None);
        keymap[3].Add("Back", KeyCode.None);
        keymap[3].Add("Special", KeyCode.None);
        keymap[3].Add("Pause", KeyCode.None);
        keymap[3].Add("Up", KeyCode.None);
        keymap[3].Add("Down", KeyCode.None);
        keymap[3].Add("Left", KeyCode.None);
        keymap[3].Add("Right", KeyCode.None);
    }

    public bool HasKey(string Action, int playerid)
    {
        // False both when the action is missing and when it is bound to KeyCode.None.
        return keymap[playerid].ContainsKey(Action) && keymap[playerid][Action] != KeyCode.None;
    }

    public KeyCode GetKeyCode(string Action, int playerid)
    {
        if (HasKey(Action, playerid))
        {
            return keymap[playerid][Action];
        }

        return KeyCode.None;
    }

    public static KeyCode GetLastKey()
    {
        // Returns the lowest-numbered key pressed this frame. Codes 323 and above are never
        // reported.
        for (int i = 0; i < 323; i++)
        {
            if (Input.GetKeyDown((KeyCode)i))
            {
                return (KeyCode)i;
            }
        }

        return KeyCode.None;
    }
    /**
     * -1 corresponds to checking all players' keys for a held key.
     */
    public bool KeyHeld(string Action)
    {
        for(int i = 0; i < 4; i++)
        {
            if (KeyHeld(Action, i))
            {
                return true;
            }
        }

        return false;
    }

    /**
     * WARINING: This should ONLY be called under a situation where you can't figure out the player id.
     * EVERY OTHER TIME, always add -1 to even the default call.
     * 
     * Checks if a key has been held down. That is, it returns true for EVERY frame that key has been
     * held down. If the Player's KBManager doesn't have the key inside, of course returns false.
     */
    public bool KeyHeld(string Action, int playerid)
    {
        // -1 goes to the all-player overload, which only passes ids 0 to 3, so this cannot recurse
        // again.
        if(playerid == -1)
        {
            return KeyHeld(Action);
        }

        // Any other out-of-range id gives false rather than an index exception.
        if(playerid < 0 || playerid > 3)
        {
            return false;
        }

        if (!keymap[playerid].ContainsKey(Action))
        {
            Debug.Log("P" + playerid + " doesn't have " + Action);

            return false;
        }

        return Input.GetKey(keymap[playerid][Action]);
    }

    /**
    * WARINING: This should ONLY be called under a situation where you can't figure out the player id.
    * EVERY OTHER TIME, always add -1 to even the default call.
    * 
    * By default it will search the action for all 4 players, and return true if any of them match it.
    */
    public bool KeyDown(string Action)
    {
        for (int i = 0; i < 4; i++)
        {
            if (KeyDown(Action, i))
            {
                return true;
            }
        }

        return false;
    }

    /**
     * Checks if the key has just been pushed down. Returns true once and then false on the
     * next frame.
     */
    public bool KeyDown(string Action, int playerid)
    {
        if (playerid == -1)
        {
            return KeyDown(Action);
        }

        if (playerid < 0 || playerid > 3)
        {
            return false;
        }

        if (!keymap[playerid].ContainsKey(Action))
        {
            return false;
        }

        return Input.GetKeyDown(keymap[playerid][Action]);
    }

    /**
    * WARINING: This should ONLY be called under a situation where you can't figure out the player id.
    * EVERY OTHER TIME, always add -1 to even the default call.
    * 
    * By default it will search the action for all 4 players, and return true if any of them match it.
    */
    public bool KeyUp(string Action)
    {
        for (int i = 0; i < 4; i++)
        {
            if (KeyUp(Action, i))
            {
                return true;
            }
        }

        return false;
    }

    /**
     * Checks if the key has just been unpressed. Returns true once and then false on the
     * next frame.
     */
    public bool KeyUp(string Action, int playerid)
    {
        if (playerid == -1)
        {
            return KeyUp(Action);
        }

        if (playerid < 0 || playerid > 3)
        {
            return false;
        }

        if (!keymap[playerid].ContainsKey(Action))
        {
            return false;
        }

        return Input.GetKeyUp(keymap[playerid][Action]);
    }

    /// <summary>
    /// playerid must be 0 to 3; -1 is not accepted here. Other actions already bound to the same
    /// code keep it, so callers wanting unique keys check KeyInUse and RemoveKeyByValue first.
    /// </summary>
    public void SetNewKey(string Action, int playerid, KeyCode newcode)
    {
        if(keymap[playerid].ContainsKey(Action))
        {
            keymap[playerid][Action] = newcode;
        }
        else
        {
            keymap[playerid].Add(Action, newcode);
        }
    }

    public bool KeyInUse(int playerid, KeyCode code)
    {
        // KeyCode.None counts as a value, so this is true for None on every player with an unbound
        // action.
        return keymap[playerid].ContainsValue(code);
    }

    /// <summary>
    /// Checks the eight default actions in fixed order and returns the first match, or null.
    /// Actions added later through SetNewKey are never returned.
    /// </summary>
    public string GetKeyByValue(int playerid, KeyCode code)
    {
        if (keymap[playerid]["Shoot"] == code)
        {
            return "Shoot";
        }

        if (keymap[playerid]["Back"] == code)
        {
            return "Back";
        }

        if (keymap[playerid]["Special"] == code)
        {
            return "Special";
        }

        if (keymap[playerid]["Pause"] == code)
        {
            return "Pause";
        }

        if (keymap[playerid]["Up"] == code)
        {
            return "Up";
        }

        if (keymap[playerid]["Down"] == code)
        {
            return "Down";
        }

        if (keymap[playerid]["Left"] == code)
        {
            return "Left";
        }

        if (keymap[playerid]["Right"] == code)
        {
            return "Right";
        }

        return null;
    }

    public void RemoveKeyByValue(int playerid, KeyCode code)
    {
        // First throws when no action holds the code, so check KeyInUse before calling. Only the
        // first matching action is unbound.
        KeyValuePair<string, KeyCode> pair = keymap[playerid].First(kvp => kvp.Value == code);

        keymap[playerid][pair.Key] = KeyCode.None;
    }
}
