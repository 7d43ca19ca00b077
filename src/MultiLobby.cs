/*
 * Multiplayer join screen with four slots, each out, joined or ready, indexed by the controller
 * that pressed a button. Shoot or Pause on an out slot adds a Player to the shared wave stage, and
 * Pause again readies it. Back steps a slot back, or reopens the difficulty menu when every slot
 * is out. Walking into the change room cycles a player's costume. When at least one slot is ready
 * and none is merely joined, a three-second bar fills, then the players run their outro and Lobby
 * starts the game.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class MultiLobby : FContainer {
	
	private Game1 game;
	private List<Player> players;
	private List<PlayerState> pstates;
	private BasicWave wave;
	
	private FSprite startwarn;
	private FSprite starting;
	private FWipeSprite startbar;
	private float startticker;
	
	private bool allready;
	private bool started;
	
	private ChangeRoom changeroom;
	
	private PlayerTab[] playertabs;
	
	private enum PlayerState {
		OUT,
		JOINED,
		READY
	}
	
	public MultiLobby(Game1 g) {
		
		game = g;
		
		wave = new BasicWave(game);
		
		changeroom = new ChangeRoom(game);
		changeroom.x = 28;
		changeroom.y = 10;
		
		playertabs = new PlayerTab[4];
		
		playertabs[0] = new PlayerTab(0);
		playertabs[0].x = -Game1.HWIDTH + 105;
		AddChild(playertabs[0]);
		
		playertabs[1] = new PlayerTab(1);
		playertabs[1].x = playertabs[0].x + 150;
		AddChild(playertabs[1]);
		
		playertabs[2] = new PlayerTab(2);
		playertabs[2].x = playertabs[1].x + 150;
		AddChild(playertabs[2]);
		
		playertabs[3] = new PlayerTab(3);
		playertabs[3].x = playertabs[2].x + 150;
		AddChild(playertabs[3]);
		
		AddChild(changeroom);
		AddChild(wave);
		
		// pstates is indexed by slot, while players holds only joined players sorted by PID and is
		// matched to slots by PID.
		pstates = new List<PlayerState>();
		pstates.Add(PlayerState.OUT);
		pstates.Add(PlayerState.OUT);
		pstates.Add(PlayerState.OUT);
		pstates.Add(PlayerState.OUT);
		
		players = new List<Player>();
		
		startticker = 0;
		
		startwarn = new FSprite("lobby-startwarn");
		startwarn.y = Game1.HHEIGHT - startwarn.height / 2 - 10;
		startwarn.isVisible = false;
		AddChild(startwarn);
		
		starting = new FSprite("lobby-starting");
		starting.alpha = 0;
		AddChild(starting);
		
		startbar = new FWipeSprite("scene-quittingbar");
		startbar.wipeLeftAmount = 1.0f;
		startbar.alpha = 0;
		startbar.x = -24;
		startbar.y = -24;
		AddChild(startbar);
		
		allready = false;
		
	}
	
	//Get a costume other than our main costume
	private int GetNextUnusedCostume(int startpos) {
		
		// Scans the five costume numbers after startpos modulo 5, checking startpos itself last;
		// startpos 3 tries 4, 0, 1, 2, 3. Costumes shown on any tab count as used.
		List<int> usedcostumes = new List<int>();
		for(int i = 0; i < 4; i++) {
			usedcostumes.Add(playertabs[i].GetCostume);
		}
						
		for(int i = 1; i <= 5; i++) {
			
			if(!usedcostumes.Contains((i + startpos) % 5)) {
				return (i + startpos) % 5;
			}
			
		}
		
		return startpos;
	}
	
	private int GetNextCostume(int startpos) {
		
		// Same scan, but only costumes worn by joined players count as used, so a colour shown on
		// an out tab can be taken.
		List<int> usedcostumes = new List<int>();
		foreach(Player ps in players) {
			usedcostumes.Add(ps.Costume);
		}
		
		for(int i = 1; i <= 5; i++) {
			
			if(!usedcostumes.Contains((i + startpos) % 5)) {
				return (i + startpos) % 5;
			}
			
		}
		
		return startpos;
	}
	
	private void UpdateTab(int slot) {
		
		if(pstates[slot] == PlayerState.OUT) { playertabs[slot].Leave(); return; }
		if(pstates[slot] == PlayerState.JOINED) { playertabs[slot].SelectPlayer(); return; }
		if(pstates[slot] == PlayerState.READY) { playertabs[slot].Ready(); return; }
		
	}
	
	private void SortPlayers() {
	
		players = players.OrderBy(p => p.PID).ToList();
		wave.SetPlayers(players);
		
	}
	
	private void NewPlayer(int slotid) {
		
		// The new player's id comes from the controller that pressed. GameData is rebuilt from the
		// full list on every join, and the player keeps the costume its tab already shows.
		players.Add(new Player(game, game.control.LastPlayerPressed));
		
		game.data = new GameData(game, 2, false, players);
		
		players[players.Count - 1].Costume = playertabs[slotid].GetCostume;
		players[players.Count - 1].ResetDeath();
		players[players.Count - 1].SetStage(wave);
		players[players.Count - 1].ResetBlinker();
		
		SortPlayers();
		
	}
	
	private void ChangePlayerCostume(int pindex) {
		
		players[pindex].Costume = GetNextCostume(players[pindex].Costume);
		playertabs[players[pindex].PID].SetCostume(players[pindex].Costume);
			
		// Checks the three other tabs starting after this player's PID, so PID 2 checks 3, 0, 1.
		// Only the first tab showing the same costume is moved to an unused one.
		for(int j = 1; j <= 3; j++) {
						
			int tabslot = (j + players[pindex].PID) % 4;
						
			if(playertabs[tabslot].GetCostume == players[pindex].Costume) {
							
				playertabs[tabslot].SetSlotColor(GetNextUnusedCostume(playertabs[tabslot].GetCostume));
				
				break;
				
			}
		}
		
	}
	
	public void Update(float dtime, Lobby lb) {
		
		if(started) {
			
			if(starting.alpha > 0) {
				starting.alpha = Mathf.Max(0, starting.alpha - 4 * dtime);
				startbar.alpha = starting.alpha;
			}
			
			foreach(Player p in players) {
				p.Outro(dtime);
			}
			
			changeroom.Update(dtime);
			
			// The game starts once every player is beyond HWIDTH + 30, or once startticker reaches
			// 8.
			if(players.All(p => p.x > Game1.HWIDTH + 30) || startticker >= 8) {
				
				if(players.All(pc => !pc.ShootInfoDisplayed)) {
					game.profile.ShootInfo = false;
				}
				
				lb.StartNewGame(players);
				
			}
			
			wave.UpdateImages(dtime);
			wave.HandleBullets(dtime);
			
		}
		else {
			
			if(game.control.KeyDown("Back")) {
				
				if(pstates.All(p => p == PlayerState.OUT)) {
					lb.Reopen();
					return;
				}
				
				int slot = game.control.LastPlayerPressed;
				if(game.control.KeyDown("Back", slot)) {
				
					// Back from ready only unreadies the slot; from joined it drops the slot to
					// out and removes that player at the same index from both the wave and the
					// list.
					if(pstates[slot] == PlayerState.READY) {
						pstates[slot] = PlayerState.JOINED;
						game.sfx.Play("menuback", 1.75f);
					}
					else {
						
						pstates[slot] = PlayerState.OUT;
						
						for(int index = 0; index < players.Count; index++) {
							
							if(players[index].PID == slot) {
								
								wave.RemovePlayer(index);
								players.RemoveAt(index);
								break;
								
							}
							
						}
						
					}
					
					UpdateTab(slot);
					
					if(pstates.Any(p => p == PlayerState.JOINED) || pstates.Any(p => p == PlayerState.READY))  { startwarn.isVisible = true; }
					else { startwarn.isVisible = false; }
					
					// Every slot must be ready or out, with at least one ready; READY, OUT,
					// JOINED, OUT gives false.
					allready = (!pstates.Any(p => p == PlayerState.JOINED) && pstates.Any(p => p == PlayerState.READY));
					
				}
				
			}
			
			else if(game.control.KeyDown("Shoot")) {
				
				int slot = game.control.LastPlayerPressed;
				
				if(pstates[slot] == PlayerState.OUT) {
					
					game.sfx.Play("lobbyjoin");
					
					pstates[slot] = PlayerState.JOINED;
					
					NewPlayer(slot);
					
					UpdateTab(slot);
					
					startwarn.isVisible = true;
					
					allready = false;
					
				}
				
			}
			
			else if(game.control.KeyDown("Pause")) {
				
				int slot = game.control.LastPlayerPressed;
				
				if(pstates[slot] == PlayerState.OUT) {
					
					game.sfx.Play("lobbyjoin");
					
					pstates[slot] = PlayerState.JOINED;
					
					NewPlayer(slot);
					
					UpdateTab(slot);
					
					startwarn.isVisible = true;
					
					allready = false;
					
				}
				
				else if(pstates[slot] == PlayerState.JOINED) {
					
					game.sfx.Play("lobbystartconfirm");
					
					pstates[slot] = PlayerState.READY;
					
					UpdateTab(slot);
					
					// allready is set only when this readying leaves no slot merely joined;
					// otherwise the start warning stays visible.
					if(pstates.Any(p => p == PlayerState.READY) && !pstates.Any(p => p == PlayerState.JOINED)) { 
						
						startwarn.isVisible = false;
						
						allready = true;
						
					}
						
					else { startwarn.isVisible = true; }
					
				}
				
			}
			
			changeroom.Update(dtime);
			wave.Update(dtime);
			foreach(PlayerTab p in playertabs) {
				p.Update(dtime);
			}
			
			for(int i = 0; i < players.Count; i++) {
				
				// Each player overlapping the change room's hitbox gets the next free costume and
				// has its death and blinker reset.
				if(players[i].gHitbox().CheckIntersect(changeroom.gHitbox())) {
					
					changeroom.Collision(players[i]);
					ChangePlayerCostume(i);
					players[i].ResetDeath();
					players[i].ResetBlinker();
					
				}
				
			}
			
			if(allready) {
				
				startticker += dtime;
				
				if(starting.alpha < 1) {
					starting.alpha = Mathf.Min(1, starting.alpha + 4 * dtime);
					startbar.alpha = starting.alpha;
				}
				
				// The bar fills over three seconds, so 1.5 s gives a wipe of 0.5; at 3 s started
				// is set and input stops.
				startbar.wipeLeftAmount = Mathf.Min(1, startticker / 3.0f);
				
				if(startticker >= 3) {
					
					started = true;
					
				}
				
			}
			else {
				// Losing the ready condition resets the countdown to zero and fades the overlay at
				// 4 per second, a quarter second from full.
				if(startticker > 0) {
					startticker = 0;
				}
				
				if(starting.alpha > 0) {
					starting.alpha = Mathf.Max(0, starting.alpha - 4 * dtime);
					startbar.alpha = starting.alpha;
				}
			}
			
		}
		
	}
	
}
