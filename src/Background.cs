/*
 * Builds and animates the game's backdrop: a flat colour sprite with a stack of scrolling texture
 * layers on top, or a separate party scene that replaces them. New picks the layers for a level:
 * the credits scene, a boss scene, a storm for cursed levels, or up to three random kinds through
 * SetEffect. FinishSetup then attaches the layers as children in list order, and Update advances
 * them every frame. Each BGUV layer scrolls by sliding its sprite's UV window across a texture
 * rather than by moving the sprite. The cursed timer stepcurse is shared: Background.Update
 * advances it and plays thunder, and the Storm layer reads Flashing through game.bg to show the
 * lit sky, a bolt and a white flash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Background : FContainer
{
	/// <summary>
	/// Night-sky layer for cursed levels. It passes ID 1001, which matches no case in the BGUV
	/// constructor, so the base builds nothing. This constructor creates its own dark texture and
	/// UV window, plus a lit copy, a lightning bolt and a full-screen white flash.
	/// </summary>
	private class Storm : Background.BGUV
	{
		private FSprite texlit;
		private FSprite flash;
		private AniManager bolt;
		/// <summary>
		/// Gap between the dark texture's left UV and the lit texture's left UV; subtracting it
		/// maps a scroll position on the dark texture to the same position on the lit one.
		/// </summary>
		private float litoffset;
		/// <summary>
		/// Which of the four bolt sprite sets (0 to 3) is loaded; each flash advances it by one,
		/// wrapping 3 back to 0.
		/// </summary>
		private int boltversion;
		public Storm(Game1 g, float baserate, Color c) : base(g, baserate, 1001, c, false)
		{
			// Set after the base constructor, so it skips the base's cap of 25 and its 0.0001
			// scaling: baserate 3 gives 0.000225 UV per 1/60 s.
			this.rate = 0.000075f * baserate;
			this.vertical = false;
			this.boltversion = this.game.rand.Next(4);
			this.bolt = new AniManager("backgrounds-lightning" + this.boltversion + "-", 3);
			this.bolt.AddBasicPose(3, 0.08f);
			this.bolt.SetMode(AniManager.MODE.ONCE);
			this.bolt.y = Game1.HHEIGHT - 10f;
			this.bolt.anchorY = 1f;
			this.bolt.alpha = 0f;
			this.AddChild(this.bolt);
			this.bolt.MoveToBack();
			this.flash = new FSprite("bg-white");
			this.flash.width = Game1.WIDTH;
			this.flash.height = Game1.HEIGHT;
			this.flash.alpha = 0f;
			if (!this.game.Epilepsy)
			{
				this.AddChild(this.flash);
			}
			// The two MoveToBack calls leave the flash at the very back with the bolt above it,
			// and the night textures added afterwards draw over both. With Epilepsy on, the flash
			// is never added, yet its alpha is still set and faded, so FlashVolume keeps reporting
			// it.
			this.flash.MoveToBack();
			this.bgtex = new FSprite("horrible-night-dark");
			this.bgtex.color = c;
			this.bgtex.width = Game1.WIDTH;
			this.AddChild(this.bgtex);
			// Update edits the UVs of this cloned element, not the element the sprite was created
			// with.
			this.bgtex.element = this.bgtex.element.Clone();
			this.uvstart = this.bgtex.element.uvTopLeft.x;
			this.uvend = this.bgtex.element.uvTopRight.x;
			this.uvhalf = (this.uvend - this.uvstart) * 0.5f + this.uvstart;
			this.uvhlength = (this.uvend - this.uvstart) * 0.5f;
			this.texlit = new FSprite("horrible-night-lit");
			this.texlit.width = Game1.WIDTH;
			this.texlit.isVisible = false;
			this.AddChild(this.texlit);
			this.texlit.element = this.texlit.element.Clone();
			// Example: dark left UV 0.1 and lit left UV 0.6 give litoffset -0.5; when the dark
			// window has scrolled to 0.15, the lit window is placed at 0.15 + 0.5 = 0.65.
			this.litoffset = this.uvstart - this.texlit.element.uvTopLeft.x;
		}
		/// <summary>
		/// Alpha of the white flash: 1 at a strike, fading to 0 over about two thirds of a second.
		/// Background.FlashVolume passes this value on.
		/// </summary>
		public override float FlashVolume
		{
			get
			{
				return this.flash.alpha;
			}
		}
		/// <summary>
		/// The base call scrolls the dark texture even while it is hidden, so the lit texture,
		/// which copies its position, stays aligned.
		/// </summary>
		public override void Update(float dtime)
		{
			base.Update(dtime);
			if (this.game.bg.Flashing)
			{
				// Runs on the first frame of each flash window. It swaps in the lit texture,
				// starts the white flash, and restarts the bolt from frame 0 with the next sprite
				// set.
				if (!this.texlit.isVisible)
				{
					this.texlit.isVisible = true;
					this.flash.alpha = 1f;
					this.bgtex.isVisible = false;
					this.boltversion = (this.boltversion + 1) % 4;
					this.bolt.SetSprite("backgrounds-lightning" + this.boltversion + "-", 3);
					this.bolt.alpha = 1f;
					this.bolt.SetPose(0);
					// rand.Next(1, 9) gives 1 to 8, so the bolt lands at -HWIDTH + 70 up to
					// -HWIDTH + 560, in steps of 70.
					this.bolt.x = -Game1.HWIDTH + this.game.rand.Next(1, 9) * 70;
				}
				// On every flashing frame, the lit window follows the dark one. Its width uses the
				// dark texture's uvhlength, so both textures need the same UV width.
				this.texlit.element.uvTopLeft.x = this.bgtex.element.uvTopLeft.x - this.litoffset;
				this.texlit.element.uvBottomLeft.x = this.texlit.element.uvTopLeft.x;
				this.texlit.element.uvTopRight.x = this.texlit.element.uvTopLeft.x + this.uvhlength;
				this.texlit.element.uvBottomRight.x = this.texlit.element.uvTopRight.x;
				this.texlit.IsMeshDirty = true;
			}
			else if (this.texlit.isVisible)
			{
				// When the window ends, the dark texture returns; the flash and the bolt keep
				// fading on their own below.
				this.texlit.isVisible = false;
				this.bgtex.isVisible = true;
			}
			if (this.flash.alpha > 0f)
			{
				// Fades at 1.5 per second, so a full flash lasts about 0.67 s.
				this.flash.alpha = Mathf.Max(0f, this.flash.alpha - 1.5f * dtime);
			}
			// The bolt plays through once and then fades at 2 per second, which takes about 0.5 s.
			if (!this.bolt.AnimationFinished)
			{
				this.bolt.Update(dtime);
			}
			else if (this.bolt.alpha > 0f)
			{
				this.bolt.alpha = Mathf.Max(0f, this.bolt.alpha - 2f * dtime);
			}
		}
	}
	/// <summary>
	/// Bouncing, spinning, pulsing sprite, placed six at a time for bossID 1000. ID 1000 matches no
	/// base case, so the base builds no bgtex. This class draws its own FWipeSprite and overrides
	/// Update, so rate here is a spin speed in degrees per 1/60 s rather than a UV speed.
	/// </summary>
	private class ButtGround : Background.BGUV
	{
		/// <summary>
		/// Speed of the vibration spring, reset to 0.08 each time the offset falls to zero or
		/// below.
		/// </summary>
		private float vibratevel;
		/// <summary>
		/// Extra scale laid on top of the pulse scale. Update removes it first and adds it back
		/// last, so the pulse limits never see it.
		/// </summary>
		private float vibrateoffset;
		/// <summary>
		/// Seconds of vibration left; EndRound sets it to 0.75.
		/// </summary>
		private float vibrate;
		/// <summary>
		/// Scale change per second, between -0.25 and 0.25; its sign flips at the 0.5 and 1 limits.
		/// </summary>
		private float pulsevel;
		/// <summary>
		/// Pixels per 1/60 s on each axis, each component in [-4, 4).
		/// </summary>
		private Vector2 velocity;
		private FSprite tex;
		public ButtGround(Game1 g, float baserate, Color c) : base(g, baserate, 1000, c, false)
		{
			this.tex = new FWipeSprite("butt");
			this.AddChild(this.tex);
			this.tex.color = c;
			// Spin of 2 to 7 degrees per 1/60 s, negated half the time.
			this.rate = (float)this.game.rand.NextDouble() * 5f + 2f;
			this.vertical = false;
			if (this.game.rand.Next(2) == 1)
			{
				this.rate *= -1f;
			}
			// Next(1, 4) yields 1 to 3, so the starting scale is 0.5, 0.75 or 1.
			this.tex.scale = this.game.rand.Next(1, 4) * 0.25f + 0.25f;
			this.vibrateoffset = 0f;
			this.vibrate = 0f;
			this.pulsevel = (float)this.game.rand.NextDouble() * 0.5f - 0.25f;
			this.velocity = new Vector2((float)this.game.rand.NextDouble() * 8f - 4f, (float)this.game.rand.NextDouble() * 8f - 4f);
		}
		public override void EndRound()
		{
			this.vibrate = 0.75f;
		}
		public void SetButtPos(Vector2 newpos)
		{
			this.x = newpos.x;
			this.y = newpos.y;
		}
		public override void Update(float dtime)
		{
			// Rotation grows by 60 × rate degrees per second; the check below pulls it back by one
			// full turn once it passes ±360.
			this.tex.rotation += this.rate * dtime * 60f;
			this.tex.scale -= this.vibrateoffset;
			if (Mathf.Abs(this.tex.rotation) > 360f)
			{
				this.tex.rotation -= ((this.tex.rotation > 0f) ? 360f : -360f);
			}
			this.x += this.velocity.x * 60f * dtime;
			this.y += this.velocity.y * 60f * dtime;
			// Velocity flips only when an edge is past the screen edge and still moving outward,
			// so a sprite that overshoots is not flipped back and forth on the following frames.
			// Both axes use width / 2 as the half-size.
			if ((this.x - this.tex.width / 2f < -Game1.HWIDTH && this.velocity.x < 0f) || (this.x + this.tex.width / 2f > Game1.HWIDTH && this.velocity.x > 0f))
			{
				this.velocity.x = this.velocity.x * -1f;
			}
			if ((this.y - this.tex.width / 2f < -Game1.HHEIGHT && this.velocity.y < 0f) || (this.y + this.tex.width / 2f > Game1.HHEIGHT && this.velocity.y > 0f))
			{
				this.velocity.y = this.velocity.y * -1f;
			}
			if (this.vibrate > 0f)
			{
				this.vibrate -= dtime;
				// Spring trace at 60 fps: the offset goes 0.08, 0.12, 0.12, 0.08, 0, and then the
				// speed resets, so the scale bumps up by as much as 0.12 about every five frames.
				// The pulse is paused while this runs.
				if (this.vibrateoffset <= 0f)
				{
					this.vibratevel = 0.08f;
				}
				this.vibrateoffset += this.vibratevel * dtime * 60f;
				this.vibratevel -= 0.04f * dtime * 60f;
			}
			else if (this.pulsevel > 0f)
			{
				// Grows toward 1 and then shrinks toward 0.5; each limit clamps the scale and
				// reverses pulsevel.
				this.tex.scale = Mathf.Min(1f, this.tex.scale + this.pulsevel * dtime);
				if (this.tex.scale >= 1f)
				{
					this.pulsevel *= -1f;
				}
			}
			else
			{
				this.tex.scale = Mathf.Max(0.5f, this.tex.scale + this.pulsevel * dtime);
				if (this.tex.scale <= 0.5f)
				{
					this.pulsevel *= -1f;
				}
			}
			this.tex.scale += this.vibrateoffset;
		}
	}
	/// <summary>
	/// A single scrolling layer chosen by ID. The constructor picks the texture, its y placement
	/// and its speed. Update shifts the UV window along x, or along y for vertical layers, and
	/// wraps it so the texture loops. IDs below 100 are a kind number from SetEffect times ten plus
	/// a variant digit; IDs of 100 and up are fixed scenes whose rates ignore baserate.
	/// </summary>
	private class BGUV : FContainer
	{
		protected Game1 game;
		/// <summary>
		/// UV distance moved per 1/60 s, after the 0.0001 scaling at the end of the constructor.
		/// </summary>
		protected float rate;
		protected float uvstart;
		protected float uvend;
		/// <summary>
		/// Midpoint of the texture's UV span; the window's leading edge wraps when it reaches this
		/// point.
		/// </summary>
		protected float uvhalf;
		/// <summary>
		/// Half the UV span. It is both the width of the visible window and the size of the wrap
		/// jump.
		/// </summary>
		protected float uvhlength;
		private int ID;
		protected bool vertical;
		/// <summary>
		/// True for ground-like layers; New uses it to tell whether a sky layer has been added yet.
		/// </summary>
		protected bool landscape;
		protected FSprite bgtex;
		public BGUV(Game1 g, float baserate, int id, Color c, bool half)
		{
			this.game = g;
			this.ID = id;
			this.landscape = false;
			this.vertical = false;
			// Capped before the per-layer multipliers: baserate 30 becomes 25, so layer 30 gets 25
			// × 0.0001 = 0.0025.
			baserate = Mathf.Min(25f, baserate);
			switch (this.ID)
			{
			case 0:
				this.bgtex = new FSprite("stars");
				this.rate = 0.4f * baserate;
				break;
			case 10:
				this.bgtex = new FSprite("bg-clouds0");
				this.bgtex.y = -Game1.HHEIGHT + 59;
				this.rate = 0.5f * baserate;
				break;
			case 11:
				this.bgtex = new FSprite("bg-clouds1");
				this.bgtex.y = -Game1.HHEIGHT + 40;
				this.rate = 0.58f * baserate;
				break;
			case 12:
				this.bgtex = new FSprite("bg-clouds2");
				this.rate = 0.64f * baserate;
				break;
			case 20:
				this.bgtex = new FSprite("trees0");
				this.bgtex.y = -Game1.HHEIGHT + 54;
				this.rate = 0.72f * baserate;
				this.landscape = true;
				break;
			case 21:
				this.bgtex = new FSprite("trees1");
				this.bgtex.y = -Game1.HHEIGHT + 23;
				this.rate = 0.8f * baserate;
				this.landscape = true;
				break;
			case 22:
				this.bgtex = new FSprite("trees0top");
				this.bgtex.y = Game1.HHEIGHT - 54f;
				this.rate = 0.72f * baserate;
				this.landscape = true;
				break;
			case 23:
				this.bgtex = new FSprite("trees1top");
				this.bgtex.y = Game1.HHEIGHT - 23f;
				this.rate = 0.8f * baserate;
				this.landscape = true;
				break;
			case 30:
				this.bgtex = new FSprite("cliff");
				this.bgtex.y = -Game1.HHEIGHT + 41;
				this.rate = baserate;
				this.landscape = true;
				break;
			case 31:
				this.bgtex = new FSprite("clifftop");
				this.bgtex.y = Game1.HHEIGHT - 41f;
				this.rate = baserate;
				this.landscape = true;
				break;
			case 40:
				this.bgtex = new FSprite("cave0");
				this.rate = 0.88f * baserate;
				this.landscape = true;
				break;
			case 41:
				this.bgtex = new FSprite("cave1");
				this.rate = baserate;
				this.landscape = true;
				break;
			case 50:
				this.bgtex = new FSprite("city0");
				if (!Game1.Spooky)
				{
					this.bgtex.y = -Game1.HHEIGHT + 64;
				}
				this.rate = 1.08f * baserate;
				this.landscape = true;
				break;
			case 51:
				this.bgtex = new FSprite("city1");
				if (Game1.Spooky)
				{
					this.rate = 0.1f * baserate;
				}
				else
				{
					this.bgtex.y = -Game1.HHEIGHT + 64;
					this.rate = 1.16f * baserate;
				}
				this.landscape = true;
				break;
			case 52:
				this.bgtex = new FSprite("city2");
				if (!Game1.Spooky)
				{
					this.bgtex.y = -Game1.HHEIGHT + 59;
				}
				this.rate = 1.24f * baserate;
				this.landscape = true;
				break;
			case 60:
				this.vertical = true;
				this.bgtex = new FSprite("bg-bubbles0");
				this.rate = 0.5f * baserate;
				break;
			case 61:
				this.vertical = true;
				this.bgtex = new FSprite("bg-bubbles1");
				this.rate = 0.6f * baserate;
				break;
			case 62:
				this.vertical = true;
				this.bgtex = new FSprite("bg-bubbles2");
				this.rate = 0.7f * baserate;
				break;
			case 100:
				this.bgtex = new FSprite("ruins-light");
				this.bgtex.y = Game1.HHEIGHT - 47f;
				this.rate = 0.5f;
				this.landscape = true;
				break;
			case 101:
				this.bgtex = new FSprite("ruins-bg");
				this.bgtex.y = -Game1.HHEIGHT + 42;
				this.rate = 2.25f;
				this.landscape = true;
				break;
			case 102:
				this.bgtex = new FSprite("ruins-fg");
				this.bgtex.y = -Game1.HHEIGHT + 28;
				this.rate = 3f;
				this.landscape = true;
				break;
			case 103:
				this.bgtex = new FSprite("seafloor-bg");
				this.bgtex.y = -Game1.HHEIGHT + 27;
				this.rate = 4.5f;
				this.landscape = true;
				break;
			case 104:
				this.bgtex = new FSprite("seafloor-fg");
				this.bgtex.y = -Game1.HHEIGHT + 47;
				this.rate = 6f;
				this.landscape = true;
				break;
			case 105:
				this.bgtex = new FSprite("speedlines");
				this.rate = 50f;
				break;
			case 106:
				this.bgtex = new FSprite("cemetery-ground3");
				this.rate = 8f;
				this.bgtex.y = 38f - Game1.HHEIGHT;
				// The cemetery and fog layers ignore the passed colour and draw untinted.
				c = Color.white;
				this.landscape = true;
				break;
			case 107:
				this.bgtex = new FSprite("cemetery-ground2");
				this.rate = 13f;
				this.bgtex.y = 38f - Game1.HHEIGHT;
				c = Color.white;
				this.landscape = true;
				break;
			case 108:
				this.bgtex = new FSprite("cemetery-ground1");
				this.rate = 18f;
				this.bgtex.y = 38f - Game1.HHEIGHT;
				c = Color.white;
				this.landscape = true;
				break;
			case 109:
				this.bgtex = new FSprite("cloudy-fog2");
				this.rate = 6f;
				c = Color.white;
				break;
			case 110:
				this.bgtex = new FSprite("cloudy-fog1");
				this.rate = 8f;
				c = Color.white;
				break;
			case 111:
				this.bgtex = new FSprite("cloudy-fog");
				this.rate = 10f;
				c = Color.white;
				break;
			case 112:
				this.bgtex = new FSprite("zombie-kraken-bg");
				this.rate = 70f;
				break;
			case 113:
				this.bgtex = new FSprite("zombie-kraken-bg-ghosties");
				this.rate = 18f;
				break;
			case 114:
				this.bgtex = new FSprite("zombie-kraken-bg-ghosties1");
				this.rate = 24f;
				break;
			case 115:
				this.bgtex = new FSprite("credits-bg");
				this.rate = 1f;
				break;
			case 116:
				this.bgtex = new FSprite("credits-clouds2");
				this.rate = 1.5f;
				break;
			case 117:
				this.bgtex = new FSprite("credits-clouds1");
				this.rate = 2.5f;
				break;
			case 118:
				this.bgtex = new FSprite("credits-callout");
				this.rate = 0f;
				this.bgtex.y = -20f;
				break;
			// Any other ID, including 1000 and 1001 from ButtGround and Storm, returns here with
			// no texture, no rate and no child, leaving the setup to the subclass.
			default:
				return;
			}
			// Turns the multipliers above into UV per frame. Layer 10 with baserate 3 gives 0.5 ×
			// 3 × 0.0001 = 0.00015, about 0.009 UV per second at 60 fps.
			this.rate *= 0.0001f;
			this.bgtex.color = c;
			// No case sets x, so every layer is stretched to screen width. Only layers left at y =
			// 0 are stretched to full screen height; offset strips keep their own height.
			if (this.bgtex.x == 0f)
			{
				this.bgtex.width = Game1.WIDTH;
			}
			if (this.bgtex.y == 0f)
			{
				this.bgtex.height = Game1.HEIGHT;
			}
			this.AddChild(this.bgtex);
			this.bgtex.element = this.bgtex.element.Clone();
			if (this.vertical)
			{
				this.uvstart = this.bgtex.element.uvTopLeft.y;
				this.uvend = this.bgtex.element.uvBottomLeft.y;
			}
			else
			{
				this.uvstart = this.bgtex.element.uvTopLeft.x;
				this.uvend = this.bgtex.element.uvTopRight.x;
			}
			// With uvstart 0.2 and uvend 0.6, uvhalf is 0.4 and uvhlength is 0.2. The window shows
			// half the texture and scrolls from 0.2 to 0.4 before jumping back.
			this.uvhalf = (this.uvend - this.uvstart) * 0.5f + this.uvstart;
			this.uvhlength = (this.uvend - this.uvstart) * 0.5f;
		}
		public int BGID
		{
			get
			{
				return this.ID;
			}
		}
		public virtual float FlashVolume
		{
			get
			{
				return 0f;
			}
		}
		public bool Landscape
		{
			get
			{
				return this.landscape;
			}
		}
		/// <summary>
		/// Moves the window's leading edge, wraps it, then rebuilds the other three corners from
		/// it. It marks the mesh dirty so the sprite redraws with the new UVs.
		/// </summary>
		public virtual void Update(float dtime)
		{
			if (this.vertical)
			{
				// The top edge decreases by the rate. Once it reaches uvhalf it is shifted by
				// -uvhlength, which lands it back on uvstart, and the bottom edge stays uvhlength
				// away from it.
				this.bgtex.element.uvTopLeft.y = this.bgtex.element.uvTopLeft.y - this.rate * 60f * dtime;
				if (this.bgtex.element.uvTopLeft.y <= this.uvhalf)
				{
					this.bgtex.element.uvTopLeft.y = this.bgtex.element.uvTopLeft.y - this.uvhlength;
				}
				this.bgtex.element.uvTopRight.y = this.bgtex.element.uvTopLeft.y;
				this.bgtex.element.uvBottomLeft.y = this.bgtex.element.uvTopLeft.y + this.uvhlength;
				this.bgtex.element.uvBottomRight.y = this.bgtex.element.uvBottomLeft.y;
				this.bgtex.IsMeshDirty = true;
			}
			else
			{
				this.bgtex.element.uvBottomLeft.x = this.bgtex.element.uvBottomLeft.x + this.rate * 60f * dtime;
				// The wrap jumps back exactly one window width, so the picture stays continuous
				// only if the texture's two halves match.
				if (this.bgtex.element.uvBottomLeft.x >= this.uvhalf)
				{
					this.bgtex.element.uvBottomLeft.x = this.bgtex.element.uvBottomLeft.x - this.uvhlength;
				}
				this.bgtex.element.uvTopLeft.x = this.bgtex.element.uvBottomLeft.x;
				this.bgtex.element.uvBottomRight.x = this.bgtex.element.uvBottomLeft.x + this.uvhlength;
				this.bgtex.element.uvTopRight.x = this.bgtex.element.uvBottomRight.x;
				this.bgtex.IsMeshDirty = true;
			}
		}
		/// <summary>
		/// Does nothing by default; ButtGround starts its vibration here.
		/// </summary>
		public virtual void EndRound()
		{
		}
	}
	private Game1 game;
	private FContainer fcparty;
	private FSprite bg;
	private FSprite partytext;
	private FSprite colorbg;
	private List<Color> ptcolors;
	private FSprite[] partylights;
	private FSprite[] ptspots;
	private AniManager crowd;
	/// <summary>
	/// Cursed state. While it is set, Update advances stepcurse and Flashing can be true.
	/// </summary>
	private bool lightning;
	/// <summary>
	/// Chooses random thunder, which SetLightning turns on, over the fixed per-strike sounds that
	/// New uses for cursed levels.
	/// </summary>
	private bool randomsfx;
	private bool partying;
	/// <summary>
	/// Either +1 or -1: the direction the party lights are currently sweeping.
	/// </summary>
	private int partylightdir;
	private static float PTCYCLE = 3f * 3.14159274f;
	private List<Background.BGUV> bguvs;
	/// <summary>
	/// Random kinds held back: kind 4 while level &lt; 3 or the next boss is 0, and kind 5 while
	/// level &lt; 3 or the next boss is 1.
	/// </summary>
	private List<int> locked1;
	private List<int> locked2;
	/// <summary>
	/// Speed factor for the current level, 1 + 0.4 × level, passed to the layers as baserate.
	/// </summary>
	private float rate;
	/// <summary>
	/// Lightning timer in seconds, cycling through 0 to 4.75; Flashing and the thunder marks are
	/// windows on it.
	/// </summary>
	private float stepcurse;
	/// <summary>
	/// Party timer cycling through 0 to 3 s; it drives the spot path and the six half-second colour
	/// phases.
	/// </summary>
	private float partyticker;
	private float partytickertext;
	/// <summary>
	/// Sweep angle of the party lights in degrees, held within ±45.
	/// </summary>
	private float partylightticker;
	/// <summary>
	/// Builds a new FWipeSprite from the same element name and copies position, scale, rotation,
	/// colour and bottom wipe.
	/// </summary>
	public static FWipeSprite Clone(FWipeSprite original)
	{
		return new FWipeSprite(original.element.name)
		{
			x = original.x,
			y = original.y,
			scale = original.scale,
			rotation = original.rotation,
			color = original.color,
			wipeBottomAmount = original.wipeBottomAmount
		};
	}
	/// <summary>
	/// Builds the plain backdrop and the hidden party scene; New adds the layers later. Inside the
	/// party container the draw order is black base, colour wash, two spots, two lights, text, and
	/// the crowd on top.
	/// </summary>
	public Background(Game1 g)
	{
		this.game = g;
		this.bg = new FSprite("background");
		this.AddChild(this.bg);
		this.fcparty = new FContainer();
		this.fcparty.isVisible = false;
		this.AddChild(this.fcparty);
		FSprite blackbg = new FSprite("bg-white");
		blackbg.width = Game1.WIDTH;
		blackbg.height = Game1.HEIGHT;
		blackbg.color = Color.black;
		this.fcparty.AddChild(blackbg);
		this.colorbg = new FSprite("bg-white");
		this.colorbg.width = Game1.WIDTH;
		this.colorbg.height = Game1.HEIGHT;
		this.fcparty.AddChild(this.colorbg);
		this.ptspots = new FSprite[2];
		this.ptspots[0] = new FSprite("bg-partyspot");
		this.fcparty.AddChild(this.ptspots[0]);
		this.ptspots[1] = new FSprite("bg-partyspot");
		this.fcparty.AddChild(this.ptspots[1]);
		// Called before partylights exist. It touches only ptspots, which are already created, and
		// puts the spots at the start of their path.
		this.UpdateLightPositions(0f);
		this.partylights = new FSprite[2];
		this.partylights[0] = new FSprite("bg-partylight");
		this.partylights[0].anchorY = 1f;
		this.partylights[0].x = -105f;
		this.partylights[0].y = 185f;
		this.partylights[0].alpha = 0.7f;
		this.partylights[0].scaleY = 1.1f;
		this.fcparty.AddChild(this.partylights[0]);
		this.partylights[1] = new FSprite("bg-partylight");
		this.partylights[1].anchorY = 1f;
		this.partylights[1].x = 105f;
		this.partylights[1].y = 185f;
		this.partylights[1].alpha = 0.7f;
		this.partylights[1].scaleY = 1.1f;
		this.fcparty.AddChild(this.partylights[1]);
		this.partylightdir = 1;
		this.partytext = new FSprite("bg-partytext0");
		this.fcparty.AddChild(this.partytext);
		this.crowd = new AniManager("bg-partydance", 2);
		this.crowd.AddBasicPose(2, 0.35f);
		this.crowd.y = -Game1.HHEIGHT + this.crowd.height / 2f;
		this.fcparty.AddChild(this.crowd);
		this.partyticker = 0f;
		this.partytickertext = 0f;
		this.bguvs = new List<Background.BGUV>();
		this.locked1 = new List<int>();
		this.locked1.Add(4);
		this.locked2 = new List<int>();
		this.locked2.Add(5);
		this.ptcolors = new List<Color>();
	}
	public Color BGColor
	{
		get
		{
			return this.bg.color;
		}
	}
	/// <summary>
	/// True during three windows of each 4.75 s cursed cycle: 2 to 2.25 s, 4.167 to 4.317 s and
	/// 4.467 to 4.617 s. Storm reads it every frame.
	/// </summary>
	public bool Flashing
	{
		get
		{
			return this.Cursed && ((this.stepcurse > 2f && this.stepcurse <= 2.25f) || (this.stepcurse > 4.167f && this.stepcurse <= 4.317f) || (this.stepcurse > 4.467f && this.stepcurse <= 4.617f));
		}
	}
	/// <summary>
	/// Attaches layers in list order, so later entries draw over earlier ones. If party time is on,
	/// the new layers are hidden at once and the crowd is mirrored at random.
	/// </summary>
	private void FinishSetup()
	{
		foreach (Background.BGUV layer in this.bguvs)
		{
			this.AddChild(layer);
		}
		if (this.game.PartyTime)
		{
			this.SetPartyTime(true, this.game.rand.Next(2) == 1);
		}
	}
	private Color GenerateRandomColor()
	{
		// Each channel is one of 0.2, 0.4, 0.6, 0.8 or 1.0.
		return new Color(0.2f * this.game.rand.Next(1, 6), 0.2f * this.game.rand.Next(1, 6), 0.2f * this.game.rand.Next(1, 6));
	}
	public void EndRound()
	{
		foreach (Background.BGUV layer in this.bguvs)
		{
			layer.EndRound();
		}
	}
	public bool SetEffect(int val, float baserate, Color c)
	{
		return this.SetEffect(val, baserate, c, false);
	}
	/// <summary>
	/// Layer cap: with CheapBG on, a layer may be added only while fewer than five exist; otherwise
	/// there is no limit.
	/// </summary>
	private bool OneMore
	{
		get
		{
			return !Game1.CheapBG || this.bguvs.Count < 5;
		}
	}
	private bool OnlyOneMore
	{
		get
		{
			return Game1.CheapBG && this.bguvs.Count == 4;
		}
	}
	/// <summary>
	/// Adds the layer for kind val plus its companion layers, and returns whether all of them were
	/// added. Values below 100 become IDs by multiplying by ten; values of 100 and up are used as
	/// IDs directly. It returns false without adding anything when that ID already exists. It also
	/// returns false when the CheapBG cap stops the main layer or a companion, but layers added
	/// before that point stay.
	/// </summary>
	public bool SetEffect(int val, float baserate, Color c, bool needsky)
	{
		// A landscape kind (2 to 5) requested while no sky is present is swapped for a sky kind: 0
		// or 1, or, with CheapBG off, also 2, which becomes 6.
		if (needsky && (val == 2 || val == 3 || val == 4 || val == 5))
		{
			val = this.game.rand.Next(Game1.CheapBG ? 2 : 3);
			if (val == 2)
			{
				val = 6;
			}
		}
		// With CheapBG on, kind 6 is rerolled to 0 to 5 after the sky check, so it can turn into a
		// landscape kind.
		if (Game1.CheapBG && val == 6)
		{
			val = this.game.rand.Next(6);
		}
		if (val < 100)
		{
			val *= 10;
		}
		// A duplicate ID adds nothing, and the false return ends New's picking loop.
		if (this.bguvs.Any((Background.BGUV mybg) => mybg.BGID == val))
		{
			return false;
		}
		int half = this.game.rand.Next(2);
		if (this.OneMore)
		{
			this.bguvs.Add(new Background.BGUV(this.game, baserate, val, c, half == 1));
		}
		else
		{
			return false;
		}
		// Clouds come as up to three strips, 10, 11 and 12; CheapBG drops 11.
		if (val == 10)
		{
			if (!Game1.CheapBG)
			{
				this.bguvs.Add(new Background.BGUV(this.game, baserate, 11, c, false));
			}
			if (this.OneMore)
			{
				this.bguvs.Add(new Background.BGUV(this.game, baserate, 12, c, false));
			}
			else
			{
				return false;
			}
		}
		else
		{
			if (val == 20)
			{
				if (this.OneMore)
				{
					this.bguvs.Add(new Background.BGUV(this.game, baserate, 21, c, half == 1));
				}
				else
				{
					return false;
				}
			}
			else
			{
				if (val == 40)
				{
					if (this.OneMore)
					{
						this.bguvs.Add(new Background.BGUV(this.game, baserate, 41, c, half == 1));
					}
					else
					{
						return false;
					}
				}
				else
				{
					if (val == 50)
					{
						if (!Game1.CheapBG)
						{
							this.bguvs.Add(new Background.BGUV(this.game, baserate, 51, c, false));
						}
						if (this.OneMore)
						{
							this.bguvs.Add(new Background.BGUV(this.game, baserate, 52, c, false));
						}
						else
						{
							return false;
						}
					}
				}
			}
		}
		// A second chain, separate from the one above: bubbles 60 add only 61, and the fixed
		// scenes add their companions without checking the cap.
		if (val == 60)
		{
			if (this.OneMore)
			{
				this.bguvs.Add(new Background.BGUV(this.game, baserate, 61, c, false));
			}
			else
			{
				return false;
			}
		}
		else
		{
			if (val == 100)
			{
				this.bguvs.Add(new Background.BGUV(this.game, baserate, 101, c, false));
				this.bguvs.Add(new Background.BGUV(this.game, baserate, 102, c, false));
			}
			else
			{
				if (val == 103)
				{
					this.bguvs.Add(new Background.BGUV(this.game, baserate, 104, c, false));
				}
				else
				{
					if (val == 106)
					{
						this.bguvs.Add(new Background.BGUV(this.game, baserate, 107, c, false));
						this.bguvs.Add(new Background.BGUV(this.game, baserate, 108, c, false));
						this.bguvs.Add(new Background.BGUV(this.game, baserate, 109, c, false));
						this.bguvs.Add(new Background.BGUV(this.game, baserate, 110, c, false));
						if (this.OneMore)
						{
							this.bguvs.Add(new Background.BGUV(this.game, baserate, 111, c, false));
						}
						else
						{
							return false;
						}
					}
					else
					{
						if (val == 112)
						{
							this.bguvs.Add(new Background.BGUV(this.game, baserate, 113, c, false));
							this.bguvs.Add(new Background.BGUV(this.game, baserate, 114, c, false));
						}
						else
						{
							if (val == 115)
							{
								this.bguvs.Add(new Background.BGUV(this.game, baserate, 116, c, false));
								this.bguvs.Add(new Background.BGUV(this.game, baserate, 117, c, false));
								this.bguvs.Add(new Background.BGUV(this.game, baserate, 118, c, false));
							}
						}
					}
				}
			}
		}
		return true;
	}
	/// <summary>
	/// Turns the cursed cycle on or off from outside New, with random thunder. Starting the timer
	/// at 1.25 puts the first flash 0.75 s away.
	/// </summary>
	public void SetLightning(bool isenabled)
	{
		this.lightning = isenabled;
		this.stepcurse = 1.25f;
		this.randomsfx = true;
	}
	public bool Cursed
	{
		get
		{
			return this.lightning;
		}
	}
	/// <summary>
	/// Turns the whole backdrop upside down; New undoes this through Unflip.
	/// </summary>
	public void Flip()
	{
		this.rotation = 180f;
	}
	public void Unflip()
	{
		this.rotation = 0f;
	}
	/// <summary>
	/// Rebuilds the layers for a level. The credits scene comes first if any player has the CREDITS
	/// upgrade. Next comes a boss scene when bossID ≥ 0 and the level is not cursed. Otherwise the
	/// backdrop gets a random colour plus either a storm (cursed) or up to three random kinds.
	/// Every path ends in FinishSetup.
	/// </summary>
	public void New(int level, bool cursed, int bossID)
	{
		this.Unflip();
		foreach (Background.BGUV layer in this.bguvs)
		{
			this.RemoveChild(layer);
		}
		this.bguvs.Clear();
		// Level 5, for example, gives rate 3.
		this.rate = 1f + level * 0.4f;
		this.lightning = false;
		this.randomsfx = false;
		if (this.game.data != null && this.game.data.players != null && this.game.data.players.Any((Player pc) => pc.GetUpgrade(Upgrade.UP.CREDITS)))
		{
			this.bg.color = Color.white;
			this.SetEffect(115, 1f, Color.white);
			this.FinishSetup();
			return;
		}
		else
		{
			if (bossID >= 0 && !cursed)
			{
				if (bossID == 0)
				{
					// Channels are written as 0–255 values times 1/255, so this colour is (0, 31,
					// 93) out of 255.
					this.bg.color = new Color(0f, 31f * 0.00392156886f, 93f * 0.00392156886f);
					this.SetEffect(100, 1f, this.BGColor);
				}
				else
				{
					if (bossID == 1)
					{
						this.bg.color = new Color(0f, 100f * 0.00392156886f, 115f * 0.00392156886f);
						this.SetEffect(103, 1f, this.BGColor);
						this.SetEffect(6, 4f, this.BGColor);
						// Applied after both layers have been built, so it does not change their
						// speeds.
						this.rate = Game1.RoundFloat(this.rate * 0.8f);
					}
					else
					{
						if (bossID == 2)
						{
							this.bg.color = Color.red;
							this.SetEffect(105, 1f, this.BGColor);
						}
						else
						{
							if (bossID == 3 || bossID == 4)
							{
								this.bg.color = new Color(0.22f, 0.27f, 0.4f);
								this.SetEffect(106, 1f, this.BGColor);
							}
							else
							{
								if (bossID == 5)
								{
									this.bg.color = Color.white;
									this.SetEffect(112, 1f, this.BGColor);
								}
								else
								{
									if (bossID == 1000)
									{
										this.bg.color = this.GenerateRandomColor();
										for (int i = 0; i < 6; i++)
										{
											Background.ButtGround buttGround = new Background.ButtGround(this.game, this.rate, this.BGColor);
											// Three columns 200 px apart and two rows 160 px
											// apart, measured from the bottom-left corner. i = 4
											// lands at x = 320 - HWIDTH, y = 260 - HHEIGHT.
											buttGround.SetButtPos(new Vector2(i % 3 * 200 + 120 - Game1.HWIDTH, i / 3 * 160 + 100 - Game1.HHEIGHT));
											this.bguvs.Add(buttGround);
										}
									}
								}
							}
						}
					}
				}
				this.FinishSetup();
				return;
			}
		}
		this.bg.color = this.GenerateRandomColor();
		if (cursed)
		{
			this.lightning = true;
			this.bguvs.Add(new Background.Storm(this.game, this.rate, this.BGColor));
		}
		else
		{
			this.lightning = false;
		}
		if (!cursed)
		{
			bool added = true;
			bool needsky = true;
			int picks = 0;
			// Stops after three accepted picks or at the first pick SetEffect refuses. A locked
			// kind is rerolled through continue and does not count toward the three. NextBoss is
			// read only when level is 3 or more.
			while (added && picks < 3)
			{
				int val = this.game.rand.Next(7);
				if ((level < 3 || this.game.data.NextBoss == 0) && this.locked1.Contains(val))
				{
					continue;
				}
				if ((level < 3 || this.game.data.NextBoss == 1) && this.locked2.Contains(val))
				{
					continue;
				}
				added = this.SetEffect(val, this.rate, this.BGColor, needsky);
				picks++;
				// Once any non-landscape layer exists, later picks may be landscape kinds.
				if (needsky)
				{
					foreach (Background.BGUV layer in this.bguvs)
					{
						if (!layer.Landscape)
						{
							needsky = false;
							break;
						}
					}
				}
			}
			// Sorting by BGID puts lower IDs behind higher ones whatever order they were picked
			// in, so stars stay behind clouds.
			this.bguvs = (from mybg in this.bguvs
			orderby mybg.BGID
			select mybg).ToList<Background.BGUV>();
		}
		this.FinishSetup();
	}
	/// <summary>
	/// Only the cursed path puts a Storm (ID 1001) first in the list; any other first layer gives
	/// 0.
	/// </summary>
	public float FlashVolume
	{
		get
		{
			return (this.bguvs.Count >= 1 && this.bguvs[0].BGID == 1001) ? this.bguvs[0].FlashVolume : 0f;
		}
	}
	public bool Partying
	{
		get
		{
			return this.partying;
		}
	}
	/// <summary>
	/// Turning it on picks the banner by the first match in a fixed order of player hats and
	/// upgrades, mirrors the crowd if asked, hides the normal backdrop and refills the six phase
	/// colours. Turning it off shows the backdrop and every layer again. UpdatePartyTime reads
	/// ptcolors, so it depends on an earlier call with true.
	/// </summary>
	public void SetPartyTime(bool partytime, bool flipcrowd = false)
	{
		this.partying = partytime;
		if (partytime)
		{
			if (this.game.data.players.Any((Player pc) => pc.HasHat(Hat.Hattr.TOPHAT)))
			{
				this.partytext.SetElementByName("bg-partytext2");
			}
			else
			{
				if (this.game.data.players.Any((Player pc) => pc.HasHat(Hat.Hattr.DORAG)))
				{
					this.partytext.SetElementByName("bg-partytext1");
				}
				else
				{
					if (this.game.data.players.Any((Player pc) => pc.GetUpgrade(Upgrade.UP.BUTTS)))
					{
						this.partytext.SetElementByName("bg-partytext3");
					}
					else
					{
						if (this.game.data.players.Any((Player pc) => pc.GetUpgrade(Upgrade.UP.ARMS)))
						{
							this.partytext.SetElementByName("bg-partytext4");
						}
						else
						{
							if (this.game.data.players.Any((Player pc) => pc.GetUpgrade(Upgrade.UP.BOUNCY)))
							{
								this.partytext.SetElementByName("bg-partytext5");
							}
							else
							{
								this.partytext.SetElementByName("bg-partytext0");
							}
						}
					}
				}
			}
			this.crowd.scaleX = flipcrowd ? -1 : 1;
			this.fcparty.isVisible = true;
			for (int i = 0; i < this.bguvs.Count; i++)
			{
				this.bguvs[i].isVisible = false;
			}
			this.bg.isVisible = false;
			this.ptcolors.Clear();
			this.ptcolors.Add(new Color(0.8f, 0f, 0f));
			this.ptcolors.Add(new Color(0f, 0.8f, 0f));
			this.ptcolors.Add(new Color(0f, 0f, 0.8f));
			this.ptcolors.Add(new Color(0.85f, 0f, 0.85f));
			this.ptcolors.Add(new Color(0.85f, 0.78f, 0.014f));
			this.ptcolors.Add(new Color(0f, 0.85f, 0.85f));
			// Epilepsy mode scales each colour to 60%, so 0.8 red becomes 0.48.
			if (this.game.Epilepsy)
			{
				for (int j = 0; j < 6; j++)
				{
					this.ptcolors[j] = new Color(this.ptcolors[j].r * 0.6f, this.ptcolors[j].g * 0.6f, this.ptcolors[j].b * 0.6f);
				}
			}
		}
		else
		{
			this.fcparty.isVisible = false;
			this.bg.isVisible = true;
			for (int k = 0; k < this.bguvs.Count; k++)
			{
				this.bguvs[k].isVisible = true;
			}
		}
	}
	/// <summary>
	/// Spot 0 runs from the left stop to the right stop over the first 1.5 s, then back over the
	/// next 1.5 s. At ptick 0.75 it is halfway, at x = -HWIDTH + 60 + span / 2.
	/// </summary>
	private void UpdateLightPositions(float ptick)
	{
		int margin = 60;
		int span = Game1.WIDTH - 2 * margin;
		// The two ends are set exactly; the straight-line formulas give the same values there.
		if (ptick == 0f)
		{
			this.ptspots[0].x = -Game1.HWIDTH + margin;
		}
		else
		{
			if (ptick == 1.5f)
			{
				this.ptspots[0].x = Game1.HWIDTH - margin;
			}
			else
			{
				if (ptick < 1.5f)
				{
					this.ptspots[0].x = -Game1.HWIDTH + margin + span * ptick / 1.5f;
				}
				else
				{
					this.ptspots[0].x = Game1.HWIDTH - margin - span * (ptick - 1.5f) / 1.5f;
				}
			}
		}
		// When HWIDTH is half of WIDTH, along goes from 0 at the left stop to span at the right.
		// The sine then covers 3π, one and a half waves of height 100 that are zero at both ends.
		// The return trip flips the sign.
		float along = this.ptspots[0].x + span * 0.5f;
		if (ptick < 1.5f)
		{
			this.ptspots[0].y = Mathf.Sin(Background.PTCYCLE * along / span) * 100f;
		}
		else
		{
			this.ptspots[0].y = Mathf.Sin(Background.PTCYCLE * along / span) * -100f;
		}
		// Spot 1 mirrors spot 0 through the centre, and then both spots are raised 15 px.
		this.ptspots[1].x = -this.ptspots[0].x;
		this.ptspots[1].y = -this.ptspots[0].y + 15f;
		this.ptspots[0].y += 15f;
	}
	private void UpdatePartyTime(float dtime)
	{
		// Epilepsy halves every party speed: timers, crowd, lights, spin and fade.
		float partydtime = dtime * (this.game.Epilepsy ? 0.5f : 1f);
		this.crowd.Update(partydtime);
		this.partyticker += partydtime;
		this.partytickertext += partydtime;
		// The lights swing ±45° at 70° per second, so one sweep takes about 1.3 s. At the limit
		// the angle is clamped and the direction flips.
		this.partylightticker += 70f * partydtime * this.partylightdir;
		this.colorbg.alpha = Mathf.Max(0f, this.colorbg.alpha - 1.8f * partydtime);
		// Spot 0 turns once per second, and spot 1 turns the other way.
		this.ptspots[0].rotation = (this.ptspots[0].rotation + 360f * partydtime) % 360f;
		this.ptspots[1].rotation = 360f - this.ptspots[0].rotation;
		if (this.partylightticker * this.partylightdir >= 45f)
		{
			this.partylightticker = 45 * this.partylightdir;
			this.partylightdir *= -1;
		}
		this.partylights[0].rotation = this.partylightticker;
		this.partylights[1].rotation = -this.partylightticker;
		if (this.partytickertext >= 0.18f)
		{
			this.partytickertext -= 0.18f;
			// Every 0.18 s the banner jumps to a random place that keeps it fully on screen: its
			// centre range is shrunk by half the banner size on each side.
			this.partytext.x = -Game1.HWIDTH + this.partytext.width / 2f + (float)this.game.rand.NextDouble() * (Game1.WIDTH - this.partytext.width);
			this.partytext.y = -Game1.HHEIGHT + this.partytext.height / 2f + (float)this.game.rand.NextDouble() * (Game1.HEIGHT - this.partytext.height);
		}
		// Wrapped before UpdateLightPositions so the path time stays within 0 to 3.
		if (this.partyticker > 3f)
		{
			this.partyticker -= 3f;
		}
		this.UpdateLightPositions(this.partyticker);
		// Six half-second phases. The colour comparison makes each phase's block run only once, on
		// its first frame, where it resets the wash to full alpha; the wash then fades at 1.8 per
		// second. The spots get the complement of the wash colour, so (0.8, 0, 0) gives (0.2, 1,
		// 1).
		if (this.partyticker < 0.5f && this.colorbg.color != this.ptcolors[0])
		{
			this.colorbg.alpha = 1f;
			this.colorbg.color = this.ptcolors[0];
			this.partytext.color = Color.green;
			this.partylights[0].color = Color.magenta;
			this.partylights[1].color = Color.magenta;
			this.ptspots[0].color = new Color(1f - this.ptcolors[0].r, 1f - this.ptcolors[0].g, 1f - this.ptcolors[0].b);
			this.ptspots[1].color = this.ptspots[0].color;
			return;
		}
		if (this.partyticker >= 0.5f && this.partyticker < 1f && this.colorbg.color != this.ptcolors[1])
		{
			this.colorbg.alpha = 1f;
			this.colorbg.color = this.ptcolors[1];
			this.partytext.color = Color.blue;
			this.partylights[0].color = Color.yellow;
			this.partylights[1].color = Color.yellow;
			this.ptspots[0].color = new Color(1f - this.ptcolors[1].r, 1f - this.ptcolors[1].g, 1f - this.ptcolors[1].b);
			this.ptspots[1].color = this.ptspots[0].color;
			return;
		}
		if (this.partyticker >= 1f && this.partyticker < 1.5f && this.colorbg.color != this.ptcolors[2])
		{
			this.colorbg.alpha = 1f;
			this.colorbg.color = this.ptcolors[2];
			this.partytext.color = Color.magenta;
			this.partylights[0].color = Color.cyan;
			this.partylights[1].color = Color.cyan;
			this.ptspots[0].color = new Color(1f - this.ptcolors[2].r, 1f - this.ptcolors[2].g, 1f - this.ptcolors[2].b);
			this.ptspots[1].color = this.ptspots[0].color;
			return;
		}
		if (this.partyticker >= 1.5f && this.partyticker < 2f && this.colorbg.color != this.ptcolors[3])
		{
			this.colorbg.alpha = 1f;
			this.colorbg.color = this.ptcolors[3];
			this.partytext.color = Color.yellow;
			this.partylights[0].color = Color.red;
			this.partylights[1].color = Color.red;
			this.ptspots[0].color = new Color(1f - this.ptcolors[3].r, 1f - this.ptcolors[3].g, 1f - this.ptcolors[3].b);
			this.ptspots[1].color = this.ptspots[0].color;
			return;
		}
		if (this.partyticker >= 2f && this.partyticker < 2.5f && this.colorbg.color != this.ptcolors[4])
		{
			this.colorbg.alpha = 1f;
			this.colorbg.color = this.ptcolors[4];
			this.partytext.color = Color.cyan;
			this.partylights[0].color = Color.green;
			this.partylights[1].color = Color.green;
			this.ptspots[0].color = new Color(1f - this.ptcolors[4].r, 1f - this.ptcolors[4].g, 1f - this.ptcolors[4].b);
			this.ptspots[1].color = this.ptspots[0].color;
			return;
		}
		if (this.partyticker >= 2.5f && this.partyticker < 3f && this.colorbg.color != this.ptcolors[5])
		{
			this.colorbg.alpha = 1f;
			this.colorbg.color = this.ptcolors[5];
			this.partytext.color = Color.red;
			this.partylights[0].color = Color.blue;
			this.partylights[1].color = Color.blue;
			this.ptspots[0].color = new Color(1f - this.ptcolors[5].r, 1f - this.ptcolors[5].g, 1f - this.ptcolors[5].b);
			this.ptspots[1].color = this.ptspots[0].color;
		}
	}
	/// <summary>
	/// Party time replaces everything, including layer scrolling. Otherwise the cursed timer
	/// advances, and thunder plays at the 2, 4.25 and 4.55 s marks only when allowlightning is set
	/// and the top state is WAVE. The flashes follow Flashing regardless of those two conditions.
	/// </summary>
	public void Update(float dtime, bool allowlightning = true)
	{
		if (this.partying)
		{
			this.UpdatePartyTime(dtime);
			return;
		}
		if (this.lightning)
		{
			this.stepcurse += dtime;
			// On the frame the timer wraps, no thunder mark is checked.
			if (this.stepcurse > 4.75f)
			{
				this.stepcurse -= 4.75f;
			}
			else
			{
				if (allowlightning && this.game.TopState == Game1.StateType.WAVE)
				{
					if (Game1.Passed(dtime, this.stepcurse, 2f, true) || Game1.Passed(dtime, this.stepcurse, 4.25f, true) || Game1.Passed(dtime, this.stepcurse, 4.55f, true))
					{
						// Fixed sounds give the 4.25 mark thunderstrike0 and the other two marks
						// thunderstrike1. Random mode picks either sound, and stays silent when
						// any player wears SHADES.
						if (!this.randomsfx)
						{
							if (Game1.Passed(dtime, this.stepcurse, 4.25f, true))
							{
								this.game.sfx.Play("thunderstrike0");
							}
							else
							{
								this.game.sfx.Play("thunderstrike1");
							}
						}
						else
						{
							if (!this.game.data.players.Any((Player pc) => pc.HasHat(Hat.Hattr.SHADES)))
							{
								this.game.sfx.Play("thunderstrike" + this.game.rand.Next(2));
							}
						}
					}
				}
			}
		}
		foreach (Background.BGUV layer in this.bguvs)
		{
			layer.Update(dtime);
		}
	}
}
