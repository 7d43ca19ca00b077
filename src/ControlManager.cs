/*
 * Merges keyboard bindings from a KBManager with up to four SDL gamepads into per-player action
 * queries such as KeyDown with Shoot. Handlers on the static Gamepad events collect button presses
 * and releases per controller in padpressed and padreleased. Update clears those lists, samples
 * each configured stick and advances SDLManager. It then adds stick crossings of ±0.5 as presses
 * or releases of the action's mapped button. Players map to controllers through padassignments and
 * actions to buttons through padconfig, where the Guide button marks an unmapped action.
 */
using UnityEngine;
using System.Collections.Generic;

public class ControlManager {

	/// <summary>
	/// Button indices pressed on each controller since the last Update, filled by ButtonDown and by
	/// Update's stick checks; a repeated press adds a duplicate, which Contains ignores.
	/// </summary>
	List<int>[] padpressed;
	List<int>[] padreleased;
	/// <summary>
	/// Stick positions sampled just before SDLManager.Instance.Update, so Update's comparisons span
	/// one SDL update.
	/// </summary>
	Vector2[] prevstick;
	KBManager kb;
	/// <summary>
	/// Player number after a keyboard press, controller index after a gamepad press; lastwasgamepad
	/// tells which.
	/// </summary>
	int lastindex;
	/// <summary>
	/// Starts as the identity and ReassignController keeps it a permutation of 0 to 3, which
	/// GetController relies on to find every player.
	/// </summary>
	int[] padassignments;  // padassignments[controlid] = playerid;
	Dictionary<string, SdlGamepad.ButtonIndex>[] padconfig;  // padconfig[controlid][action]
	/// <summary>
	/// Which stick of each pad supplies the horizontal direction, and padsticky the vertical; both
	/// start at 0.
	/// </summary>
	int[] padstickx;  // stick number
	int[] padsticky;  // stick number
	
	bool lastwasgamepad;
	
	public ControlManager()
	{
		SDLManager.Instance.PollForConnectedGamepads();
		kb = new KBManager();
		
		padpressed = new List<int>[4];
		padreleased = new List<int>[4];
		prevstick = new Vector2[4];
		for (int i = 0; i < 4; i++)
		{
			padpressed[i] = new List<int>();
			padreleased[i] = new List<int>();
			prevstick[i] = Vector2.zero;
		}
		
		padassignments = new int[]{0,1,2,3};
		// These are static events, so every constructed manager, including one built through
		// ControlManagerL's base() call, receives every pad's button events.
		Gamepad.OnButtonUp += ButtonUp;
		Gamepad.OnButtonDown += ButtonDown;
		
		padconfig = new Dictionary<string, SdlGamepad.ButtonIndex>[4];
		padstickx = new int[4];
		padsticky = new int[4];
		for (int i = 0; i < 4; i++)
		{
			padconfig[i] = new Dictionary<string, SdlGamepad.ButtonIndex>();
			padconfig[i].Add("Shoot", SdlGamepad.ButtonIndex.A);
			padconfig[i].Add("Back", SdlGamepad.ButtonIndex.B);
			padconfig[i].Add("Special", SdlGamepad.ButtonIndex.X);
			padconfig[i].Add("Pause", SdlGamepad.ButtonIndex.Start);
			padconfig[i].Add("Left", SdlGamepad.ButtonIndex.Left);
			padconfig[i].Add("Right", SdlGamepad.ButtonIndex.Right);
			padconfig[i].Add("Up", SdlGamepad.ButtonIndex.Up);
			padconfig[i].Add("Down", SdlGamepad.ButtonIndex.Down);
			
			padstickx[i] = 0;
			padsticky[i] = 0;
		}
	
	}
	
	public void ButtonDown(Gamepad gamepad, int buttonIndex)
	{
		// gamepad.index is used directly as the array index, so it has to be 0 to 3.
		padpressed[gamepad.index].Add(buttonIndex);
		lastindex = gamepad.index;
		lastwasgamepad = true;
	}
	
	public void ButtonUp(Gamepad gamepad, int buttonIndex)
	{
		padreleased[gamepad.index].Add(buttonIndex);
	}
	
	public virtual int LastControllerPressed	//  use LastPlayerPressed for menus
	{
		get { return lastindex; }
	}
	
	public virtual int LastPlayerPressed	// should be called by menus
	{
		get {
			// Example: with padassignments {2,1,0,3}, a press on controller 0 reports player 2.
			if (lastwasgamepad)
				return padassignments[lastindex];
			return lastindex;
		}
	}
	
	public virtual int GetStick(char axis, int controlid)
	{
		if (axis == 'X' || axis == 'x')
			return padstickx[controlid];
		else if (axis == 'Y' || axis == 'y')
			return padsticky[controlid];
		// -1 for any axis letter other than X or Y.
		return -1;
	}
	
	public virtual string GetAxis(char axis, int controlid)
	{
		if (axis == 'X' || axis == 'x')
			return "Stick " + padstickx[controlid] + ".X";
		else if (axis == 'Y' || axis == 'y')
			return "Stick " + padsticky[controlid] + ".Y";
		return " ";
	}
	
	public virtual SdlGamepad.ButtonIndex GetActionID(string Action, int padid)
	{
		// Guide is the no-mapping value, returned for pads outside 0 to 3 and for actions absent
		// from padconfig.
		if (padid < 0 || padid > 3)
			return SdlGamepad.ButtonIndex.Guide;
		if (padconfig[padid].ContainsKey(Action))
			return padconfig[padid][Action];
		return SdlGamepad.ButtonIndex.Guide;
	}
	
	public virtual KeyCode GetKeyCode(string Action, int playerid)
	{
		if (!kb.HasKey(Action, playerid))
			return KeyCode.None;
		return kb.GetKeyCode(Action, playerid);
	}
	
	public virtual int GetController(int playerid)
	{
		if (playerid < 0 || playerid > 3)
			return -1;
			
		// Linear search of the reverse mapping; -1 if no controller holds the player.
		for (int i = 0; i < 4; i++)
			if (padassignments[i] == playerid)
				return i;
				
		return -1;
	}
	
	public virtual bool KeyHeld(string Action)
	{
		// True if any of the four players holds the action; playerid -1 in the other overload
		// routes here.
		for (int i = 0; i < 4; i++)
			if (KeyHeld(Action, i))
				return true;
		return false;
	}
	
	public virtual bool KeyHeld(string Action, int playerid)
	{
		if (playerid == -1)
			return KeyHeld(Action);
		
		if (playerid < 0 || playerid > 3)
			return false;
			
		// The keyboard is checked first, so a held key answers without reading the gamepad.
		if (kb.KeyHeld(Action, playerid))
			return true;

		int cid = GetController(playerid);
		
		Gamepad pad = Gamepad.GetGamepadAt(cid);
		if (pad == null)
			return false;
		// For directions the stick past ±0.5 counts, and if it does not, the mapped button check
		// below still runs, so the D-pad works too.
		if (Action == "Left")
			if (pad.GetJoystickAt(padstickx[cid]).x < -0.5f)
				return true;
				
		if (Action == "Right")
			if (pad.GetJoystickAt(padstickx[cid]).x > 0.5f)
				return true;

		if (Action == "Up")
			if (pad.GetJoystickAt(padsticky[cid]).y > 0.5f)
				return true;
				
		if (Action == "Down")
			if (pad.GetJoystickAt(padsticky[cid]).y < -0.5f)
				return true;
			
		return pad.IsButtonDown((int)GetActionID(Action, cid));
	}
	
	public virtual bool KeyUp(string Action)
	{
		for (int i = 0; i < 4; i++)
			if (KeyUp(Action, i))
				return true;
		return false;
	}
	

	public virtual bool KeyUp(string Action, int playerid)
	{
		if (playerid == -1)
			return KeyUp(Action);
		if (playerid < 0 || playerid > 3)
			return false;
		if (kb.KeyUp(Action, playerid))
			return true;
		
		// Release is found by looking for the action's mapped button in this controller's list, so
		// stick releases added by Update count as well.
		if (padreleased[GetController(playerid)].Contains((int)GetActionID(Action, GetController(playerid))))
			return true;
	
		return false;
	}
	
	public virtual bool KeyDown(string Action)
	{
		for (int i = 0; i < 4; i++)
			if (KeyDown(Action, i))
				return true;
		return false;
	}
	
	public virtual bool KeyDown(string Action, int playerid)
	{
		if (playerid == -1)
			return KeyDown(Action);
		
		if (playerid < 0 || playerid > 3)
			return false;
			
		// A keyboard press records the player; a gamepad press records the controller index, which
		// LastPlayerPressed maps back to a player.
		if (kb.KeyDown(Action, playerid))
		{
			lastindex = playerid;
			lastwasgamepad = false;
			return true;
		}

		if (padpressed[GetController(playerid)].Contains((int)GetActionID(Action, GetController(playerid))))
		{
			lastindex = GetController(playerid);
			lastwasgamepad = true;
			return true;
		}
	
		return false;
	}
	
	public virtual float XAxis(int id)
	{
		// Digital input wins, and KeyHeld also counts the stick past ±0.5, so the raw value below
		// is returned only between the 0.1 dead zone and 0.5. Example: x 0.3 returns 0.3, x 0.7
		// returns 1, x 0.05 returns 0.
		if (KeyHeld("Left", id) || kb.KeyHeld("Left", id))
			return -1f;
		if (KeyHeld("Right", id) || kb.KeyHeld("Right", id))
			return 1f;
			
		Gamepad pad = Gamepad.GetGamepadAt(GetController(id));
		if (pad == null)
			return 0f;
		if (Mathf.Abs(pad.GetJoystickAt(padstickx[GetController(id)]).x) < 0.1f)
			return 0f;
		return pad.GetJoystickAt(padstickx[GetController(id)]).x;
	}
	
	public virtual Vector2 Joystick(int padid, int stickid)
	{
		Gamepad pad = Gamepad.GetGamepadAt(padid);
		// Zero when the pad is absent or has no stick with that number.
		if (pad == null || pad.numJoysticks <= stickid)
			return Vector2.zero;
		
		return pad.GetJoystickAt(stickid);
	}
	
	public virtual void SetJoystick(char axis, int padid, int stickid)
	{
		// Stores the number without checking the pad or its stick count, unlike ReassignStick.
		if (axis == 'x' || axis == 'X')
			padstickx[padid] = stickid;
		else if (axis == 'y' || axis == 'Y')
			padsticky[padid] = stickid;
	}
	
	public virtual float YAxis(int id)
	{
		if (KeyHeld("Up", id) || kb.KeyHeld("Up", id))
			return 1f;
		if (KeyHeld("Down", id) || kb.KeyHeld("Down", id))
			return -1f;

		Gamepad pad = Gamepad.GetGamepadAt(GetController(id));
		if (pad == null)
			return 0f;
		if (Mathf.Abs(pad.GetJoystickAt(padsticky[GetController(id)]).y) < 0.1f)
			return 0f;
		return pad.GetJoystickAt(padsticky[GetController(id)]).y;
	}
	
	public virtual void ReassignController(int controlid, int playerid)
	{
		// Swaps players: the controller that held playerid takes controlid's old player. Example:
		// {0,1,2,3} with ReassignController(0, 2) becomes {2,1,0,3}.
		for (int i = 0; i < 4; i++)
			if (padassignments[i] == playerid)
			{
				padassignments[i] = padassignments[controlid];
				break;
			}
		padassignments[controlid] = playerid;
	}
	
	public virtual int NumSticks(int controlid)
	{
		if (controlid < 0 || controlid > 3 || Gamepad.GetGamepadAt(controlid) == null)
			return 0;
		return Gamepad.GetGamepadAt(controlid).numJoysticks;
	}
	
	public virtual void ReassignStick(int controlid, int stickid, char axis)
	{
		// Ignored unless the pad exists and stickid is one of its sticks.
		if (controlid < 0 || controlid > 3 || Gamepad.GetGamepadAt(controlid) == null)
			return;
		if (stickid < 0 || stickid >= Gamepad.GetGamepadAt(controlid).numJoysticks)
			return;
			
		if (axis == 'x' || axis == 'X')
		{
			padstickx[controlid] = stickid;
		}
		else if (axis == 'y' || axis == 'Y')
		{
			padsticky[controlid] = stickid;
		}
		
		
	}
	
	public virtual void SetNewButton(string Action, int padid, SdlGamepad.ButtonIndex buttonid)
	{
		// Guide is refused because it marks an unmapped action, and only action names already
		// present are changed.
		if (padid < 0 || padid > 3 || buttonid == SdlGamepad.ButtonIndex.Guide)
			return;

		if (padconfig[padid].ContainsKey(Action))
			padconfig[padid][Action] = buttonid;
	}
	
	public virtual void SetNewKey(string Action, int playerid, KeyCode kcode)
	{
		kb.SetNewKey(Action, playerid, kcode);
	}
	
	public virtual bool KeyInUse(KeyCode code)
	{
		// True if any of the four players has this key bound.
		if (kb.KeyInUse(0, code))
			return true;
		if (kb.KeyInUse(1, code))
			return true;
		if (kb.KeyInUse(2, code))
			return true;
		if (kb.KeyInUse(3, code))
			return true;
		return false;
	}
	
	public virtual bool ButtonInUse(SdlGamepad.ButtonIndex btn, int padid)
	{
		if (padid < 0 || padid > 3)
			return false;
		// True if any action on this pad is mapped to the button.
		return padconfig[padid].ContainsValue(btn);
	}
	
	public virtual string GetButtonAction(SdlGamepad.ButtonIndex btn, int padid)
	{
		if (padid < 0 || padid > 3)
			return string.Empty;
		if (!ButtonInUse(btn, padid))
			return string.Empty;
		
		// Returns the first action found with this button; SetNewButton allows more than one
		// action per button.
		foreach (string key in padconfig[padid].Keys)
		{
			if (padconfig[padid][key] == btn)
				return key;
		}
		
		return string.Empty;
	}
	
	public virtual bool KeyInUse(int playerid, KeyCode code)
	{
		return kb.KeyInUse(playerid, code);
	}
	
	public virtual void RemoveKeyByValue(KeyCode code)
	{
		// Unbinds the key from every player.
		kb.RemoveKeyByValue(0, code);
		kb.RemoveKeyByValue(1, code);
		kb.RemoveKeyByValue(2, code);
		kb.RemoveKeyByValue(3, code);
	}
	
	public virtual bool AnyPlayerUsableByKeyboard()
	{
		if (PlayerUsableByKeyboard(0))
			return true;
		if (PlayerUsableByKeyboard(1))
			return true;
		if (PlayerUsableByKeyboard(2))
			return true;
		if (PlayerUsableByKeyboard(3))
			return true;
		return false;
	}
	
	/// <summary>
	/// A player counts as keyboard-usable only if all eight actions have a key.
	/// </summary>
	public virtual bool PlayerUsableByKeyboard(int playerid)
	{
		if (!kb.HasKey("Shoot", playerid))
			return false;
		if (!kb.HasKey("Back", playerid))
			return false;
		if (!kb.HasKey("Special", playerid))
			return false;
		if (!kb.HasKey("Pause", playerid))
			return false;
		if (!kb.HasKey("Up", playerid))
			return false;
		if (!kb.HasKey("Down", playerid))
			return false;
		if (!kb.HasKey("Left", playerid))
			return false;
		if (!kb.HasKey("Right", playerid))
			return false;
			
		return true;
	}
	
	public virtual void RemoveKeyByValue(int playerid, KeyCode code)
	{
		kb.RemoveKeyByValue(playerid, code);
	}
	
	public virtual string GetKeyByValue(int playerid, KeyCode code)
	{
		return kb.GetKeyByValue(playerid, code);
	}
	
	/// <summary>
	/// First button recorded for this pad since the last Update, or -1 if none.
	/// </summary>
	public virtual int GetLastButton(int padid)
	{
		if (padpressed[padid].Count > 0)
			return padpressed[padid][0];
		return -1;
	}
	
	public static SdlGamepad.ButtonIndex ToButton(int id)
	{
		// Plain cast with no range check on id.
		return (SdlGamepad.ButtonIndex)id;
	}
	
	protected virtual void ResetGamepadControls(int padid)
	{
		// Same defaults as the constructor.
		padconfig[padid]["Shoot"] = SdlGamepad.ButtonIndex.A;
		padconfig[padid]["Back"] = SdlGamepad.ButtonIndex.B;
		padconfig[padid]["Special"] = SdlGamepad.ButtonIndex.X;
		padconfig[padid]["Pause"] = SdlGamepad.ButtonIndex.Start;
		padconfig[padid]["Up"] = SdlGamepad.ButtonIndex.Up;
		padconfig[padid]["Down"] = SdlGamepad.ButtonIndex.Down;
		padconfig[padid]["Left"] = SdlGamepad.ButtonIndex.Left;
		padconfig[padid]["Right"] = SdlGamepad.ButtonIndex.Right;
		padstickx[padid] = 0;
		padsticky[padid] = 0;
	}
	
	public bool ControllerCorrupt(int padid)
	{
		// Any action mapped to Guide counts as corrupt, and the pad's buttons and sticks are reset
		// to defaults. The constructor adds all eight keys and SetNewButton only replaces values,
		// so these lookups always find their key.
		bool corrupt = false;
		if (padconfig[padid]["Shoot"] == SdlGamepad.ButtonIndex.Guide)
			corrupt = true;
		else if (padconfig[padid]["Back"] == SdlGamepad.ButtonIndex.Guide)
			corrupt = true;
		else if (padconfig[padid]["Special"] == SdlGamepad.ButtonIndex.Guide)
			corrupt = true;
		else if (padconfig[padid]["Pause"] == SdlGamepad.ButtonIndex.Guide)
			corrupt = true;
		else if (padconfig[padid]["Up"] == SdlGamepad.ButtonIndex.Guide)
			corrupt = true;
		else if (padconfig[padid]["Down"] == SdlGamepad.ButtonIndex.Guide)
			corrupt = true;
		else if (padconfig[padid]["Left"] == SdlGamepad.ButtonIndex.Guide)
			corrupt = true;
		else if (padconfig[padid]["Right"] == SdlGamepad.ButtonIndex.Guide)
			corrupt = true;
		
		if (corrupt)
			ResetGamepadControls(padid);
		return corrupt;
	}
	
	public virtual void Update()
	{
		// Clearing first means the lists then hold only this frame's button events and stick
		// crossings, which KeyDown and KeyUp read until the next Update.
		for (int i = 0; i < 4; i++)
		{
			padpressed[i].Clear();
			padreleased[i].Clear();
		}
		for (int i = 0; i < 4; i++)
		{
			if (Gamepad.GetGamepadAt(i) != null)
			{
				// Previous stick values are taken before SDLManager updates the pads, so the
				// checks below compare old and new positions.
				prevstick[i].x = Gamepad.GetGamepadAt(i).GetJoystickAt(padstickx[i]).x;
				prevstick[i].y = Gamepad.GetGamepadAt(i).GetJoystickAt(padsticky[i]).y;
			}
		}
		SDLManager.Instance.Update();
		for (int i = 0; i < 4; i++)
		{
			if (Gamepad.GetGamepadAt(i) != null)
			{
				// A crossing past 0.5 is added as the mapped Right button, so KeyDown cannot tell
				// a stick flick from the D-pad. Example: x going from 0.4 to 0.7 adds Right's
				// button index. Right is tested before Left, so a frame gets at most one
				// horizontal press.
				if (Gamepad.GetGamepadAt(i).GetJoystickAt(padstickx[i]).x > 0.5f && prevstick[i].x <= 0.5f)
				{
					padpressed[i].Add((int)GetActionID("Right", i));
					lastindex = i;
					lastwasgamepad = true;
				}
				else if (Gamepad.GetGamepadAt(i).GetJoystickAt(padstickx[i]).x < -0.5f && prevstick[i].x >= -0.5f)
				{
					padpressed[i].Add((int)GetActionID("Left", i));
					lastindex = i;
					lastwasgamepad = true;
				}
				
				if (Gamepad.GetGamepadAt(i).GetJoystickAt(padsticky[i]).y > 0.5f && prevstick[i].y <= 0.5f)
				{
					padpressed[i].Add((int)GetActionID("Up", i));
					lastindex = i;
					lastwasgamepad = true;
				}
				else if (Gamepad.GetGamepadAt(i).GetJoystickAt(padsticky[i]).y < -0.5f && prevstick[i].y >= -0.5f)
				{
					padpressed[i].Add((int)GetActionID("Down", i));
					lastindex = i;
					lastwasgamepad = true;
				}
				
				// Releases mirror the presses: the stick was beyond ±0.5 and is now back inside.
				if (Gamepad.GetGamepadAt(i).GetJoystickAt(padstickx[i]).x <= 0.5f && prevstick[i].x > 0.5f)
				{
					padreleased[i].Add((int)GetActionID("Right", i));
				}
				else if (Gamepad.GetGamepadAt(i).GetJoystickAt(padstickx[i]).x >= -0.5f && prevstick[i].x < -0.5f)
				{
					padreleased[i].Add((int)GetActionID("Left", i));
				}
				
				if (Gamepad.GetGamepadAt(i).GetJoystickAt(padsticky[i]).y <= 0.5f && prevstick[i].y > 0.5f)
				{
					padreleased[i].Add((int)GetActionID("Up", i));
				}
				else if (Gamepad.GetGamepadAt(i).GetJoystickAt(padsticky[i]).y >= -0.5f && prevstick[i].y < -0.5f)
				{
					padreleased[i].Add((int)GetActionID("Down", i));
				}
				
			}
		}
	}
	

}
