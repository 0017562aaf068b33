using UnityEngine;
using System.Collections;

public class SongPlayer: MonoBehaviour {
	public delegate void  EventVoid ();

	public event EventVoid beat;
	private AudioClip currentClip;
	private AudioClip secondClip;
	private AudioClip[] clips;
	private GameObject emitter;
	private AudioSource source;
	private AudioSource fxsource;
	private GameObject go;
	private GameDirector director;
	private float beatTime;
	private Coroutine introEnd;
	public float BEAT_INTERVAL; // in seconds
	private short MAX_LOOPS = 6;

	void Start () {
		emitter 					= GameObject.Find("Director");
		director 					= emitter.GetComponent<GameDirector>();
		go 							= new GameObject("Audio");
		go.transform.position 		= emitter.transform.position;
		go.transform.parent 		= emitter.transform;
		source 						= go.AddComponent<AudioSource>();
		fxsource 					= go.AddComponent<AudioSource>();
		currentClip 				= (AudioClip)Resources.Load("loop1");
		secondClip 					= (AudioClip)Resources.Load("loop2");
		clips 						= new AudioClip[MAX_LOOPS];
		
		for (int i=0; i < MAX_LOOPS; i++) {
			clips[i] = (AudioClip)Resources.Load((i+1) + "fx");
		}
		
		source.clip 				= currentClip;
		source.volume 				= 1f;
		source.pitch 				= 1;
		source.loop 				= false;
		
		// A fixed beat length that must match the music; 0.5454 s is 110 beats per minute.
		BEAT_INTERVAL 				= 0.545454545f; // fixed coordenate: change manually
	}

	public void changebeatAndMusic(string _music) {
		StopCoroutine(introEnd);
		currentClip 				= (AudioClip)Resources.Load(_music);
		source.clip 				= currentClip;
		source.volume 				= 1f;
		source.pitch 				= 1;
		if (_music.Equals("loop2fast")) {
			source.loop 			= true;
			// Party music loops at 0.4 s per beat, 150 beats per minute, tightening the on-beat
			// window.
			BEAT_INTERVAL 			= 0.400f; 
		} else {
			source.loop 			= true;
			BEAT_INTERVAL 			= 0.545454545f; 
		}
		source.Play();
		beatTime 					= Time.time;
	}

	public void play() {
		source.Play();
		beatTime 					= Time.time;
		// The intro clip gives way to the looping second clip 0.2 s before its end, unless the music
		// is stopped or changed first.
		introEnd = StartCoroutine(DelayedCallback(currentClip.length - 0.2f));
	}

	IEnumerator playFXWithDelay(short _number, float _delay) {
		yield return new WaitForSeconds(_delay);
		
		// Effect numbers start at 1 and map to clips loaded as "1fx" to "6fx"; 0 or over 6 is out
		// of range.
		fxsource.clip 				= clips[_number-1];
		fxsource.volume 			= 0.4f;
		fxsource.pitch 				= 1;
		fxsource.loop 				= false;
		fxsource.Play();
	}

	public void stopMusic() {
		source.Stop();
		StopCoroutine(introEnd);
	}

	public void playFX(short _number, float delay) {
		StartCoroutine(playFXWithDelay(_number, delay));
	}

	IEnumerator DelayedCallback(float time) {
		yield return new WaitForSeconds(time);
		
		source.clip 				= secondClip;
		source.volume 				= 1f;
		source.pitch 				= 1;
		source.loop 				= true;
		source.Play();
	}

	IEnumerator waitForSeconds () {
		while (true) {
			yield return new WaitForSeconds(BEAT_INTERVAL);
			beat();
		}
	}

	void Update () {
		if (source.isPlaying) {
			float auxBeat 				= Time.time - beatTime;
			// Keeps the overshoot so beats do not drift: a tick at 0.6 s with a 0.545 s interval
			// sets the next start about 0.055 s back.
			if (auxBeat > BEAT_INTERVAL) {
				// Only one beat is sent per frame, so a long frame delays rather than skips beats.
				// Set before the beat is sent, so music changed on the beat keeps its own start.
				beatTime 				= Time.time - (auxBeat - BEAT_INTERVAL);
				director.beatListener();
			}
		}
	}

	public float getCurrentBeatTime() {
		return Time.time - beatTime;

	}
}
