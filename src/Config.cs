/*
 * Shows the controls configuration screen. It fades in, then lets the user choose player 1 to 4
 * and keyboard or gamepad, and move through a grid of bindings. The left column holds the four
 * directions and two stick axes, and the right column holds shoot, cancel, special and start, with
 * an Apply item below. Edits stay pending in keymap, btnmap and stickmap and are shown in rose,
 * while applied bindings show in yellow. ApplyInputs writes the pending edits into game.control.
 * Back fades the screen out, and Done becomes true when state reaches 3.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// The Controls Configuration screen in the titlescreen.
public class Config : GameState
{
	public Config(Game1 g)
	{
		game = g;
		rose = new Color(1f, 0.4f, 0.575f);
		green = new Color(0.4f, 1f, 0.5f);
		
		// state 0 is fading in, 1 is interactive, 2 is fading out and 3 is done.
		state = 0;
		this.alpha = 0.0f;

		FSprite bg1 = new FSprite("title-controlconfigbg");
		this.AddChild(bg1);

		// Player selection
		playertex = new FSprite("title-player");
		playertex.color = Color.cyan;
		playertex.x = -32;
		playertex.y = 90;
		this.AddChild(playertex);

		reconfiguretex = new FSprite("title-reconfigure");
		reconfiguretex.x = -71;
		reconfiguretex.y = 61;
		this.AddChild(reconfiguretex);

		applytex = new FSprite("title-apply");
		applytex.x = 124;
		applytex.y = -100;
		applytex.color = rose;
		this.AddChild(applytex);

		activeplayer = new FLabel("font", "1");
		activeplayer.x = playertex.x + 68;
		activeplayer.y = playertex.y - 2;
		activeplayer.color = Color.cyan;
		this.AddChild(activeplayer);

		inputmethod = new FLabel("font", "Keyboard");
		inputmethod.color = green;
		inputmethod.x = reconfiguretex.x + 140;
		inputmethod.y = reconfiguretex.y - 2;
		this.AddChild(inputmethod);

		usingjoy = new FLabel("font", "Using Joy2");
		usingjoy.y = 31;
		usingjoy.color = new Color(1f, 0.6353f, 0f);
		this.AddChild(usingjoy);

		// inputlabels[0] and inputlabels[1] hold the left and right captions, and leftbtn and
		// rightbtn hold the bound values beside them.
		inputlabels = new FLabel[2][];
		inputlabels[0] = new FLabel[6];
		leftbtn = new FLabel[6];
		for (int i = 0; i < 6; i++)
		{
			string s;
			if (i == 0)
				s = "Up:";
			else if (i == 1)
				s = "Down:";
			else if (i == 2)
				s = "Left:";
			else if (i == 3)
				s = "Right:";
			else if (i == 4)
				s = "X-axis:";
			else
				s = "Y-axis:";
			inputlabels[0][i] = new FLabel("font", s);
			inputlabels[0][i].alignment = FLabelAlignment.Right;
			inputlabels[0][i].x = -175;
			// Rows step down 22 units from -1, so row 3 sits at -67.
			inputlabels[0][i].y = -1 - i * 22;
			this.AddChild(inputlabels[0][i]);

			leftbtn[i] = new FLabel("font", "Testing...");
			leftbtn[i].alignment = FLabelAlignment.Left;
			leftbtn[i].x = -167;
			leftbtn[i].y = inputlabels[0][i].y;
			this.AddChild(leftbtn[i]);
		}

		inputlabels[1] = new FLabel[4];
		rightbtn = new FLabel[4];
		for (int i = 0; i < 4; i++)
		{
			string s;
			if (i == 0)
				s = "Shoot:";
			else if (i == 1)
				s = "Cancel:";
			else if (i == 2)
				s = "Special:";
			else
				s = "Start:";
			inputlabels[1][i] = new FLabel("font", s);
			inputlabels[1][i].alignment = FLabelAlignment.Right;
			inputlabels[1][i].x = 111;
			inputlabels[1][i].y = -1 - i * 22;
			this.AddChild(inputlabels[1][i]);

			rightbtn[i] = new FLabel("font", "Testing...");
			rightbtn[i].alignment = FLabelAlignment.Left;
			rightbtn[i].x = 121;
			rightbtn[i].y = inputlabels[1][i].y;
			this.AddChild(rightbtn[i]);
		}

		// column 0 is the top selector, where cpostop 0 is the player and 1 is the input method.
		// Columns 1 and 2 are the grid, and cpos is the row; in column 2 a cpos of 4 or more means
		// Apply.
		column = 0;
		cpostop = 0;
		cpos = 0;

		keymap = new Dictionary<string, KeyCode>();
		btnmap = new Dictionary<string, SdlGamepad.ButtonIndex>();
		// Index 0 is the x axis and 1 is the y axis. -1 means no pending stick change.
		stickmap = new int[2]{ -1, -1 };

		cursorl = new FSprite("title-oparwleft");
		cursorl.x = 21;
		cursorl.y = activeplayer.y + 2;
		this.AddChild(cursorl);
		cursorr = new FSprite("title-oparwright");
		cursorr.x = 50;
		cursorr.y = cursorl.y;
		this.AddChild(cursorr);

		// Load keyboard inputs by default
		LoadKeyboardInputs();
	}
	
	private Game1 game;
	private int state;
	private int playernum;
	private int methodnum;
	private int column;
	private int cpostop;
	private int cpos;

	private FSprite applytex;
	private FSprite reconfiguretex;
	private FSprite playertex;
	private FSprite cursorl;
	private FSprite cursorr;
	private FLabel[] leftbtn;
	private FLabel[] rightbtn;
	private FLabel[][] inputlabels;
	private FLabel activeplayer;
	private FLabel inputmethod;
	private FLabel usingjoy;
	// (1, 0.4, 0.575)
	private Color rose;
	// (0.4, 1, 0.5)
	private Color green;
	/// <summary>
	/// Pending keyboard edits keyed by action name such as "Back" or "Pause". KeyCode.None marks an
	/// action to unbind.
	/// </summary>
	private Dictionary<String, KeyCode> keymap;
	/// <summary>
	/// Pending gamepad edits. ButtonIndex.Count is shown blank.
	/// </summary>
	private Dictionary<String, SdlGamepad.ButtonIndex> btnmap;
	private int[] stickmap;
	/// <summary>
	/// True while waiting for a key, button or stick for the selected row.
	/// </summary>
	private bool entering;
	private FLabel linuxwarn;
	private float linuxwarntimer;

	public override Game1.StateType Type { get { return Game1.StateType.CONFIG; } }
	public override bool Done { get { return state == 3; } }

	private void ApplyInputs()
	{
		// Load what we want into the projected player config.
		if (methodnum == 1) {
			// The gamepad path binds the last pressed controller to this player, then writes each
			// pending button and stick before clearing and redrawing.
			game.control.ReassignController(game.control.LastControllerPressed, playernum);
			foreach (string binding in btnmap.Keys) {
				game.control.SetNewButton(binding, game.control.LastControllerPressed, btnmap[binding]);
			}
			if (stickmap[0] != -1)
			{
				game.control.SetJoystick('x', game.control.LastControllerPressed, stickmap[0]);
				stickmap[0] = -1;
			}
			if (stickmap[1] != -1)
			{
				game.control.SetJoystick('y', game.control.LastControllerPressed, stickmap[1]);
				stickmap[1] = -1;
			}
			btnmap.Clear();

			LoadGamepadInputs();
			return;
		}
		// Check whether the player can even use the keyboard at all before doing any further checks
		bool keyboardUsed = false;
		// Looks for any other of the four players that is usable by keyboard. If there is none,
		// the edits are still allowed when no pending key is KeyCode.None. Otherwise it plays the
		// error sound and nothing is written.
		for (int i = 0; i < 4; i++) {
			if (i == playernum)
				continue;
			if (game.control.PlayerUsableByKeyboard(i)) {
				keyboardUsed = true;
				break;
			}
		}
		if (!keyboardUsed && !keymap.ContainsValue(KeyCode.None)) {
			keyboardUsed = true;
		}
		if (!keyboardUsed) {
			game.sfx.Play("error");
			return;
		}
		
		// Load what we want into the projected player config.
		foreach (string binding in keymap.Keys) {
			game.control.SetNewKey(binding, playernum, keymap[binding]);
		}
		keymap.Clear();
		btnmap.Clear();

		LoadKeyboardInputs();
		game.sfx.Play("menuselect");
	}

	private string GetKeyName(string Action, int playerid) 
	{
		// An unbound key (KeyCode.None) is shown as a single space.
		KeyCode keycode = game.control.GetKeyCode(Action, playerid);
		if (keycode == KeyCode.None) {
			return " ";
		} else {
			return keycode.ToString();
		}
	}

	private string GetButtonName(string Action, int playerid)
	{
		if (Action == "X-axis") {
			// Axis rows show the axis name reported for the player's controller. For buttons,
			// Guide counts as unbound and shows as a space.
			return game.control.GetAxis('x', game.control.GetController(playerid));
		} else if (Action == "Y-axis") {
			return game.control.GetAxis('y', game.control.GetController(playerid));
		}
		SdlGamepad.ButtonIndex buttonid = game.control.GetActionID(Action, game.control.GetController(playerid));
		if (buttonid == SdlGamepad.ButtonIndex.Guide) {
			return " ";
		} else {
			return buttonid.ToString();
		}
	}

	// First string needs to simply be button name, not the full string in the label (e.g. "Up")
	private void UpdateKeyName(string Action, string newtext)
	{
		for (int i = 0; i < 6; i++)
		{
			if (inputlabels[0][i].text == Action) {
				leftbtn[i].text = newtext;
				return;
			}
		}
		for (int i = 0; i < 4; i++)
		{
				if (inputlabels[1][i].text == Action) {
				rightbtn[i].text = newtext;
				return;
			}
		}
	}

	private void ReloadInputs()
	{
		// Redraws the labels for the current method. Only 0 and 1 are reachable.
		if (methodnum == 0) {
			LoadKeyboardInputs();
			return;
		} else if (methodnum == 1) {
			LoadGamepadInputs();
			return;
		}
	}

	private void LoadGamepadInputs()
	{
		usingjoy.isVisible = true;
		// The controller index is zero-based, so controller 0 shows as "Joy1".
		usingjoy.text = "Using Joy" + (game.control.GetController(playernum) + 1);
		// Up, Down, Left, Right, Shoot, Back, Special, Pause (In that order)
		UpdateBtnLabel(leftbtn[0], "Up");
		UpdateBtnLabel(leftbtn[1], "Down");
		UpdateBtnLabel(leftbtn[2], "Left");
		UpdateBtnLabel(leftbtn[3], "Right");
		UpdateBtnLabel(leftbtn[4], "X-axis");
		UpdateBtnLabel(leftbtn[5], "Y-axis");
		UpdateBtnLabel(rightbtn[0], "Shoot");
		UpdateBtnLabel(rightbtn[1], "Back");
		UpdateBtnLabel(rightbtn[2], "Special");
		UpdateBtnLabel(rightbtn[3], "Pause");
		return;
	}

	private void UpdateBtnLabel(FLabel lbl, string Action)
	{
		// A pending stick shows as "Stick n.X" in rose, for example stickmap[0] = 1 gives "Stick
		// 1.X". Otherwise the applied axis shows in yellow.
		if (Action.Contains("-axis")) {
			// Get the stick mapped to the relevant axis based on the new stickmap
			int stickenum = Action[0] == 'X' ? 0 : 1;
			if (stickmap[stickenum] != -1) {
				lbl.text = "Stick " + stickmap[stickenum] + "." + Action[0];
				lbl.color = this.rose;
			}
			else {
				lbl.text = game.control.GetAxis(Action[0], game.control.GetController(playernum));
				lbl.color = Color.yellow;
			}
		}
		else if (btnmap.ContainsKey(Action))
		{
			// Count marks a pending unbind, shown blank.
			if (btnmap[Action] == SdlGamepad.ButtonIndex.Count) {
				lbl.text = " ";
			}
			else {
				lbl.text = btnmap[Action].ToString();
			}
			lbl.color = this.rose;
		} else {
			lbl.text = GetButtonName(Action, playernum);
			lbl.color = Color.yellow;
		}

		return;
	}

	private void UpdateKeyLabel(FLabel lbl, string Action)
	{
		// Pending entries show in rose, with None shown blank. Otherwise the applied key shows in
		// yellow.
		if (keymap.ContainsKey(Action)) {
			if (keymap[Action] == KeyCode.None) {
				lbl.text = " ";
			} else {
				lbl.text = keymap[Action].ToString();
			}
			lbl.color = this.rose;
		} else {
			lbl.text = GetKeyName(Action, playernum);
			lbl.color = Color.yellow;
		}
	}

	private void LoadKeyboardInputs()
	{
		usingjoy.isVisible = false;
		// Up, Down, Left, Right, Shoot, Back, Special, Pause (In that order)
		UpdateKeyLabel(leftbtn[0], "Up");
		UpdateKeyLabel(leftbtn[1], "Down");
		UpdateKeyLabel(leftbtn[2], "Left");
		UpdateKeyLabel(leftbtn[3], "Right");
		// Stick axis rows do not apply to the keyboard, so they show a grey "N/A".
		leftbtn[4].text = "N/A";
		leftbtn[4].color = Color.gray;
		leftbtn[5].text = "N/A";
		leftbtn[5].color = Color.gray;
		UpdateKeyLabel(rightbtn[0], "Shoot");
		UpdateKeyLabel(rightbtn[1], "Back");
		UpdateKeyLabel(rightbtn[2], "Special");
		UpdateKeyLabel(rightbtn[3], "Pause");
		return;
	}

	private void RemoveKeymapByKey(KeyCode kcode)
	{
		String key = "none";
		// Removes the first pending action holding this key. "none" means no match was found.
		foreach (KeyValuePair<string, KeyCode> pair in keymap) {
			if (pair.Value == kcode) {
				key = pair.Key;
				break;
			}
		}
		if (key != "none") {
			keymap.Remove(key);
		}
	}

	private void RemoveButtonByKey(SdlGamepad.ButtonIndex btn)
	{
		string bindingName = GetActionByButton(btn);
		if (bindingName != "none") {
			btnmap.Remove(bindingName);
		}
	}

	private string GetActionByButton(SdlGamepad.ButtonIndex btn)
	{
		// Returns the first pending action holding this button, or "none".
		String key = "none";
		foreach (KeyValuePair<string, SdlGamepad.ButtonIndex> pair in btnmap) {
			if (pair.Value == btn) {
				key = pair.Key;
				break;
			}
		}
		return key;
	}

	private void SetKeymap(string Action, KeyCode kcode)
	{
		// Clears any other action pending the same key, so each key is pending for at most one
		// action.
		if (keymap.ContainsValue(kcode)) {
			RemoveKeymapByKey(kcode);
		}
		if (keymap.ContainsKey(Action)) {
			keymap[Action] = kcode;
		} else {
			keymap.Add(Action, kcode);
		}
	}

	private void SetBtnmap(string Action, SdlGamepad.ButtonIndex btn)
	{
		// Handles three cases: the same button already pending, a button pending on another
		// action, or a button held by another action in the applied scheme.
		if (btnmap.ContainsKey(Action) && btnmap[Action] == btn) {
			return; // Nothing to do
		}
		int padid = game.control.GetController(playernum);
		if (btnmap.ContainsValue(btn)) {
			// Swap buttons with the action that already has this one
			string btnAction = GetActionByButton(btn);
			if (btnmap.ContainsKey(Action)) {
				btnmap[btnAction] = btnmap[Action];
			} else {
				btnmap[btnAction] = game.control.GetActionID(Action, padid);
			}
			btnmap[Action] = btn;
			return;
		}
		// Another action holds this button in the applied scheme, so it takes this action's button.
		bool hadDupe = game.control.GetButtonAction(btn, padid) != Action;
		// Guide here means this action had no earlier pending button.
		SdlGamepad.ButtonIndex newDupeButton = SdlGamepad.ButtonIndex.Guide; // Invalid button
		if (btnmap.ContainsKey(Action)) {
			newDupeButton = btnmap[Action];
			btnmap[Action] = btn;
		} else {
			btnmap.Add(Action, btn);
		}
		if (game.control.ButtonInUse(btn, game.control.GetController(playernum)) && hadDupe) {
			// We decided against Guide in this case. Note that a button clash with the Guide button shouldn't be possible anyway, first clause is just for defensiveness
			if (newDupeButton == SdlGamepad.ButtonIndex.Guide) {
				newDupeButton = game.control.GetActionID(Action, padid);
			}
			string btnAction = game.control.GetButtonAction(btn, padid);
			if (btnmap.ContainsKey(btnAction)) {
				btnmap[btnAction] = newDupeButton;
			} else {
				btnmap.Add(btnAction, newDupeButton);
			}
		}
	}

	// Maps the sticknumber axis to given axis
	private void SetStickmap(char axis, int sticknum)
	{
		if (axis == 'x') {
			if (stickmap[0] == sticknum) {
				return; // Nothing to do
			}
			// Choosing the stick already applied to this axis clears the pending entry instead of
			// storing a duplicate.
			if (game.control.GetStick('x', game.control.LastControllerPressed) == sticknum) {
				// This removes the given stick being mapped to axis
				stickmap[0] = -1;
			} else {
				stickmap[0] = sticknum;
			}
		} else {
			if (stickmap[1] == sticknum) {
				return; // Nothing to do
			}
			if (game.control.GetStick('y', game.control.LastControllerPressed) == sticknum) {
				stickmap[1] = -1;
			} else {
				stickmap[1] = sticknum;
			}
		}
	}

	private void Error(Errors errorid)
	{
		// Every error id plays the same "error" sound.
		switch (errorid) {
			case Errors.KEYINUSE:
				game.sfx.Play("error");
				return;
				
			case Errors.CONTROLLERINUSE:
				game.sfx.Play("error");
				return;
				
			default:
				game.sfx.Play("error");
				break;
		}
	}

	private bool KeyInUse(KeyCode kcode)
	{
		// Check whether in use by anyone, if no, return false, if yes, check if this player is who is using it, if yes, return false.
		// Else, necessarily in use by someone else. Check whether it's still been taken (if in keymap), if not, false, if yes, true.
		if (!game.control.KeyInUse(kcode)) {
			return false;
		} else if (!game.control.KeyInUse(playernum, kcode)) {
			return true;
		} else if (keymap.ContainsKey(game.control.GetKeyByValue(playernum, kcode))) {
			return false;
		} else {
			return true;
		}
	}
	
	public override void Update(float dtime)
	{
		if (state == 0) // Fade In
		{
			this.alpha = Mathf.Min(1f, this.alpha + dtime * 4.0f);
			if (this.alpha == 1f)
				this.state = 1;
		}
		else if (state == 1) // Player config
		{
			if (entering) {
				// Escape or gamepad B cancels the capture and restores the labels.
				if (Input.GetKeyDown(KeyCode.Escape) || game.control.GetLastButton(game.control.LastControllerPressed) == (int)SdlGamepad.ButtonIndex.B) {
					this.ReloadInputs();
					entering = false;
					return;
				}

				// The action name is the caption minus its trailing colon, with "Cancel" and
				// "Start" mapped to "Back" and "Pause". For example, "Start:" becomes "Pause".
				// column-1 selects the caption array.
				String btnaction = inputlabels[column-1][cpos].text;
				btnaction = btnaction.Remove(btnaction.Length-1, 1);
				if (btnaction == "Cancel") {
					btnaction = "Back";
				} else if (btnaction == "Start") {
					btnaction = "Pause";
				}

				if (methodnum == 0) {
					if (Input.anyKeyDown) {
						KeyCode lastkey = KBManager.GetLastKey();
						// Pressing the key already applied to this action drops any pending edit
						// for the action and for the key.
						if (game.control.GetKeyCode(btnaction, playernum) == lastkey) {
							if (keymap.ContainsValue(lastkey)) {
								this.RemoveKeymapByKey(lastkey);
							}
							if (keymap.ContainsKey(btnaction)) {
								keymap.Remove(btnaction);
							}

							ReloadInputs();

							entering = false;
							return;
						}

						// A rejected key leaves entering true, so the user can press another key.
						if (KeyInUse(lastkey)) {
							Error(Errors.CONTROLLERINUSE);
							return;
						}

						SetKeymap(btnaction, lastkey);
						ReloadInputs();
						entering = false;
					}
				} else {
					// Movement - Stick deflection assignment
					if (cpos > 3)
					{
						// Stick rows read the last pressed controller. The first stick deflected
						// past 0.45 is taken, for the x axis on row 4 and the y axis on row 5.
						int padid = game.control.LastControllerPressed;
						// Check for analog stick deflection for any sticks; if detected, then store it and set entering to false
						for (int j = 0, numsticks = game.control.NumSticks(padid); j < numsticks; j++)
						{
							Vector2 axes = game.control.Joystick(padid, j);
							if (Mathf.Abs(axes.magnitude) > 0.45f) {
								SetStickmap(cpos == 4 ? 'x' : 'y', j);
								
								ReloadInputs();
								entering = false;
								break;
							}
						}
					} else {
						int lastbtn = game.control.GetLastButton(game.control.LastControllerPressed);
						// -1 means no button was pressed this frame.
						if (lastbtn != -1) {
							SdlGamepad.ButtonIndex btn = ControlManager.ToButton(lastbtn);
							// Pressing the applied button drops the pending edits, as for keys.
							if (game.control.GetActionID(btnaction, game.control.GetController(playernum)) == btn) {
								if (btnmap.ContainsValue(btn)) {
									this.RemoveButtonByKey(btn);
								}
								if (btnmap.ContainsKey(btnaction)) {
									btnmap.Remove(btnaction);
								}

								this.ReloadInputs();

								entering = false;
								return;
							}
							this.SetBtnmap(btnaction, btn);
							this.ReloadInputs();
							entering = false;
						}
					}
				}
				return;
			} else {			
			if (this.column == 0) // Column selection
			{
				if (game.control.KeyDown("Up") && cpostop == 1)
				{
					reconfiguretex.color = Color.white;
					playertex.color = Color.cyan;
					cpostop--;
					cursorl.x = 21;
					cursorl.y = activeplayer.y + 2;
					cursorr.x = 50;
					cursorr.y = cursorl.y;
					game.sfx.Play("menuup");
				}
				else if (game.control.KeyDown("Down") && cpostop == 0)
				{
					reconfiguretex.color = Color.cyan;
					playertex.color = Color.white;
					cpostop++;
					cursorl.x = 11;
					cursorl.y = inputmethod.y + 2;
					cursorr.x = 128;
					cursorr.y = cursorl.y;
					game.sfx.Play("menudown");
				}
				else if (game.control.KeyDown("Down") && cpostop == 1)
				{
					reconfiguretex.color = Color.white;
					column = 1;
					cpos = 0;
					inputlabels[0][0].color = Color.cyan;
					cursorl.isVisible = false;
					cursorr.isVisible = false;
					game.sfx.Play("menudown");
				}
				else if (game.control.KeyDown("Left") || game.control.KeyDown("Right"))
				{
					if (cpostop == 0)
					{
						if (game.control.KeyDown("Right")) {
							// Player numbers wrap over 0 to 3 and are shown as 1 to 4.
							playernum = (playernum + 1) % 4;
						}
						else {
							playernum = playernum == 0 ? 3 : playernum - 1;
						}
						activeplayer.text = (playernum+1).ToString();
					} else if (cpostop == 1) {
						// Controls profile selection
						methodnum = (methodnum + 1)%2;
						if (methodnum == 0) {
							inputmethod.text = "Keyboard";
						} else if (methodnum == 1) {
							inputmethod.text = "Gamepad";
						}
					}
					// Changing the player or the method discards all pending edits.
					keymap.Clear();
					btnmap.Clear();
					stickmap[0] = -1;
					stickmap[1] = -1;
					this.ReloadInputs();
				}
			}
			else
			{
				// Capture starts on rows 0 to 3 of either column, and on stick rows only in the
				// left column with gamepad. On keyboard, those stick rows play an error. In column
				// 2, cpos 4 or more is Apply.
				if ((game.control.KeyDown("Shoot") || Input.GetKeyDown(KeyCode.Return)) && (cpos < 4 || (column == 1 && methodnum == 1)))
				{
					entering = true;
					if (column == 1) {
						leftbtn[cpos].text = "_";
						leftbtn[cpos].color = Color.yellow;
					} else if (column == 2) {
						rightbtn[cpos].text = "_";
						rightbtn[cpos].color = Color.yellow;
					}
				} else if ((game.control.KeyDown("Shoot") || Input.GetKeyDown(KeyCode.Return)) && column == 1) {
					game.sfx.Play("error");
				} else if (game.control.KeyDown("Shoot") || Input.GetKeyDown(KeyCode.Return)) {
					this.ApplyInputs();
					return;
				} else if (Input.GetKeyDown(KeyCode.Delete) && methodnum == 0 && cpos < 4) {
					// Keybinding to none
					String btnaction = inputlabels[column-1][cpos].text;
					btnaction = btnaction.Remove(btnaction.Length-1, 1);
					if (btnaction == "Cancel") {
						btnaction = "Back";
					} else if (btnaction == "Start") {
						btnaction = "Pause";
					}
					keymap[btnaction] = KeyCode.None;
					this.ReloadInputs();
				} else if (game.control.KeyDown("Right") && column == 1)
				{
					column = 2;
					inputlabels[0][cpos].color = Color.white;
					// From stick rows 4 and 5, moving right lands on Apply and keeps cpos.
					if (cpos < 4) {
						inputlabels[1][cpos].color = Color.cyan;
					} else {
						applytex.color = Color.cyan;
					}
					game.sfx.Play("menudown");
				} else if (game.control.KeyDown("Left") && column == 2) {
					column = 1;
					inputlabels[0][cpos].color = Color.cyan;
					// if false, this came from the first column and the pos to update is in the apply button - see above
					if (cpos < 4) {
						inputlabels[1][cpos].color = Color.white;
					} else {
						applytex.color = rose;
					}
					game.sfx.Play("menudown");
				} else if (game.control.KeyDown("Down") && cpos < 5) {
					// Down stops at Apply in column 2 and at row 5 in column 1.
					if (column == 2 && cpos > 3) {
						return;
					} else {
						if (column == 1 || cpos < 4) {
							inputlabels[column-1][cpos].color = Color.white;
						}
						cpos++;
						if (column == 1 || cpos < 4) {
							inputlabels[column-1][cpos].color = Color.cyan;
						} else {
							applytex.color = Color.cyan;
						}
					}
					game.sfx.Play("menudown");
				} else if (game.control.KeyDown("Up") && cpos > 0) {
					// From Apply, Up always returns to row 3, even when cpos was 5.
					if (column == 2 && cpos > 3) {
						// We came from the Apply button
						applytex.color = rose;
						cpos = 3;
					} else {
						inputlabels[column-1][cpos].color = Color.white;
						cpos--;
					}
					inputlabels[column-1][cpos].color = Color.cyan;
					game.sfx.Play("menuup");
				} else if (game.control.KeyDown("Up")) { // cpos == 0
					// Leaving the grid upward returns to the method row, since cpostop is still 1.
					inputlabels[column-1][0].color = Color.white;
					column = 0;
					reconfiguretex.color = Color.cyan;
					cursorl.isVisible = true;
					cursorr.isVisible = true;
					game.sfx.Play("menuup");
				}
			}
			}
			// Capture mode returns earlier, so Back only exits outside capture.
			if (game.control.KeyDown("Back"))
			{
				state++;
				game.sfx.Play("menuback");
			}
		}
		else if (state == 2) // Fade Out
		{
			this.alpha = Mathf.Max(0f, this.alpha - dtime * 4.0f);
			if (this.alpha == 0f)
				state++;
		}
	}

	public enum Errors
	{
		KEYINUSE,
		CONTROLLERINUSE
	}
}
