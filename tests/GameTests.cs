using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// What a player does in the game, played through the scene that the start builds, with a fixed frame time.
/// </summary>
public class GameTests
{
	private const float dt = 0.02f;
	private readonly List<string> printed = new List<string>();

	private static GameDirector director { get { return GameObject.Find("Director").GetComponent<GameDirector>(); } }
	private static ObjectGenerator generator { get { return director.GetComponent<ObjectGenerator>(); } }
	private static SongPlayer player { get { return director.GetComponent<SongPlayer>(); } }
	private static Conga conga { get { return GameObject.Find("Conga").GetComponent<Conga>(); } }
	private static Person head { get { return conga.getPersonAtHead(); } }

	private static string Text(string name)
	{
		return GameObject.Find(name).GetComponent<GUIText>().text;
	}

	private static int Count(string tag)
	{
		return GameObject.FindGameObjectsWithTag(tag).Length;
	}

	private static void Run(float seconds)
	{
		for (float t = 0; t < seconds; t += dt)
			Engine.Frame(dt);
		Assert.Empty(Engine.errors);
	}

	private static void Press(KeyCode key)
	{
		Engine.Press(key);
		Run(dt);
	}

	/// <summary>Runs until n more beats have come, ending on the frame of the last one.</summary>
	private static void Beats(int n)
	{
		for (int frames = 0; n > 0 && frames < 5000; frames++)
		{
			float before = player.getCurrentBeatTime();
			Engine.Frame(dt);
			if (player.getCurrentBeatTime() < before)
				n--;
		}
		Assert.Equal(0, n);
		Assert.Empty(Engine.errors);
	}

	private void Open()
	{
		Engine.Log = printed.Add;
		Engine.Load(Level.Build);
		Run(0.1f);
	}

	/// <summary>A round past its countdown, the head at (5,6) heading up, random spawning stopped.</summary>
	private void Round()
	{
		Open();
		Press(KeyCode.Return);
		generator.stopCreateBlocks();
		generator.stopCreatePersons();
		Beats(16);
	}

	/// <summary>Places a block or a dancer at a cell, as ObjectGenerator does.</summary>
	private static GameObject Place(GameObject prefab, int x, int y)
	{
		GameObject g = (GameObject)UnityEngine.Object.Instantiate(prefab);
		Entity entity = g.GetComponent<Entity>();
		entity.changeState(Entity.READY);
		if (entity is Block)
			((Block)entity).placeAtPoint(new Vector2(x, y));
		else
			((Person)entity).placeAtPoint(new Vector2(x, y));
		entity.changeState(Entity.ACTIVE);
		return g;
	}

	/// <summary>Dancers that join the line at the tail, one a beat, as recruits do.</summary>
	private static List<Person> Recruits(int n)
	{
		List<Person> dancers = Enumerable.Range(0, n).Select(i => Place(generator.latinPrefab, 18, i).GetComponent<Person>()).ToList();
		Run(dt);
		foreach (Person p in dancers)
		{
			p.GetComponent<OTObject>().visible = false;
			conga.addPerson(p);
		}
		return dancers;
	}

	/// <summary>The only gate, at a cell.</summary>
	private static GameObject Gate(int x, int y)
	{
		foreach (GameObject old in GameObject.FindGameObjectsWithTag("Gate"))
			UnityEngine.Object.Destroy(old);
		GameObject gate = (GameObject)UnityEngine.Object.Instantiate(generator.gatePrefab);
		Rect r = director.matrixRect;
		gate.transform.position = new Vector2(x * 32 + r.x + 16, y * 32 - r.y + r.height + 16);
		return gate;
	}

	private static void AssertCell(int x, int y, Person p)
	{
		Assert.Equal(new Vector2(x, y), p.getPersonMatrixPoint());
	}

	[Fact]
	public void EnterStartsARound()
	{
		Open();
		Assert.Equal(GameDirector.START_PHASE, director.getGameState());
		Press(KeyCode.Return);
		Assert.Equal(GameDirector.PLAYING, director.getGameState());
		Assert.Equal("Score: 0", Text("textScore"));
		Assert.Equal("Party: 0 %", Text("textParty"));
		Assert.Equal("04:00", Text("textTime"));
		Assert.Equal(1, conga.getCongaLineNumber());
		AssertCell(5, 5, head);
		Assert.True(GameObject.Find("Audio").GetComponent<AudioSource>().isPlaying);
		Beats(4);
	}

	[Fact]
	public void BeatsCountDownThenMoveTheLine()
	{
		Open();
		Press(KeyCode.Return);
		Beats(11);
		Assert.Equal("", Text("textEnter"));
		foreach (string count in new string[] { "3", "2", "1" })
		{
			Beats(1);
			Assert.Equal(count, Text("textEnter"));
			Assert.False(director.timeRunning);
		}
		AssertCell(5, 5, head);
		Beats(1);
		Assert.Equal("Conga!", Text("textEnter"));
		Assert.True(director.timeRunning);
		Beats(1);
		Assert.Equal("", Text("textEnter"));
		AssertCell(5, 6, head);
		Beats(1);
		AssertCell(5, 7, head);
	}

	[Fact]
	public void ArrowsSteerTheHeadAndTheEdgeTurnsIt()
	{
		Round();
		Press(KeyCode.RightArrow);
		AssertCell(5, 6, head);
		Beats(1);
		AssertCell(6, 6, head);
		Press(KeyCode.LeftArrow);
		Beats(1);
		AssertCell(7, 6, head);
		Press(KeyCode.UpArrow);
		Beats(8);
		AssertCell(7, 14, head);
		Beats(1);
		AssertCell(8, 14, head);
		Assert.Equal(Entity.RIGHT, head.getDirection());
		Press(KeyCode.LeftArrow);
		Beats(1);
		AssertCell(9, 14, head);
	}

	[Fact]
	public void BlocksAndDancersSpawnOnFreeCellsWhileTheClockRuns()
	{
		Open();
		Press(KeyCode.Return);
		// The head's way up is kept taken, so that nothing spawns in it.
		for (int y = 6; y < 15; y++)
			director.matrix[5, y] = 1;
		Beats(14);
		Assert.Equal(0, Count("Block"));
		Assert.Equal(1, Count("Person"));
		Beats(1);
		Assert.Equal(1, Count("Block"));
		Assert.Equal(2, Count("Person"));
		Beats(1);
		Run(3.0f);
		Assert.Equal(1, Count("Block"));
		Assert.Equal(3, Count("Person"));
		Run(1.0f);
		Assert.Equal(2, Count("Block"));
		foreach (GameObject g in GameObject.FindGameObjectsWithTag("Block"))
		{
			Vector2 cell = g.GetComponent<Block>().getBlockMatrixPoint();
			Assert.Equal(1, director.matrix[(int)cell.x, (int)cell.y]);
		}
	}

	[Fact]
	public void TheCellsAheadOfTheHeadCountAsTaken()
	{
		Round();
		director.matrix[5, 9] = 1;
		Beats(1);
		AssertCell(5, 7, head);
		Assert.Equal(new int[] { 0, 8, 1, 8, 0 }, new int[] { director.matrix[5, 6], director.matrix[5, 8], director.matrix[5, 9], director.matrix[5, 10], director.matrix[5, 11] });
		Press(KeyCode.RightArrow);
		Beats(1);
		Assert.Equal(new int[] { 0, 0, 8, 8, 8, 0 }, new int[] { director.matrix[5, 8], director.matrix[5, 10], director.matrix[7, 7], director.matrix[8, 7], director.matrix[9, 7], director.matrix[10, 7] });
	}

	[Fact]
	public void TheLineRecruitsALooseDancerAtTheTail()
	{
		Round();
		Person dancer = Place(generator.afroPrefab, 5, 8).GetComponent<Person>();
		Beats(2);
		Run(0.1f);
		Assert.Equal("Score: 20", Text("textScore"));
		Assert.True(dancer.getOnConga());
		Assert.Equal(1, conga.getCongaLineNumber());
		Beats(1);
		Assert.Equal(2, conga.getCongaLineNumber());
		AssertCell(5, 9, head);
		AssertCell(5, 8, dancer);
		// Each follower takes the heading of the one before it.
		Press(KeyCode.RightArrow);
		Beats(1);
		AssertCell(6, 9, head);
		AssertCell(5, 9, dancer);
		Beats(1);
		AssertCell(6, 9, dancer);
		Assert.Equal(Entity.RIGHT, dancer.getDirection());
	}

	[Fact]
	public void ABlockKillsADancerAndAnEmptyLineEndsTheRound()
	{
		Round();
		Person second = Recruits(1)[0];
		Beats(1);
		AssertCell(5, 7, head);
		Person first = head;
		Place(generator.blockPrefab, 6, 7);
		Press(KeyCode.RightArrow);
		Beats(1);
		Run(0.1f);
		Assert.Equal("Die", first.GetComponent<OTAnimatingSprite>().animationName);
		Assert.Equal(0, Count("Block"));
		// The head's heading passes on to the next dancer.
		Beats(1);
		Assert.Equal(second, head);
		AssertCell(6, 7, second);
		Run(0.1f);
		Assert.True(first == null);
		Place(generator.blockPrefab, 8, 7);
		// The last dancer, dying, touches and recruits a loose one before it leaves the line.
		Place(generator.afroPrefab, 8, 8);
		Beats(3);
		Assert.Equal(0, conga.getCongaLineNumber());
		Assert.Equal("GAME OVER", Text("textEnter"));
	}

	[Fact]
	public void TheHeadRunningIntoTheLineCutsItThere()
	{
		Round();
		List<Person> line = Recruits(5);
		Beats(5);
		Assert.Equal(6, conga.getCongaLineNumber());
		foreach (KeyCode turn in new KeyCode[] { KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.LeftArrow })
		{
			Press(turn);
			Beats(1);
		}
		// The head is now on the cell of the fifth dancer; the sixth is behind it.
		Run(0.1f);
		Assert.Equal("Die", line[3].GetComponent<OTAnimatingSprite>().animationName);
		Beats(1);
		Assert.Equal(4, conga.getCongaLineNumber());
		Assert.False(line[4].getOnConga());
		Assert.True(line[4] != null);
		Assert.Equal(GameDirector.PLAYING, director.getGameState());
	}

	[Fact]
	public void SpaceOnTheBeatDancesAndSmashesTheBlocksAround()
	{
		Round();
		Place(generator.blockPrefab, 6, 6);
		Place(generator.blockPrefab, 4, 5);
		Place(generator.blockPrefab, 8, 6);
		Press(KeyCode.Space);
		Assert.True(head.getDoingConga());
		Assert.Equal("UpConga1", head.GetComponent<OTAnimatingSprite>().animationName);
		Run(0.1f);
		Assert.Equal(1, Count("Block"));
		Assert.Equal("Score: 40", Text("textScore"));
		Assert.Equal("Party: 20 %", Text("textParty"));
		Run(0.2f);
		Assert.False(head.getDoingConga());
		Assert.Equal("walkUp", head.GetComponent<OTAnimatingSprite>().animationName);
		// Off the beat Space does nothing.
		Beats(1);
		Place(generator.blockPrefab, 6, 7);
		Run(0.25f);
		Press(KeyCode.Space);
		Assert.False(head.getDoingConga());
		Run(0.1f);
		Assert.Equal(2, Count("Block"));
	}

	[Fact]
	public void FullPartyGoesPartyHardUntilItDrains()
	{
		Round();
		Place(generator.blockPrefab, 15, 10);
		Place(generator.elvisPrefab, 15, 2);
		director.partyLevel = 100;
		Beats(1);
		// The fast beat counts from the start of its music.
		Assert.Equal(0, player.getCurrentBeatTime());
		Run(dt);
		Assert.Equal("PARTY HARD!!", Text("textEnter"));
		Assert.Equal(0, Count("Block"));
		Assert.Equal(1, Count("Person"));
		Assert.Equal(1, Count("Gate"));
		Gate(10, 7);
		Assert.Equal(0.4f, player.BEAT_INTERVAL);
		Assert.True(director.partyLevel < 100);
		Press(KeyCode.Space);
		Assert.False(head.getDoingConga());
		Run(4.1f);
		Assert.Equal(0, Count("Block"));
		// Party hard ends between beats; the normal beat counts from there, with its music.
		Run(20);
		for (int frames = 0; Text("textEnter") != "" && frames < 500; frames++)
			Run(dt);
		Assert.Equal("", Text("textEnter"));
		Assert.Equal(0, player.getCurrentBeatTime());
		Assert.Equal(0, Count("Gate"));
		Assert.Equal(0.545454545f, player.BEAT_INTERVAL);
		Run(4.1f);
		Assert.Equal(1, Count("Block"));
		generator.stopCreateBlocks();
		UnityEngine.Object.Destroy(GameObject.FindGameObjectsWithTag("Block")[0]);
		// The normal music goes on past the length of its clip.
		Beats(20);
	}

	[Fact]
	public void PartyHardDuringTheIntroKeepsItsMusic()
	{
		Open();
		Press(KeyCode.Return);
		Beats(2);
		director.partyLevel = 100;
		Beats(1);
		Gate(15, 2);
		// Past the end of the intro, which would have handed over to the normal loop.
		Run(8);
		Assert.Equal("loop2fast", GameObject.Find("Audio").GetComponent<AudioSource>().clip.name);
	}

	[Fact]
	public void InPartyHardTheGateRescuesDancers()
	{
		Round();
		List<Person> line = Recruits(4);
		Beats(4);
		director.partyLevel = 100;
		Beats(1);
		AssertCell(5, 11, head);
		GameObject gate = Gate(5, 12);
		Beats(4);
		Run(0.1f);
		Assert.Equal(4, printed.Count(m => m == "RESCUED!"));
		Assert.Equal("Score: 200", Text("textScore"));
		// After four rescues a new gate takes the old one's place.
		Assert.True(gate == null);
		Assert.Equal(1, Count("Gate"));
		Beats(1);
		Assert.Equal(1, conga.getCongaLineNumber());
		Assert.Equal(line[3], head);
		// The last dancer at a gate ends party hard.
		Gate(5, 13);
		Beats(1);
		Run(0.1f);
		Assert.Equal("", Text("textEnter"));
		Assert.Equal(0, Count("Gate"));
		Assert.Equal(1, conga.getCongaLineNumber());
	}

	[Fact]
	public void TheClockEndsTheRoundAndEnterStartsAgain()
	{
		Round();
		Assert.Equal("03:59", Text("textTime"));
		Run(240);
		Assert.Equal("00:00", Text("textTime"));
		Assert.Equal("GAME OVER", Text("textEnter"));
		Assert.Equal(GameDirector.END, director.getGameState());
		Assert.False(GameObject.Find("Audio").GetComponent<AudioSource>().isPlaying);
		Assert.True(head.GetComponent<OTAnimatingSprite>().paused);
		GameDirector ended = director;
		Press(KeyCode.Return);
		Run(0.1f);
		Assert.NotEqual(ended, director);
		Assert.Equal(GameDirector.START_PHASE, director.getGameState());
		Press(KeyCode.Return);
		Assert.Equal("04:00", Text("textTime"));
	}

	[Fact]
	public void EscapeQuitsDuringARound()
	{
		Round();
		Press(KeyCode.Escape);
		Assert.False(Application.isPlaying);
	}

	[Fact]
	public void OTSoundsPlaysQueuedSoundsAndSetsTheVolume()
	{
		Engine.Load(() => { });
		GameObject prefab = Engine.Prefab(new GameObject("Sounds"));
		prefab.AddComponent<OTSounds>().soundClips = new OTSoundClip[]
		{
			new OTSoundClip { name = "Beat", url = "file://" + Path.Combine(AppContext.BaseDirectory, "Resources", "1fx.wav") },
		};
		OTSounds sounds = ((GameObject)UnityEngine.Object.Instantiate(prefab)).GetComponent<OTSounds>();
		Assert.True(sounds.lookup["beat"].ready);
		OTSound sound = new OTSound("BEAT");
		sound.delay = 0.1f;
		sound.repeat = 1;
		Run(0.05f);
		Assert.False(sound.isPlaying);
		Run(0.1f);
		Assert.True(sound.isPlaying);
		Run(0.5f);
		Assert.True(sound.isPlaying);
		Run(0.6f);
		Assert.Empty(sounds.sounds);
		// A duration ends a sound before its clip does.
		new OTSound("beat").duration = 0.2f;
		Run(0.3f);
		Assert.Empty(sounds.sounds);
		// A streamed clip that is not ready yet holds its sound back, and the frame goes on.
		sounds.lookup["beat"].clip.isReadyToPlay = false;
		OTSound streamed = new OTSound("beat");
		Run(0.1f);
		Assert.False(streamed.isPlaying);
		sounds.lookup["beat"].clip.isReadyToPlay = true;
		Run(dt);
		Assert.True(streamed.isPlaying);
		sounds.volume = 2;
		Run(dt);
		Assert.Equal(1, AudioListener.volume);
		sounds.mute = true;
		Run(dt);
		Assert.Equal(0, AudioListener.volume);
	}
}
