/*
 * Lobby game state. The difficulty menu runs first, and once it is offscreen its choice creates
 * either a single-player or a multiplayer selection screen. That screen later calls StartNewGame,
 * which passes the chosen difficulty, mode and players to the game and marks the state done.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Lobby : GameState {
	
	private Game1 game;
	
	private bool done;
	
	private bool solomode;
	
	private DiffSelect diffselect;
	
	private SelectPlayer select1p;
	
	private MultiLobby selectmulti;
	
	public Lobby(Game1 g) {
		
		game = g;
		
		diffselect = new DiffSelect(game, 2);
		AddChild(diffselect);
		
	}
	
	public override Game1.StateType Type {
		get {return Game1.StateType.LOBBY;}			
	}
	
	public override bool Done {
		get {return done;}
	}
	
	public void StartNewGame(List<Player> players) {
		game.NewGame(diffselect.Difficulty, diffselect.GameMode, players);
		done = true;
	}
	
	public void Reopen() {
		diffselect.Reopen();
	}
	
	public void StartLobby(bool isSolo) {
		
		solomode = isSolo;
		
		// Any earlier selection screen is removed first, so reopening the menu and choosing again
		// leaves only one.
		if(selectmulti != null) {
			selectmulti.RemoveFromContainer();
		}
		
		if(select1p != null) {
			select1p.RemoveFromContainer();
		}
		
		if(solomode) {
			select1p = new SelectPlayer(game);
			AddChild(select1p);
			select1p.MoveToBack();
		}
		else {
			selectmulti = new MultiLobby(game);
			AddChild(selectmulti);
			selectmulti.MoveToBack();
		}
		
	}
	
	public override void Update (float dtime) {
		
		if(done) return;
		
		if(!diffselect.Offscreen) {
			diffselect.Update(dtime, this);
			return;
		}
		
		if(solomode) {
			select1p.Update(dtime, this);
		}
		else {
			selectmulti.Update(dtime, this);
		}
			
	}
		
}
