/*
 * Runs the shop shown between waves. A setup method fills three slots with random item ids and
 * descriptions, and Update then slides the two panels in, counts down and moves the cursor. On a
 * Shoot press or when time runs out, the selected id goes to ProcessUpgrade, after which the
 * panels slide out and the next wave starts. SetUpShop and SetUpCredits share CommonSetup and
 * SetupItems; SetUpShop first fills playbanned from player state so that AddSlot's rejection loop
 * skips unfitting items. cursorpos and sloteffect are the shared state that the description,
 * bubble, bobbing and upgrade code all read. A setup method must run before Update, since it
 * creates the item sprites and sets the timer that Update counts down.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Between-rounds shop state. It slides in, counts down CLOSINGTIME seconds while players move a
/// cursor over three item slots, applies the chosen item to every player and then slides out into
/// the next wave. An item id (0-45) indexes itemnames, descwave, memorytype, the "shop-item" sprites
/// and the cases in ProcessUpgrade all at once. Adding an item therefore needs an entry in each of
/// these, at the same position.
/// </summary>
public class Shop : GameState
{
    /// <summary>
    /// Source of the player list, random generator, sound, background and game data used
    /// throughout.
    /// </summary>
    private Game1 game;
    /// <summary>
    /// Round number given to the setup methods; compared with 5 and 6 for early-round rules and
    /// passed to IsBossRound and bg.New.
    /// </summary>
    private int RID;
    /// <summary>
    /// Selected slot, kept in 0..2 by Update; indexes sloteffect, item, description and bubbleicon.
    /// </summary>
    private int cursorpos;
    /// <summary>
    /// Sign of the bobbing acceleration, 1 or -1; flipped by Update each time itemvelocity reaches
    /// 0.6 in that direction.
    /// </summary>
    private int itemdir;
    /// <summary>
    /// Item ids AddSlot rejects only when IsBossRound is true for RID.
    /// </summary>
    private List<int> bossbanned;
    /// <summary>
    /// Item ids rejected for the current shop only. CommonSetup empties it, SetUpShop adds ids
    /// based on the players, and AddSlot adds all hat ids once one hat is placed. Duplicates do no
    /// harm, since it is only read with Contains.
    /// </summary>
    private List<int> playbanned;
    /// <summary>
    /// One value per item id, each 1 or 2, used as a bubbleicon pose index, so the chosen item
    /// selects the "2,2" or "3,3" bubble pose.
    /// </summary>
    private List<int> memorytype;
    /// <summary>
    /// Item ids AddSlot always rejects, in every shop and round.
    /// </summary>
    private List<int> banlist;
    /// <summary>
    /// Hat ids most recently handed out by ProcessUpgrade, at most HATWINDOW long. CommonSetup does
    /// not clear it, so the window carries across shops.
    /// </summary>
    private List<int> rollinghats;
    /// <summary>
    /// Openers for descriptions, picked at random and not tied to the item id.
    /// </summary>
    private List<string> headertexts;
    /// <summary>
    /// Indexed by item id; its Count (46) is also the range AddSlot draws ids from.
    /// </summary>
    private List<string> itemnames;
    /// <summary>
    /// Closers for descriptions, picked at random and not tied to the item id.
    /// </summary>
    private List<string> footertexts;
    /// <summary>
    /// Wave banner per item id, copied to game.data.waveupgrade when a non-hat item is chosen.
    /// </summary>
    private List<string> descwave;
    /// <summary>
    /// Wave banner per hat id rather than per item id, used when a hat item is chosen. It must have
    /// at least Player.HATS entries, because ProcessUpgrade indexes it with a draw below that
    /// bound.
    /// </summary>
    private List<string> descwavehat;
    /// <summary>
    /// Item id shown in each slot. AddSlot fills it for a normal shop and SetUpCredits sets all
    /// three to 45.
    /// </summary>
    private int[] sloteffect;
    /// <summary>
    /// Ids offered by the last normal shop, starting at -1. AddSlot rejects them so consecutive
    /// shops never repeat an item; SetUpCredits leaves it unchanged.
    /// </summary>
    private int[] prev;
    /// <summary>
    /// Header text indices already used, reset to -1 (none) by CommonSetup, so NewDescription does
    /// not pick them again.
    /// </summary>
    private int[] header;
    /// <summary>
    /// Footer text indices already used, kept the same way as header.
    /// </summary>
    private int[] footer;
    private FSprite shoptop;
    private FSprite shopbtm;
    private FSprite closed;
    /// <summary>
    /// One sprite per slot, rebuilt by SetupItems whenever the slot ids change.
    /// </summary>
    private FSprite[] item;
    private AniManager clock;
    private AniManager cursor;
    private AniManager leftarrow;
    private AniManager rightarrow;
    /// <summary>
    /// Per-frame y step of the selected item's bob, kept within about ±0.6 by Update.
    /// </summary>
    private float itemvelocity;
    /// <summary>
    /// Seconds left to choose. Positive means the shop is open or sliding in; at or below zero
    /// Update slides the panels out.
    /// </summary>
    private float timeleft;
    /// <summary>
    /// The first three bubbles sit over the slots in the top panel; the fourth sits in the bottom
    /// panel by the description.
    /// </summary>
    private AniManager[] bubbleicon;
    /// <summary>
    /// Timer digits for units, tenths and hundredths of a second.
    /// </summary>
    private AniManager[] digit;
    /// <summary>
    /// Panel holding the shop sign, clock, digits, cursor, bubbles and item sprites; moved as one
    /// during the slides.
    /// </summary>
    private FContainer top;
    /// <summary>
    /// Panel holding the description boxes and the fourth bubble; slides opposite to top.
    /// </summary>
    private FContainer bottom;
    private FContainer cursorfc;
    private TextBox[] description;

    /// <summary>
    /// Length of the countdown in seconds; CommonSetup loads it into timeleft.
    /// </summary>
    private static float CLOSINGTIME = 8.8f;
    /// <summary>
    /// Not read anywhere in this class; AddSlot and the lists use itemnames.Count instead.
    /// </summary>
    public static int ITEMS = 45;
    /// <summary>
    /// Number of recent hat ids that a newly rolled hat may not match.
    /// </summary>
    public static int HATWINDOW = 5;
    /// <summary>
    /// Font name passed to every TextBox and NewString call.
    /// </summary>
    private static string fname = "font";

    /// <summary>
    /// Builds every sprite, animation and text list once. The per-shop state is set later by
    /// SetUpShop or SetUpCredits, so one Shop can be reused for every shop in a run.
    /// </summary>
    public Shop(Game1 g)
    {
        this.game = g;
        this.prev = new int[] { -1, -1, -1 };
        this.header = new int[3];
        this.footer = new int[3];
        this.sloteffect = new int[3];
        this.description = new TextBox[3];
        this.item = new FSprite[3];
        this.top = new FContainer();
        this.bottom = new FContainer();
        this.digit = new AniManager[3];
        // Each digit gets ten poses, and pose n shows frame n, so Update can pass a digit value
        // straight to SetPose.
        for (int i = 0; i < 3; i++)
        {
            this.digit[i] = new AniManager("shop-num", 10);
            this.digit[i].AddPose("0,0", "1,1");
            this.digit[i].AddPose("1,1", "1,1");
            this.digit[i].AddPose("2,2", "1,1");
            this.digit[i].AddPose("3,3", "1,1");
            this.digit[i].AddPose("4,4", "1,1");
            this.digit[i].AddPose("5,5", "1,1");
            this.digit[i].AddPose("6,6", "1,1");
            this.digit[i].AddPose("7,7", "1,1");
            this.digit[i].AddPose("8,8", "1,1");
            this.digit[i].AddPose("9,9", "1,1");
            this.digit[i].SetPose(8);
        }
        this.clock = new AniManager("shop-clock", 8);
        // The frame times 1.8 then six of 1 s put the last frame up 7.8 s after SetPose(0), when 1
        // s of the 8.8 s countdown is left; its 99 s time keeps it there until the shop closes.
        this.clock.AddPose("0,1,2,3,4,5,6,7", new float[] { 1.8f, 1f, 1f, 1f, 1f, 1f, 1f, 99f });
        this.clock.SetMode(AniManager.MODE.ONCE);
        this.shoptop = new FSprite("shop-top");
        this.shopbtm = new FSprite("shop-bottom");
        this.closed = new FSprite("shop-closed");
        this.closed.x = -190f;
        this.closed.y = 28f;
        this.cursorfc = new FContainer();
        this.cursor = new AniManager("shop-cursor", 2);
        // Two frames at 0.2 s each make the cursor blink.
        this.cursor.AddPose("0,1", new float[] { 0.2f, 0.2f });
        this.cursor.SetPose(0);
        this.cursorfc.AddChild(this.cursor);
        // Both arrows are children of cursorfc, 64 units either side, so they follow the cursor
        // when Update moves the container.
        this.leftarrow = new AniManager("shop-arrow1-", 2);
        this.leftarrow.AddBasicPose(2, 0.2f);
        this.leftarrow.x = -64f;
        this.cursorfc.AddChild(this.leftarrow);
        this.rightarrow = new AniManager("shop-arrow0-", 2);
        this.rightarrow.AddBasicPose(2, 0.2f);
        this.rightarrow.x = 64f;
        this.cursorfc.AddChild(this.rightarrow);
        // Bubble pose indices follow the AddPose order: 0 "1,1", 1 "2,2", 2 "3,3", 3 "1,0,0", 4
        // "0,0". Update and memorytype rely on this numbering.
        this.bubbleicon = new AniManager[4];
        for (int i = 0; i < 4; i++)
        {
            this.bubbleicon[i] = new AniManager("shop-bubble", 4);
            this.bubbleicon[i].AddPose("1,1", new float[] { 0.08f, 0.08f });
            this.bubbleicon[i].AddPose("2,2", new float[] { 0.08f, 999f });
            this.bubbleicon[i].AddPose("3,3", new float[] { 0.08f, 999f });
            this.bubbleicon[i].AddPose("1,0,0", new float[] { 0.08f, 0.08f, 999f });
            this.bubbleicon[i].AddPose("0,0", new float[] { 0.08f, 0.08f });
            // Bubbles start on pose 4 until a setup method and Update assign their real poses.
            this.bubbleicon[i].SetPose(4);
            this.bubbleicon[i].SetMode(AniManager.MODE.ONCE);
        }
        this.top.AddChild(this.shoptop);
        this.top.AddChild(this.clock);
        this.top.AddChild(this.closed);
        this.top.AddChild(this.cursorfc);
        // The clock and the three digits sit in a row at the same y along the top of the shop
        // sign.
        this.clock.x = -70f;
        this.clock.y = -76f;
        this.top.AddChild(this.digit[0]);
        this.digit[0].x = -10f;
        this.digit[0].y = -76f;
        this.top.AddChild(this.digit[1]);
        this.digit[1].x = 32f;
        this.digit[1].y = -76f;
        this.top.AddChild(this.digit[2]);
        this.digit[2].x = 62f;
        this.digit[2].y = -76f;
        // The three slot bubbles follow the item x spacing of 128 to 130; the middle bubble sits
        // higher, matching the middle item's higher y.
        this.bubbleicon[0].x = 30f;
        this.bubbleicon[0].y = -12f;
        this.bubbleicon[1].x = 158f;
        this.bubbleicon[1].y = 14f;
        this.bubbleicon[2].x = 286f;
        this.bubbleicon[2].y = -12f;
        this.bubbleicon[3].x = 292f;
        this.bubbleicon[3].y = -62f;
        this.top.AddChild(this.bubbleicon[0]);
        this.top.AddChild(this.bubbleicon[1]);
        this.top.AddChild(this.bubbleicon[2]);
        this.bottom.AddChild(this.shopbtm);
        // All three boxes share the same rectangle. Only the one for cursorpos is visible, so
        // moving the cursor swaps descriptions without redrawing text.
        this.description[0] = new TextBox('l', 0f, -20f, 572f, 112f, " ", fname);
        this.description[1] = new TextBox('l', 0f, -20f, 572f, 112f, " ", fname);
        this.description[2] = new TextBox('l', 0f, -20f, 572f, 112f, " ", fname);
        this.bottom.AddChild(this.description[0]);
        this.bottom.AddChild(this.description[1]);
        this.bottom.AddChild(this.description[2]);
        // The fourth bubble is added to bottom, not top, so it slides with the description panel.
        this.bottom.AddChild(this.bubbleicon[3]);
        this.AddChild(this.bottom);
        this.AddChild(this.top);
        // Forty-six entries, one per item id 0 through 45, in the same order as itemnames and
        // descwave.
        this.memorytype = new List<int>();
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(1);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(1);
        this.memorytype.Add(1);
        this.memorytype.Add(1);
        this.memorytype.Add(1);
        this.memorytype.Add(1);
        this.memorytype.Add(1);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(1);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(1);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(1);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(1);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(2);
        this.memorytype.Add(1);
        this.memorytype.Add(2);
        // Sixty-six openers, each ending in a space or a lead-in, since NewDescription appends the
        // item name straight after.
        this.headertexts = new List<string>();
        this.headertexts.Add("Installs a Crustacean Integration Module on the Primary Axle within the Combustion Replicator to enable ");
        this.headertexts.Add("Enhances the pistons of the Skeleton Grinder to crush skulls more effectively and awesomely, allowing ");
        this.headertexts.Add("We uh...kinda lost your Bubble Clot Inhibitor. You can replace it with this Asynchronous Respirator for ");
        this.headertexts.Add("Hey! You should try out ");
        this.headertexts.Add("If you're a fish, don't miss this dish: ");
        this.headertexts.Add("Tired of getting kicked off of daytime TV talkshows? Get yourself the all-new wonder product: ");
        this.headertexts.Add("You bet your round, sculpted butt we're excited to give you ");
        this.headertexts.Add("I was taking a walk in the park one day when I realized how much you'd like ");
        this.headertexts.Add("Are you a man, or a mouse? A man chooses nothing. A mouse chooses ");
        this.headertexts.Add("A buddy of mine was telling me about this new disease spreading overseas that infects the victim with ");
        this.headertexts.Add("There once was this goat heralded as the Prophet for predicting the coming of ");
        this.headertexts.Add("This morning there was a message in my cereal that said you wanted ");
        this.headertexts.Add("Let me tell you, I just hate those fortune cookies that suggest you get ");
        this.headertexts.Add("I'm ordering a couple pizzas. What toppings do you want? On mine, I'm definitely getting ");
        this.headertexts.Add("If your mobile phone contract is ending soon, I suggest you upgrade your plan and get ");
        this.headertexts.Add("Studies suggest that it's liable to make you a more violent individual, but you should really pick ");
        this.headertexts.Add("Keep calm and enjoy ");
        this.headertexts.Add("No matter what happens, never forget who it was that gave you ");
        this.headertexts.Add("When the going gets tough, the tough get ");
        this.headertexts.Add("Look, I know you've had it up to here with ");
        this.headertexts.Add("This is an exclusive! You're the only one ever to receive ");
        this.headertexts.Add("My sister was bitten by a moose once. No, really! She had to medicate the wound using ");
        this.headertexts.Add("Don't judge a book by its cover! Who knows, you may end up really liking ");
        this.headertexts.Add("Look, we need to talk. We care about you, and that's why you need to kick your addiction to ");
        this.headertexts.Add("Go! Right now! Get ");
        this.headertexts.Add("As soon as your new drivers are done downloading and installing you should receive ");
        this.headertexts.Add("System.Exception.FileNotFound: Unable to locate resource: ");
        this.headertexts.Add("Is it Shop Time already? Quickly, generate a description for ");
        this.headertexts.Add("It's a bird! It's a plane! It's ");
        this.headertexts.Add("Time. Is. Ticking! If you need help deciding what to pick, I would suggest ");
        this.headertexts.Add("Out of what's available, your best bet is to probably go with ");
        this.headertexts.Add("There used to be an overpowered weapon here. It's gone now. All that's left is ");
        this.headertexts.Add("It's a bird! It's a plane! It's ");
        this.headertexts.Add("Good news! You're finally respected enough to gain access to ");
        this.headertexts.Add("A friend of mine is having a problem to do with ");
        this.headertexts.Add("You would not believe how much effort is involved in acquiring ");
        this.headertexts.Add("Accented characters aren't supported, so we had to rename ");
        this.headertexts.Add("You know what's hard to find in stores these days? Something I like to call ");
        this.headertexts.Add("As revealed on Kickstopper, the 250k stretch goal upgrade: ");
        this.headertexts.Add("Before high-definition graphics were a thing, you couldn't even have ");
        this.headertexts.Add("You won't believe these 7 crazy things you can do with ");
        this.headertexts.Add("The only thing cuter than a basket of kittens is a basket of kittens with ");
        this.headertexts.Add("Surgeon General's Warning: Waterproof cigars may contain ");
        this.headertexts.Add("This description was created for the tutorial, but made its way in-game using the power of ");
        this.headertexts.Add("Drinking too much salt water may cause you to hallucinate visions of ");
        this.headertexts.Add("The Atlantis Government doesn't want you to know about their secret project: ");
        this.headertexts.Add("If you're reading this, you probably don't just choose randomly and actually want ");
        this.headertexts.Add("My friend used to say, \"Love Letters are the new fried chicken!\" in reference to ");
        this.headertexts.Add("It doesn't matter how much you complain. We're not getting rid of ");
        this.headertexts.Add("Half of the battle is knowing when to pick ");
        this.headertexts.Add("You thought you were getting a new pet for your birthday but all you got was ");
        this.headertexts.Add("Tired of figuring out what to pick? Go with the celebrity-endorsed choice: ");
        this.headertexts.Add("For my New Years Resolution I promised I would stop having ");
        this.headertexts.Add("You can take a basketball to the face, or you can take ");
        this.headertexts.Add("I hope this |4|red text|0| doesn't discourage you too much from picking ");
        this.headertexts.Add("The gift of heavy hands has offered you ");
        this.headertexts.Add("You just found a secret that warps you straight to the ending. Just kidding! It's only ");
        this.headertexts.Add("Share this on social media for a chance to win ");
        this.headertexts.Add("New flavor text means new upgrades, such as ");
        this.headertexts.Add("It's only funny until someone gets ");
        this.headertexts.Add("Maybe you're born with it. Maybe it's ");
        this.headertexts.Add("Good? Bad? You're the one with ");
        this.headertexts.Add("When the moon hits your eye like a big pizza pie, that's ");
        this.headertexts.Add("Stop me if you've heard this one before: ");
        this.headertexts.Add("Ask not what your country can do for you. Ask what you can do for ");
        this.headertexts.Add("Is this pure applesauce? Or does it have ");
        // Positions are item ids, so itemnames[n] must describe case n in ProcessUpgrade. The
        // three "this brand new hat" entries are ids 5, 11 and 44, matching IsHat.
        this.itemnames = new List<string>();
        this.itemnames.Add("enhanced time dilation");
        this.itemnames.Add("more friends");
        this.itemnames.Add("way too many friends");
        this.itemnames.Add("an innovative new control scheme");
        this.itemnames.Add("party-vision");
        this.itemnames.Add("this brand new hat");
        this.itemnames.Add("cookies for breakfast");
        this.itemnames.Add("an extra arm, or two");
        this.itemnames.Add("increased bullet hardness");
        this.itemnames.Add("a reinforced tailfin");
        this.itemnames.Add("rapid fire");
        this.itemnames.Add("this brand new hat");
        // Game1.Spooky changes only the shown names of ids 12 to 16; the ids and their effects
        // stay the same.
        if (Game1.Spooky)
            this.itemnames.Add("volatile packages of pure sugar");
        else
            this.itemnames.Add("a brand new boomstick");
        if (Game1.Spooky)
            this.itemnames.Add("some stale candy corn");
        else
            this.itemnames.Add("a lint-free machine gun");
        if (Game1.Spooky)
            this.itemnames.Add("some heavy-duty swirl candy");
        else
            this.itemnames.Add("an entire freakin' cannon");
        if (Game1.Spooky)
            this.itemnames.Add("a lifetime supply of candy");
        else
            this.itemnames.Add("a sciencey 'pew-pew' machine");
        if (Game1.Spooky)
            this.itemnames.Add("a bunch of hard candy");
        else
            this.itemnames.Add("a kinda gross mucus launcher");
        this.itemnames.Add("a safe place to play");
        this.itemnames.Add("severe loneliness");
        this.itemnames.Add("a brand new home");
        this.itemnames.Add("molecule miniturizing formula");
        this.itemnames.Add("a high-friction gun barrel");
        this.itemnames.Add("absolutely butts");
        this.itemnames.Add("a horrible night to have a curse");
        this.itemnames.Add("a rainbow arsenal");
        this.itemnames.Add("growth hormones");
        this.itemnames.Add("reduced buoyancy");
        this.itemnames.Add("the eyes of an eagle");
        this.itemnames.Add("a lousy cameraperson");
        this.itemnames.Add("an emergency fish-aid kit");
        this.itemnames.Add("a complete makeover");
        this.itemnames.Add("super rubbery scales");
        this.itemnames.Add("the ol' bait and switch");
        this.itemnames.Add("a Friendship Tether");
        this.itemnames.Add("reduced gravity");
        this.itemnames.Add("a cloaking field");
        this.itemnames.Add("an awkward silence");
        this.itemnames.Add("slow-motion reloading");
        this.itemnames.Add("attractive personalities");
        this.itemnames.Add("repulsive personalities");
        this.itemnames.Add("a school of fish");
        this.itemnames.Add("local splitscreen");
        this.itemnames.Add("frictionless waters");
        this.itemnames.Add("the planet's energy");
        this.itemnames.Add("this brand new hat");
        this.itemnames.Add("the glorious staff roll");
        // Sixty closers, each starting with its own punctuation or a space, since NewDescription
        // appends it right after the item name.
        this.footertexts = new List<string>();
        this.footertexts.Add(". How'd we pay for it, you ask? By putting the fun back into crowdfunding!");
        this.footertexts.Add(", if it suits your fancy. You cute little thing, you!");
        this.footertexts.Add("...n-not that I want you to, b-b-baka... Tsundere tropes suck!");
        this.footertexts.Add(", but it's not my fault if your mum finds out!");
        this.footertexts.Add(". It reminds me of when I was young...");
        this.footertexts.Add(". It's even better than that game everyone keeps talking about!");
        this.footertexts.Add(". This upgrade is seriously OP (maybe)!");
        this.footertexts.Add("! Grab it before the game gets rebalanced!");
        this.footertexts.Add("...You owe me, though. You owe me big time. Like, really big.");
        this.footertexts.Add(". So what do you say? That strike your fancy?");
        this.footertexts.Add("...but your senpai still won't notice you...");
        this.footertexts.Add(" dot tumbler dot com.");
        this.footertexts.Add("...But one of these days it's gonna bite you from behind.");
        this.footertexts.Add(". This one's crucial for speedruns!");
        this.footertexts.Add(". Banned in tournament play!");
        this.footertexts.Add(". According to the strategy guide, this one's kinda \"meh\".");
        this.footertexts.Add(". I saw it in a Let's Play video!");
        this.footertexts.Add(". Handy for getting at those hard-to-reach places.");
        this.footertexts.Add("! It was all over the Twitterverse a few hours back!");
        this.footertexts.Add(". It also comes with free Wi-Fi. So there's that, too.");
        this.footertexts.Add(". Online reviews are kind of all over the place as usual, though.");
        this.footertexts.Add(". Why are you still reading this? Just pick it already!");
        this.footertexts.Add("...Just...wash your hands first. You're filthy!");
        this.footertexts.Add(". It sure beats having a gambling problem, that's for sure!");
        this.footertexts.Add(" and with that by your side, there's nothing you can't do!");
        this.footertexts.Add(". And I better not be hearing any complaints about fairness, either!");
        this.footertexts.Add(" but it's up to YOU to prove all that R&D was worth the time and money.");
        this.footertexts.Add("! It's super effective!");
        this.footertexts.Add(". It's a secret to everybody.");
        this.footertexts.Add(". But enough talk - have at you!");
        this.footertexts.Add("...but don't cross the streams! Don't cross the rivers, either!");
        this.footertexts.Add(". It's even better in 1080p!");
        this.footertexts.Add(". You'll probably lose this round if you choose it, though.");
        this.footertexts.Add(". Take it, and ride into the sunset!");
        this.footertexts.Add(". Make your parents proud! Your sad, disappointed parents.");
        this.footertexts.Add(". Do not microwave!");
        this.footertexts.Add(" - but if you're not satisfied, you can always sell it online!");
        this.footertexts.Add(". It's something you actually CAN take from strangers!");
        this.footertexts.Add(", because it's as satisfying as shorts in the winter time!");
        this.footertexts.Add(", for those long, boring car rides.");
        this.footertexts.Add(". Banned in over 190 countries, but these are international waters!");
        this.footertexts.Add(". If this shows up in the Demo version, count yourself lucky.");
        this.footertexts.Add(". Only downside is, it tastes like battery acid. Don't ask how I know.");
        this.footertexts.Add(". It's not made with real coffee beans, but its got the same kick!");
        this.footertexts.Add(", but you're still going to want to have that rash looked at.");
        this.footertexts.Add(". It works super well on tablet PCs, too!");
        this.footertexts.Add("...and thank you for your kind patronage! Your bill is in the mail.");
        this.footertexts.Add(". Without it, you're basically a turd out there.");
        this.footertexts.Add("...I mean, let's face it. You're not gonna do any better than that.");
        this.footertexts.Add(". This one's platform-exclusive!");
        this.footertexts.Add(". Please pick this one. We worked hard implementing it!");
        this.footertexts.Add(" - even cats like it!");
        this.footertexts.Add(" - because you deserve it!");
        this.footertexts.Add("...but one way or another, you'll find out that the dog is dead.");
        this.footertexts.Add(". It even comes with a free frozen yogurt!");
        this.footertexts.Add("! Grab it while it's hot!");
        this.footertexts.Add(". It might leave you feeling sad and empty, though!");
        this.footertexts.Add(", but there might be compatibility issues with your current loadout.");
        this.footertexts.Add("...ugh, now things are just awkward.");
        this.footertexts.Add(" - but beware! All who choose this end up cursed! Sometimes.");
        // Indexed by item id in ProcessUpgrade; the last entry, id 45, is the banner for the
        // credits item.
        this.descwave = new List<string>();
        this.descwave.Add("at double speed!");
        this.descwave.Add("with more enemies!");
        this.descwave.Add("with way more enemies!");
        this.descwave.Add("with inverted movement!");
        this.descwave.Add("WHAT IS GOING ON");
        this.descwave.Add("with a dapper new hat!");
        this.descwave.Add("and you're slow!");
        this.descwave.Add("and you have 3 guns!");
        this.descwave.Add("and you deal more damage!");
        this.descwave.Add("and you move faster!");
        this.descwave.Add("with rapid fire!");
        this.descwave.Add("with a dapper new hat!");
        this.descwave.Add("and now you have a shotgun.");
        this.descwave.Add("and now you have a machine gun.");
        this.descwave.Add("and now you shoot cannonballs.");
        this.descwave.Add("and now you shoot LASER BEAMS!");
        this.descwave.Add("and now you shoot large blobs.");
        this.descwave.Add("and let's play nice for a round!");
        this.descwave.Add("and there are fewer enemies!");
        this.descwave.Add("and you're in a fishbowl!");
        this.descwave.Add("and you're so tiny!");
        this.descwave.Add("with slow-moving bullets!");
        this.descwave.Add("No items. Only butts!");
        this.descwave.Add("during a thunderstorm.");
        this.descwave.Add("and you have EVERY WEAPON!");
        this.descwave.Add("and you're huge!");
        this.descwave.Add("and you're sinking!");
        this.descwave.Add("with increased damage and shot delay!");
        this.descwave.Add("and the camera's upside-down!");
        this.descwave.Add("Rise from your watery grave!");
        this.descwave.Add("and you've swapped sprites!");
        this.descwave.Add("and you're extra bouncy!");
        this.descwave.Add("and you swap positions at random!");
        this.descwave.Add("and you're tethered together, friends!");
        this.descwave.Add("and now you're floating upwards!");
        this.descwave.Add("and you're invisible, wow!");
        this.descwave.Add("Get ready to overstay your welcome!");
        this.descwave.Add("and your shot speed decreased!");
        this.descwave.Add("and you're attracted to each other!");
        this.descwave.Add("and you're repelled by each other!");
        this.descwave.Add("and the fishlets are here to help!");
        this.descwave.Add("and you have 4 screens to choose from!");
        this.descwave.Add("and the water is now frictionless!");
        this.descwave.Add("and your weapon can perform charge shots!");
        this.descwave.Add("with a dapper new hat!");
        this.descwave.Add("");
        // Indexed by the hat id rolled in ProcessUpgrade, not by item id.
        this.descwavehat = new List<string>();
        this.descwavehat.Add("Play ball!");
        this.descwavehat.Add("and your hat fills you with swiftness!");
        this.descwavehat.Add("and your hat fills you with swiftness!");
        this.descwavehat.Add("and you look oh, so pretty today!");
        this.descwavehat.Add("and those are some sweet shades!");
        this.descwavehat.Add("an' ya look fierce in that eyepatch, matey!");
        this.descwavehat.Add("an' yer hat'd go well with a cannon, yar!");
        this.descwavehat.Add("and you've gone Super Salmon!");
        this.descwavehat.Add("and you can see enemy power!");
        this.descwavehat.Add("and your hat fills you with power!");
        this.descwavehat.Add("and your hat makes you feel generous!");
        this.descwavehat.Add("and your new hair looks great!");
        this.descwavehat.Add("and ye crowne fills ye with much greede!");
        this.descwavehat.Add("and yer still not a wizard, but nice hat!");
        this.descwavehat.Add("and you're disguised as a cute kitty!");
        this.descwavehat.Add("and your new music player sounds great!");
        this.descwavehat.Add("and your hat gives you mad street cred!");
        this.descwavehat.Add("and the sharks believe you're one of them!");
        this.descwavehat.Add("and you seem less approachable in that hat!");
        this.descwavehat.Add("and you're a gentlefish and a scholar.");
        this.descwavehat.Add("and your hat makes squids swim single-file!");
        this.descwavehat.Add("and your hat is causing overcrowding!");
        this.descwavehat.Add("and you have a cool little fez now!");
        this.descwavehat.Add("CHUG! CHUG! CHUG! CHUG! WOOOOOOOOO!");
        this.descwavehat.Add("and that stylish mask is ready to explode!");
        this.descwavehat.Add("and you just ate that whole can of beans!?");
        this.descwavehat.Add("and y'all gonna hunt some trespassers, y'hear?");
        this.descwavehat.Add("LASER PROGRAM INITIATED. COMMENCE DESTRUCTION.");
        this.descwavehat.Add("and you're authorized to use deadly force!");
        this.descwavehat.Add("and your new contraband enhances machine guns!");
        this.descwavehat.Add("and now you can live free of the water's ills!");
        this.descwavehat.Add("and you look like a clown fish! GET IT!?");
        this.descwavehat.Add("...Make them know nothing but fear.");
        this.descwavehat.Add("and you're ready for a night on the town!");
        this.descwavehat.Add("and get a sleeve to wipe that onto! Gross!");
        this.descwavehat.Add("and thankfully that cybervisor is waterproof!");
        this.descwavehat.Add("and you're invisible with that cloak on!");
        this.descwavehat.Add("and now you look cooler!");
        this.descwavehat.Add("and these balloons should lift your spirits!");
        this.descwavehat.Add("and that hat's a fat cat!");
        this.descwavehat.Add("and there's a bile-ball-belching pig on your head!");
        this.descwavehat.Add("and you have a cat to catapult at enemies!");
        this.descwavehat.Add("and there's a strange, slug-like cat on your head!");
        this.descwavehat.Add("and the video is yours to command!");
        this.descwavehat.Add("Deploying DoomsDave Device!");
        // Item ids never offered on boss rounds.
        this.bossbanned = new List<int>();
        this.bossbanned.Add(0);
        this.bossbanned.Add(1);
        this.bossbanned.Add(2);
        this.bossbanned.Add(17);
        this.bossbanned.Add(18);
        this.bossbanned.Add(22);
        this.bossbanned.Add(36);
        this.bossbanned.Add(44);
        this.playbanned = new List<int>();
        // Id 41 is the only entry, so that item can never be drawn.
        this.banlist = new List<int>();
        this.banlist.Add(41);
        this.rollinghats = new List<int>();
    }

    /// <summary>
    /// True only once the timer has run out and top is back at its off-screen rest y, HEIGHT/2 +
    /// shoptop.height/2. Right after a setup call timeleft is 8.8, so this is false; during the
    /// slide-out it stays false until Update snaps top to that y.
    /// </summary>
    public override bool Done
    {
        get
        {
            return !(this.timeleft > 0f || this.top.y < Game1.HEIGHT / 2 + this.shoptop.height / 2f);
        }
    }

    /// <summary>
    /// Tells Game1 which kind of state this is.
    /// </summary>
    public override Game1.StateType Type
    {
        get
        {
            return Game1.StateType.SHOP;
        }
    }

    /// <summary>
    /// Resets everything the two setup paths share: panel positions, clock, timer, cursor and
    /// arrows, used text indices and the per-shop bans.
    /// </summary>
    private void CommonSetup(int round)
    {
        // Places each panel half its height past the screen edge, top past +HEIGHT/2 and bottom
        // past -HEIGHT/2, so the slide-in starts out of view. These are the same rest values that
        // Done and the slide-out snap use.
        this.top.y = Game1.HEIGHT / 2 + this.shoptop.height / 2f;
        this.bottom.y = -Game1.HEIGHT / 2 - this.shopbtm.height / 2f;
        this.closed.isVisible = false;
        this.clock.SetPose(0);
        // Starts with description 0 visible to match cursorpos 0; ResetItems later sets visibility
        // from cursorpos again.
        this.description[0].isVisible = true;
        this.description[1].isVisible = false;
        this.description[2].isVisible = false;
        this.timeleft = Shop.CLOSINGTIME;
        this.RID = round;
        this.cursorpos = 0;
        // With the cursor on slot 0, only the right arrow makes sense.
        this.leftarrow.isVisible = false;
        this.rightarrow.isVisible = true;
        this.cursorfc.x = -12f;
        this.cursorfc.y = 27f;
        // -1 matches no text index, so every header and footer can be picked again.
        this.header[0] = -1;
        this.header[1] = -1;
        this.header[2] = -1;
        this.footer[0] = -1;
        this.footer[1] = -1;
        this.footer[2] = -1;
        // Bans from the previous shop, including hat bans added by AddSlot, must not carry over.
        this.playbanned.Clear();
    }

    /// <summary>
    /// Sets up the final shop, where all three slots hold the credits item. Any choice applies the
    /// same upgrade, and prev is left unchanged.
    /// </summary>
    public void SetUpCredits(int round)
    {
        this.CommonSetup(round);
        // Id 45 is forced here because AddSlot always rejects it.
        this.sloteffect[0] = 45;
        this.sloteffect[1] = 45;
        this.sloteffect[2] = 45;
        this.description[0].NewString(this.NewDescription(this.sloteffect[0]), fname);
        // Pose 2 ("3,3") is set directly instead of through memorytype; memorytype[45] is 2
        // anyway.
        this.bubbleicon[0].SetPose(2);
        this.description[1].NewString(this.NewDescription(this.sloteffect[1]), fname);
        this.bubbleicon[1].SetPose(2);
        this.description[2].NewString(this.NewDescription(this.sloteffect[2]), fname);
        this.bubbleicon[2].SetPose(2);
        // SetupItems runs after sloteffect is set, because it builds the sprite names from those
        // ids.
        this.SetupItems();
    }

    /// <summary>
    /// Replaces the three item sprites with ones for the current sloteffect ids and places them at
    /// the slot x positions.
    /// </summary>
    private void SetupItems()
    {
        // The null checks cover the first setup call, when no sprites exist yet.
        if (this.item[0] != null)
            this.top.RemoveChild(this.item[0]);
        if (this.item[1] != null)
            this.top.RemoveChild(this.item[1]);
        if (this.item[2] != null)
            this.top.RemoveChild(this.item[2]);
        // Sprite names are "shop-item" plus the id, so id 12 loads "shop-item12"; every id needs a
        // sprite with that name.
        this.item[0] = new FSprite("shop-item" + this.sloteffect[0]);
        this.item[1] = new FSprite("shop-item" + this.sloteffect[1]);
        this.item[2] = new FSprite("shop-item" + this.sloteffect[2]);
        this.item[0].x = -10f;
        this.item[1].x = 120f;
        this.item[2].x = 250f;
        this.top.AddChild(this.item[0]);
        this.top.AddChild(this.item[1]);
        this.top.AddChild(this.item[2]);
        // Newly added items go to the front of top, so the slot bubbles are moved back in front of
        // them.
        this.bubbleicon[0].MoveToFront();
        this.bubbleicon[1].MoveToFront();
        this.bubbleicon[2].MoveToFront();
        // Puts the new sprites at their rest y and restarts the bob.
        this.ResetItems();
    }

    /// <summary>
    /// Sets up a normal shop. It builds the per-shop ban list from the players, fills the slots one
    /// at a time, writes each description and bubble, records prev, then builds the sprites.
    /// </summary>
    public void SetUpShop(int round)
    {
        List<Player> players = this.game.data.players;
        this.CommonSetup(round);
        // Item 22 is only offered from round 6 on.
        if (this.RID < 6)
            this.playbanned.Add(22);
        // Item 25 is not offered while any player already has HUGE.
        if (players.Any(pc => pc.GetUpgrade(Upgrade.UP.HUGE)))
            this.playbanned.Add(25);
        // Items 19 and 40 are not offered while any player has a shield or fishlets.
        if (players.Any(pc => pc.Shield > 0) || players.Any(pc => pc.Fishlets > 0))
        {
            this.playbanned.Add(19);
            this.playbanned.Add(40);
        }
        // Items that only work with more than one player are removed in single-player games.
        if (this.game.data.PlayerCount == 1)
        {
            this.playbanned.Add(29);
            this.playbanned.Add(30);
            this.playbanned.Add(31);
            this.playbanned.Add(32);
            this.playbanned.Add(33);
            this.playbanned.Add(38);
            this.playbanned.Add(39);
        }
        else if (players.All(pc => pc.Lives > 0))
            this.playbanned.Add(29);
        // Any nonzero shield also blocks 25; failing that, a HUGE player also blocks 19.
        if (players.Any(pc => pc.Shield != 0))
            this.playbanned.Add(25);
        else if (players.Any(pc => pc.GetUpgrade(Upgrade.UP.HUGE)))
            this.playbanned.Add(19);
        // The slots are filled in order, and AddSlot checks the ids already in sloteffect, so slot
        // 1 cannot repeat slot 0, and a hat in slot 0 bans hats for later slots.
        this.AddSlot(0);
        this.description[0].NewString(this.NewDescription(this.sloteffect[0]), fname);
        this.bubbleicon[0].SetPose(this.memorytype[this.sloteffect[0]]);
        this.AddSlot(1);
        this.description[1].NewString(this.NewDescription(this.sloteffect[1]), fname);
        this.bubbleicon[1].SetPose(this.memorytype[this.sloteffect[1]]);
        this.AddSlot(2);
        this.description[2].NewString(this.NewDescription(this.sloteffect[2]), fname);
        this.bubbleicon[2].SetPose(this.memorytype[this.sloteffect[2]]);
        // prev is only updated after all three slots are filled; updating it earlier would make
        // later slots in this shop reject the new ids.
        this.prev[0] = this.sloteffect[0];
        this.prev[1] = this.sloteffect[1];
        this.prev[2] = this.sloteffect[2];
        this.SetupItems();
    }

    /// <summary>
    /// The three hat items; all of them run the same hat case in ProcessUpgrade.
    /// </summary>
    private bool IsHat(int itemid)
    {
        return itemid == 5 || itemid == 11 || itemid == 44;
    }

    /// <summary>
    /// Draws random item ids until one passes every rule, then stores it in the given slot. The
    /// loop has no retry limit, so it needs at least one eligible id left.
    /// </summary>
    private void AddSlot(int slot)
    {
        List<Player> players = this.game.data.players;
        while (true)
        {
            // Next(46) returns 0 through 45, covering every id including credits, which the next
            // check drops.
            int itemid = this.game.rand.Next(this.itemnames.Count);
            // Rejects the credits id, ids from the previous shop, boss-banned ids on a boss round,
            // and ids in playbanned or banlist.
            if (itemid != 45 && itemid != this.prev[0] && (itemid != this.prev[1] && itemid != this.prev[2]) && (!this.game.data.IsBossRound(this.RID) || !this.bossbanned.Contains(itemid)) && (!this.playbanned.Contains(itemid) && !this.banlist.Contains(itemid)))
            {
                // Scans all three slots, including ones not yet refilled that still hold the last
                // shop's ids. After a normal shop those ids are in prev already, and after credits
                // they are all 45.
                bool unused = true;
                for (int i = this.sloteffect.Length - 1; i >= 0; --i)
                {
                    if (itemid == this.sloteffect[i])
                    {
                        unused = false;
                        break;
                    }
                }
                if (unused)
                {
                    // A weapon item is skipped when player 0 already holds that weapon; the ids
                    // pair with ProcessUpgrade's SetWeapon calls, for example 13 with weapon 1.
                    if (itemid == 12 && players[0].Weapon == 2)
                        continue;
                    else if (itemid == 13 && players[0].Weapon == 1)
                        continue;
                    else if (itemid == 14 && players[0].Weapon == 4)
                        continue;
                    else if (itemid == 15 && players[0].Weapon == 3)
                        continue;
                    else if (itemid == 16 && players[0].Weapon == 5)
                        continue;
                    // Once a hat is placed, banning 5, 11 and 44 keeps the remaining slots from
                    // offering a second hat.
                    if (this.IsHat(itemid))
                    {
                        this.playbanned.Add(5);
                        this.playbanned.Add(11);
                        this.playbanned.Add(44);
                    }
                    // Only an id that passed every check is stored, then the loop ends.
                    this.sloteffect[slot] = itemid;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Builds a description as header + item name + footer. Example: headertexts[3] + itemnames[10] +
    /// footertexts[21] gives "Hey! You should try out rapid fire. Why are you still reading this? Just
    /// pick it already!". On Easy, or before round 5 outside boss rush, the item name is wrapped in
    /// |2| … |0| markers, the same markup style as the |4|red text|0| header.
    /// </summary>
    private string NewDescription(int ability)
    {
        string str;
        int index;
        while (true)
        {
            // Redraws until the header index is not among the recorded ones; with 66 headers and
            // at most three recorded, a draw soon passes.
            index = this.game.rand.Next(this.headertexts.Count);
            if (index != this.header[0] && index != this.header[1] && index != this.header[2])
            {
                str = this.headertexts[index];
                // Highlight markers are left off only when not on Easy and the run is at round 5
                // or later or in boss rush.
                if (!this.game.data.Easy && (this.RID >= 5 || this.game.data.IsBossRush))
                {
                    str += this.itemnames[ability];
                    break;
                }
                str = str + "|2|" + this.itemnames[ability] + "|0|";
                break;
            }
        }
        this.header[this.sloteffect.Length - 1] = index;
        while (true)
        {
            // The footer is drawn the same way, against footer's recorded indices.
            index = this.game.rand.Next(this.footertexts.Count);
            if (index != this.footer[0] && index != this.footer[1] && index != this.footer[2])
            {
                str += this.footertexts[index];
                break;
            }
        }
        this.footer[this.sloteffect.Length - 1] = index;
        // The returned string is header, name and footer with no separators added, so each text
        // carries its own spacing and punctuation.
        return str;
    }

    /// <summary>
    /// Returns the items to their rest heights, restarts the bob and shows only the description for
    /// cursorpos; called after new sprites are made and after each cursor move.
    /// </summary>
    private void ResetItems()
    {
        // The middle item sits 24 higher, like the middle cursor position and bubble.
        this.item[0].y = 28f;
        this.item[1].y = 52f;
        this.item[2].y = 28f;
        // A zero velocity with direction 1 restarts the bob from rest, so a newly selected item
        // begins its swing from the same point.
        this.itemvelocity = 0.0f;
        this.itemdir = 1;
        // Restarts the description bubble on pose 3, so Update walks it through pose 0 and on to
        // the selected item's memorytype pose.
        this.bubbleicon[3].SetPose(3);
        // Exactly one description is shown, the one matching cursorpos.
        this.description[0].isVisible = this.cursorpos == 0;
        this.description[1].isVisible = this.cursorpos == 1;
        this.description[2].isVisible = this.cursorpos == 2;
    }

    /// <summary>
    /// Applies the item in the selected slot to every player, then checks achievements, sets the
    /// wave banner and builds the next background. Update calls it once, when the choice is made.
    /// </summary>
    private void ProcessUpgrade()
    {
        // Stays -1 unless a hat case runs; the banner code below checks it.
        int hatid = -1;
        List<Player> players = this.game.data.players;
        // Each case number is an item id, matching itemnames and descwave at the same position.
        switch (this.sloteffect[this.cursorpos])
        {
            case 0:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.DOUBLETIME, true);
                break;
            case 1:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.MOREFOES1, true);
                break;
            case 2:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.MOREFOES2, true);
                break;
            case 3:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.INVERTED, true);
                break;
            case 4:
                // This item sets a Player property directly instead of an Upgrade flag.
                foreach (Player player in players)
                    player.PartyVision = true;
                break;
            case 5:
            case 11:
            case 44:
                // Draws a hat id the way NewHat does, not the first player's hat, until it differs
                // from the last HATWINDOW hats handed out. No hat is put on here, so nothing is
                // recorded or tallied twice. This needs more than HATWINDOW + 1 hats, otherwise
                // the loop never ends.
                do hatid = this.game.rand.Next(Player.HATS);
                while (hatid == (int)players[0].Hattribute || this.rollinghats.Contains(hatid));
                // Keeps the newest HATWINDOW hats: after a sixth hat, the oldest of the previous
                // five is dropped and can be rolled again.
                this.rollinghats.Add(hatid);
                if (this.rollinghats.Count > Shop.HATWINDOW)
                    this.rollinghats.RemoveAt(0);
                // All living players get the same rolled hat; players with no lives are skipped.
                foreach (Player player in players)
                {
                    if (player.Lives > 0 && hatid != -1)
                        player.ApplyHat(hatid);
                }
                break;
            case 6:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.SLOWFISH, true);
                break;
            case 7:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.ARMS, true);
                // Achievement 9 depends on player 0 having a shield when this item is taken.
                if (players[0].Shield > 0)
                    this.game.SetAchievement(9);
                break;
            case 8:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.DAMAGE, true);
                break;
            case 9:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.FAST, true);
                break;
            case 10:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.RAPIDFIRE, true);
                break;
            case 12:
                // The weapon numbers here pair with AddSlot's skip checks: 12 sets 2, 13 sets 1,
                // 14 sets 4, 15 sets 3, 16 sets 5.
                foreach (Player player in players)
                    player.SetWeapon(2);
                break;
            case 13:
                foreach (Player player in players)
                    player.SetWeapon(1);
                break;
            case 14:
                foreach (Player player in players)
                    player.SetWeapon(4);
                break;
            case 15:
                foreach (Player player in players)
                    player.SetWeapon(3);
                break;
            case 16:
                foreach (Player player in players)
                    player.SetWeapon(5);
                break;
            case 17:
                foreach (Player player in players)
                {
                    // This one item sets two upgrade flags.
                    player.SetUpgrade(Upgrade.UP.BOUNCY, true);
                    player.SetUpgrade(Upgrade.UP.RUBBERY, true);
                }
                break;
            case 18:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.LESSFOES, true);
                break;
            case 19:
                // Only living players get the shield.
                foreach (Player player in players)
                {
                    if (player.Lives > 0)
                        player.SetShield();
                }
                break;
            case 20:
                foreach (Player player in players)
                {
                    // Taking TINY also clears HUGE, so a player does not carry both.
                    player.SetUpgrade(Upgrade.UP.TINY, true);
                    player.SetUpgrade(Upgrade.UP.HUGE, false);
                }
                break;
            case 21:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.SLOWBULLETS, true);
                break;
            case 22:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.BUTTS, true);
                break;
            case 23:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.NIGHT, true);
                break;
            case 24:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.RAINBOWGUN, true);
                break;
            case 25:
                foreach (Player player in players)
                {
                    // Only living players become HUGE.
                    if (player.Lives > 0)
                        player.SetUpgrade(Upgrade.UP.HUGE, true);
                }
                break;
            case 26:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.SINKING, true);
                break;
            case 27:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.EAGLE, true);
                break;
            case 28:
                foreach (Player player in players)
                {
                    // INVERTED is set together with CAMERA; the CAMERA flag is also what later
                    // makes the background flip.
                    player.SetUpgrade(Upgrade.UP.CAMERA, true);
                    player.SetUpgrade(Upgrade.UP.INVERTED, true);
                }
                break;
            case 29:
                // Only players with zero lives get an extra life; living players are unchanged.
                foreach (Player player in players)
                {
                    if (player.Lives == 0)
                        player.ExtraLife();
                }
                break;
            case 30:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.COSTUMESWAP, true);
                break;
            case 31:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.RUBBERY, true);
                break;
            case 32:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.BAITSWITCH, true);
                break;
            case 33:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.TETHER, true);
                break;
            case 34:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.FLOATING, true);
                break;
            case 35:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.CLOAKED, true);
                break;
            case 36:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.AWKWARD, true);
                break;
            case 37:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.SLOWRELOAD, true);
                break;
            case 38:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.ATTRACTIVE, true);
                break;
            case 39:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.REPULSIVE, true);
                break;
            case 40:
                foreach (Player player in players)
                {
                    // Only living players get fishlets.
                    if (player.Lives > 0)
                        player.SetFishlets();
                }
                break;
            case 41:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.SPLITSCREEN, true);
                break;
            case 42:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.FRICTIONLESS, true);
                break;
            case 43:
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.CHARGE, true);
                break;
            case 45:
                // The credits item, offered only by SetUpCredits.
                foreach (Player player in players)
                    player.SetUpgrade(Upgrade.UP.CREDITS, true);
                break;
        }
        // Both achievement checks run after the upgrade, so a hat or weapon just taken counts.
        // Achievement 13 looks at player 0 only; achievement 15 needs the mask and the cape, on
        // any players.
        if (players[0].HasHat(Hat.Hattr.PIRATE) && players[0].Weapon == 4)
            this.game.SetAchievement(13);
        if (players.Any(pc => pc.HasHat(Hat.Hattr.MASK)) && players.Any(pc => pc.HasCape))
            this.game.SetAchievement(15);
        // Hat items take their banner from the rolled hat. hatid can only still be -1 if one of the
        // hat cases didn't run.
        if (this.sloteffect[this.cursorpos] == 5 || this.sloteffect[this.cursorpos] == 11 || this.sloteffect[this.cursorpos] == 44)
        {
            if (hatid > -1)
                this.game.data.waveupgrade = this.descwavehat[hatid];
            else
                this.game.data.waveupgrade = "HAT ID ERROR ???";
        }
        else
            this.game.data.waveupgrade = this.descwave[this.sloteffect[this.cursorpos]];
        // Boss rounds pass the next boss to the background; BUTTS on player 0 passes 1000;
        // otherwise -1. The night flag is true when any player has Night.
        if (this.game.data.IsBossRound(this.RID))
            this.game.bg.New(this.RID, players.Any(pc => pc.Night), this.game.data.NextBoss);
        else if (players[0].GetUpgrade(Upgrade.UP.BUTTS))
            this.game.bg.New(this.RID, false, 1000);
        else
            this.game.bg.New(this.RID, players.Any(pc => pc.Night), -1);
        // Flips the new background only when player 0 has CAMERA, which item 28 sets.
        if (!players[0].GetUpgrade(Upgrade.UP.CAMERA))
            return;
        this.game.bg.Flip();
    }

    /// <summary>
    /// Runs four phases per frame: slide in, countdown with input, slide out, and finally the
    /// bubble animations. The bubbles are updated in every phase.
    /// </summary>
    public override void Update(float dtime)
    {
        if (this.timeleft > 0f)
        {
            // While top is above its resting y, both panels keep sliding in.
            if (this.top.y > Game1.HEIGHT / 2 - this.shoptop.height / 2f)
            {
                // Top moves at 960 units a second and bottom at 852. Arrival is judged on top
                // alone, and bottom is snapped to its rest y at the same moment, however far it
                // got.
                this.top.y -= 960f * dtime;
                this.bottom.y += 852f * dtime;
                if (this.top.y <= Game1.HEIGHT / 2 - this.shoptop.height / 2f)
                {
                    this.top.y = Game1.HEIGHT / 2 - this.shoptop.height / 2f;
                    this.bottom.y = -Game1.HEIGHT / 2 + this.shopbtm.height / 2f;
                    // Runs once, on the frame the panels arrive, together with the door sound and
                    // shop music.
                    this.game.data.Endround();
                    this.game.sfx.Play("doors");
                    this.game.sfx.PlayBGM("shopmusic", false);
                }
            }
            else
            {
                // With cheats on, Left Shift rerolls the shop. CommonSetup resets the timer and
                // moves the panels off screen, and prev now holds the current ids, so none of them
                // come back.
                if (Game1.Cheats && Input.GetKeyDown(KeyCode.LeftShift))
                    this.SetUpShop(this.RID);
                // The countdown, clock and cursor only advance once the panels have arrived, so
                // the 8.8 s starts after the slide-in.
                this.timeleft -= dtime;
                this.clock.Update(dtime);
                this.cursor.Update(dtime);
                this.leftarrow.Update(dtime);
                this.rightarrow.Update(dtime);
                // Starting from 0 with direction 1 at 60 fps, velocity grows 0.025 a frame and
                // reaches the 0.6 cap after 24 frames. Then the direction flips and it falls to
                // -0.6 over 48 frames. Math.Min only caps the upward side; the downward turn comes
                // from the check below when velocity reaches -0.6.
                this.itemvelocity = Math.Min(0.6f, this.itemvelocity + 1.5f * this.itemdir * dtime);
                if (this.itemvelocity * this.itemdir >= 0.6f)
                    this.itemdir *= -1;
                // Only the selected item bobs, moving its y by the velocity each frame; ResetItems
                // puts it back at rest.
                this.item[this.cursorpos].y += this.itemvelocity;
                // The shop closes when time runs out or when a player presses Shoot.
                if (this.timeleft <= 0f || this.game.KeyPressedByPlayers("Shoot"))
                {
                    // timeleft has already dropped this frame. A pick with 7 s or more left,
                    // within 1.8 s of opening, is tallied; a pick while the display reads 2.7x
                    // gives achievement 19. A timeout matches neither, as timeleft is then 0 or
                    // below.
                    if (this.timeleft >= 7f)
                        this.game.achievements.TallyShopper();
                    else if (this.timeleft >= 2.7f && this.timeleft < 2.8f)
                        this.game.SetAchievement(19);
                    // Setting timeleft to zero ends the countdown, so from the next frame Update
                    // takes the slide-out branch and a second press cannot pick again.
                    this.timeleft = 0.0f;
                    this.game.sfx.PlayBGM("ShopmusicFadeout", false);
                    // ProcessUpgrade runs first, so the players already carry the new upgrade when
                    // the wave graphics are cleared and the wave stage's UpdateEffects is called.
                    this.ProcessUpgrade();
                    this.game.ClearWaveGraphics();
                    this.game.GetWaveStage().UpdateEffects();
                    this.game.ClearStageType(Game1.StateType.CAPE);
                    this.game.ClearStageType(Game1.StateType.HALFWAY);
                }
                else
                {
                    // The old position is kept so the sprites, arrows and bubbles only update when
                    // the cursor actually moves.
                    int oldcursorpos = this.cursorpos;
                    // Right is checked first, so if both directions are pressed in one frame,
                    // Right wins; each check also stops at the edges 0 and 2.
                    if (this.game.KeyPressedByPlayers("Right") && this.cursorpos < 2)
                    {
                        ++this.cursorpos;
                        this.game.sfx.Play("menudown");
                    }
                    else if (this.game.KeyPressedByPlayers("Left") && this.cursorpos > 0)
                    {
                        --this.cursorpos;
                        this.game.sfx.Play("menuup");
                    }
                    if (oldcursorpos != this.cursorpos)
                    {
                        // Slot x goes up in steps of 128 from -12, giving -12, 116 and 244; the
                        // middle slot adds 24 to y, giving 51, to match the raised middle item.
                        this.cursorfc.x = -12 + 128 * this.cursorpos;
                        this.cursorfc.y = 27 + (this.cursorpos % 2 == 1 ? 24 : 0);
                        // Arrows are hidden at the ends: no left arrow on slot 0, no right arrow
                        // on slot 2.
                        if (this.cursorpos == 0)
                            this.leftarrow.isVisible = false;
                        else
                            this.leftarrow.isVisible = true;
                        if (this.cursorpos == 2)
                            this.rightarrow.isVisible = false;
                        else
                            this.rightarrow.isVisible = true;
                        // A newly selected item starts its bob from rest, and its description
                        // becomes the visible one.
                        this.ResetItems();
                    }
                }
                // Shows whole seconds, tenths and hundredths: 3.475 s gives 3, then 34 % 10 = 4,
                // then 347 % 10 = 7.
                this.digit[0].SetPose((int)this.timeleft);
                this.digit[1].SetPose((int)(this.timeleft * 10f) % 10);
                this.digit[2].SetPose((int)(this.timeleft * 100f) % 10);
            }
        }
        else if (this.top.y < Game1.HEIGHT / 2 + this.shoptop.height / 2f)
        {
            // With the timer at zero, both panels move back out at their slide-in speeds until top
            // reaches its off-screen y.
            this.top.y += 960f * dtime;
            this.bottom.y -= 852f * dtime;
            if (this.top.y >= Game1.HEIGHT / 2 + this.shoptop.height / 2f)
            {
                // Snapping both panels to the exact rest y makes Done true from this frame on and
                // matches where CommonSetup expects them.
                this.top.y = Game1.HEIGHT / 2 + this.shoptop.height / 2f;
                this.bottom.y = -Game1.HEIGHT / 2 - this.shopbtm.height / 2f;
                // The next wave starts only once the panels have fully left the screen.
                GC.Collect();
                this.game.NextWave();
            }
        }
        // For each slot bubble: a bubble not under the cursor goes to pose 3; the newly selected
        // one restarts at pose 0; once pose 0 finishes it shows the selected item's memorytype
        // pose; otherwise it just animates.
        for (int index = 0; index < 3; ++index)
        {
            if (this.cursorpos != index && this.bubbleicon[index].CurrentPose != 3)
                this.bubbleicon[index].SetPose(3);
            else if (this.cursorpos == index && this.bubbleicon[index].CurrentPose == 3)
                this.bubbleicon[index].SetPose(0);
            else if (this.bubbleicon[index].CurrentPose == 0 && this.bubbleicon[index].AnimationFinished)
                this.bubbleicon[index].SetPose(this.memorytype[this.sloteffect[this.cursorpos]]);
            else
                this.bubbleicon[index].Update(dtime);
        }
        // The description bubble goes from pose 3 to pose 0, then to the selected item's
        // memorytype pose, each step taken when the pose's animation has finished.
        if (this.bubbleicon[3].CurrentPose == 0 && this.bubbleicon[3].AnimationFinished)
            this.bubbleicon[3].SetPose(this.memorytype[this.sloteffect[this.cursorpos]]);
        else if (this.bubbleicon[3].CurrentPose == 3 && this.bubbleicon[3].AnimationFinished)
            this.bubbleicon[3].SetPose(0);
        else
            this.bubbleicon[3].Update(dtime);
    }
}
