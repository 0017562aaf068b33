// Part of the small working replacement for Orthello (see OTObject.cs): a sound queued on
// OTSounds, which drives it through _boolMessage each frame.
using UnityEngine;

public class OTSound
{
	public enum MessageType { HasDelay, Wait, Play, Playing, Repeat, Expired, Destroy }

	public int tick;
	/// <summary>Seconds before it starts, times it plays again and seconds it may last; 0 is none.</summary>
	public float delay;
	public int repeat;
	public float duration;

	private OTSoundClip soundClip;
	private AudioSource source;
	private float waited;
	private float playTime;
	private int repeated;

	public OTSound(string name)
	{
		OTSounds.instance.lookup.TryGetValue(name.ToLower(), out soundClip);
		source = new GameObject("OTSound").AddComponent<AudioSource>();
		OTSounds.instance.sounds.Add(this);
	}

	public bool ready
	{
		get { return soundClip == null || soundClip.ready; }
	}

	public bool isPlaying
	{
		get { return source.isPlaying; }
	}

	public bool _boolMessage(MessageType message)
	{
		return _boolMessage(message, 0);
	}

	public bool _boolMessage(MessageType message, float value)
	{
		switch (message)
		{
			case MessageType.HasDelay:
				return waited < delay;
			case MessageType.Wait:
				waited += value;
				return true;
			case MessageType.Play:
				source.clip = soundClip == null ? null : soundClip.clip;
				source.Play();
				return true;
			case MessageType.Playing:
				playTime += value;
				return true;
			case MessageType.Repeat:
				if (repeated >= repeat)
					return false;
				repeated++;
				source.Play();
				return true;
			case MessageType.Expired:
				return duration > 0 && playTime >= duration;
			case MessageType.Destroy:
				source.Stop();
				Object.Destroy(source.gameObject);
				OTSounds.instance.sounds.Remove(this);
				return true;
		}
		return false;
	}
}
