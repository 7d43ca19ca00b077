/*
 * Difficulty menu panel with six icons in a row, one per choice. The cursor, description box,
 * score label, title and multiplier art all follow the cursor position. Update runs a small state
 * machine: 0 slides the panel into place, 1 takes Left, Right, Shoot and Back, 2 slides it away,
 * and 3 reports Offscreen so Lobby switches to the player screen. Positions 3 and 4 can be locked,
 * which draws them black and makes Shoot play an error sound. Position 0 opens how-to-play and
 * position 5 returns to the title.
 */
using System;
using UnityEngine;

public class DiffSelect : FContainer {
	
	private Game1 game;
	
	private AniManager[] difficon;
	private FSprite multi;
	private FSprite hiscoretex;
	private FSprite difftitle;
	private FSprite banner;
	private FSprite bg;
	private AniManager cursor;
	
	private int cursorpos;
	private int state;
	private int offsetdir;
	private TextBox tbox;
	private FLabel scorelabel;
	
	private float inputdelay;
	private float offset;
	private float offsetvel;
	
	private bool brenabled;
	private bool heartlessenabled;
	
	public DiffSelect(Game1 g, int defaultcursor) {
		
		game = g;
		
		cursorpos = defaultcursor;
		
		// Position 4 unlocks only outside a show build and once BossUnlocked is zero or more;
		// position 3 unlocks with achievement 7.
		brenabled = (!Game1.ShowBuild && game.profile.BossUnlocked >= 0);
		heartlessenabled = game.GetAchievement(7);
		
		bg = new FSprite("lobby-difficultybg");
		// This is the resting y used by state 1; Reopen and state 2 use -bg.height / 2 - HHEIGHT,
		// a full bg.height away.
		y = bg.height / 2 - Game1.HHEIGHT;
		AddChild(bg);
		
		multi = new FSprite("lobby-mult" + cursorpos);
		multi.x = -141;
		multi.y = -181;
		AddChild(multi);
		
		hiscoretex = new FSprite("lobby-highscore");
		hiscoretex.x = 134;
		hiscoretex.y = -179;
		AddChild(hiscoretex);
		
		scorelabel = new FLabel("font", GetScoreLabel(cursorpos));
		scorelabel.alignment = FLabelAlignment.Left;
		scorelabel.x = 134;
		scorelabel.y = -182;
		scorelabel.color = game.bg.BGColor;
		// Blends each channel of the background colour 30% toward 1, so a red of 0.5 becomes 0.5 +
		// 0.5 * 0.3 = 0.65.
		scorelabel.color = new Color(scorelabel.color.r + (1 - scorelabel.color.r) * 0.3f, scorelabel.color.g + (1 - scorelabel.color.g) * 0.3f, scorelabel.color.b + (1 - scorelabel.color.b) * 0.3f);
		AddChild(scorelabel);
		
		banner = new FSprite("lobby-difficulty");
		banner.x = 1;
		banner.y = 102;
		AddChild(banner);
		
		tbox = new TextBox('l', 20, -136, 580, 88, GetDiffDesc(cursorpos), "font");
		AddChild(tbox);
		
		if(cursorpos == 4 && !brenabled) {
			difftitle = new FSprite("lobby-difftitlel");
		}
		else {
			difftitle = new FSprite("lobby-difftitle" + cursorpos);
		}
		difftitle.x = 1;
		difftitle.y = -67;
		AddChild(difftitle);
		
		state = 1;
		
		inputdelay = 0.25f;
		
		difficon = new AniManager[6];
		for(int i = 0; i < 6; i++) {
			difficon[i] = new AniManager("lobby-dificon" + i + "-", 2);
			difficon[i].AddBasicPose(2, 0.4f);
			if(i == cursorpos) {
				difficon[i].alpha = 1f;
			}
			else {
				difficon[i].alpha = 0.5f;
			}
			// Icons sit 96 units apart starting at -252, so positions 0 to 5 span -252 to 228; the
			// cursor uses the same formula.
			difficon[i].x = -252 + 96 * i;
			difficon[i].y = 11;
			AddChild(difficon[i]);
			
			if(i == 3 && !heartlessenabled) {
				difficon[i].color = Color.black;
			}
			
			if(i == 4 && !brenabled) {
				difficon[i].color = Color.black;
			}
		}
		
		cursor = new AniManager("lobby-selection", 2);
		cursor.AddBasicPose(2, 0.3f);
		cursor.x = -252 + 96 * cursorpos;
		cursor.y = 11;
		AddChild(cursor);
		
		offsetdir = 1;
		
		game.sfx.PlayBGMWithIntro("tutorial");
		
	}
	
	/// <summary>
	/// The pipe-delimited numbers are passed to TextBox along with the text; positions outside 0 to
	/// 5 get a fallback message.
	/// </summary>
	string GetDiffDesc(int cpos) {
		
		if(cpos == 0) {
			return "Do a quick review of the basics of gameplay using these handy flash cards. |3|Edutainment at its finest!|0|";
		}
		
		if(cpos == 1) {
			return "|5|The Beginner mode. |0|It's SO beginner, you aren't awarded any awardments. |3|Limited to 2 bosses, and enemies are both fewer and weaker.|0|";
		}
		
		if(cpos == 2) {
			return "|3|Standard Difficulty. |0|Recommended for players familiar with the |4|Way of the Fish|0|.";
		}
		
		if(cpos == 3) {
			if(!heartlessenabled) {
				return "|4|Locked|0|. To prove how violent you can be, you must first prove how peaceful you can be. |3|Earn the Pacifish awardment|0| to unlock this!";
			}
			return "|4|The hard mode. |0|You think you're the big fish in the kiddie pool? |3|More enemies, they're stronger, and |4|you only get one life|3|.|0|";
		}
		
		if(cpos == 4) {
			if(brenabled) {
				return "|6|Bosses only. |0|Rush the bosses as fast as possible and show those bosses who's boss. |3|This is a Timed Rush mode.|0|";
			}
			else if(Game1.ShowBuild) {
				return "|4|Locked|0|. This is a Show Build, and we don't want to show you this mode. |3|It's very mysterious, isn't it|0|?";
			}
			return "|4|Locked|0|. There are many untold secrets of the deep you have yet to discover. |3|Play through the main story|0| to unlock this!";
		}
		
		if(cpos == 5) {
			return "|2|Get outta here! |0|This mode perfectly emulates the main menu by |3|returning you to the main menu|0|.";
		}
		
		return "Description not found. Yell at the developers! Use studio.example's contact stuff.";
	}
	
	/// <summary>
	/// Positions 2 and 5 fall through to HighScore and position 3 shows HighScore2. Position 4
	/// shows the formatted RecordMS only once BossUnlocked equals 5.
	/// </summary>
	string GetScoreLabel(int cpos) {
		
		if(cpos == 0) {
			return "Knowledge!";
		}
		
		if(cpos == 1) {
			return "WEE GUPPY!";
		}
		
		if(cpos == 4) {
			if(!brenabled) {
				return "LOCKED!";
			}
			
			if(game.profile.BossUnlocked != 5) {
				return "NOT SET!";
			}
			return GameData.FormatToTime(game.profile.RecordMS);
		}
		
		if(cpos == 3) {
			if(!heartlessenabled) {
				return "LOCKED!";
			}
			return game.profile.HighScore2.ToString();
		}
		
		return game.profile.HighScore.ToString();
		
	}
	
	void SetNewDiffStuff(int cpos) {
		tbox.NewString(GetDiffDesc(cpos), "font");
		scorelabel.text = GetScoreLabel(cpos);
		
		if(cpos == 3 && !heartlessenabled) {
			difftitle.SetElementByName("lobby-difftitlel");
		}
		else if(cpos == 4 && !brenabled) {
			difftitle.SetElementByName("lobby-difftitlel");
		}
		else {
			difftitle.SetElementByName("lobby-difftitle" + cpos);
		}
		
		multi.SetElementByName("lobby-mult" + cpos);
	}
	
	/// <summary>
	/// Position 4 plays at difficulty 2, reusing the standard setting; every other position maps
	/// directly.
	/// </summary>
	public int Difficulty {
		get {
			if(cursorpos == 4) {
				return 2;
			}
			return cursorpos;
		}
	}
	
	public bool Offscreen {
		get {
			return state == 3;
		}
	}
	
	/// <summary>
	/// inputdelay starts at 0.25, so input is ignored for the first quarter second after
	/// construction.
	/// </summary>
	private bool CanInput {
		get {
			return state == 1 && inputdelay == 0;
		}
	}
	
	/// <summary>
	/// Moving the panel to the offscreen y and setting state 0 makes Update slide it back in, and
	/// Offscreen becomes false.
	/// </summary>
	public void Reopen() {
		state = 0;
		y = -bg.height / 2 - Game1.HHEIGHT;
	}
	
	public int GameMode {
		
		get {
			if(cursorpos == 4) return 2;
			return 1;	
		}
		
	}
	
	private void ResetFloat() {
		
		offsetvel = 0;
		offset = 0;
		offsetdir = 1;
		
	}
	
	private void StepFloat(float dtime) {
		
		// Speed changes by dtime per second and reverses at 0.45 either way; offset is clamped to
		// 0 to 30.
		offsetvel = Math.Min(0.45f, offsetvel + offsetdir * dtime);
		if(offsetvel * offsetdir >= 0.45f) {offsetdir *= -1;}
		
		offset += offsetvel;
		offset = Math.Max(0, Math.Min(offset, 30));
	}
	
	public void Update(float dtime, Lobby lb) {
		
		cursor.Update(dtime);
		difficon[cursorpos].Update(dtime);
		
		if(inputdelay > 0) {
			inputdelay = Mathf.Max(0, inputdelay - dtime);
		}
		
		if(state == 0) {
			// The panel moves 900 units per second, and Min lands exactly on the resting y, so the
			// equality check ends state 0.
			y = Math.Min(bg.height / 2 - Game1.HHEIGHT, y + 900 * dtime);
			if(y == bg.height / 2 - Game1.HHEIGHT) {state++;}
			return;
		}
		
		if(state == 1 && CanInput) {
			// The previous offset is removed before stepping, so the icon ends at its base y plus
			// the new offset instead of drifting.
			difficon[cursorpos].y -= offset;
			StepFloat(dtime);
			difficon[cursorpos].y += offset;
			if(game.control.KeyDown("Left") && cursorpos > 0) {
				
				// The old icon drops its offset and returns to base y 11 before focus moves, and
				// ResetFloat starts the new icon's bob from rest.
				difficon[cursorpos].y -= offset;
				ResetFloat();
				cursorpos--;
				cursor.x -= 96;
				difficon[cursorpos].alpha = 1f;
				difficon[cursorpos + 1].alpha = 0.5f;
				SetNewDiffStuff(cursorpos);
				game.sfx.Play("menuup");
			}
			else if(game.control.KeyDown("Right") && cursorpos < 5) {
				
				difficon[cursorpos].y -= offset;
				ResetFloat();
				cursorpos++;
				cursor.x += 96;
				difficon[cursorpos].alpha = 1f;
				difficon[cursorpos - 1].alpha = 0.5f;
				SetNewDiffStuff(cursorpos);
				game.sfx.Play("menudown");
				
			}
			else if(game.control.KeyDown("Back") || (game.control.KeyDown("Shoot") && cursorpos == 5)) {
				// Back always exits to the title, as does Shoot on position 5.
				game.ChangeGameState(Game1.StateType.TITLE, false, true);
				game.sfx.Play("menuback");
			}
			else if(game.control.KeyDown("Shoot") && cursorpos == 0) {
				game.ChangeGameState(Game1.StateType.HOWTOPLAY, true, false);
			}
			else if(game.control.KeyDown("Shoot") && cursorpos == 4 && !brenabled) {
				game.sfx.Play("error");
			}
			else if(game.control.KeyDown("Shoot") && cursorpos == 3 && !heartlessenabled) {
				game.sfx.Play("error");
			}
			else if(game.control.KeyDown("Shoot")) {
				// Any other Shoot starts the slide out and creates the selection screen now, but
				// Lobby shows that screen only once state 3 is reached. Boss rush, and every
				// choice on the Vita build, use the single-player screen.
				state = 2;
				game.sfx.Play("menuselect");
				lb.StartLobby(GameMode == 2 || Game1.Build == Game1.PLATFORM.VITA);
			}
			
			return;
		}
		
		if(state == 2) {	
			// The mirror of state 0: the panel slides at 900 per second to the offscreen y, and
			// state 3 then matches no branch, so it stays put.
			y = Math.Max(-bg.height / 2 - Game1.HHEIGHT, y - 900 * dtime);
			if(y == -bg.height / 2 - Game1.HHEIGHT) {state++;}
		}
		
	}
		
}
