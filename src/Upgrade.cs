using UnityEngine;

public class Upgrade
{
	public enum UP
	{
		DOUBLETIME = 0,
		MOREFOES1 = 1,
		MOREFOES2 = 2,
		INVERTED = 3,
		PARTY = 4,
		SLOWFISH = 5,
		ARMS = 6,
		DAMAGE = 7,
		FAST = 8,
		RAPIDFIRE = 9,
		NOFOES = 10,
		LESSFOES = 11,
		TINY = 12,
		SLOWBULLETS= 13,
		BUTTS = 14,
		NIGHT = 15,
		RAINBOWGUN = 16,
		HUGE = 17,
		SINKING = 18,
		EAGLE = 19,
		CAMERA = 20,
		RUBBERY = 21,
		BAITSWITCH = 22,
		COSTUMESWAP = 23,
		TETHER = 24,
		FLOATING = 25,
		CLOAKED = 26,
		AWKWARD = 27,
		SLOWRELOAD = 28,
		ATTRACTIVE = 29,
		REPULSIVE = 30,
		SPLITSCREEN = 31,
		FRICTIONLESS = 32,
		CHARGE = 33,
		BOUNCY = 34,
		CREDITS = 35
	}
	private bool[] upgrade;
	
	private int shield;

	public Upgrade()
	{
		// Length must match the enum count (0–35). A new UP value needs a bigger array, or
		// IsActive throws IndexOutOfRangeException.
		upgrade = new bool[36];
		
		shield = 0;
	}
	
	public int Shield
	{
		get
		{
			return shield;
		}
		
		set
		{
			shield = value;
		}
	}
	
	public bool IsActive (UP en)
	{
		return upgrade[(int)(en)];
	}
	
	public void SetActive (UP en, bool active)
	{
		upgrade[(int)(en)] = active;
	}
	
	/// <summary>
	/// Clears every index 0–35 but 17 by raw number, so these must follow the enum values. Shield
	/// and HUGE (17) are not reset here: each lasts until hits use it up.
	/// </summary>
	public void ClearRound()
	{
		upgrade[4] = false; // party
		upgrade[9] = false; // rapidfire
		upgrade[6] = false;
		upgrade[13] = false; // slow bullets
		upgrade[15] = false;
		upgrade[3] = false;
		upgrade[16] = false;
		upgrade[5] = false; // slow fish
		upgrade[12] = false; // tiny
		upgrade[7] = false; // damage mode
		upgrade[8] = false; // fast
		upgrade[14] = false; // butts!
		upgrade[18] = false;
		upgrade[19] = false;
		upgrade[11] = false;
		upgrade[1] = false;
		upgrade[2] = false;
		upgrade[10] = false;
		upgrade[0] = false;
		upgrade[20] = false;
		upgrade[21] = false;
		upgrade[24] = false;
		upgrade[22] = false;
		upgrade[23] = false;
		upgrade[25] = false;
		upgrade[26] = false;
		upgrade[27] = false;
		upgrade[28] = false;
		upgrade[29] = false;
		upgrade[30] = false;
		upgrade[31] = false;
		upgrade[32] = false;
		upgrade[33] = false;
		upgrade[34] = false;
		upgrade[35] = false;
	}
}
