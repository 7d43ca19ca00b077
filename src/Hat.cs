/*
 * Builds the hats a player can wear and the abilities behind some of them. Hat picks a sprite
 * setup and an offset for each Hattr value and holds two text tables. HatTrail is one link in a
 * chain that follows a moving point, and HatComm strings many of them behind the player. HatComm,
 * HatDave, HatFez and HatPEB override Action, ReadyForAction and Update, and reach into the
 * player's WaveStage to add bullets and effects and to damage ships and the boss. Each hat expects
 * Update once per frame with the elapsed seconds, and each class decides what its integer Action
 * codes mean.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Xml.Serialization;

/// <summary>
/// Base hat: an FContainer holding one or two AniManager layers, placed by its own x and y relative
/// to whatever container holds it.
/// </summary>
public class Hat : FContainer
{
    /// <summary>
    /// Values 0 to 44 are hat kinds, in the order the constructor's switch and the sprite names
    /// use. COUNT (45) is the exclusive upper bound the constructor checks, and NONE comes after
    /// it.
    /// </summary>
    public enum Hattr
    {
        PKMN,
        SCOUT,
        BUNNY,
        BOW,
        SHADES,
        EYEPATCH,
        PIRATE,
        SAIYAN,
        SCOUTER,
        VIKING,
        ROBIN,
        GUILE,
        CROWN,
        WIZARD,
        CAT,
        GROUCHO,
        DORAG,
        SHARK,
        FEDORA,
        TOPHAT,
        BOWLER,
        MICKEY,
        FEZ,
        FOAMDOME,
        MASK,
        BEAN,
        REDNECK,
        CYBORG,
        COP,
        HEADBAND,
        HIPPIE,
        CLOWN,
        JASON,
        MAKEUP,
        SNOT,
        VISOR,
        CLOAK,
        CIGAR,
        BALLOON,
        FATCAT,
        PIG,
        RLK,
        SLUGCAT,
        COMMVID,
        DAVE,
        COUNT,
        NONE
    }

    /// <summary>
    /// Flavour text, one entry per hat in Hattr order. It holds 46 strings, so index 45, the value
    /// of COUNT, also has text.
    /// </summary>
    public static string[] Description = {
        "I won\'t ask where you keep all those balls if you agree not to tell me.",
        "Don\'t forget to slow down so people can scout your beautiful earpiece.",
        "This is the most foul, cruel, and bad-tempered hat you ever laid eyes on!",
        "That bow really brings out your eyes. Your creepy, creepy fish eyes.",
        "Try wearing these at night if you need to see visions in your eyes.",
        "Hah! I see what you\'ve done there. You\'ve chosen these words very carefully...",
        "Arrgh! This voyage would be much easier if\'n I could find me ship!",
        "If the game included dialog, this would make it take MUCH LONGER.",
        "This device lets you see an enemy\'s vital statistics, such as their favorite book.",
        "\"They didn\'t really have horns on them!\" -Everyone",
        "I rob from the rich and give to the poor! It really enriches my life/wallet.",
        "A stylish hairdo that goes with everything.",
        "You never really know what it is you have, until you\'re the king. Then...you have EVERYTHING.",
        "Wearing this could give you an irrational fear of broomsticks.",
        "This is so ironic it\'s not even funny.",
        "Congrats! You\'ve become a portable music player!",
        "Gives you street smarts. But, there are no streets in the ocean...",
        "The sharks actually see through the disguise - they\'re just being polite.",
        "You\'re from the Internet, aren\'t you? I recognize the hat.",
        "Show those bottom-feeders the true meaning of \"class\"! No offense, Plecostomus.",
        "We\'ve spared no expense on this striking headwear!",
        "Went to the Happiest Place On Earth. Too crowded; didn\'t stay there very long.",
        "YOUR ADVENTURE START TODAY!",
        "With this handy little gadget you too can drink like a fish.",
        "Your identity is now a secret. Was it even worth knowing?",
        "Word of warning: It\'s much harder to hide your wind-breaking underwater.",
        "Show the world how much you want it to git off yer lawn.",
        "Eradicate all living things while showing off your good side. 4 AA Batteries required.",
        "It\'s time to enforce the law! And by \'enforce\' I mean shoot. And by \'the law\' I mean everything.",
        "Wearing this headband gives you infinite ammo. Not wearing this headband also does, to be fair.",
        "The salmon go against the flow, but they are free. Be like the salmon, man.",
        "This crazy hair is like camouflage for Party Time!",
        "Hey...look what day it is! Saturday the 14th! I should have brought this up yesterday.",
        "These fish lips get you extra mileage!",
        "YOU DON\'T EVEN HAVE A NOSE!",
        "This visor is so irritating your eyes will fire lasers, but it's still not as bad as 3D Glasses.",
        "This is the Cloak of Invisibility. I think. I might have misplaced it...",
        "This is just the thing you need to make you look cool.",
        "Did you know? Balloons float underwater!",
        "Maybe if you didn\'t carry this adorable little loaf around, she could burn that extra weight!",
        "This charming pig loves to share the contents of her stomach with you and your friends!",
        "It\'s rumored that this cute kitty loves robots even more than it loves fish...Crazy, huh?",
        "This strange little creature seems well-adjusted to hunting amidst vast quantities of water.",
        "Run like you've never run before! ...Wow, for a first timer, you're terrible at running.",
        "WOAH! Be careful with that huge block, or your Daves are numbered!",
        "Welcome to Cape Town! Population: YOU!",
    };

    /// <summary>
    /// Ability text in the same Hattr order as Description. It also holds 46 strings.
    /// </summary>
    public static string[] Effect = {
        "Hattribute: Aesthetic. Modifies projectile appearance.",
        "Hattribute: Movement speed increased.",
        "Hattribute: Movement speed increased.",
        "Hattribute: Aesthetic. Leaves a sparkly trail in your wake.",
        "Hattribute: Obstructs your view and makes you look super rad.",
        "Hattribute: Obstructs your view and makes you look dangerous.",
        "Hattribute: Cannonball damage up.",
        "Hattribute: Increases damage.",
        "Hattribute: Displays enemy\'s remaining HP on screen.",
        "Hattribute: Increases damage.",
        "Hattribute: Score multiplier cut by 33%.",
        "Hattribute: Plays a familiar tune...",
        "Hattribute: Score multiplier increased by 50%.",
        "Hattribute: Aesthetic. Confetti becomes magic stars.",
        "Hattribute: Kittysubs will not fire at you.",
        "Hattribute: Combat music plays from an old-fashioned gramophone.",
        "Hattribute: Aesthetic. Replaces confetti with dead presidents.",
        "Hattribute: Sharks will not fire at you.",
        "Hattribute: Reduces spawn rate of enemies.",
        "Hattribute: Aesthetic. Everything looks positively dapper.",
        "Hattribute: Squiddy wave amplitude greatly reduced.",
        "Hattribute: Spawn rate increased.",
        "Hattribute: Use the Special button to tear rifts in reality. Perfectly safe!?",
        "Hattribute: PARTY TIME, ALL THE TIME! WOOOOOO!",
        "Hattribute: Activate using the Special button to destroy on-screen enemies.",
        "Hattribute: Aesthetic. Activate using the Special button to release a little toot.",
        "Hattribute: Aesthetic. Reminds you of life\'s simple pleasures.",
        "Hattribute: Laser damage up.",
        "Hattribute: Shotgun damage up.",
        "Hattribute: Machine Gun damage up.",
        "Hattribute: Immunity to status ailments.",
        "Hattribute: Aesthetic. Increases appearance of confetti.",
        "Hattribute: Every night is a horrible night to have a curse.",
        "Hattribute: Kiss and charm an enemy, rendering it harmless. Bosses excepted!",
        "Hattribute: Mucus Launcher damage up.",
        "Hattribute: You fire eyelasers. Aren't you paying attention?",
        "Hattribute: Renders you invisible. Enemies are unable to target you accurately.",
        "Hattribute: Aesthetic. Creates a smoke trail in your wake.",
        "Hattribute: Constantly lifts you skyward.",
        "Hattribute: Looks cute, but constantly pushes you downward.",
        "Hattribute: Use the Special button to fire projectiles that damage and slow enemies.",
        "Hattribute: Use the Special button to launch the cat at foes. Don't feel bad about doing it!",
        "Hattribute: Use the Special button to launch your slugcat pup at foes above you.",
        "Hattribute: Look extra handsome. Special button activates a bullet-deflecting paddle.",
        "Hattribute: Use the special button to hurl a destructive WOAH! block at foes.",
        "Hattribute: Upgrades weapons, increases movement speed and increases damage.",
    };

    /// <summary>
    /// Read-only view of the kind chosen in the constructor.
    /// </summary>
    public Hattr Hattribute { get { return hattribute; } }
    /// <summary>
    /// Set only by the constructor. It stays at its default, PKMN, when the id is out of range.
    /// </summary>
    protected Hattr hattribute;

    /// <summary>
    /// Main sprite layer. The constructor sets it for every id from 0 to 44, and the other members
    /// use it without a null check.
    /// </summary>
    protected AniManager IMG;
    /// <summary>
    /// Optional second layer, set only for SAIYAN and COMMVID. The color setter and Update check it
    /// for null.
    /// </summary>
    protected AniManager IMG2;

    /// <summary>
    /// Chooses sprites, poses and an offset from id, then adds IMG as the last child so it draws
    /// above any IMG2 added inside the switch. p is read only for its Costume, by the COMMVID case.
    /// </summary>
    public Hat(Player p, int id)
    {
        // Out-of-range ids return before any sprite is made, so IMG stays null and no child is
        // added.
        if (id < 0 || id >= (int)Hattr.COUNT) return;

        hattribute = (Hattr)id;

        switch (id)
        {
            case (int)Hattr.PKMN:
                // Single-frame hats load the name "hats-hat" plus the numeric id and play one
                // frame.
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                // x and y move the whole container, so IMG and IMG2 share this offset from the
                // hat's parent.
                x = 8; y = 18;
                break;
            case (int)Hattr.SCOUT:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 10; y = 12;
                break;
            case (int)Hattr.BUNNY:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 8; y = 21;
                break;
            case (int)Hattr.BOW:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 8; y = 14;
                break;
            case (int)Hattr.SHADES:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 12; y = 7;
                break;
            case (int)Hattr.EYEPATCH:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 14; y = 7;
                break;
            case (int)Hattr.PIRATE:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 6; y = 15;
                break;
            case (int)Hattr.SAIYAN:
                // IMG2 is added as a child here, before IMG is added after the switch, so this
                // three-frame layer draws behind the hat sprite.
                IMG2 = new AniManager("effects-fireglow", 3);
                IMG2.AddBasicPose(3, 0.1f);
                IMG2.x = 7; IMG2.y = 0;
                AddChild(IMG2);

                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = -7; y = 12;
                break;
            case (int)Hattr.SCOUTER:
                // Animated hats use the same base name with the id, a trailing dash and a count,
                // and these cases pair it with a multi-frame pose.
                IMG = new AniManager("hats-hat8-", 4);
                IMG.AddBasicPose(4, 0.15f);
                x = 7; y = 8;
                break;
            case (int)Hattr.VIKING:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 6; y = 22;
                break;
            case (int)Hattr.ROBIN:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 2; y = 19;
                break;
            case (int)Hattr.GUILE:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 5; y = 11;
                break;
            case (int)Hattr.CROWN:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 6; y = 21;
                break;
            case (int)Hattr.WIZARD:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 0; y = 22;
                break;
            case (int)Hattr.CAT:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 15; y = 9;
                break;
            case (int)Hattr.GROUCHO:
                IMG = new AniManager("hats-hat15-", 8);
                IMG.AddBasicPose(8, 0.125f);
                x = 5; y = 29;
                break;
            case (int)Hattr.DORAG:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 4; y = 14;
                break;
            case (int)Hattr.SHARK:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = -8; y = 6;
                break;
            case (int)Hattr.FEDORA:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 6; y = 17;
                break;
            case (int)Hattr.TOPHAT:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 9; y = 13;
                break;
            case (int)Hattr.BOWLER:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 6; y = 17;
                break;
            case (int)Hattr.MICKEY:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 3; y = 16;
                break;
            case (int)Hattr.FEZ:
                IMG = new AniManager("hats-hat22-", 3);
                IMG.AddBasicPose(3, 0.15f);
                x = 3; y = 19;
                break;
            case (int)Hattr.FOAMDOME:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 12; y = 8;
                break;
            case (int)Hattr.MASK:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 14; y = 7;
                break;
            case (int)Hattr.BEAN:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 2; y = 23;
                break;
            case (int)Hattr.REDNECK:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 5; y = 14;
                break;
            case (int)Hattr.CYBORG:
                IMG = new AniManager("hats-hat27-", 4);
                IMG.AddBasicPose(4, 0.15f);
                x = 16; y = 2;
                break;
            case (int)Hattr.COP:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 5; y = 19;
                break;
            case (int)Hattr.HEADBAND:
                IMG = new AniManager("hats-hat29-", 3);
                IMG.AddBasicPose(3, 0.15f);
                x = -1; y = 9;
                break;
            case (int)Hattr.HIPPIE:
                IMG = new AniManager("hats-hat30-", 3);
                IMG.AddBasicPose(3, 0.15f);
                x = -4; y = 1;
                break;
            case (int)Hattr.CLOWN:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 5; y = 18;
                break;
            case (int)Hattr.JASON:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 16; y = 2;
                break;
            case (int)Hattr.MAKEUP:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 17; y = 4;
                break;
            case (int)Hattr.SNOT:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 24; y = -8;
                break;
            case (int)Hattr.VISOR:
                // Pose 0 is a single still frame. Pose 1 plays frames 1, 2, 0 once in ONCE mode,
                // and Action(1) starts it only after the previous run has finished.
                IMG = new AniManager("hats-hat35-", 3);
                IMG.AddBasicPose(1, 1.0f);
                IMG.AddPose("1,2,0", 0.08f, 0.08f, 99);
                IMG.SetMode(AniManager.MODE.ONCE);
                x = 21; y = 7;
                break;
            case (int)Hattr.CLOAK:
                IMG = new AniManager("hats-hat" + id);
                IMG.AddBasicPose(1, 1.0f);
                x = 0; y = 0;
                break;
            case (int)Hattr.CIGAR:
                IMG = new AniManager("hats-hat37-", 4);
                // Six frames with a time each, so frame 0 holds for 2 seconds and frame 3 for 0.75
                // before the cycle walks back.
                IMG.AddPose("0,1,2,3,2,1", 2f, 0.15f, 0.15f, 0.75f, 0.15f, 0.15f);
                x = 30; y = -4;
                break;
            case (int)Hattr.BALLOON:
                IMG = new AniManager("hats-hat38-", 2);
                IMG.AddBasicPose(1, 1.0f);
                // Two single-frame poses, frame 1 and frame 2.
                IMG.AddBasicPose(1, 2, 1.0f);
                x = 0; y = 36;
                break;
            case (int)Hattr.FATCAT:
                IMG = new AniManager("hats-hat39-", 6);
                IMG.AddBasicPose(6, 0.18f);
                // THEREANDBACK mode is set after the pose is added, so it applies to this
                // six-frame cycle.
                IMG.SetMode(AniManager.MODE.THEREANDBACK);
                x = 1; y = 22;
                break;
            case (int)Hattr.PIG:
                IMG = new AniManager("hats-peb", 4);
                // Pose 0 loops frames 0 and 2 while idle. Pose 1 is the one HatPEB plays once
                // before it fires.
                IMG.AddPose("0,2", 0.25f, 0.25f);
                IMG.AddPose("1,2,3,3", 0.1f, 0.1f, 0.35f, 0.2f);
                x = -1; y = 26;
                break;
            case (int)Hattr.RLK:
                // Sixteen-frame sheet split into four poses. Frame 11 is a pose on its own, and
                // its timing is given as a string.
                IMG = new AniManager("hats-cat", 16);
                IMG.AddBasicPose(6, 0.2f);
                IMG.AddBasicPose(6, 10, 0.1f);
                IMG.AddPose("11", "100");
                IMG.AddBasicPose(12, 15, 0.08f);
                IMG.SetMode(AniManager.MODE.THEREANDBACK);
                x = 0; y = 16;
                break;
            case (int)Hattr.SLUGCAT:
                IMG = new AniManager("hats-slugcat", 16);
                // Pose 0 bobs through frames 0, 1, 2, 1. The long pose repeats frame 13 with a
                // 1-second last step so it holds at the end.
                IMG.AddPose("0,1,2,1", 0.12f, 0.12f, 0.12f, 0.12f);
                IMG.AddBasicPose(3, 4, 0.07f);
                IMG.AddPose("5,6,7,8,9,10,11,12,13,13",
                    0.04f, 0.04f, 0.04f, 0.04f, 0.04f,
                    0.04f, 0.04f, 0.04f, 0.04f, 1f);
                IMG.AddBasicPose(14, 15, 0.07f);
                x = 7; y = 30;
                break;
            case (int)Hattr.COMMVID:
                // IMG2 is the animated base layer. IMG is a costume-specific sprite chosen by
                // p.Costume and moved 25 to the right inside the container.
                IMG2 = new AniManager("hats-comvid", 3);
                IMG2.AddPose("0,1,2,1", 0.1f, 0.1f, 0.1f, 0.1f);
                x = -5; y = 0;

                // The sprite name is built from p.Costume.
                IMG = new AniManager("hats-comvidcolor" + p.Costume);
                IMG.AddBasicPose(1, 1f);
                IMG.x = 25; IMG.y = -1;

                // IMG2 is added inside the switch and IMG after it, so the costume layer draws on
                // top.
                AddChild(IMG2);
                break;
            case (int)Hattr.DAVE:
                IMG = new AniManager("hats-dave", 2);
                // Both poses give their frame times as strings.
                IMG.AddPose("0,0", "1,1");
                IMG.AddPose("1,1", "1,1");
                x = 5; y = 28;
                break;
        }
        // Runs for every valid id, including the two-layer cases.
        AddChild(IMG);
    }

    /// <summary>
    /// Reads the colour from IMG only. Writing it tints both layers when IMG2 exists.
    /// </summary>
    public virtual Color color { get { return IMG.color; } set { IMG.color = value; if (IMG2 != null) IMG2.color = value; } }

    /// <summary>
    /// The base reacts only for VISOR, to code 1. Subclasses replace this with their own codes.
    /// </summary>
    public virtual void Action(int id)
    {
        if (hattribute == Hat.Hattr.VISOR)
        {
            // Waiting for AnimationFinished keeps a running flash from being restarted midway.
            if (id == 1 && IMG.AnimationFinished)
            {
                IMG.SetPose(1);
            }
        }
    }
    /// <summary>
    /// False in the base, so plain hats never report a special as ready.
    /// </summary>
    public virtual bool ReadyForAction { get { return false; } }

    /// <summary>
    /// Only BALLOON acts. It adds an image effect at the player's position plus this hat's offset,
    /// with velocity (0, 1) and a growth factor of 1.025.
    /// </summary>
    public void Destroy(Player p, Wave wave, Game1 g)
    {
        if (hattribute == Hat.Hattr.BALLOON)
            wave.AddImage(new ImageEffect(g, 26, p.Position + new Vector2(x, y),
                new Vector2(0f, 1f), 1.025f), false);
    }

    /// <summary>
    /// Advances IMG and, if present, IMG2 by the same elapsed time.
    /// </summary>
    public virtual void Update(float dtime)
    {
        IMG.Update(dtime);
        if (IMG2 != null)
            IMG2.Update(dtime);
    }
}

/// <summary>
/// One segment of a chain. Its position lags behind a target point vertically and keeps a fixed
/// step behind it horizontally.
/// </summary>
public class HatTrail : FContainer
{
    private FSprite img;

    /// <summary>
    /// Largest vertical gap, in units, allowed between a segment and its target.
    /// </summary>
    private static int CAPY = 4;
    /// <summary>
    /// Fixed horizontal step between a segment and its target.
    /// </summary>
    private static float CAPX = 3.5f;

    /// <summary>
    /// Segment position, in the same space as the target points passed to Update and Straighten.
    /// </summary>
    private Vector2 pos;
    private Vector2 velocity;

    /// <summary>
    /// The sprite is added as this container's only child, and initpos seeds the position.
    /// </summary>
    public HatTrail(Vector2 initpos)
    {
        img = new FSprite("hats-comvidtrail");
        AddChild(img);

        pos = initpos;
    }

    /// <summary>
    /// Read by HatComm as the target for the next segment.
    /// </summary>
    public Vector2 Position { get { return pos; } }

    public Color color { get { return img.color; } set { img.color = value; } }

    /// <summary>
    /// Snaps the segment straight behind the target with no vertical lag. Calling this in chain
    /// order lays the whole trail flat.
    /// </summary>
    public void Straighten(Vector2 target)
    {
        pos.x = target.x - CAPX;
        pos.y = target.y;
    }

    /// <summary>
    /// x follows the target with no delay, while y eases toward it. For example, with target.y 10,
    /// pos.y 0 and dtime 0.01, y moves by 10 * 30 * 0.01 = 3 to 3. The gap of 7 is over CAPY, so y
    /// is clamped to 10 - 4 = 6.
    /// </summary>
    public void Update(float dtime, Vector2 target)
    {
        // Splits a long frame into recursive sub-steps of TIMESTAMP2 while more than TIMESTAMP
        // remains, keeping each easing step small. The leftover time is applied below.
        while (dtime > Game1.TIMESTAMP)
        {
            dtime -= Game1.TIMESTAMP2;
            Update(Game1.TIMESTAMP2, target);
        }

        pos.x = target.x - CAPX;
        float diff = target.y - pos.y;

        // Gaps under 0.2 snap straight to the target so the segment settles instead of creeping.
        if (Math.Abs(diff) < 0.2f)
            pos.y = target.y;
        else
        {
            // Moves a fraction, 30 * dtime, of the gap each step.
            pos.y += diff * 30f * dtime;

            // The clamp uses the sign of the gap before the move. It puts y exactly CAPY away on
            // that side whenever the remaining gap exceeds CAPY.
            if (Math.Abs(target.y - pos.y) > CAPY)
                pos.y = (diff > 0) ? target.y - CAPY : target.y + CAPY;
        }
    }

    /// <summary>
    /// Sets this container's local x and y to the segment position minus fishpos. HatComm passes
    /// its anchor point, so the segment is drawn relative to that point.
    /// </summary>
    public void SetDrawPos(Vector2 fishpos)
    {
        this.x = pos.x - fishpos.x;
        this.y = pos.y - fishpos.y;
    }
}

/// <summary>
/// COMMVID hat. It trails a chain of HatTrail segments behind the player and swings a damaging,
/// bullet-deflecting paddle on Action(1), with a cooldown.
/// </summary>
public class HatComm : Hat
{
    /// <summary>
    /// Source of position, scale, PID, WaveStage and CostumeColor for every frame.
    /// </summary>
    private Player player;
    /// <summary>
    /// Seconds until the paddle can be used again. 0 means ready.
    /// </summary>
    private float cooldown;
    /// <summary>
    /// Seconds of paddle time left. Any positive value shows the paddle and makes it hit.
    /// </summary>
    private float paddleticker;

    private FSprite paddle;
    /// <summary>
    /// White overlay on the paddle rectangle whose alpha flashes when the cooldown ends.
    /// </summary>
    private FSprite padwhite;
    /// <summary>
    /// Number of flashes still to show.
    /// </summary>
    private int telegraphticker;

    /// <summary>
    /// Ordered chain: trail[0] follows the anchor near the player, and each later segment follows
    /// the one before it.
    /// </summary>
    private List<HatTrail> trail;

    /// <summary>
    /// Builds 209 segments in a row behind the player, fades the tail, then sets up the hidden
    /// paddle and its flash overlay.
    /// </summary>
    public HatComm(Player p, int id) : base(p, id)
    {
        trail = new List<HatTrail>();

        player = p;

        int traillength = 210;
        // Segment i starts at the player's position minus (i * 4 + 10, 4), so segment 1 starts at
        // (-14, -4) from the player and segment 209 at (-846, -4).
        for (int i = 1; i < traillength; i++)
            AddPart(p.Position - new Vector2(i * 4 + 10, 4));

        // Fades the last 19 segments. trail[208] gets 0.05 and trail[190] gets 0.95, so the tail
        // end thins out. The indexes depend on the list holding exactly traillength - 1 entries.
        for (int i = 1; i < 20; i++)
            trail[traillength - i - 1].alpha = 0.05f * i;

        cooldown = 0;

        // An 8 by 48 strip placed 48 units in front of the container and tinted with the costume
        // colour. It stays hidden until paddleticker is positive.
        paddle = new FSprite("effects-white");
        paddle.color = player.CostumeColor;
        paddle.width = 8;
        paddle.height = 48;
        paddle.x = 48;
        paddle.isVisible = false;

        // Copies the paddle's size and x so the flash overlaps it exactly. It starts fully
        // transparent.
        padwhite = new FSprite("effects-white");
        padwhite.width = paddle.width;
        padwhite.height = paddle.height;
        padwhite.x = paddle.x;
        padwhite.alpha = 0f;
        // padwhite is added before paddle and so draws behind it.
        AddChild(padwhite);

        AddChild(paddle);
    }

    /// <summary>
    /// The getter reads IMG. The setter tints both hat layers through the base, then every trail
    /// segment.
    /// </summary>
    public override Color color
    {
        get
        {
            return IMG.color;
        }

        set
        {
            base.color = value;
            foreach (var trl in trail)
                if (trl.color != value)
                    trl.color = value;
        }
    }

    /// <summary>
    /// Appends a segment and moves it behind all existing children. Later segments therefore draw
    /// behind earlier ones and behind the hat sprites.
    /// </summary>
    private void AddPart(Vector2 initpos)
    {
        trail.Add(new HatTrail(initpos));
        AddChild(trail[trail.Count - 1]);
        trail[trail.Count - 1].MoveToBack();
    }

    /// <summary>
    /// Code 1 starts the paddle only when the cooldown is 0. Code 2 straightens the trail.
    /// </summary>
    public override void Action(int id)
    {
        if ((id == 1) && (cooldown == 0))
        {
            // The paddle is live for 1.25 seconds. The 4.5-second cooldown starts at the same
            // moment, so it runs down while the paddle is still out.
            paddleticker = 1.25f;
            cooldown = 4.5f;
        }
        if (id == 2)
        {
            // Straightens the segments in order, so each one lines up behind a predecessor that is
            // already straight. With the anchor at x 100, segment 0 goes to 96.5, segment 1 to 93,
            // and so on.
            for (int i = 0; i < trail.Count; i++)
            {
                if (i == 0){
                    trail[0].Straighten(player.Position + new Vector2(-10f, 4f));
                    trail[0].SetDrawPos(player.Position + new Vector2(-10f, 4f));
                }
                else
                {
                    trail[i].Straighten(trail[i - 1].Position);
                    trail[i].SetDrawPos(player.Position + new Vector2(-10f, 4f));
                }
            }
        }
    }

    /// <summary>
    /// Ready exactly when the cooldown has reached 0.
    /// </summary>
    public override bool ReadyForAction { get { return cooldown == 0; } }

    public override void Update(float dtime)
    {
        // Advances IMG and IMG2 through the base before the paddle and trail logic runs.
        base.Update(dtime);
        if (cooldown > 0)
        {
            // Clamped at 0, so the check below sees exactly 0 on the frame the cooldown ends.
            cooldown = Mathf.Max(0, cooldown - dtime);
            if (cooldown == 0)
                telegraphticker = 2;
        }
        // A new flash starts only once the previous one has faded to 0. At 3 alpha per second,
        // each 0.5 flash lasts about a sixth of a second.
        if ((telegraphticker > 0) && (padwhite.alpha == 0f))
        {
            telegraphticker--;
            padwhite.alpha = 0.5f;
        }
        if (padwhite.alpha > 0)
            padwhite.alpha = Mathf.Max(0f, padwhite.alpha - 3F * dtime);

		if (paddleticker > 0)
		{
			// Counts paddle time down, clamped at 0.
			paddleticker = Mathf.Max (0, paddleticker - dtime);
			
			// World-space paddle box, scaled by the player. At scale 1 with the player at (0, 0),
			// it covers x 44 to 52 and y -24 to 24.
			Rect r = new Rect (player.Position.x + 
			                   paddle.x * player.scale - paddle.width * player.scale / 2, 
			                   player.Position.y - paddle.height * player.scale / 2, 
			                   paddle.width * player.scale, 
			                   paddle.height * player.scale);
			
			// Bullets inside the box are deflected every frame the paddle is live.
			player.WaveStage.DeflectBullets (r, false);
			foreach (Ship s in player.WaveStage.ships)
			{
				// Hits at most one ship per frame because of the break. Each ship or boss hit also
				// shortens the paddle by an extra 0.25 seconds.
				if (s.CanCollide() && r.CheckIntersect (s.gHitbox ()))
				{
					s.Damage (4f, player.PID);
					paddleticker = Mathf.Max (0, paddleticker - 0.25f);
					break;
				}
			}
			// The boss is checked on every live frame and takes 1 damage per frame it overlaps.
			var boss = player.WaveStage.GetBoss;
			if ((boss != null) && boss.Collides (r))
			{
				boss.Damage (1f, player.PID);
				paddleticker = Mathf.Max (0, paddleticker - 0.25f);
			}
		}
		// Visibility follows paddleticker, so the paddle hides on the frame the ticker reaches 0.
		paddle.isVisible = paddleticker > 0;

        // Runs in order so each segment chases a predecessor that has already moved this frame.
        // All segments are drawn relative to the same anchor, (-10, 4) from the player.
        for (int i = 0; i < trail.Count; i++)
        {
            if (i == 0)
            {
                trail[0].Update(dtime, player.Position + new Vector2(-10f, 4f));
                trail[0].SetDrawPos(player.Position + new Vector2(-10f, 4f));
            }
            else
            {
                trail[i].Update(dtime, trail[i - 1].Position);
                trail[i].SetDrawPos(player.Position + new Vector2(-10f, 4f));
            }
        }
    }
}

/// <summary>
/// DAVE hat. It plays a delayed shout, and on Action(1) throws a block once along an arc. The first
/// ship or boss the block touches sets off damage to every ship and the boss.
/// </summary>
public class HatDave : Hat
{
    private Player player;
    /// <summary>
    /// 0 until the throw, then 1. Nothing resets it, so the throw happens once per hat.
    /// </summary>
    private int state;
    /// <summary>
    /// Makes the Action(2) effect happen at most once, either alone or as part of the throw.
    /// </summary>
    private bool done;
    /// <summary>
    /// Set by the throw and cleared only there. The flight runs while thrown is true and struck is
    /// false.
    /// </summary>
    private bool thrown;
    /// <summary>
    /// Set when the block explodes or leaves the screen. It stops the flight logic.
    /// </summary>
    private bool struck;
    private Game1 game;

    /// <summary>
    /// Seconds until the shout sound. Only a positive value counts down.
    /// </summary>
    private float woahdelay;

    /// <summary>
    /// The block is drawn in this hat's container and starts at (-1, 28).
    /// </summary>
    private FSprite block;
    /// <summary>
    /// Block velocity in units per 1/60 of a second.
    /// </summary>
    private Vector2 vel;

    /// <summary>
    /// Adds the block sprite as an extra child. IMG from the base is still drawn until the throw
    /// removes it.
    /// </summary>
    public HatDave(Game1 g, Player p, int id) : base(p, id)
    {
        game = g;
        player = p;
        state = 0;
        done = false;

        block = new FSprite("hats-davewoahblock");
        block.x = -1;
        block.y = 28;
        AddChild(block);
    }

    /// <summary>
    /// World-space box built from the player's position and the block's offset, with a width of 38
    /// * scale and a height of 28 * scale.
    /// </summary>
    Rect Hitbox
    {
        get
        {
            return new Rect(player.Position.x + block.x * player.scale - (38 / 2),
                player.Position.y + block.y * player.scale - 14, 38 * player.scale, 28 * player.scale);
        }
    }

    public override void Action(int id)
    {
        // Code 0 arms the shout, which plays one second later in Update.
        if (id == 0)
        {
            woahdelay = 1f;
        }
        // The throw. Action(2) runs before done is set to true, so the throw's effect is added. If
        // the effect already ran, done stays true and the effect is not added again.
        if (id == 1 && state == 0)
        {
            state = 1;
            game.sfx.Play("daveblockthrow");
            thrown = true;
            struck = false;
            Action(2);

            // Horizontal speed is fixed at 12. The vertical speed starts at twice the player's
            // current vertical velocity.
            vel = new Vector2(12, player.Velocity.y * 2);

            // Removes the hat sprite, leaving only the block in flight.
            IMG.RemoveFromContainer();

            done = true;
        }
        else if (id == 2 && !done)
        {
            // Image effect at the player's position plus the hat offset, with velocity (0, 3).
            player.WaveStage.AddImage(new ImageEffect(game, 33, player.Position + new Vector2(x, y), new Vector2(0, 3f), 1.00f), false);
            done = true;
        }
    }
    /// <summary>
    /// Ready only before the throw.
    /// </summary>
    public override bool ReadyForAction { get { return state == 0; } }

    /// <summary>
    /// Explodes the block: hides it, marks it struck, and deals 20 damage to every ship in the list
    /// and to the boss if there is one, regardless of distance.
    /// </summary>
    private void DamageAll()
    {
        block.RemoveFromContainer();

        struck = true;
        game.sfx.Play("daveblockexplode");
        foreach (var ship in player.WaveStage.ships)
        {
            ship.Damage(20, player.PID);
        }
        var boss = player.WaveStage.GetBoss;
        if (boss != null)
            boss.Damage(20, player.PID);
    }

    /// <summary>
    /// Handles the delayed shout, then moves the thrown block and tests it against ships and the
    /// boss. This override does not call the base Update.
    /// </summary>
    public override void Update(float dtime)
    {
        if (woahdelay > 0)
        {
            woahdelay -= dtime;
            if (woahdelay <= 0)
                game.sfx.Play("woahdave");
        }

        // At dtime 1/60, each frame moves the block 12 to the right, lowers vel.y by 0.5 and then
        // moves it vertically by the new vel.y, which gives an arc.
        if (thrown && !struck)
        {
            block.x += vel.x * 60 * dtime;
            vel.y -= (30 * dtime);
            block.y += vel.y * 60 * dtime;

            // Once the block is 40 units below -Game1.HHEIGHT, it is removed and marked struck
            // without damaging anything.
            if(block.y < -Game1.HHEIGHT - 40)
            {
                struck = true;
                block.RemoveFromContainer();
            }

            Rect r = Hitbox;
            // The first ship that can collide and overlaps the box triggers DamageAll, and the
            // return ends this frame's update.
            foreach (var ship in player.WaveStage.ships)
            {
                if (ship.CanCollide() && r.CheckIntersect(ship.gHitbox()))
                {
                    DamageAll();
                    return;
                }
            }
            // The boss is tested only if no ship was hit.
            var boss = player.WaveStage.GetBoss;
            if ((boss != null) && boss.Collides(r))
            {
                DamageAll();
                return;
            }
        }
    }
}

/// <summary>
/// FEZ hat. It is single use: Action(1) floats the hat upward, then swaps it for an effect and
/// three foam bullets at random spots.
/// </summary>
public class HatFez : Hat
{
    private Player player;
    /// <summary>
    /// 0 while idle, 1 while rising, 2 once spent. Update does nothing in state 2.
    /// </summary>
    private int state;
    private Game1 game;

    public HatFez(Game1 g, Player p, int id) : base(p, id)
    {
        game = g;
        player = p;
        state = 0;
    }

    /// <summary>
    /// Only the first code 1 does anything. Later calls see state 1 or 2.
    /// </summary>
    public override void Action(int id)
    {
        if (id == 1 && state == 0)
        {
            state = 1;
            game.sfx.Play("maskexplosion");
        }
    }
    /// <summary>
    /// False after the first use, since state never returns to 0.
    /// </summary>
    public override bool ReadyForAction { get { return state == 0; } }

    public override void Update(float dtime)
    {
        // The idle hat animates. Once triggered, the sprite stops animating and only moves.
        if (state == 0)
        {
            IMG.Update(dtime);
            return;
        }
        else if (state == 1)
        {
            // Rises at 120 units per second. Starting from 0, it passes 50 in about 0.42 seconds.
            IMG.y += 120 * dtime;
            if (IMG.y >= 50)
            {
                state++;
                IMG.isVisible = false;
                // The effect is placed 50 units above the hat's offset from the player, which
                // matches where the sprite ends its rise.
                player.WaveStage.AddImage(new ImageEffect(game, 30, 
                                                          player.Position + new Vector2(x, y + 50), 
                                                          Vector2.zero, 1f), true);

                List<Bullet> foam = new List<Bullet>();
                // Draws candidate spots until three bullets with non-overlapping hitboxes are
                // picked. The first two are kind 34 and the third is kind 33.
                while (foam.Count < 3)
                {
                    Bullet b = new Bullet(game,
                                          foam.Count < 2 ? 34 : 33,
                                          new Vector2(game.rand.Next(24) * 20 - 160,
                                                      game.rand.Next(15) * 20 - 140));
                    bool overlaps = false;
                    Rect r = b.gHitbox();
                    foreach (Bullet fo in foam)
                    {
                        // overlaps is true when the candidate overlaps one already picked. Such
                        // candidates are dropped and a new spot is drawn.
                        if (fo.gHitbox().CheckIntersect(r))
                        {
                            overlaps = true;
                            break;
                        }
                    }
                    if (!overlaps)
                        foam.Add(b);
                }
                foreach (Bullet f in foam)
                {
                    // Each bullet's animation is advanced by a random 0 to 1 seconds before it is
                    // added, so the three do not start on the same frame.
                    f.IMG.Update((float)game.rand.NextDouble());
                    player.WaveStage.AddBullet(f, true);
                }
            }
        }
    }
}

/// <summary>
/// PIG hat. Action(1) plays a one-shot animation, and when it ends the hat fires three bullets in a
/// fan.
/// </summary>
public class HatPEB : Hat
{
    private Player player;
    private Game1 game;
    /// <summary>
    /// Seconds until ReadyForAction reports true again, counted down in Update.
    /// </summary>
    private float cooldown;
    
    public HatPEB(Game1 g, Player p, int id) : base(p, id)
    {
        game = g;
        player = p;
        cooldown = 0;
    }

    /// <summary>
    /// Switches to pose 1 in ONCE mode and starts a 3-second cooldown. It does not read the
    /// cooldown itself.
    /// </summary>
    public override void Action(int id)
    {
        if (id == 1)
        {
            IMG.SetPose(1);
            IMG.SetMode(AniManager.MODE.ONCE);
            cooldown = 3f;
        }
    }
    /// <summary>
    /// Ready exactly when the cooldown has reached 0.
    /// </summary>
    public override bool ReadyForAction { get { return cooldown == 0; } }

    /// <summary>
    /// The bullets fire from here, when the one-shot pose finishes, not from Action.
    /// </summary>
    public override void Update(float dtime)
    {
        IMG.Update(dtime);
        if (cooldown > 0)
            cooldown = Mathf.Max(0, cooldown - dtime);
        // Returning to pose 0 in LOOP mode on the same frame means this branch runs once per
        // trigger.
        if (IMG.CurrentPose == 1 && IMG.AnimationFinished)
        {
            IMG.SetPose(0);
            IMG.SetMode(AniManager.MODE.LOOP);

            // All three bullets start 12 units ahead of the hat's offset from the player. The
            // first keeps its default direction.
            Bullet b = new Bullet(game, 32, player.Position + new Vector2(x + 12, y));
            player.WaveStage.AddBullet(b);
            b = new Bullet(game, 32, player.Position + new Vector2(x + 12, y));
            // The other two are aimed at (0.70, 0.35) and (0.70, -0.35), which spreads the shot
            // above and below the first.
            b.SetDirection(new Vector2(0.70f, 0.35f));
            player.WaveStage.AddBullet(b);
            b = new Bullet(game, 32, player.Position + new Vector2(x + 12, y));
            b.SetDirection(new Vector2(0.70f, -0.35f));
            player.WaveStage.AddBullet(b);

            game.sfx.Play("mucusupgrade");
        }
    }
}
