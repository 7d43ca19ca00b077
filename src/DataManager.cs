/*
 * Stores the player profile, audio and display settings, and per-player control bindings. ReadData
 * and WriteData use PlayerPrefs, with one key per value. GetSaveData and UpdateSaveData use a
 * single comma-separated "key:value" string. WriteData flushes PlayerPrefs and then asks
 * game.steam for a cloud save. UpdateSaveData applies an incoming string only if its total score
 * is not below the local one. The two formats use different key names (for example "Hat3" versus
 * "H3"), and the string format leaves out Cape, Scale, volumes, UseVRC and ShootInfo.
 */
using System;
using System.Globalization;
using UnityEngine;

public class DataManager {

  private Game1 game;

  public DataManager(Game1 g) {
    game = g;
  }

  /// <summary>
  /// Every read supplies a default, so a missing key leaves the profile at a known starting value
  /// instead of failing.
  /// </summary>
  public void ReadData() {
    try {
      game.profile.HighScore = PlayerPrefs.GetInt("HighScore",0);
      game.profile.HighScore2 = PlayerPrefs.GetInt("HighScore2",0);
      game.profile.TotalScore = PlayerPrefs.GetFloat("TotalScore",0f);
      game.profile.HighWave = PlayerPrefs.GetInt("HighWave",0);
      game.profile.TotalWaves = PlayerPrefs.GetFloat("TotalWaves",0f);
      game.profile.TotalKills = PlayerPrefs.GetFloat("Kills",0f);
      game.profile.TotalBossKills = PlayerPrefs.GetFloat("BossKills",0f);
      game.profile.TotalDeaths = PlayerPrefs.GetFloat("Deaths",0f);
      game.profile.BossUnlocked = PlayerPrefs.GetInt("BossUnlocked",-1);
      // Booleans are stored as ints: 0 reads as false and any other value as true.
      game.profile.Epilepsy = (PlayerPrefs.GetInt("Epilepsy",0) == 0) ? false : true;
      game.profile.RecordMS = PlayerPrefs.GetFloat("BossRush",0f);
      game.profile.Cape = (PlayerPrefs.GetInt("Cape",0) == 0) ? false : true;
      for (int i = 0; i < AchievementEngine.COUNT; i++) {
        game.profile.Achievements[i] = (PlayerPrefs.GetInt("A"+i,0) == 0) ? false : true;
      }
      for (int i = 0; i < Player.HATS; i++) {
        game.profile.HatInfo[i] = (PlayerPrefs.GetInt("Hat"+i,0) == 0) ? false : true;
      }
      game.sfx.SFXVolume = PlayerPrefs.GetFloat("SFX",1f);
      game.sfx.BGMVolume = PlayerPrefs.GetFloat("BGM",1f);
      game.profile.Scale = PlayerPrefs.GetInt("Scale",2);
      game.profile.UseVRC = (PlayerPrefs.GetInt("UseVRC",1) == 0) ? false : true;
      game.profile.ShootInfo = (PlayerPrefs.GetInt("ShootInfo",1) == 0) ? false : true;

      // Only player 0 gets keyboard defaults (C, X, Z, Space, arrows).
      game.control.SetNewKey("Shoot",0,(KeyCode)PlayerPrefs.GetInt("Shoot0k",(int)KeyCode.C));
      game.control.SetNewKey("Back",0,(KeyCode)PlayerPrefs.GetInt("Back0k",(int)KeyCode.X));
      game.control.SetNewKey("Special",0,(KeyCode)PlayerPrefs.GetInt("Special0k",(int)KeyCode.Z));
      game.control.SetNewKey("Pause",0,(KeyCode)PlayerPrefs.GetInt("Pause0k",(int)KeyCode.Space));
      game.control.SetNewKey("Up",0,(KeyCode)PlayerPrefs.GetInt("Up0k",(int)KeyCode.UpArrow));
      game.control.SetNewKey("Down",0,(KeyCode)PlayerPrefs.GetInt("Down0k",(int)KeyCode.DownArrow));
      game.control.SetNewKey("Left",0,(KeyCode)PlayerPrefs.GetInt("Left0k",(int)KeyCode.LeftArrow));
      game.control.SetNewKey("Right",0,(KeyCode)PlayerPrefs.GetInt("Right0k",(int)KeyCode.RightArrow));

      // Players 1 to 3 default to KeyCode.None, so they have no keyboard bindings until one is
      // saved.
      for (int i = 1; i < 4; i++) {
        game.control.SetNewKey("Shoot",i,(KeyCode)PlayerPrefs.GetInt("Shoot"+i+"k",(int)KeyCode.None));
        game.control.SetNewKey("Back",i,(KeyCode)PlayerPrefs.GetInt("Back"+i+"k",(int)KeyCode.None));
        game.control.SetNewKey("Special",i,(KeyCode)PlayerPrefs.GetInt("Special"+i+"k",(int)KeyCode.None));
        game.control.SetNewKey("Pause",i,(KeyCode)PlayerPrefs.GetInt("Pause"+i+"k",(int)KeyCode.None));
        game.control.SetNewKey("Up",i,(KeyCode)PlayerPrefs.GetInt("Up"+i+"k",(int)KeyCode.None));
        game.control.SetNewKey("Down",i,(KeyCode)PlayerPrefs.GetInt("Down"+i+"k",(int)KeyCode.None));
        game.control.SetNewKey("Left",i,(KeyCode)PlayerPrefs.GetInt("Left"+i+"k",(int)KeyCode.None));
        game.control.SetNewKey("Right",i,(KeyCode)PlayerPrefs.GetInt("Right"+i+"k",(int)KeyCode.None));
      }
      for (int i = 0; i < 4; i++) {
        // By default player i uses pad i. Button names follow "<Action><pad>g".
        game.control.ReassignController(PlayerPrefs.GetInt("PadPlayer"+i,i),i);
        // Default pad buttons are the same for every player: 0, 1, 2, 6, then 11 to 14 for the
        // directions.
        game.control.SetNewButton("Shoot",i,(SdlGamepad.ButtonIndex)PlayerPrefs.GetInt("Shoot"+i+"g",0));
        game.control.SetNewButton("Back",i,(SdlGamepad.ButtonIndex)PlayerPrefs.GetInt("Back"+i+"g",1));
        game.control.SetNewButton("Special",i,(SdlGamepad.ButtonIndex)PlayerPrefs.GetInt("Special"+i+"g",2));
        game.control.SetNewButton("Pause",i,(SdlGamepad.ButtonIndex)PlayerPrefs.GetInt("Pause"+i+"g",6));
        game.control.SetNewButton("Up",i,(SdlGamepad.ButtonIndex)PlayerPrefs.GetInt("Up"+i+"g",11));
        game.control.SetNewButton("Down",i,(SdlGamepad.ButtonIndex)PlayerPrefs.GetInt("Down"+i+"g",12));
        game.control.SetNewButton("Left",i,(SdlGamepad.ButtonIndex)PlayerPrefs.GetInt("Left"+i+"g",13));
        game.control.SetNewButton("Right",i,(SdlGamepad.ButtonIndex)PlayerPrefs.GetInt("Right"+i+"g",14));
        game.control.SetJoystick('x',i,PlayerPrefs.GetInt("XAxis"+i,0));
        game.control.SetJoystick('y',i,PlayerPrefs.GetInt("YAxis"+i,0));
      }
    } catch (System.Exception) {
      Debug.LogError("Error loading save data from disk.");
    }
  }
	
	/// <summary>
	/// Key names match ReadData exactly. Renaming one on only one side makes that value fall back
	/// to its default on the next load.
	/// </summary>
	public void WriteData() {
    try {
      PlayerPrefs.SetInt("HighScore",game.profile.HighScore);
      PlayerPrefs.SetInt("HighScore2",game.profile.HighScore2);
      PlayerPrefs.SetFloat("TotalScore",game.profile.TotalScore);
      PlayerPrefs.SetFloat("TotalWaves",game.profile.TotalWaves);
      PlayerPrefs.SetInt("HighWave",game.profile.HighWave);
      PlayerPrefs.SetFloat("Kills",game.profile.TotalKills);
      PlayerPrefs.SetFloat("BossKills",game.profile.TotalBossKills);
      PlayerPrefs.SetFloat("Deaths",game.profile.TotalDeaths);
      PlayerPrefs.SetInt("BossUnlocked",game.profile.BossUnlocked);
      PlayerPrefs.SetInt("Epilepsy",game.profile.Epilepsy ? 1 : 0);
      PlayerPrefs.SetFloat("BossRush",game.profile.RecordMS);
      PlayerPrefs.SetInt("Cape",game.profile.Cape ? 1 : 0);
      for (int i = 0; i < AchievementEngine.COUNT; i++) {
        PlayerPrefs.SetInt("A"+i,game.profile.Achievements[i] ? 1 : 0);
      }
      for (int i = 0; i < Player.HATS; i++) {
        PlayerPrefs.SetInt("Hat"+i,game.profile.HatInfo[i] ? 1 : 0);
      }
      PlayerPrefs.SetFloat("SFX",game.sfx.SFXVolume);
      PlayerPrefs.SetFloat("BGM",game.sfx.BGMVolume);
      PlayerPrefs.SetInt("Scale",game.profile.Scale);
      PlayerPrefs.SetInt("UseVRC",game.profile.UseVRC ? 1 : 0);
      PlayerPrefs.SetInt("ShootInfo",game.profile.ShootInfo ? 1 : 0);
      // Player 0's keys are written under "Shoot0k" and similar names, matching the explicit names
      // ReadData uses for player 0.
      for (int i = 0; i < 4; i++) {
        PlayerPrefs.SetInt("Shoot"+i+"k",(int)game.control.GetKeyCode("Shoot",i));
        PlayerPrefs.SetInt("Back"+i+"k",(int)game.control.GetKeyCode("Back",i));
        PlayerPrefs.SetInt("Special"+i+"k",(int)game.control.GetKeyCode("Special",i));
        PlayerPrefs.SetInt("Pause"+i+"k",(int)game.control.GetKeyCode("Pause",i));
        PlayerPrefs.SetInt("Up"+i+"k",(int)game.control.GetKeyCode("Up",i));
        PlayerPrefs.SetInt("Down"+i+"k",(int)game.control.GetKeyCode("Down",i));
        PlayerPrefs.SetInt("Left"+i+"k",(int)game.control.GetKeyCode("Left",i));
        PlayerPrefs.SetInt("Right"+i+"k",(int)game.control.GetKeyCode("Right",i));
        PlayerPrefs.SetInt("PadPlayer"+i,game.control.GetController(i));
        // When a controller is reported corrupt, its buttons and axes are not written, so the
        // previously stored values remain.
        if (!game.control.ControllerCorrupt(i)) {
          PlayerPrefs.SetInt("Shoot"+i+"g",(int)game.control.GetActionID("Shoot",i));
          PlayerPrefs.SetInt("Back"+i+"g",(int)game.control.GetActionID("Back",i));
          PlayerPrefs.SetInt("Special"+i+"g",(int)game.control.GetActionID("Special",i));
          PlayerPrefs.SetInt("Pause"+i+"g",(int)game.control.GetActionID("Pause",i));
          PlayerPrefs.SetInt("Up"+i+"g",(int)game.control.GetActionID("Up",i));
          PlayerPrefs.SetInt("Down"+i+"g",(int)game.control.GetActionID("Down",i));
          PlayerPrefs.SetInt("Left"+i+"g",(int)game.control.GetActionID("Left",i));
          PlayerPrefs.SetInt("Right"+i+"g",(int)game.control.GetActionID("Right",i));
          PlayerPrefs.SetInt("XAxis"+i,game.control.GetStick('x',i));
          PlayerPrefs.SetInt("YAxis"+i,game.control.GetStick('y',i));
        }
      }
      // The cloud save runs only after PlayerPrefs.Save succeeds, because an exception before this
      // point skips both.
      PlayerPrefs.Save();
      game.steam.DoCloudSave();
    } catch (System.Exception) {
      Debug.LogError("Error writing save data to disk.");
    }
	}

  /// <summary>
  /// Builds entries such as "0:1200,2:3456.5,A4:1,Shoot0k:99", joined by commas. Stats use keys 0
  /// to 10, achievements use A plus an index, and hats use H plus an index. Bindings for players 0
  /// to 3 follow.
  /// </summary>
  public string GetSaveData() {
    // Float values use the invariant culture, so a decimal is always written with '.' and can
    // never be confused with the ',' separator.
    string saveStr = "0:" + game.profile.HighScore + ",1:" + game.profile.HighScore2 + ",2:" + game.profile.TotalScore.ToString(CultureInfo.InvariantCulture) + ",3:" + game.profile.TotalWaves.ToString(CultureInfo.InvariantCulture) + ",4:" + game.profile.HighWave + ",5:" + game.profile.TotalKills.ToString(CultureInfo.InvariantCulture) + ",6:" + game.profile.TotalBossKills.ToString(CultureInfo.InvariantCulture) + ",7:" + game.profile.TotalDeaths.ToString(CultureInfo.InvariantCulture) + ",8:" + game.profile.BossUnlocked + ",9:" + ((game.profile.Epilepsy) ? 1 : 0) + ",10:" + game.profile.RecordMS.ToString(CultureInfo.InvariantCulture);
    for (int i = 0; i < AchievementEngine.COUNT; i++) {
      saveStr += ",A" + i + ":" + ((game.profile.Achievements[i]) ? 1 : 0);
    }
    for (int i = 0; i < Player.HATS; i++) {
      saveStr += ",H" + i + ":" + ((game.profile.HatInfo[i]) ? 1 : 0);
    }
    // Unlike WriteData, pad buttons and axes are included for every player, whether or not the
    // controller is corrupt.
    for (int i = 0; i < 4; i++) {
      saveStr += ",Shoot" + i + "k:" + (int)(game.control.GetKeyCode("Shoot",i));
      saveStr += ",Back" + i + "k:" + (int)(game.control.GetKeyCode("Back",i));
      saveStr += ",Special" + i + "k:" + (int)(game.control.GetKeyCode("Special",i));
      saveStr += ",Pause" + i + "k:" + (int)(game.control.GetKeyCode("Pause",i));
      saveStr += ",Up" + i + "k:" + (int)(game.control.GetKeyCode("Up",i));
      saveStr += ",Down" + i + "k:" + (int)(game.control.GetKeyCode("Down",i));
      saveStr += ",Left" + i + "k:" + (int)(game.control.GetKeyCode("Left",i));
      saveStr += ",Right" + i + "k:" + (int)(game.control.GetKeyCode("Right",i));
      saveStr += ",PadPlayer" + i + ":" + game.control.GetController(i);

      saveStr += ",Shoot" + i + "g:" + (int)(game.control.GetActionID("Shoot",i));
      saveStr += ",Back" + i + "g:" + (int)(game.control.GetActionID("Back",i));
      saveStr += ",Special" + i + "g:" + (int)(game.control.GetActionID("Special",i));
      saveStr += ",Pause" + i + "g:" + (int)(game.control.GetActionID("Pause",i));
      saveStr += ",Up" + i + "g:" + (int)(game.control.GetActionID("Up",i));
      saveStr += ",Down" + i + "g:" + (int)(game.control.GetActionID("Down",i));
      saveStr += ",Left" + i + "g:" + (int)(game.control.GetActionID("Left",i));
      saveStr += ",Right" + i + "g:" + (int)(game.control.GetActionID("Right",i));
      saveStr += ",XAxis" + i + ":" + game.control.GetStick('x',i);
      saveStr += ",YAxis" + i + ":" + game.control.GetStick('y',i);
    }
    // The final "." has no ':', so UpdateSaveData's length check skips it.
    saveStr += ",.";

    return saveStr;
  }

  /// <summary>
  /// Takes two passes over the same entries. The first pass only checks the total score, and the
  /// second pass applies every recognised entry. Convert errors are not caught here, so they
  /// propagate to the caller, and fields set before the bad entry keep their new values.
  /// </summary>
  public void UpdateSaveData(string str) {
    string[] parstr = str.Split(new char[]{','});
    for (int i = 0; i < parstr.Length; i++) {
      string[] bit = parstr[i].Split(new char[]{':'});
      // Entries without exactly one ':' are ignored, so stray or empty segments do nothing.
      if (bit.Length != 2) { continue; }
      if (bit[0] == "2") {
        // only load if greater total score
        if (Convert.ToSingle(bit[1], CultureInfo.InvariantCulture) < game.profile.TotalScore) {
          return;
        }
        break;
      }
    }
    // use data
    for (int i = 0; i < parstr.Length; i++) {
      string[] bit = parstr[i].Split(new char[]{':'});
      if (bit.Length != 2) { continue; }
      // Stat keys are matched by exact string, so "1" and "10" never collide.
      if (bit[0] == "0") {
        game.profile.HighScore = Convert.ToInt32(bit[1]);
      } else if (bit[0] == "1") {
        game.profile.HighScore2 = Convert.ToInt32(bit[1]);
      } else if (bit[0] == "2") {
        game.profile.TotalScore = Convert.ToSingle(bit[1], CultureInfo.InvariantCulture);
      } else if (bit[0] == "3") {
        game.profile.TotalWaves = Convert.ToSingle(bit[1], CultureInfo.InvariantCulture);
      } else if (bit[0] == "4") {
        game.profile.HighWave = Convert.ToInt32(bit[1]);
      } else if (bit[0] == "5") {
        game.profile.TotalKills = Convert.ToInt32(bit[1]);
      } else if (bit[0] == "6") {
        game.profile.TotalBossKills = Convert.ToInt32(bit[1]);
      } else if (bit[0] == "7") {
        game.profile.TotalDeaths = Convert.ToInt32(bit[1]);
      } else if (bit[0] == "8") {
        game.profile.BossUnlocked = Convert.ToInt32(bit[1]);
      } else if (bit[0] == "9") {
        game.profile.Epilepsy = (Convert.ToInt32(bit[1]) == 1) ? true : false;
      } else if (bit[0] == "10") {
        game.profile.RecordMS = Convert.ToSingle(bit[1], CultureInfo.InvariantCulture);
      } else if (bit[0][0] == 'A') {
        int ach = Convert.ToInt32(bit[0].Substring(1));
        game.profile.Achievements[ach] = (Convert.ToInt32(bit[1]) == 1) ? true : false;
      } else if (bit[0][0] == 'H') {
        int hat = Convert.ToInt32(bit[0].Substring(1));
        game.profile.HatInfo[hat] = (Convert.ToInt32(bit[1]) == 1) ? true : false;
      } else if (bit[0].Contains("Shoot")) {
        UpdateControlScheme("Shoot",bit[0],bit[1]);
      } else if (bit[0].Contains("Back")) {
        UpdateControlScheme("Back",bit[0],bit[1]);
      } else if (bit[0].Contains("Special")) {
        UpdateControlScheme("Special",bit[0],bit[1]);
      } else if (bit[0].Contains("Pause")) {
        UpdateControlScheme("Pause",bit[0],bit[1]);
      } else if (bit[0].Contains("Up")) {
        UpdateControlScheme("Up",bit[0],bit[1]);
      } else if (bit[0].Contains("Down")) {
        UpdateControlScheme("Down",bit[0],bit[1]);
      } else if (bit[0].Contains("Left")) {
        UpdateControlScheme("Left",bit[0],bit[1]);
      } else if (bit[0].Contains("Right")) {
        UpdateControlScheme("Right",bit[0],bit[1]);
      } else if (bit[0].Contains("PadPlayer") && bit[0].Length == 10) {
        game.control.ReassignController(Convert.ToInt32(bit[1]),(int)char.GetNumericValue(bit[0][9]));
      } else if (bit[0].Contains("Axis") && bit[0].Length == 6) {
        game.control.SetJoystick(bit[0][0],(int)char.GetNumericValue(bit[0][5]),Convert.ToInt32(bit[1]));
      }
    }
  }

  /// <summary>
  /// name must be the action name, one player digit, and then 'k' (key) or 'g' (pad button), for
  /// example "Special2g". Any other length or suffix is ignored.
  /// </summary>
  private void UpdateControlScheme(string Action, string name, string value) {
    // The length check drops keys with two-digit players or extra characters. For "Up3k", the
    // length is 4, which is 2 plus 2, and name[2] is '3', so the key is for player 3.
    if (name.Length != Action.Length+2) { return; }
    // The last character picks the binding type: 'k' sets a keyboard key, 'g' sets a pad button,
    // and any other suffix is ignored.
    if (name[name.Length-1] == 'k') {
      game.control.SetNewKey(Action,(int)char.GetNumericValue(name[Action.Length]),(KeyCode)Convert.ToInt32(value));
    } else if (name[name.Length-1] == 'g') {
      game.control.SetNewButton(Action,(int)char.GetNumericValue(name[Action.Length]),(SdlGamepad.ButtonIndex)Convert.ToInt32(value));
    }
  }

  enum SavingState {
    Idle,
    ReadyToOpenStorageContainer,
    OpeningStorageContainer,
    ReadyToSave,
  }
}
