// A small working replacement for the parts of the Orthello 2D framework that the game's scripts
// call, written from those calls; no registry serves Orthello. Sprites keep their state (size,
// visibility, the animation shown) and find their own collisions each frame; nothing is drawn
// here, the start shows the board as text.
using UnityEngine;
using System.Collections.Generic;

public class OTObject : MonoBehaviour
{
	public delegate void ObjectDelegate(OTObject owner);

	public bool visible = true;
	public bool collidable;
	public int depth;
	/// <summary>The other object of the contact that a callback is called for.</summary>
	public OTObject collisionObject;
	public ObjectDelegate onEnter;
	public ObjectDelegate onStay;
	public ObjectDelegate onExit;

	private static List<OTObject> objects = new List<OTObject>();
	private List<OTObject> contacts = new List<OTObject>();

	/// <summary>The same value as transform.localScale.</summary>
	public Vector2 size
	{
		get { return transform.localScale; }
		set { transform.localScale = new Vector3(value.x, value.y, transform.localScale.z); }
	}

	protected virtual void Start()
	{
		objects.Add(this);
	}

	// A contact is two collidable objects whose rectangles overlap; touching edges do not count.
	protected virtual void Update()
	{
		objects.RemoveAll(o => o == null);
		contacts.RemoveAll(o => o == null);
		foreach (OTObject other in objects.ToArray())
		{
			if (other == this)
				continue;
			bool touching = collidable && other.collidable
				&& System.Math.Abs(transform.position.x - other.transform.position.x) < (size.x + other.size.x) / 2
				&& System.Math.Abs(transform.position.y - other.transform.position.y) < (size.y + other.size.y) / 2;
			if (touching && !contacts.Contains(other))
			{
				contacts.Add(other);
				Callback(onEnter, other);
			}
			else if (touching)
				Callback(onStay, other);
			else if (contacts.Remove(other))
				Callback(onExit, other);
		}
	}

	private void Callback(ObjectDelegate callback, OTObject other)
	{
		collisionObject = other;
		if (callback != null)
			callback(this);
	}
}

public class OTAnimatingSprite : OTObject
{
	public float alpha = 1;
	public Color tintColor = new Color(1, 1, 1, 1);
	public string animationName;
	public bool looping;
	public int frameIndex;
	public bool paused;

	public void Play(string name)
	{
		PlayOnce(name);
	}

	public void PlayOnce(string name)
	{
		Show(name, false, 0);
	}

	public void PlayLoop(string name)
	{
		Show(name, true, 0);
	}

	public void ShowFrame(int index)
	{
		Show(null, false, index);
		paused = true;
	}

	public void Pauze()
	{
		paused = true;
	}

	private void Show(string name, bool loop, int index)
	{
		animationName = name;
		looping = loop;
		frameIndex = index;
		paused = false;
	}
}

/// <summary>OTTimeCyclePart only keeps one.</summary>
public class OTEase
{
}
