/*
 * Holds a named cycle part's length and easing, set through its constructor.
 */
using UnityEngine;

public class OTTimeCyclePart
{
	
	public string name;
	public float length;
	public OTEase ease;

	public OTTimeCyclePart(string name,float length,OTEase ease)
	{
		this.name = name;
		this.length = length;
		this.ease = ease;
	}
	
}
