/*
 * Keeps a static instance with named clips and, each frame, drives the OTSound objects in sounds.
 * Awake loads every clip and indexes it by lower-cased name, keeping the first clip when names
 * repeat. Update clamps volume to 0..1 and, while playing, applies mute or volume to the
 * AudioListener. It then steps each ready sound through delay, play, repeat and destroy messages.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class OTSoundClip
{
	
	public string name;
	
	public AudioClip clip;
	
	public string url = string.Empty;
	
	/// <summary>
	/// Clips without a url count as ready at once; url clips report Unity's load status.
	/// </summary>
	public bool ready
	{
		get
		{
			if(url != string.Empty)
				return clip.isReadyToPlay;
			
			return true;
		}	
	}
	
	public void Load()
	{
		if(url != string.Empty)
		{
			WWW www = new WWW(url);
			clip = www.GetAudioClip(false,true);
		}
	}
}

[ExecuteInEditMode()]
public class OTSounds:MonoBehaviour
{
	public bool mute;
	
	private static OTSounds _instance;
	public static OTSounds instance
	{
		get
		{
			return _instance;	
		}
	}
	
	public OTSoundClip[] soundClips;
	public Dictionary<string,OTSoundClip> lookup = new Dictionary<string, OTSoundClip>();
	
	public List<OTSound> sounds = new List<OTSound>();
	
	public float	volume = 1.0f;
	
	void Awake()
	{
		_instance = this;
		
		if(Application.isPlaying && soundClips != null)
		{
			for(int i = 0;i < soundClips.Length; i ++)
			{
				soundClips[i].Load();
				if(!lookup.ContainsKey(soundClips[i].name.ToLower()))
				{
					lookup.Add(soundClips[i].name.ToLower(),soundClips[i]);	
				}
			}
		}
	}
	
	void Update ()
	{
		if(volume < 0) volume = 0.0f;
		if(volume > 1) volume = 1.0f;
		
		// applying the global volume setting
		if(Application.isPlaying)
		{
			float setting = mute ? 0.0f : volume;
			if(setting != AudioListener.volume)
			{
				AudioListener.volume = setting;				
			}
		}
		
		
		// let's play the sounds in fifo style instead of a "for" loop to avoid any issues
		// with removal and modification of the collection while accessing through it
		for(int i = 0; i < sounds.Count;)
		{
			OTSound sound = sounds[i];
			
			if(!sound.ready) 
			{
				i++;
				continue;
			}
			
			// A tick-0 sound is bumped to 1 without advancing i, so the same pass revisits it and
			// plays it at once unless it has a delay.
			if(sound.tick == 0)
			{
				sound.tick ++;
				continue;
			}
			
			if(sound.tick == 1 && !sound._boolMessage(OTSound.MessageType.HasDelay))
			{
				sound._boolMessage(OTSound.MessageType.Play);	
			}
			
			sound.tick ++;

			if(sound._boolMessage(OTSound.MessageType.HasDelay))
			{
				sound._boolMessage(OTSound.MessageType.Wait,Time.deltaTime);
					
				if(!sound._boolMessage(OTSound.MessageType.HasDelay))
				{
					sound._boolMessage(OTSound.MessageType.Play);										
				}
			}
			else
			{
				sound._boolMessage(OTSound.MessageType.Playing,Time.deltaTime);
					
				if(!sound.isPlaying)
				{
					if(!sound._boolMessage(OTSound.MessageType.Repeat))
					{
						sound._boolMessage(OTSound.MessageType.Destroy);		
						// i is not advanced after Destroy, so the next pass reads whatever then
						// sits at index i.
						continue;
					}
				}
				else if(sound._boolMessage(OTSound.MessageType.Expired))
				{
					sound._boolMessage(OTSound.MessageType.Destroy);	
					continue;
				}
			}
			
			i++;
		}
			
	}
}
