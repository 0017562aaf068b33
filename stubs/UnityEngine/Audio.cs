// Part of the plain stand-in for the Unity engine: audio without a sound device. Clips are WAV
// files whose length is read from their header, and a source keeps the play timing that the
// game's beat depends on.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length;
		public bool isReadyToPlay;

		internal static AudioClip Read(string file)
		{
			if (!File.Exists(file))
				return null;
			byte[] data = File.ReadAllBytes(file);
			AudioClip clip = new AudioClip { name = Path.GetFileNameWithoutExtension(file), isReadyToPlay = true };
			int bytesPerSecond = 0;
			for (int at = 12; at + 8 <= data.Length; )
			{
				string chunk = Encoding.ASCII.GetString(data, at, 4);
				int size = BitConverter.ToInt32(data, at + 4);
				if (chunk == "fmt ")
					bytesPerSecond = BitConverter.ToInt32(data, at + 16);
				else if (chunk == "data")
					clip.length = (float)size / bytesPerSecond;
				at += 8 + size + (size & 1);
			}
			return clip;
		}
	}

	public static class Resources
	{
		/// <summary>The clip of Resources/NAME.wav beside the program, or null.</summary>
		public static Object Load(string path)
		{
			return AudioClip.Read(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".wav"));
		}
	}

	public class AudioSource : Component
	{
		public AudioClip clip;
		public float volume = 1;
		public float pitch = 1;
		public bool loop;
		private bool playing;
		private float startTime;

		public bool isPlaying
		{
			get { return playing && clip != null && (loop || Time.time - startTime < clip.length); }
		}

		public void Play()
		{
			playing = true;
			startTime = Time.time;
		}

		public void Stop()
		{
			playing = false;
		}
	}

	public static class AudioListener
	{
		public static float volume = 1;
	}

	public class WWW
	{
		private readonly string url;

		public WWW(string url)
		{
			this.url = url;
		}

		/// <summary>Loads a local file:// WAV at once, so it is ready to play when returned.</summary>
		public AudioClip GetAudioClip(bool threeD, bool stream)
		{
			return AudioClip.Read(new Uri(url).LocalPath);
		}
	}
}
