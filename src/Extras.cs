/*
 * Adds the Extras menu: six items across a top strip, with a description box in a bottom strip,
 * and a subpage behind each item. Extras is a state machine. State 0 slides the strips in, state 1
 * reads menu input and state 2 slides them out. The tens (10s, 20s, 30s, 40s, 50s) run the
 * records, credits, hats, awards and chill-party pages. AwardTable and RecordTable each run their
 * own slide-in, wait and slide-out cycle. Extras calls their Update each frame, dims the menu
 * while their Closing flag is false, and removes them once Done is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Scrollable six-row list that shows either awards or hats. The first visible row is cursortop, so
/// rows cursortop..cursortop+5 are on screen.
/// </summary>
public class AwardTable : FContainer
{
	public enum MODE { AWARD, HAT };
	
	/// <summary>
	/// Number of visible rows. It sizes the icon and text arrays and is the largest valid gap
	/// between cursortop and limit.
	/// </summary>
	private static int pagesize = 6;

	private static float TICK = 0.15f;
	/// <summary>
	/// A held direction first repeats after HOLDAMT + TICK = 0.75 s, then every TICK = 0.15 s.
	/// </summary>
	private static float HOLDAMT = 0.6f;

    private Game1 game;
	private FSprite bg, scrollicon, pageicon, toggleicon, scrollbar;
	private FSprite[] icons;
	private TextBox[] tboxes;
	private FLabel tally;
	/// <summary>
	/// state: 0 sliding in, 1 interactive, 2 sliding out, 3 finished. limit is the total number of
	/// entries in the list.
	/// </summary>
	private int state, limit;
	private int cursortop;
	private MODE mode;
	private bool showeffectstext;

	/// <summary>
	/// Seconds that any direction has been held. All four directions share it, and it resets as
	/// soon as none is held.
	/// </summary>
	private float scrollcounter;

	#region Properties

	/// <summary>
	/// Done and Closing let the owner know when to restore its dim overlay and when to remove this
	/// table.
	/// </summary>
	public bool Done { get { return state == 3; } }
	public bool Closing { get { return state == 2; } }

	#endregion

	public AwardTable(Game1 g, MODE tablemode)
	{
		// Starts one screen height below its resting y of 0 and slides up in Update.
		y = -Game1.HEIGHT;

		game = g;
		state = 0;
		cursortop = 0;
		showeffectstext = false;
		mode = tablemode;

		bg = new FSprite("extras-" + (mode == MODE.HAT ? "chapeaubox" : "awardbox"));
		AddChild(bg);

		scrollbar = new FSprite("extras-scroller");
		scrollbar.x = 291;
		scrollbar.y = 85;
		AddChild(scrollbar);

		icons = new FSprite[6];
		tboxes = new TextBox[6];

		if (mode == MODE.HAT)
		{
			// Hat mode has one extra entry past the hats: the final index, limit - 1, is the cape.
			limit = Player.HATS + 1;

			// Rows are stacked 46 units apart. Icons start at y 106 and text boxes at y 102.
			for (int i = 0; i < pagesize; i++)
			{
				icons[i] = new FSprite("hats-hat" + i);
				icons[i].x = -262;
				icons[i].y = 106 - 46 * i;
				AddChild(icons[i]);

				tboxes[i] = new TextBox('l', 30, 102 - 46 * i, 512, 44, "hi", "font");
				AddChild(tboxes[i]);
			}

			tally = new FLabel("font", game.HatCount + "/" + limit);
			// The element names set in the loop are placeholders. ReassignImages replaces them
			// with the real entry for each row.
			ReassignImages();
		}
		else
		{
			limit = AchievementEngine.COUNT;

			for (int i = 0; i < pagesize; i++)
			{
				icons[i] = new FSprite("ui-AL");
				icons[i].x = -262;
				icons[i].y = 106 - 46 * i;
				AddChild(icons[i]);

				tboxes[i] = new TextBox('l', 30, 102 - 46 * i, 512, 44, "hi", "font");
				AddChild(tboxes[i]);
			}

			tally = new FLabel("font", game.AwardCount + "/" + limit);
			ReassignImages();
		}

		tally.x = 250;
		tally.y = -163;
		AddChild(tally);

		FSprite s = new FSprite("ui-dpadysm");
		s.x = -274;
		s.y = -162;
		AddChild(s);

		s = new FSprite("ui-dpadxsm");
		s.x = -166;
		s.y = -162;
		AddChild(s);

		// The Special hint is shown only in hat mode, because only hat mode reacts to Special.
		if (mode == MODE.HAT)
		{
			s = new FSprite("ui-specialsm");
			s.x = -72;
			s.y = -163;
			AddChild(s);
		}

		scrollcounter = 0;
	}

	/// <summary>
	/// Refreshes all six rows from cursortop, then moves the scrollbar. Call it after any change to
	/// cursortop or showeffectstext.
	/// </summary>
	private void ReassignImages()
	{
		for (int i = 0, row; i < pagesize; i++)
		{
			row = i + cursortop;

			if (mode == MODE.AWARD)
			{
				// An earned award shows its own numbered icon. An unearned one shows the shared
				// "ui-AL" element.
				icons[i].SetElementByName("ui-A" + (game.profile.Achievements[row] ? row.ToString() : "L"));
				tboxes[i].NewString("|3|" + game.achievements.CheeveName(row) + "|0| - " + game.achievements.CheeveDesc(row), "font");
			}
			else
			{
				// These listed hat indices use the element name with a "-0" suffix instead of the
				// plain one.
				if (row == 8 || row == 15 || row == 22 || row == 27 || row == 29 || row == 30 || row == 35 || row == 37 || row == 38 || row == 39)
				{
					icons[i].SetElementByName("hats-hat" + row + "-0");
				}
				else if (row == limit - 1)
				{
					icons[i].SetElementByName("hats-cape0");
				}
				else
				{
					icons[i].SetElementByName("hats-hat" + row);
				}

				// The cape is unlocked by profile.Cape. Every other hat is unlocked by its HatInfo
				// entry at the same index.
				if (row == limit - 1)
				{
					if (game.profile.Cape)
					{
						icons[i].color = Color.white;
						if (showeffectstext) { tboxes[i].NewString(Hat.Effect[row], "font"); }
						else { tboxes[i].NewString(Hat.Description[row], "font"); }
					}
					else
					{
						// Locked entries draw their icon in black and show the same placeholder
						// text.
						icons[i].color = Color.black;
						tboxes[i].NewString("??? - ????????? ` (Aquire this hat during Shop Time to unlock it!)", "font");
					}
				}
				else
				{
					if (game.profile.HatInfo[row])
					{
						icons[i].color = Color.white;
					}
					else
					{
						icons[i].color = Color.black;
					}

					if (!game.profile.HatInfo[row])
					{
						tboxes[i].NewString("??? - ????????? ` (Aquire this hat during Shop Time to unlock it!)", "font");
					}
					else if (showeffectstext)
					{
						tboxes[i].NewString(Hat.Effect[row], "font");
					}
					else
					{
						tboxes[i].NewString(Hat.Description[row], "font");
					}
				}
			}
		}

		// The scrollbar maps cursortop from 0 to limit - pagesize onto y 85 down to -103. Example:
		// with limit 20, cursortop 7 gives 85 - 188 * 0.5 = -9.
		scrollbar.y = 85 - 188 * ((float)cursortop / (limit - pagesize));
	}

	/// <summary>
	/// Returns true on a fresh press. While the key is held past 0.75 s, it also returns true and
	/// takes one TICK off the counter, so repeats come every 0.15 s.
	/// </summary>
	private bool Tick(string dir)
	{
		if (game.control.KeyDown(dir)) { return true; }
		if (game.control.KeyHeld(dir) && scrollcounter >= HOLDAMT + TICK)
		{
			scrollcounter -= TICK;
			return true;
		}

		return false;
	}

	public void Update(float dtime)
	{
		if (state == 0) // Sliding in
		{
			// Slides in at 1200 units per second. Mathf.Min clamps y at exactly 0, so the equality
			// test can succeed.
			y = Mathf.Min(0, y + 1200 * dtime);
			if (y == 0) { state++; }
		}
		else if (state == 1) // Waiting for exit
		{
			// input scroll
			if (game.control.KeyHeld("Up") || game.control.KeyHeld("Down") || game.control.KeyHeld("Left") || game.control.KeyHeld("Right"))
			{
				scrollcounter += dtime;
			}
			else
			{
				scrollcounter = 0;
			}

			// Only the first matching branch runs each frame. Back is checked first, so it wins
			// over scrolling.
			if (game.control.KeyDown("Back")) { state = 2; }
			else if (Tick("Up") && cursortop > 0)
			{
				cursortop--;
				ReassignImages();
			}
			else if (Tick("Down") && cursortop + pagesize < limit)
			{
				cursortop++;
				ReassignImages();
			}
			else if (Tick("Left") && cursortop > 0)
			{
				// Left pages up by 5 rows and is clamped at 0. Example: cursortop 3 becomes 0.
				cursortop = Mathf.Max(0, cursortop - 5);
				ReassignImages();
			}
			else if (Tick("Right") && cursortop + pagesize < limit)
			{
				// Right pages down by 5 rows but stops at the last full page. Example: with limit
				// 20, cursortop 12 becomes min(14, 17) = 14.
				cursortop = Mathf.Min(limit - pagesize, cursortop + 5);
				ReassignImages();
			}
			else if (game.control.KeyDown("Special") && mode == MODE.HAT)
			{
				// Switches hat text between descriptions and effects, then redraws so the change
				// shows at once.
				showeffectstext = !showeffectstext;
				ReassignImages();
			}
		}
		else if (state == 2) // Sliding back out
		{
			// Slides out at the same speed. Reaching -HEIGHT exactly sets state 3, which makes
			// Done true.
			y = Mathf.Max(-Game1.HEIGHT, y - 1200 * dtime);
			if (y == -Game1.HEIGHT) { state++; }
		}
	}
}

/// <summary>
/// Panel showing lifetime profile totals. It has the same four-state slide cycle as AwardTable but
/// only reacts to Back.
/// </summary>
public class RecordTable : FContainer
{
    private Game1 game;
	private int state;

	private FLabel totalscore, highwave, totalwaves, kills, bosskills, deaths;

	#region Properties

	public bool Done { get { return state == 3; } }
	public bool Closing { get { return state == 2; } }
	
	#endregion

	public RecordTable(Game1 g)
	{
		game = g;
		state = 0;
		y = -Game1.HEIGHT;
		
		AddChild(new FSprite("extras-recordsbox0"));

		// The string is cut at the first '.', which drops any fractional part. For example,
		// "1234.5" shows as "1234".
		totalscore = new FLabel("font", game.profile.TotalScore.ToString().Split('.')[0]);
		highwave = new FLabel("font", game.profile.HighWave.ToString());
		totalwaves = new FLabel("font", game.profile.TotalWaves.ToString().Split('.')[0]);
		kills = new FLabel("font", game.profile.TotalKills.ToString().Split('.')[0]);
		bosskills = new FLabel("font", game.profile.TotalBossKills.ToString().Split('.')[0]);
		deaths = new FLabel("font", game.profile.TotalDeaths.ToString().Split('.')[0]);

		// Value labels are left-aligned at x 138 and step down from y 32 in steps of 32 to 34
		// units.
		totalscore.alignment = FLabelAlignment.Left;
		totalscore.x = 138;
		totalscore.y = 32;
		AddChild(totalscore);
		highwave.alignment = FLabelAlignment.Left;
		highwave.x = 138;
		highwave.y = -2;
		AddChild(highwave);
		totalwaves.alignment = FLabelAlignment.Left;
		totalwaves.x = 138;
		totalwaves.y = -34;
		AddChild(totalwaves);
		kills.alignment = FLabelAlignment.Left;
		kills.x = 138;
		kills.y = -66;
		AddChild(kills);
		bosskills.alignment = FLabelAlignment.Left;
		bosskills.x = 138;
		bosskills.y = -98;
		AddChild(bosskills);
		deaths.alignment = FLabelAlignment.Left;
		deaths.x = 138;
		deaths.y = -130;
		AddChild(deaths);

		FSprite s = new FSprite("ui-backsm");
		s.x = 187;
		s.y = -160;
		AddChild(s);
	}

	public void Update(float dtime)
	{
		if (state == 0) // Sliding in
		{
			y = Mathf.Min(0, y + 1200 * dtime);
			if (y == 0) { state++; }
		}
		else if (state == 1) // Waiting for exit
		{
			if (game.control.KeyDown("Back")) { state++; }
		}
		else if (state == 2) // Sliding back out
		{
			y = Mathf.Max(-Game1.HEIGHT, y - 1200 * dtime);
			if (y == -Game1.HEIGHT) { state++; }
		}
	}
}

/// <summary>
/// Game state behind the Extras screen. It owns the menu strips, the dim overlay and whichever
/// subpage is open.
/// </summary>
public class Extras : GameState
{
    private Game1 game;
	private bool done;
	private FSprite[] items;
	private FSprite creditspage;
	private FSprite overlay;
	private FSprite creditsmove, creditsclose;
	private FContainer fcbottom, fctop;
	private AniManager cursor;
	private List<AniManager> stars;
	private TextBox tbox, creditstext1, creditstext2;
	private int cursorpos;
	private int state, fadestate, offsetdir;
	private float offset, offsetvel;
	private AwardTable awardtable;
	private RecordTable recordtable;
	private ChillParty party;

    public Extras(Game1 g)
    {
        game = g;
        state = 0;
        done = false;

		fcbottom = new FContainer();
		// The two strips start off screen, above and below. Update keeps fctop.y equal to
		// -fcbottom.y, so they move as a mirrored pair.
		fcbottom.y = -Game1.HHEIGHT - 90;

		fctop = new FContainer();
		fctop.y = Game1.HHEIGHT + 90;

		AddChild(fctop);
		AddChild(fcbottom);

        cursorpos = 0;
		fctop.AddChild(new FSprite("extras-top"));
		// The cursor loops a two-frame pose, one frame every 0.3 s.
		cursor = new AniManager("extras-cursor", 2);
		cursor.AddBasicPose(2, 0.3f);

		// Item x positions follow -240 + 96 * index, which is the same formula UpdateSelection
		// uses for the cursor.
		items = new FSprite[6];
		items[0] = new FSprite("extras-records");
		items[0].x = -240;
		items[0].y = -8;
		items[1] = new FSprite("extras-credits");
		items[1].x = -144;
		items[1].y = 9;
		items[2] = new FSprite("extras-chapeau");
		items[2].x = -48;
		items[2].y = -13;
		items[3] = new FSprite("extras-trophy");
		items[3].x = 48;
		items[3].y = 5;
        // The party icon element depends on achievement 16, the same check that unlocks the party
        // item.
        items[4] = new FSprite("extras-party" + (game.GetAchievement(16) ? 0 : 1));
		items[4].x = 144;
		items[4].y = -4;
		items[5] = new FSprite("extras-exit");
		items[5].x = 240;
		items[5].y = 0;

		// One star sticker is added for each condition met. Each loops frame 0 for 4.5 s, then
		// plays six 0.1 s frames.
		stars = new List<AniManager>();

		if (game.GetAchievement(23))
		{
			stars.Add(new AniManager("extras-starsticker", 7));
			stars[stars.Count - 1].AddPose("0,1,2,3,4,5,6", new float[]{4.5f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f});
			stars[stars.Count - 1].x = -281;
			stars[stars.Count - 1].y = -61;
			// Each sticker is pre-advanced by a different amount: 1.2, 0.8 and 0.4, and none for
			// the last. This starts them at staggered points in the shared cycle.
			stars[stars.Count - 1].Update(1.2f);
		}

		if (game.GetAchievement(20))
		{
			stars.Add(new AniManager("extras-starsticker", 7));
			stars[stars.Count - 1].AddPose("0,1,2,3,4,5,6", new float[]{4.5f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f});
			stars[stars.Count - 1].x = -145;
			stars[stars.Count - 1].y = -61;
			stars[stars.Count - 1].Update(0.8f);
		}

		if (game.AwardCount == AchievementEngine.COUNT)
		{
			stars.Add(new AniManager("extras-starsticker", 7));
			stars[stars.Count - 1].AddPose("0,1,2,3,4,5,6", new float[]{4.5f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f});
			stars[stars.Count - 1].x = 1;
			stars[stars.Count - 1].y = -61;
			stars[stars.Count - 1].Update(0.4f);
		}

		if (game.GetAchievement(16))
		{
			stars.Add(new AniManager("extras-starsticker", 7));
			stars[stars.Count - 1].AddPose("0,1,2,3,4,5,6", new float[]{4.5f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f, 0.1f});
			stars[stars.Count - 1].x = 151;
			stars[stars.Count - 1].y = -61;
		}

		tbox = new TextBox('l', 0, 4, 590, 78, string.Empty, "font");

		// Sets the description and cursor for item 0 before any frame runs. ResetFloat starts the
		// bob at zero offset.
		UpdateSelection(0);
		ResetFloat();

		for (int i = 0; i < 6; i++)
		{
			fctop.AddChild(items[i]);
		}

		fctop.AddChild(cursor);

		fcbottom.AddChild(new FSprite("extras-bot"));

		for (int i = 0; i < stars.Count; i++)
		{
			fcbottom.AddChild(stars[i]);
		}

		fcbottom.AddChild(tbox);

		// The two credits text boxes are built once. They are added and removed each time the
		// credits open.
		creditstext1 = new TextBox('l', -132, -32, 244, 252, " ", "font");
		creditstext2 = new TextBox('l', 108, -8, 244, 298, " ", "font");

		creditsmove = new FSprite("ui-dpadlg");
		creditsmove.x = 277;
		creditsmove.y = 63;

		creditsclose = new FSprite("ui-backlg");
		creditsclose.x = 277;
		creditsclose.y = -19;

		// Full-screen black overlay used to dim the menu under a subpage. Its alpha is driven by
		// fadestate.
		overlay = new FSprite("bg-white");
		overlay.color = Color.black;
		overlay.alpha = 0;
		overlay.width = Game1.WIDTH;
		overlay.height = Game1.HEIGHT;
		// Added after the strips, so it draws over them. Subpages added later draw over the
		// overlay.
		AddChild(overlay);

		// fadestate 2 fades the overlay toward 0. Since alpha is already 0, nothing changes until
		// a subpage sets fadestate to 1.
		fadestate = 2;
    }

	#region Properties

    public override Game1.StateType Type { get { return Game1.StateType.EXTRAS; } }
    public override bool Done { get { return done; } }

	#endregion

	/// <summary>
	/// Text for the description box. Item 4 has two texts depending on achievement 16. Every index
	/// from 5 up gets the exit text.
	/// </summary>
	private string ItemDescription(int cpos)
	{
		if (cpos == 0) { return "|3|Records|0| - View detailed statistics on the |1|wacky adventures|0| had by you during your illustrious recollection career!"; }
		else if (cpos == 1) { return "|3|Credits|0| - Find out who made the game (spoilers: it was us) and who helped it along the way!"; }
		else if (cpos == 2) { return "|3|The Chapeaupedia|0| - Are you a heralder of hats? A connoisseur of caps? A lover of lids? A toter of tams? View your beloved collection here!"; }
		else if (cpos == 3) { return "|3|Awardments|0| - Have you accomplished anything noteworthy? Why not browse our list of challenges and find out? I'm rooting for you!"; }
		else if (cpos == 4 && game.GetAchievement(16)) { return "|3|Chill Party|0| - Kick back, put up your tailfin, and enjoy a soothing underwater rave at this chill party."; }
		else if (cpos == 4) { return "|4|Locked|0| - You need to apply yourself a little harder and |3|score big|0| if you want access to this little secret."; }
		else { return "|3|Return to the Main Menu|0| - If you've extracted exhaustion from your Extras-Experiencing Extravaganza, your exalted exit exists right here!"; }
	}

	private void ResetFloat()
	{
		offsetvel = 0;
		offset = 0;
		offsetdir = 1;
	}

	/// <summary>
	/// Bobs the selected item. Velocity ramps toward ±0.45 by dtime per frame and flips direction
	/// at the limit, and offset is clamped to 0..30.
	/// </summary>
	private void StepFloat(float dtime)
	{
		offsetvel = System.Math.Min(0.45f, offsetvel + offsetdir * dtime);
		
		if (offsetvel * offsetdir >= 0.45f)
		{
			offsetdir *= -1;
		}

		// The velocity is added once per frame and is not scaled by dtime, so the bob height
		// depends on frame rate.
		offset += offsetvel;
		offset = System.Math.Max(0, System.Math.Min(offset, 30));
	}

	/// <summary>
	/// Keeps cursorpos, the cursor position and the description in step. The cursor sits at y -2
	/// for even items and 14 for odd ones.
	/// </summary>
	private void UpdateSelection(int cpos)
	{
		tbox.NewString(ItemDescription(cpos), "font");
		cursor.x = -240 + cpos * 96;
		cursor.y = (cpos % 2 == 0) ? -2 : 14;
		cursorpos = cpos;
	}

	/// <summary>
	/// Joins names split on ';', alternating |0| and |7| style codes, each name followed by " ` ".
	/// For example, "a;b" gives "|0|a ` |7|b ` ". An empty input gives "|0| ` ".
	/// </summary>
	private string AddCredit(string creditpage)
	{
		string concat = string.Empty;
		bool flip = false;
		string[] names = creditpage.Split(';');

		for (int i = 0; i < names.Length; i++)
		{
			if (flip) { concat += "|7|"; }
			else { concat += "|0|"; }

			concat += names[i] + " ` ";
			flip = !flip;
		}

		return concat;
	}

	/// <summary>
	/// Fills both columns for text pages 1 to 3. These appear on credits states 24, 25 and 26,
	/// which show book pages 3 to 5.
	/// </summary>
	private void SetCreditsText(int page)
	{
		if (page == 1)
		{
			creditstext1.NewString(AddCredit("pixelfox" + ";" + "Ned Harrow" + ";" + "Pixel Market" + ";" + "Northside Play Hall" + ";" + "Leon Vasko (Starwhirl)" + ";" + "Maison Orlin" + ";" + "Sleepy Heron" + ";" + "Tomas Reyl" + ";" + "Owen Marsh" + ";" + "Gil Hartley"), "font");
			creditstext2.NewString(AddCredit("Reed Calloway" + ";" + "Players on Preview" + ";" + "PixelPulse" + ";" + "Arcade Critic Lady" + ";" + "Tess Larkin" + ";" + "Milo Brant" + ";" + "Hugo Fenwick (Hugo Ape)" + ";" + "Colin Ashby" + ";" + "Nora Pell" + ";" + "Ada, Paul, Lena & the whole Dorsey family" + ";" + "Sam Whitford"), "font");
		}
		else if (page == 2)
		{
			creditstext1.NewString(AddCredit("Ivan Delacroix" + ";" + "Ray Turner (SleepyMindStudio)" + ";" + "Kurt Amsel" + ";" + "Benny Stroud" + ";" + "Quillo" + ";" + "Ludum Dare" + ";" + "MAGFest" + ";" + "Press All Keys" + ";" + "Rob Ferrin" + ";" + "Lou Danner"), "font");
			creditstext2.NewString(AddCredit("Glen Ostrow" + ";" + "Auntie's Finest Toys" + ";" + "Tick and Tock" + ";" + "Alan Voss (ZedQ42)" + ";" + "Droid Adores Puppy" + ";" + "Victor" + ";" + "Carla Dunn (CDfour)" + ";" + "Crew8Pixel" + ";" + "Kenji @ OpenBoard" + ";" + "Dizzy Rex"), "font");
		}
		else if (page == 3)
		{
			creditstext1.NewString(AddCredit("Darnell Ortega" + ";" + "Virgil's Root Beer" + ";" + "Great Bingo"), "font");
			creditstext2.NewString(AddCredit(string.Empty), "font");
		}
	}

    public override void Update(float dtime)
    {
        // Once the slide-out finishes, Update does nothing.
        if (done) { return; }

		// The cursor, the bob, the description box and the stickers animate on every frame,
		// whatever the state.
		cursor.Update(dtime);

		// Rule: the selected item's y is its base y plus offset. The old offset is removed before
		// StepFloat and the new one added after.
		items[cursorpos].y -= offset;
		StepFloat(dtime);
		items[cursorpos].y += offset;

		tbox.Update(dtime);

		foreach (AniManager s in stars)
		{
			s.Update(dtime);
		}

		// fadestate 1 darkens the overlay to 0.75 at 2.5 per second, which takes 0.3 s. fadestate
		// 2 fades it back to 0.
		if (fadestate == 1 && overlay.alpha < 0.75f) { overlay.alpha = Mathf.Min(0.75f, overlay.alpha + 2.5f * dtime); }
		else if (fadestate == 2 && overlay.alpha > 0f) { overlay.alpha = Mathf.Max(0f, overlay.alpha - 2.5f * dtime); }

		if (state == 0) // Slide up into place
		{
			// Slides up at 900 units per second until fcbottom rests at -90, with fctop at +90.
			fcbottom.y = Mathf.Min(-90, fcbottom.y + 900 * dtime);
			fctop.y = -fcbottom.y;
			if (fcbottom.y == -90) { state++; }
		}
		else if (state == 1) // Wait for input
		{
            if (game.control.KeyDown("Left") && cursorpos > 0)
            {
				// Takes the bob offset off the old item before resetting, so that item returns to
				// its base y.
				items[cursorpos].y -= offset;
				ResetFloat();

                UpdateSelection(cursorpos - 1);
                game.sfx.Play("menuup");
            }
            else if (game.control.KeyDown("Right") && cursorpos < 5)
            {
				items[cursorpos].y -= offset;
				ResetFloat();

                UpdateSelection(cursorpos + 1);
                game.sfx.Play("menudown");
            }
            else if (game.control.KeyDown("Back") || (game.control.KeyDown("Shoot") && cursorpos == 5))
            {
                state = 2;
                game.sfx.Play("menuback");
            }
            else if (game.control.KeyDown("Shoot"))
            {
				// The locked party item plays an error sound. It changes no state and skips the
				// select sound below.
				if (cursorpos == 4 && !game.GetAchievement(16)) { game.sfx.Play("error"); }
				else if (cursorpos == 4) { state = 50; } // Chill party
                else if (cursorpos == 0) { state = 10; } // Records
                else if (cursorpos == 1) { state = 20; } // Credits
                else if (cursorpos == 2) { state = 30; } // Hats
                else if (cursorpos == 3) { state = 40; } // Awards

				if (!(cursorpos == 4 && !game.GetAchievement(16))) { game.sfx.Play("menuselect"); }
            }
		}
		else if (state == 2) // Slides down out of sight
		{
			// Slides both strips back off screen. done is set only once they are fully out.
			fcbottom.y = Mathf.Max(-Game1.HHEIGHT - 90, fcbottom.y - 900 * dtime);
			fctop.y = -fcbottom.y;
			if (fcbottom.y == -Game1.HHEIGHT - 90) { done = true; }
		}
		// Records page
		else if (state == 10) // Create the records page
		{
			// Dims the menu and creates a fresh table each time the page opens.
			fadestate = 1;
			recordtable = new RecordTable(game);
			AddChild(recordtable);
			state++;
		}
		else if (state == 11) // View the records page until user presses out
		{
			recordtable.Update(dtime);
			// Starts undimming as soon as the table begins to slide out, so both motions overlap.
			if (recordtable.Closing && fadestate != 2) { fadestate = 2; }
			if (recordtable.Done)
			{
				// Drops the table so the next visit builds a new one with current totals.
				RemoveChild(recordtable);
				recordtable = null;
				state = 1;
			}
		}
		// Credits pages
		else if (state == 20) // Credits page 1
		{
			// The credits use a single sprite whose element is swapped per page. All credits
			// pieces start transparent and are faded in together.
			fadestate = 1;
			creditspage = new FSprite("extras-book0");
			creditspage.alpha = 0;
			AddChild(creditspage);

			creditsclose.alpha = 0;
			AddChild(creditsclose);
			creditsmove.alpha = 0;
			AddChild(creditsmove);

			// Text alpha is reset to 1 because the previous fade-out left it at 0. It stays hidden
			// until the third page.
			creditstext1.alpha = 1;
			creditstext1.isVisible = false;
			AddChild(creditstext1);
			creditstext2.alpha = 1;
			creditstext2.isVisible = false;
			AddChild(creditstext2);

			// Loads the first text page now, so it is ready when the third page is reached.
			SetCreditsText(1);

			state++;
		}
		else if (state == 21) // Fade in credits page 1
		{
			// Fades in at 4 per second, about 0.25 s. The text boxes are not faded here because
			// they are still hidden.
			creditspage.alpha = Mathf.Min(1, creditspage.alpha + 4 * dtime);
			creditsclose.alpha = creditspage.alpha;
			creditsmove.alpha = creditspage.alpha;
			if (creditspage.alpha == 1)
			{
				state++;
			}
		}
		else if (state == 22) // Stay on credits page 1
		{
			// Go to start page
			if (game.control.KeyDown("Back"))
			{
				state = 27;
				fadestate = 2;
			}
			// Go to next page
			else if (game.control.KeyDown("Shoot") || game.control.KeyDown("Right"))
			{
				// Page 1 has no Left branch, because there is no earlier page.
				creditspage.SetElementByName("extras-book1");
				state++;
			}
		}
		else if (state == 23) // Stay on credits page 2
		{
			// Go to start page
			if (game.control.KeyDown("Back"))
			{
				state = 27;
				fadestate = 2;
			}
			// Go to next page
			else if (game.control.KeyDown("Shoot") || game.control.KeyDown("Right"))
			{
				creditspage.SetElementByName("extras-book2");
				state++;
				// The name columns appear only from the third page on.
				creditstext1.isVisible = true;
				creditstext2.isVisible = true;
			}
			// Go to front page
			else if (game.control.KeyDown("Left"))
			{
				creditspage.SetElementByName("extras-book0");
				state--;
			}
		}
		else if (state == 24) // Stay on credits page 3
		{
			// Go to start page
			if (game.control.KeyDown("Back"))
			{
				state = 27;
				fadestate = 2;
			}
			// Go to next page
			else if (game.control.KeyDown("Shoot") || game.control.KeyDown("Right"))
			{
				// Pages 3 to 5 share one page sprite, and only the text changes.
				state++;
				SetCreditsText(2);
			}
			// Go to previous page
			else if (game.control.KeyDown("Left"))
			{
				creditspage.SetElementByName("extras-book1");
				state--;
				creditstext1.isVisible = false;
				creditstext2.isVisible = false;
			}
		}
		else if (state == 25) // Stay on credits page 4
		{
			// Go to start page
			if (game.control.KeyDown("Back"))
			{
				state = 27;
				fadestate = 2;
			}
			// Go to next page
			else if (game.control.KeyDown("Shoot") || game.control.KeyDown("Right"))
			{
				state++;
				SetCreditsText(3);
			}
			// Go to previous page
			else if (game.control.KeyDown("Left"))
			{
				state--;
				SetCreditsText(1);
			}
		}
		else if (state == 26) // Stay on credits page 5
		{
			// Go to start page
			if (game.control.KeyDown("Back") || game.control.KeyDown("Shoot"))
			{
				state = 27;
				fadestate = 2;
			}
			// Go to previous page
			else if (game.control.KeyDown("Left"))
			{
				state--;
				SetCreditsText(2);
			}
		}
		else if (state == 27) // Fade out credits
		{
			// Fades every credits piece at 4 per second while the overlay undims. Once alpha
			// reaches 0, all five are removed and the menu resumes.
			creditspage.alpha = Mathf.Max(0, creditspage.alpha - 4 * dtime);
			creditstext1.alpha = creditspage.alpha;
			creditstext2.alpha = creditspage.alpha;
			creditsclose.alpha = creditspage.alpha;
			creditsmove.alpha = creditspage.alpha;
			if (creditspage.alpha == 0)
			{
				RemoveChild(creditspage);
				RemoveChild(creditsclose);
				RemoveChild(creditsmove);
				RemoveChild(creditstext1);
				RemoveChild(creditstext2);
				state = 1;
			}
		}
		// The hats page
		else if (state == 30) // Create hats page
		{
			// Hats and awards share AwardTable and differ only by mode. Both follow the same
			// create, update and remove steps as records.
			fadestate = 1;
			awardtable = new AwardTable(game, AwardTable.MODE.HAT);
			AddChild(awardtable);
			state++;
		}
		else if (state == 31) // View the hats page until user presses out
		{
			awardtable.Update(dtime);
			if (awardtable.Closing && fadestate != 2) { fadestate = 2; }
			if (awardtable.Done)
			{
				RemoveChild(awardtable);
				awardtable = null;
				state = 1;
			}
		}
		// The achievements page
		else if (state == 40) // Create achievement page
		{
			fadestate = 1;
			awardtable = new AwardTable(game, AwardTable.MODE.AWARD);
			AddChild(awardtable);
			state++;
		}
		else if (state == 41) // View the achievement page until user presses out
		{
			awardtable.Update(dtime);
			if (awardtable.Closing && fadestate != 2) { fadestate = 2; }
			if (awardtable.Done)
			{
				RemoveChild(awardtable);
				awardtable = null;
				state = 1;
			}
		}
		// Chill party
		else if (state == 50) // Create chill party
		{
			// Replaces game.data with new data holding one player before the party is created.
			List<Player> blank = new List<Player>();
			blank.Add(new Player(game, 0));
			game.data = new GameData(game, 2, false, blank);
			party = new ChillParty(game);
			AddChild(party);
			// Moved to the back so the menu strips and overlay draw over the party.
			party.MoveToBack();
			state++;
		}
		else if (state == 51) // Chill party transition-in
		{
			party.Update(dtime);
			// The party keeps updating while the strips slide out of view.
			fcbottom.y = Mathf.Max(-Game1.HHEIGHT - 90, fcbottom.y - 900 * dtime);
			fctop.y = -fcbottom.y;
			if (fcbottom.y == -Game1.HHEIGHT - 90) { state++; }
		}
		else if (state == 52) // Chill party running
		{
			party.Update(dtime);
			// Leaves only once the party reports Done.
			if (party.Done) { state++; }
		}
		else if (state == 53) // Chill party transition-out
		{
			// The strips slide back in while the party sits frozen. It is removed once they reach
			// rest.
			fcbottom.y = Mathf.Min(-90, fcbottom.y + 900 * dtime);
			fctop.y = -fcbottom.y;
			if (fcbottom.y == -90)
			{
				state = 1;
				RemoveChild(party);
				party = null;
			}
		}
    }
}
