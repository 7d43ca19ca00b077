/*
 * Game-over screen state: builds a layered scene whose art switches to victory variants when no
 * boss is left alive, shows the score or boss-rush time, and records profile data on entry. Update
 * waits 0.5 s before accepting input, then Shoot restarts a single-player run or Back returns to
 * the title, while with more players either goes to results. When the score is eligible, it
 * requests the player's leaderboard entry at construction and posts a better score once the
 * download arrives. Each frame it also scrolls two bubble layers and bobs the title text.
 */
using System;
using UnityEngine;

public class GameOver : GameState
{
    private Game1 game;
    /// <summary>
    /// Set after the first state change so later frames can't request another.
    /// </summary>
    private bool done;
    private bool songplayed;
    /// <summary>
    /// True while a leaderboard download is pending; cleared once the comparison is done.
    /// </summary>
    private bool cansubmit;
    private FSprite bubbles1;
    private FSprite bubbles2;
    private FSprite gameover;
    private FSprite message;
    private float scorepos;
    /// <summary>
    /// itemoffset, itemvelocity and itemdir drive the title's vertical bob in Update.
    /// </summary>
    private float itemoffset;
    private float itemvelocity;
    private float inputdelay;
    private float idletimer;
    private int itemdir;

    public GameOver(Game1 g)
    {
        this.game = g;
        // NextBoss is -1 only when every boss HP is zero or less, which picks the victory art.
        string suffix = (this.game.data.NextBoss == -1) ? "victory" : string.Empty;
        FSprite background = new FSprite("scene-gameoverbg" + suffix);
        this.AddChild(background);
        this.bubbles1 = new FSprite("scene-gameoverbubbles" + suffix);
        this.AddChild(this.bubbles1);
        this.bubbles2 = new FSprite("scene-gameoverbubbles" + suffix);
        this.AddChild(this.bubbles2);
        // The second bubble layer starts one sprite height lower so the two tile as they scroll.
        this.bubbles2.y = -this.bubbles2.height;
        FSprite fishy = new FSprite("scene-gameoverfishy" + suffix);
        this.AddChild(fishy);
        if (this.game.data.NextBoss == -1)
        {
            fishy.x = 48f;
            fishy.y = 10f;
        }
        else
        {
            fishy.x = -23f;
            fishy.y = 32f;
        }
        this.gameover = new FSprite("scene-gameovertext" + suffix);
        this.AddChild(this.gameover);
        // With the screen centre as origin, this puts the title's left edge 4 units in from the
        // left edge and its top 16 units below the top edge.
        this.gameover.x = 4f - (Game1.WIDTH - this.gameover.width) / 2f;
        this.gameover.y = -16f + (Game1.HEIGHT - this.gameover.height) / 2f;
        this.message = new FSprite("scene-gameovermes" + ((this.game.data.NextBoss == -1) ? "2" : "1"));
        this.AddChild(this.message);
        this.message.y = 30 - Game1.HEIGHT / 2;
        // Quit and restart prompts appear only for a single player; with more players both buttons
        // lead to the results screen.
        if (this.game.data.PlayerCount == 1)
        {
            FSprite quitlabel = new FSprite("scene-gameoverquit");
            quitlabel.x = 186f;
            quitlabel.y = -37f;
            this.AddChild(quitlabel);
            FSprite restartlabel = new FSprite("scene-gameoverrestart");
            restartlabel.x = 205f;
            restartlabel.y = -9f;
            this.AddChild(restartlabel);
            FSprite button = new FSprite("ui-acceptsm");
            button.x = 145f;
            button.y = -9f;
            this.AddChild(button);
            button = new FSprite("ui-backsm");
            button.x = 145f;
            button.y = -37f;
            this.AddChild(button);
        }
        if (this.game.data.CanSubmitScore)
        {
            this.cansubmit = true;
            // The request starts here; Update polls MyLeaderboardDownloaded for the result.
            this.game.steam.DownloadMyScore();
        }
        else
        {
            this.cansubmit = false;
        }
        bool newhighscore;
        // Heartless scores are compared with HighScore2 and all others with HighScore, choosing
        // the high-score box when beaten.
        if (this.game.data.Score > this.game.profile.HighScore && !this.game.data.Heartless)
        {
            newhighscore = true;
        }
        else
        {
            if (this.game.data.Score <= this.game.profile.HighScore2 || !this.game.data.Heartless)
            {
                newhighscore = false;
            }
            else
            {
                newhighscore = true;
            }
        }
        FSprite scorebox = new FSprite((!newhighscore) ? "scene-scorebox" : "scene-highscorebox");
        scorebox.x = 207f;
        scorebox.y = -79f;
        this.AddChild(scorebox);
        // Boss rush shows the elapsed time instead of the score, e.g. 75.5 s as 1:15.500.
        FLabel scorelabel = new FLabel("font", (!this.game.data.IsBossRush) ? this.game.data.Score.ToString() : GameData.FormatToTime(this.game.data.BossRushTime));
        scorelabel.x = 207f;
        scorelabel.y = -99f;
        this.AddChild(scorelabel);
        this.itemdir = 1;
        this.itemoffset = 0f;
        this.itemvelocity = 0f;
        this.done = false;
        this.songplayed = false;
        this.inputdelay = 0.5f;
        this.idletimer = 0f;
        this.game.RecordData();
    }

    public override Game1.StateType Type
    {
        get
        {
            return Game1.StateType.BREAK;
        }
    }

    public override void Update(float dtime)
    {
        // Idle time counts only in the show build and only after the input delay ends; 30 s of it
        // returns to the title.
        if (this.inputdelay > 0f)
        {
            this.inputdelay -= dtime;
        }
        else if (Game1.ShowBuild)
        {
            this.idletimer += dtime;
        }
        if (this.game.KeyPressedByPlayers("Shoot") && !this.done && this.inputdelay <= 0f)
        {
            if (this.game.data.PlayerCount > 1)
            {
                this.game.ChangeGameState(Game1.StateType.RESULTS, true, false);
            }
            else
            {
                // Restart runs before the state change so the new wave or boss fight begins from
                // fresh data.
                this.game.data.Restart();
                if (this.game.data.IsBossRush)
                {
                    this.game.ChangeGameState(Game1.StateType.BOSS, false, true);
                }
                else
                {
                    this.game.ChangeGameState(Game1.StateType.WAVE, false, true);
                }
            }
            this.done = true;
        }
        else if (this.game.KeyPressedByPlayers("Back") && !this.done && this.inputdelay <= 0f)
        {
            if (this.game.data.PlayerCount > 1)
            {
                this.game.ChangeGameState(Game1.StateType.RESULTS, true, false);
            }
            else
            {
                this.game.ChangeGameState(Game1.StateType.TITLE, false, true);
            }
            this.done = true;
        }
        else if (this.idletimer >= 30f && !this.done)
        {
            this.game.ChangeGameState(Game1.StateType.TITLE, false, true);
            this.done = true;
        }
        else if (this.cansubmit && this.game.steam.MyLeaderboardDownloaded)
        {
            LeaderboardStats myLeaderboardScore = this.game.steam.GetMyLeaderboardScore();
            // Posts only a score beating the downloaded entry, then stops polling.
            if (this.game.data.Score > myLeaderboardScore.Score)
            {
                this.game.steam.PostLeaderboardScore(this.game.data.Score);
            }
            this.cansubmit = false;
        }
        if (!this.songplayed)
        {
            this.songplayed = true;
            this.game.sfx.PlayBGM("gameover", false);
        }
        // Bubbles rise 60 units a second and wrap by one sprite height, with the second layer kept
        // one height behind.
        this.bubbles1.y += 60f * dtime;
        if (this.bubbles1.y >= this.bubbles1.height)
        {
            this.bubbles1.y -= this.bubbles1.height;
        }
        this.bubbles2.y = this.bubbles1.y - this.bubbles2.height;
        // The previous offset is removed first so only the current offset sits on top of the base
        // position.
        this.gameover.y -= this.itemoffset;
        // Velocity changes by one unit per second toward itemdir and reverses once it passes 0.45
        // that way, giving a back-and-forth bob.
        this.itemvelocity += this.itemdir * dtime;
        if (this.itemvelocity * this.itemdir > 0.45f)
        {
            this.itemdir *= -1;
        }
        this.itemoffset += this.itemvelocity * 60f * dtime;
        this.gameover.y += this.itemoffset;
    }
}
