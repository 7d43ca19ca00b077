/*
 * Sets up a wave's drawing layers, effect lists and players, then advances them each frame while
 * the wave is not Done. The constructor creates seven containers and adds them in back-to-front
 * order, so images sit behind enemies, players and bullets, with the overlay and UI on top.
 * SetPlayers moves the given players into the player layer. Update then drives confetti, images,
 * players, ship collisions and bullets in that fixed order.
 */
using System.Collections.Generic;
using UnityEngine;

public class BasicWave : Wave
{
    public BasicWave( Game1 g ) : base( g, -2 )
    {
        game = g;
        RID = 1;

        // Each list member gets its own container so the AddChild order below fixes the draw
        // layering.
        fcimages = new FContainer();
        fcenemies = new FContainer();
        fcplayers =  new FContainer();
        fcbullets = new FContainer();
        fcimagesfront = new FContainer();
        fcoverlay = new FContainer();
        fcui = new FContainer();

        AddChild( fcimages );
        AddChild( fcenemies );
        AddChild( fcplayers );
        AddChild( fcbullets );
        AddChild( fcimagesfront );
        AddChild( fcoverlay );
        AddChild( fcui );

        disableoverlay = false;
        ships = new List<Ship>();
        bullets = new List<Bullet>();
        tmpbullets = new List<Bullet>();
        images = new List<ImageEffect>();
        confetti = new List<ImageEffect>();
        confettibin = new List<ImageEffect>();
        waveimg = new List<WaveImage>();
        players = new List<Player>();
        smoke = new List<Smoke>();
    }

    protected override void ConfigureWaveImages( int vlap )
    {
    }

    public void SetPlayers( List<Player> plist )
    {
        // The list is stored as given, not copied, so later changes the caller makes to it show up
        // here.
        players = plist;

        //move into container
        foreach( Player p in players )
        {
            p.RemoveFromContainer();
            fcplayers.AddChild( p );
        }
    }

    public void RemovePlayer( int i )
    {
        // The player is destroyed and detached but stays in the list, so the other indices stay
        // valid and Update still calls it each frame.
        players[i].Destroy();
        players[i].RemoveFromContainer();
    }

    public override void Update( float dtime )
    {
        if( Done == false )
        {
            GenerateConfetti();
            timeelapsed += dtime;

            UpdateImages( dtime );

            foreach( Player p in players )
            {
                p.Update( dtime );
            }

            // Walking backwards lets RemoveAt drop a finished ship without skipping the one after
            // it, and every player is tested against the ship before it can be removed.
            for( int i = ships.Count - 1; i >= 0; i-- )
            {
                ships[i].Update( dtime );

                foreach( Player p in players )
                {
                    p.Collision( ships[i] );
                }

                if( ships[i].IsDone() )
                {
                    ships.RemoveAt(i);
                }
            }

            HandleBullets( dtime );
        }
    }

}
