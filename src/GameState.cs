/*
 * Base screen state: a display container reporting type NONE, never done, with an empty Update.
 */
using System;

public class GameState : FContainer
{
    public virtual Game1.StateType Type
    {
        get
        {
            return Game1.StateType.NONE;
        }
    }

    public virtual bool Done
    {
        get
        {
            return false;
        }
    }

    public virtual void Update(float dtime)
    {
    }
}
