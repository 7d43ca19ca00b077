/*
 * Gives each player its own controller number. Stick directions come from XAxis and YAxis, which
 * read the keyboard first and then the Unity axis named XAxis or YAxis plus the player number,
 * with a 0.1 dead zone. Directions count as held at ±0.5 inclusive. Press and release edges
 * compare the current axis with prevstick, which Update fills from the same reads. Other actions
 * read the Unity button named after the action plus the player number, as Shoot0 for player 0.
 */
using UnityEngine;

/// <summary>
/// Reads only the engine's named axes and buttons plus the keyboard, and gamepad remapping calls do
/// nothing or return fixed values. The prevstick, kb and lastindex fields here hide the base ones.
/// Methods that are not overridden still read the base's own state and its separate KBManager.
/// </summary>
public class ControlManagerL : ControlManager {

	Vector2[] prevstick;
	KBManager kb;
	int lastindex;
	
	/// <summary>
	/// base() has already polled for pads and built the base KBManager; this second KBManager is
	/// the one the overrides use.
	/// </summary>
	public ControlManagerL() : base()
	{
		SDLManager.Instance.PollForConnectedGamepads();
		kb = new KBManager();
		
		prevstick = new Vector2[4];
	}
	
	public override int LastControllerPressed
	{
		get { return lastindex; }
	}
	
	/// <summary>
	/// There is no controller mapping here, so player and controller numbers are the same value.
	/// </summary>
	public override int LastPlayerPressed
	{
		get { return lastindex; }
	}
	
	public override int GetStick(char axis, int controlid)
	{
		return 0;
	}
	
	public override string GetAxis(char axis, int controlid)
	{
		if (axis == 'X' || axis == 'x')
			return "Stick 0.X";
		else if (axis == 'Y' || axis == 'y')
			return "Stick 0.Y";
		return " ";
	}
	
	/// <summary>
	/// Guide is the no-mapping value, so every action reads as having no gamepad button.
	/// </summary>
	public override SdlGamepad.ButtonIndex GetActionID(string Action, int padid)
	{
		return SdlGamepad.ButtonIndex.Guide;
	}
	
	public override KeyCode GetKeyCode(string Action, int playerid)
	{
		if (!kb.HasKey(Action, playerid))
			return KeyCode.None;
		return kb.GetKeyCode(Action, playerid);
	}
	
	public override int GetController(int playerid)
	{
		return playerid;
	}
	
	public override bool KeyHeld(string Action)
	{
		for (int i = 0; i < 4; i++)
			if (KeyHeld(Action, i))
				return true;
		return false;
	}
	
	public override bool KeyHeld(string Action, int playerid)
	{
		if (playerid == -1)
			return KeyHeld(Action);
		
		if (playerid < 0 || playerid > 3)
			return false;
		
		if (kb.KeyHeld(Action, playerid))
			return true;
		
		if (Action == "Up")
		{
			// Thresholds are inclusive: exactly 0.5 counts as held here, where the base class
			// needs strictly more.
			if (YAxis(playerid) >= 0.5f)
				return true;
		}
		else if (Action == "Down")
		{
			if (YAxis(playerid) <= -0.5f)
				return true;
		}
		else if (Action == "Right")
		{
			if (XAxis(playerid) >= 0.5f)
				return true;
		}
		else if (Action == "Left")
		{
			if (XAxis(playerid) <= -0.5f)
				return true;
		}
		else if (Input.GetButton(Action + playerid))
		{
			return true;
		}
		
		return false;
	}
	

	public override bool KeyUp(string Action)
	{
		for (int i = 0; i < 4; i++)
			if (KeyUp(Action, i))
				return true;
		return false;
	}
	
	
	public override bool KeyUp(string Action, int playerid)
	{
		if (playerid == -1)
			return KeyUp(Action);
		if (playerid < 0 || playerid > 3)
			return false;
			
		if (kb.KeyUp(Action, playerid))
			return true;
		
		if (Action == "Up")
		{
			// Release means the value saved by Update was at or past 0.5 and the current one is
			// below it. Update has to run after a frame's queries, or prevstick already equals the
			// current value and no edge is seen.
			if (YAxis(playerid) < 0.5f && prevstick[playerid].y >= 0.5f)
				return true;
		}
		else if (Action == "Down")
		{
			if (YAxis(playerid) > -0.5f && prevstick[playerid].y <= -0.5f)
				return true;
		}
		else if (Action == "Right")
		{
			if (XAxis(playerid) < 0.5f && prevstick[playerid].x >= 0.5f)
				return true;
		}
		else if (Action == "Left")
		{
			if (XAxis(playerid) > -0.5f && prevstick[playerid].x <= -0.5f)
				return true;
		}
		else if (Input.GetButtonUp(Action + playerid))
		{
			return true;
		}
		
		return false;
	}
	
	public override bool KeyDown(string Action)
	{
		for (int i = 0; i < 4; i++)
			if (KeyDown(Action, i))
				return true;
		return false;
	}
	
	public override bool KeyDown(string Action, int playerid)
	{
		if (playerid == -1)
			return KeyDown(Action);
		
		if (playerid < 0 || playerid > 3)
			return false;
			
		// lastindex changes on keyboard or named-button presses only, never on stick directions.
		if (kb.KeyDown(Action, playerid))
		{
			lastindex = playerid;
			return true;
		}
		if (Action == "Up")
		{
			// Example: YAxis 0.6 with a saved y of 0.3 is an Up press; with a saved 0.6 it is not.
			if (YAxis(playerid) >= 0.5f && prevstick[playerid].y < 0.5f)
				return true;
		}
		else if (Action == "Down")
		{
			if (YAxis(playerid) <= -0.5f && prevstick[playerid].y > -0.5f)
				return true;
		}
		else if (Action == "Right")
		{
			if (XAxis(playerid) >= 0.5f && prevstick[playerid].x < 0.5f)
				return true;
		}
		else if (Action == "Left")
		{
			if (XAxis(playerid) <= -0.5f && prevstick[playerid].x > -0.5f)
				return true;
		}
		else if (Input.GetButtonDown(Action + playerid))
		{
			lastindex = playerid;
			return true;
		}
		
		return false;
	}
	
	public override float XAxis(int id)
	{
		// A held key overrides the axis with full deflection, Left before Right. Example: axis
		// 0.05 gives 0 and 0.4 gives 0.4.
		if (kb.KeyHeld("Left", id))
			return -1f;
		if (kb.KeyHeld("Right", id))
			return 1f;
			
		float v = Input.GetAxis("XAxis" + id);
		if (Mathf.Abs(v) < 0.1f)
			return 0f;
		
		return v;
	}
	
	public override Vector2 Joystick(int padid, int stickid)
	{
		// No gamepad sticks are read, so this is always zero, and SetJoystick below stores
		// nothing.
		return Vector2.zero;
	}
	
	public override void SetJoystick(char axis, int padid, int stickid)
	{
	}
	
	public override float YAxis(int id)
	{
		if (kb.KeyHeld("Up", id))
			return 1f;
		if (kb.KeyHeld("Down", id))
			return -1f;
		
		float v = Input.GetAxis("YAxis" + id);
		if (Mathf.Abs(v) < 0.1f)
			return 0f;
		
		return v;
	}
	
	public override void ReassignController(int controlid, int playerid)
	{
	}
	
	public override int NumSticks(int controlid)
	{
		// Fixed count with no pad behind it.
		return 2;
	}
	
	public override void ReassignStick(int controlid, int stickid, char axis)
	{
	}
	
	public override void SetNewButton(string Action, int padid, SdlGamepad.ButtonIndex buttonid)
	{
	}
	
	public override void SetNewKey(string Action, int playerid, KeyCode kcode)
	{
		kb.SetNewKey(Action, playerid, kcode);
	}
	
	public override bool KeyInUse(KeyCode code)
	{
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
	
	public override bool ButtonInUse(SdlGamepad.ButtonIndex btn, int padid)
	{
		// Every button reports as in use.
		return true;
	}
	
	public override string GetButtonAction(SdlGamepad.ButtonIndex btn, int padid)
	{
		return string.Empty;
	}
	
	public override bool KeyInUse(int playerid, KeyCode code)
	{
		return kb.KeyInUse(playerid, code);
	}
	
	public override void RemoveKeyByValue(KeyCode code)
	{
		kb.RemoveKeyByValue(0, code);
		kb.RemoveKeyByValue(1, code);
		kb.RemoveKeyByValue(2, code);
		kb.RemoveKeyByValue(3, code);
	}
	
	public override bool AnyPlayerUsableByKeyboard()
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
	
	public override bool PlayerUsableByKeyboard(int playerid)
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
	
	public override void RemoveKeyByValue(int playerid, KeyCode code)
	{
		kb.RemoveKeyByValue(playerid, code);
	}
	
	public override string GetKeyByValue(int playerid, KeyCode code)
	{
		return kb.GetKeyByValue(playerid, code);
	}
	
	public override int GetLastButton(int padid)
	{
		// No gamepad buttons are recorded, so there is never a last button.
		return -1;
	}
	
	public override void Update()
	{
		
		// Stores the combined keyboard and axis values, so a held key also sets prevstick to ±1.
		for (int i = 0; i < 4; i++)
		{
			prevstick[i].x = XAxis(i);
			prevstick[i].y = YAxis(i);
		}
	}
	

}
