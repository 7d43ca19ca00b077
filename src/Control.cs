/*
 * Reads one player's input from Unity's named axes and buttons, whose names are an action or axis
 * name with the controller number appended. An id of 0 stands for controllers 1 to 4 together:
 * press queries take the first controller that matches, and axis reads take the controller with
 * the largest deflection. Both record that controller in lastindex. Stick directions count as keys
 * through a ±0.5 threshold. Their press and release edges come from comparing the current value
 * against prevx and prevy, which Update refreshes.
 */
using UnityEngine;

public class Control {

	/// <summary>
	/// 0 means controllers 1 to 4 at once; any other value is appended to input names, so keyname
	/// Shoot with id 2 reads the button named Shoot2.
	/// </summary>
	int id;
	/// <summary>
	/// Controller that last satisfied an id-0 query; every id-0 axis read also overwrites it,
	/// including the reads in Update.
	/// </summary>
	int lastindex;
	
	/// <summary>
	/// Axis values saved by Update; for id 0 they hold the combined values from AllXAxis and
	/// AllYAxis.
	/// </summary>
	float prevx;
	float prevy;
	
	public Control (int playerid)
	{
		id = playerid;
		
		prevx = 0f;
		prevy = 0f;
	}
	
	public int ID
	{
		get { return id; }
	}
	
	public int LastControllerPressed
	{
		get { return lastindex; }
	}
	
	public virtual bool KeyDown(string keyname)
	{
		// Controllers 1 to 4 are tried in order and the first match wins, so a press on controller
		// 1 hides a simultaneous press on controller 3 from lastindex.
		if (id == 0)
		{
			for (int i = 1; i < 5; i++)
			{
				if (KeyDown(keyname, i))
				{
					lastindex = i;
					return true;
				}
			}
			
			return false;
		}
		
		return KeyDown(keyname, id);
	}
	
	public virtual bool KeyDown(string keyname, int cid)
	{
		if (keyname == "Left")
		{
			// A direction press is the stick crossing ±0.5 between the value saved by Update and
			// now. Update must run after all queries in a frame, or prevx already equals the
			// current value and no edge is seen. These checks read controller cid's axes.
			return (AxisOf(cid, true) < -0.5f && prevx >= -0.5f);
		}
		else if (keyname == "Right")
		{
			return (AxisOf(cid, true) > 0.5f && prevx <= 0.5f);
		}
		else if (keyname == "Down")
		{
			return (AxisOf(cid, false) < -0.5f && prevy >= -0.5f);
		}
		else if (keyname == "Up")
		{
			return (AxisOf(cid, false) > 0.5f && prevy <= 0.5f);
		}
		// Non-direction names go to Unity's edge-triggered button query for the input named
		// keyname plus cid.
		return Input.GetButtonDown(keyname + cid);
	}
	
	public virtual bool KeyUp(string keyname)
	{
		if (id == 0)
		{
			for (int i = 1; i < 5; i++)
			{
				if (KeyUp(keyname, i))
				{
					lastindex = i;
					return true;
				}
			}
			
			return false;
		}
		
		return KeyUp(keyname, id);
	}
	
	public virtual bool KeyUp(string keyname, int cid)
	{
		if (keyname == "Left")
		{
			// Release is the reverse crossing: the saved value was beyond -0.5 and the stick is
			// now back inside it.
			return (AxisOf(cid, true) >= -0.5f && prevx < -0.5f);
		}
		else if (keyname == "Right")
		{
			return (AxisOf(cid, true) <= 0.5f && prevx > 0.5f);
		}
		else if (keyname == "Down")
		{
			return (AxisOf(cid, false) >= -0.5f && prevy < -0.5f);
		}
		else if (keyname == "Up")
		{
			return (AxisOf(cid, false) <= 0.5f && prevy > 0.5f);
		}
		return Input.GetButtonUp(keyname + cid);
	}
	
	public virtual bool KeyHeld(string keyname)
	{
		if (id == 0)
		{
			for (int i = 1; i < 5; i++)
			{
				if (KeyHeld(keyname, i))
				{
					lastindex = i;
					return true;
				}
			}
			
			return false;
		}
		
		return KeyHeld(keyname, id);
	}
	
	public virtual bool KeyHeld(string keyname, int cid)
	{
		if (keyname == "Left")
		{
			// Held needs no history, only the current value past ±0.5.
			return AxisOf(cid, true) < -0.5f;
		}
		else if (keyname == "Right")
		{
			return AxisOf(cid, true) > 0.5f;
		}
		else if (keyname == "Down")
		{
			return AxisOf(cid, false) < -0.5f;
		}
		else if (keyname == "Up")
		{
			return AxisOf(cid, false) > 0.5f;
		}
		return Input.GetButton(keyname + cid);
	}
	
	// Controller cid's axis, read the way AllXAxis does: id is set for the read and put back.
	float AxisOf(int cid, bool horizontal)
	{
		int own = id;
		id = cid;
		float v = horizontal ? XAxis : YAxis;
		id = own;
		return v;
	}
	
	/// <summary>
	/// Picks the controller with the largest deflection; a tie keeps the lower number, and with
	/// every stick centred it returns 0 and sets lastindex to 1. Example: controller 2 at -0.8 and
	/// controller 3 at 0.6 give -0.8 with lastindex 2. id is put back to 0 afterwards, which
	/// matches because XAxis calls this only when id is 0.
	/// </summary>
	float AllXAxis
	{
		get {
			float mx = 0f;
			int maxindex = 1;
			for (int i = 1; i < 5; i++)
			{
				id = i;
				if (Mathf.Abs(XAxis) > Mathf.Abs(mx))
				{
					maxindex = i;
					mx = XAxis;
				}
			}
			id = 0;
			
			lastindex = maxindex;
			
			return mx;
		}
	}
	
	float AllYAxis
	{
		get {
			float my = 0f;
			
			int maxindex = 1;
			for (int i = 1; i < 5; i++)
			{
				id = i;
				if (Mathf.Abs(YAxis) > Mathf.Abs(my))
				{
					maxindex = i;
					my = YAxis;
				}
			}
			id = 0;
			
			lastindex = maxindex;
			
			return my;
		}
	}
	
	public virtual float XAxis
	{
		get {
			if (id == 0)
				return AllXAxis;
				
			// D-pad buttons override the stick with full deflection; left is tested first, so left
			// and right together read -1.
			if (Input.GetButton("DPadLeft" + id))
				return -1f;
				
			if (Input.GetButton("DPadRight" + id))
				return 1f;
			float v = Input.GetAxis("XAxis" + id);
			// Values within 0.2 of centre read as 0, so 0.15 gives 0 and 0.3 stays 0.3.
			return (Mathf.Abs(v) > 0.2f) ? v : 0f;
		}
	}
	
	public virtual float YAxis
	{
		get {
			if (id == 0)
				return AllYAxis;
				
			if (Input.GetButton("DPadDown" + id))
				return -1f;
				
			if (Input.GetButton("DPadUp" + id))
				return 1f;
				
			float v = Input.GetAxis("YAxis" + id);
			return (Mathf.Abs(v) > 0.2f) ? v : 0f;
		}
	}
	
	public void Update()
	{
		// For id 0 these reads also reset lastindex to the controller with the largest deflection.
		prevx = XAxis;
		prevy = YAxis;
	}
}
