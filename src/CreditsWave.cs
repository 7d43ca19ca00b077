/*
 * Runs the end-credits sequence as a special wave. Each name is spelled out as a row of letter
 * ships, and most names are paired with a demo enemy or boss, spawned one at a time as timeelapsed
 * passes fixed marks. Update has three phases: an intro until 2 seconds, a roll phase in which
 * players fly and collide with ships, and an ending after 68 seconds. In the ending, once every
 * player has flown off to the right, a closing message plays and the game switches to the shop
 * state. Ship removal, both when a ship finishes and by ClearShips, walks ships from the end.
 */
using UnityEngine;
using System.Linq.Expressions;
using System.Linq;

public class CreditsWave : Wave {

  /// <summary>
  /// One flag per timed credit in Update, so each name and enemy is spawned once.
  /// </summary>
  private bool[] spawned;

  /// <summary>
  /// Countdown for the ending, in seconds. It only starts once all players are past the right edge,
  /// and reaching 0 ends the wave.
  /// </summary>
  private float finaldelay;

  /// <summary>
  /// Makes Update skip all but confetti on the first frame, so timing starts from the second frame.
  /// </summary>
  private bool first;

  /// <summary>
  /// Wave number 0 is passed to the base. The constructor queues the quick "CAST ROLL!" title, so
  /// it already exists before the first Update.
  /// </summary>
  public CreditsWave(Game1 g) : base(g, 0) {
    spawned = new bool[20];
    MakeString("CAST ROLL!", Game1.HHEIGHT-244, true);
    finaldelay = 8f;
    timeelapsed = 0f;
    game.data.VictoryLap = 0;
    first = true;
  }

  public override bool Done { get { return done; } }

  /// <summary>
  /// Ids must be 0 to 13. Every step after the branch works on the last entry of ships, which
  /// assumes this call added it. Ids 8 to 13 are bosses created with 9999 as their numeric
  /// argument.
  /// </summary>
  private void MakeEnemy(int id) {
    if (id == 0) {
      ships.Add(new Enemy1(game,1,1f));
      ships[ships.Count-1].SetDelay(0.4f);
    } else if (id == 1) {
      ships.Add(new Enemy3(game,1,100f));
      ships[ships.Count-1].SetDelay(0.333f);
    } else if (id == 2) {
      ships.Add(new Enemy3(game,0,100f));
      ships[ships.Count-1].SetDelay(0.333f);
    } else if (id == 3) {
      ships.Add(new Enemy2(game));
      ships[ships.Count-1].SetDelay(0.3667f);
    } else if (id == 4) {
      ships.Add(new Enemy4(game,Vector2.zero));
      ships[ships.Count-1].SetDelay(0.3667f);
    } else if (id == 5) {
      ships.Add(new Enemy7(game));
      ships[ships.Count-1].SetDelay(0.4f);
      ships[ships.Count-1].Position = new Vector2(Game1.HWIDTH + 20,0f);
    } else if (id == 6) {
      ships.Add(new Enemy6(game));
      ships[ships.Count-1].SetDelay(0.42f);
    } else if (id == 7) {
      ships.Add(new Enemy5(game,0f));
      ships[ships.Count-1].SetDelay(0.55f);
    } else if (id == 8) {
      ships.Add(new Boss1(game,9999f));
      ships[ships.Count-1].SetDelay(0.2f);
    } else if (id == 9) {
      ships.Add(new Boss2(game,this,9999f));
      ships[ships.Count-1].SetDelay(0.2f);
    } else if (id == 10) {
      ships.Add(new Boss3(game,9999f));
      ships[ships.Count-1].SetDelay(0f);
    } else if (id == 11) {
      ships.Add(new Boss4(game,9999f));
      ships[ships.Count-1].SetDelay(0.6f);
    } else if (id == 12) {
      ships.Add(new Boss5(game,this,9999f));
      ships[ships.Count-1].SetDelay(0.2f);
    } else if (id == 13) {
      ships.Add(new Boss6(game,9999f));
      ships[ships.Count-1].SetDelay(0f);
    }
    // Regular enemies (ids 0 to 7) get a fixed 8 HP.
    if (id < 8) {
      ships[ships.Count-1].HP = 8f;
    }
    ships[ships.Count-1].SetStage(this);
    // Id 4 sits at y 16. All others sit at 8.
    ships[ships.Count-1].SetYPosition(id == 4 ? 16 : 8);
    fcenemies.AddChild(ships[ships.Count-1]);
  }

  /// <summary>
  /// Lays out one letter ship per non-space character, each delayed by its index times deltaT. For
  /// "TWIN SHARK" (slow, 0.15 s), the final K at index 9 appears after 1.35 s. A space leaves a gap
  /// in time but spawns nothing.
  /// </summary>
  private void MakeString(string s, int y, bool quick) {
    float deltaT;
    if (quick) {
      deltaT = 0.0667f;
    } else {
      deltaT = 0.15f;
    }
    float delay = 0f;
    for (int i = 0; i < s.Length; i++) {
      if (s[i] != ' ') {
        MakeChar(s[i], delay, y, quick);
      }
      delay += deltaT;
    }
  }

  private void MakeChar(char c, float d, int y, bool quick) {
    ships.Add(new CreditShip(game,c,d,quick));
    ships[ships.Count-1].SetStage(this);
    ships[ships.Count-1].SetYPosition(y);
    fcenemies.AddChild(ships[ships.Count-1]);
  }

  protected override void ConfigureWaveImages(int vlap) {}

  /// <summary>
  /// Walks backward so RemoveAt never shifts an entry that has not been visited yet. Each ship is
  /// also detached from its display container.
  /// </summary>
  private void ClearShips() {
    for (int i = ships.Count-1; i >= 0; i--) {
      ships[i].RemoveFromContainer();
      ships.RemoveAt(i);
    }
  }

  public override void Update(float dtime) {
    if (Done) { return; }

    // Confetti runs before the first-frame check and before pause handling, so it keeps going
    // every frame until Done.
    GenerateConfetti();

    if (first) {
      first = false; return;
    }

    if (musicpaused) {
      game.sfx.UnpauseBGM();
      musicpaused = false;
    }
    // pauseticker is a 1.5 s cooldown that blocks repeated pauses. On the next Update after
    // resuming, musicpaused restarts the music.
    if (game.KeyPressedByPlayers("Pause") && pauseticker == 0f) {
      musicpaused = true;
      game.sfx.PauseBGM();
      game.ChangeGameState(Game1.StateType.BREAK,true,false);
      pauseticker = 1.5f;
      return;
    }
    if (pauseticker > 0f) {
      pauseticker = Mathf.Max(0f,pauseticker-dtime);
    }

    timeelapsed += dtime;

    UpdateImages(dtime);
    HandleBullets(dtime);

    if (Game1.Passed(dtime,timeelapsed,1.1f,true)) {
      game.sfx.PlayBGM("credits",false);
    }

    // Phase windows: the intro runs below 2 s, the ending above 68 s, and the credit roll in
    // between, from 2 to 68 s inclusive.
    if (timeelapsed < 2.0f) {
      foreach (Player pc in players) {
        pc.Intro(dtime);
      }
    } else if (timeelapsed > 68f) {
      // ending
      foreach (Player pc in players) {
        pc.Outro(dtime);
      }
      scorearm.Update(dtime);
      // LINQ All is true for an empty players list, so with no players the countdown starts at
      // once.
      if (players.All((pc) => { return pc.Position.x + 80f > Game1.HWIDTH; } )) {
        if (finaldelay > 0f) {
          finaldelay = Mathf.Max(0f,finaldelay-dtime);
        }
        // finaldelay counts down from 8, so the 6.6667 mark falls about 1.33 s after all players
        // leave. The else branch ends the wave only when the countdown hits exactly 0, which
        // Mathf.Max guarantees.
        if (Game1.Passed(dtime,finaldelay,6.6667f,false)) {
          MakeString("THANKS FOR PLAYING!!!", -16, false);
        } else if (finaldelay == 0f) {
          done = true;
          game.ChangeGameState(Game1.StateType.SHOP,true,false);
        }
      }

    } else {
      // spawn ships

      // player behavior
      foreach (Player pc in players) {
        pc.Update(dtime);
        // Only the first colliding ship per player is handled each frame, scanning from the newest
        // ship.
        for (int i = ships.Count-1; i >= 0; i--) {
          if (pc.Collides(ships[i])) {
            pc.Collision(ships[i]);
            break;
          }
        }
      }

      // The else-if chain spawns at most one credit per frame. A later mark therefore waits until
      // every earlier flag is set.
      if (timeelapsed >= 3f && !spawned[0]) {
        MakeString("SQUIDDLE", Game1.HHEIGHT-244, false);
        MakeEnemy(0);
        spawned[0] = true;
      } else if (timeelapsed >= 7f && !spawned[1]) {
        MakeString("TWIN SHARK", Game1.HHEIGHT-244, false);
        MakeEnemy(1);
        spawned[1] = true;
      } else if (timeelapsed >= 11f && !spawned[2]) {
        MakeString("LONE SHARK", Game1.HHEIGHT-244, false);
        MakeEnemy(2);
        spawned[2] = true;
      } else if (timeelapsed >= 15f && !spawned[3]) {
        MakeString("PELICANNON", Game1.HHEIGHT-244, false);
        MakeEnemy(3);
        spawned[3] = true;
      } else if (timeelapsed >= 19f && !spawned[4]) {
        MakeString("GRIZZSAW", Game1.HHEIGHT-244, false);
        MakeEnemy(4);
        spawned[4] = true;
      } else if (timeelapsed >= 23f && !spawned[5]) {
        MakeString("YUJELLY", Game1.HHEIGHT-244, false);
        MakeEnemy(5);
        spawned[5] = true;
      } else if (timeelapsed >= 27f && !spawned[6]) {
        MakeString("MERPHY", Game1.HHEIGHT-244, false);
        MakeEnemy(6);
        spawned[6] = true;
      } else if (timeelapsed >= 31f && !spawned[7]) {
        MakeString("KITTY SUB", Game1.HHEIGHT-244, false);
        MakeEnemy(7);
        spawned[7] = true;
      } else if (timeelapsed >= 35f && !spawned[8]) {
        MakeString("STANLEY", Game1.HHEIGHT-280, false);
        MakeEnemy(8);
        spawned[8] = true;
      } else if (timeelapsed >= 39f && !spawned[9]) {
        // From this credit on, all remaining ships, including the previous name's letters, are
        // removed before the next name is spawned.
        ClearShips();
        MakeString("AQUIS", Game1.HHEIGHT-260, false);
        MakeEnemy(9);
        spawned[9] = true;
      } else if (timeelapsed >= 43.5f && !spawned[10]) {
        ClearShips();
        MakeString("THE KRAKEN", -16, false);
        MakeEnemy(10);
        spawned[10] = true;
      } else if (timeelapsed >= 48.0f && !spawned[11]) {
        ClearShips();
        MakeString("TOETAG STANLEY", Game1.HHEIGHT-280, false);
        MakeEnemy(11);
        spawned[11] = true;
      } else if (timeelapsed >= 53.0f && !spawned[12]) {
        ClearShips();
        MakeString("AQUIS LAMIA", Game1.HHEIGHT-260, false);
        MakeEnemy(12);
        spawned[12] = true;
      } else if (timeelapsed >= 57.5f && !spawned[13]) {
        ClearShips();
        MakeString("SKULLKRAKEN", -16, false);
        MakeEnemy(13);
        spawned[13] = true;
      } else if (timeelapsed >= 63.5f && !spawned[14]) {
        ClearShips();
        MakeString("AND YOU THE FISHY!", -16, false);
        spawned[14] = true;
      }
    }

    // Runs in every phase, so letters and enemies keep animating during the intro and ending.
    // Ships that report IsDone are dropped, iterating backward for safe removal.
    for (int i = ships.Count-1; i >= 0; i--) {
      ships[i].UpdateCredits(dtime);
      if (ships[i].IsDone()) {
        ships[i].RemoveFromContainer();
        ships.RemoveAt(i);
      }
    }

    BulletCollisions();
  }

}
