/*
 * Runs the cape cutscene as a game state. The constructor builds a scrolling container holding the
 * backdrop, a bobbing cape with counter-rotating glows, and the player placed below and rotated.
 * It also strips the cloak upgrade and any cloak hat. Update handles skipping first, then a
 * startup delay, then scrolls the container while the player climbs toward the cape. Past a set
 * depth it plays a splash and bubbles while speed eases from 1 to 0 over about 3.3 s. Done is
 * always false, so the scene leaves through CompleteScene, which grants capes to all players,
 * changes state and restores what was removed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CapeScene : GameState
{
    private bool cloaked;
	private Game1 game;
	private Player pc;
	private FContainer mainscene;
	private FSprite bg, bgblack, capeglowsmall, capeglowbig, cape;
	private FLabel skiptext;
	private List<FSprite> bubbles;
	private List<Vector2> bubblevel;
	private AniManager sploosh;

	private float delay, speed, splooshdepth, capefloat, skipcounter;
	private int capefloatdir;
    
    public CapeScene(Game1 g, Player p)
    {
        game = g;
        pc = p;

        mainscene = new FContainer();
        AddChild(mainscene);

		bubbles = new List<FSprite>();
		bubblevel = new List<Vector2>();

		bgblack = new FSprite("effects-white");
		bgblack.width = Game1.WIDTH;
		bgblack.height = 386;
		bgblack.y = 12;
		bgblack.color = Color.black;
		mainscene.AddChild(bgblack);

		bg = new FSprite("scene-capegetbg");
		bg.y = 664;
		mainscene.AddChild(bg);
		if(Game1.ShowBuild) {
			var txt = new FSprite("scene-thanks-for-playing");
			txt.y = bg.y + 338;
			mainscene.AddChild(txt);
		}

        cape = new FSprite("scene-cape");
		cape.y = 990;

		capeglowsmall = new FSprite("scene-glowinner");
		capeglowsmall.y = cape.y;
		capeglowbig = new FSprite("scene-glowouter");
		capeglowbig.y = cape.y;
		mainscene.AddChild(capeglowbig);
		mainscene.AddChild(capeglowsmall);
        mainscene.AddChild(cape);

		sploosh = new AniManager("scene-capesplash", 4);
		sploosh.AddBasicPose(4, 0.24f);
		sploosh.SetMode(AniManager.MODE.ONCE);
		sploosh.y = 846;
		splooshdepth = -826;

		mainscene.AddChild(p);
		pc.x = 0;
		// Sets the player's y so its hitbox sits half its height below -200.
		pc.y = -200 - pc.gHitbox().height / 2;
		pc.rotation = 270;

		pc.HideFishlets();
		pc.ResetBlinker();

		pc.Outro(0);

		capefloatdir = 1;
		delay = 0.5f;
		speed = 1;
		alpha = 1;

		if(p.GetUpgrade(Upgrade.UP.CLOAKED))
			p.SetUpgrade(Upgrade.UP.CLOAKED, false);
		if(p.HasHat(Hat.Hattr.CLOAK)) {
            cloaked = true;
			p.RemoveHat(false);
		}
		else
			cloaked = false;

		skipcounter = 0;
		skiptext = new FLabel("font", "- Press START to Skip -");
		skiptext.isVisible = false;
		skiptext.y = -155;
		AddChild(skiptext);
    }

    public override Game1.StateType Type
    {
        get { return Game1.StateType.CAPE; }
    }

    public override bool Done
    {
        get { return false; }
    }

	/// <summary>
	/// Show builds and boss rush go to the shop, and every other run goes to the halfway state. The
	/// hat removed in the constructor is re-applied only if a cloak was taken off.
	/// </summary>
	void CompleteScene() {
		foreach(Player p in game.data.players)
			p.GetCape();
		if(Game1.ShowBuild || game.data.IsBossRush)
			game.ChangeGameState(Game1.StateType.SHOP, true, false);
		else
			game.ChangeGameState(Game1.StateType.HALFWAY, true, false);
		if(cloaked)
            pc.ApplyHat(36);
		pc.ShowFishlets();
	}

    public override void Update(float dtime)
    {
		if(skipcounter > 0) {
			skipcounter = Mathf.Max(0, skipcounter - dtime);
			skiptext.isVisible = skipcounter > 0;
		}
		// The first press shows the prompt for 3 seconds. A second press before the prompt expires
		// skips the scene. If the countdown has already reached 0, a press starts it again.
		if(game.KeyPressedByPlayers("Pause")) {
			if(skipcounter == 0)
				skipcounter = 3;
			else {
				CompleteScene();
				return;
			}
		}
		// Covers the 0.5 s pause before motion starts. Once the splash has slowed speed to 0, this
		// branch calls CompleteScene on the next Update.
		if(delay > 0) {
			delay = Mathf.Max(0, delay - dtime);
			if(speed == 0)
				CompleteScene();
			return;
		}

		pc.UpdateAnimation(dtime * speed);

		// The cape's old float offset is removed before the new one is added, so cape.y always
		// equals its base plus capefloat, which swings by about 1 unit.
		cape.y -= capefloat;
	
		capeglowbig.rotation += 180 * speed * dtime;
		if(capeglowbig.rotation > 360)
			capeglowbig.rotation -= 360;
		capeglowsmall.rotation = -capeglowbig.rotation;
	
		capefloat += 4.5f * capefloatdir * speed * dtime;
		cape.y += capefloat;
		if(capefloat * capefloatdir >= 1)
			capefloatdir *= -1;
	
		if(mainscene.y > -940)
			mainscene.y -= 300 * dtime * speed;
	
		// The player climbs at 400 per second up to 800, then eases toward 940 at 1.5 times the
		// remaining gap per second.
		if(pc.y < 800)
			pc.y += 400 * dtime * speed;
		else
			if(pc.y < 940)
				pc.y += (940 - pc.y) * 1.5f * dtime * speed;
	
		// At 300 units per second, the jingle fires about 0.67 s into the scroll.
		if(Game1.Passed(300 * dtime, mainscene.y, -200))
			game.sfx.PlayBGM("capegetjinglewbass", false);
	
		if(mainscene.y < splooshdepth) {
			speed = Mathf.Max(0, speed - 0.3f * dtime);
			if(speed == 0)
				delay = 1;
			sploosh.Update(dtime * speed);
			// The bubbles are created once, on the first frame past the depth. Their velocities
			// are applied per frame times speed, not times dtime, so they drift to a stop as speed
			// reaches 0.
			if(bubbles.Count == 0) {
				mainscene.AddChild(sploosh);
				game.sfx.Play("splash_cape");
				bubbles.Add(new FSprite("scene-bubble" + game.rand.Next(1, 4)));
				bubbles[bubbles.Count-1].x = -6;
				bubbles[bubbles.Count-1].y = sploosh.y - 4;
				mainscene.AddChild(bubbles[bubbles.Count-1]);
				bubblevel.Add(new Vector2(-0.4f, 0.1f));
				bubbles.Add(new FSprite("scene-bubble" + game.rand.Next(1, 4)));
				bubbles[bubbles.Count-1].x = -4;
				bubbles[bubbles.Count-1].y = sploosh.y - 2;
				mainscene.AddChild(bubbles[bubbles.Count-1]);
				bubblevel.Add(new Vector2(-0.3f, 0.2f));
				bubbles.Add(new FSprite("scene-bubble" + game.rand.Next(1, 4)));
				bubbles[bubbles.Count-1].x = -2;
				bubbles[bubbles.Count-1].y = sploosh.y;
				mainscene.AddChild(bubbles[bubbles.Count-1]);
				bubblevel.Add(new Vector2(-0.15f, 0.25f));
				bubbles.Add(new FSprite("scene-bubble" + game.rand.Next(1, 4)));
				bubbles[bubbles.Count-1].x = 2;
				bubbles[bubbles.Count-1].y = sploosh.y;
				mainscene.AddChild(bubbles[bubbles.Count-1]);
				bubblevel.Add(new Vector2(0.15f, 0.25f));
				bubbles.Add(new FSprite("scene-bubble" + game.rand.Next(1, 4)));
				bubbles[bubbles.Count-1].x = 4;
				bubbles[bubbles.Count-1].y = sploosh.y - 2;
				mainscene.AddChild(bubbles[bubbles.Count-1]);
				bubblevel.Add(new Vector2(0.3f, 0.12f));
				bubbles.Add(new FSprite("scene-bubble" + game.rand.Next(1, 4)));
				bubbles[bubbles.Count-1].x = 6;
				bubbles[bubbles.Count-1].y = sploosh.y - 4;
				mainscene.AddChild(bubbles[bubbles.Count-1]);
				bubblevel.Add(new Vector2(0.4f, 0.1f));
			}
			for(int i = bubbles.Count-1; i >= 0; i--) {
				bubbles[i].x += bubblevel[i].x * speed;
				bubbles[i].y += bubblevel[i].y * speed;
			}
		}
			
    }
}
