// The start: builds the scene as level 0 and runs the stand-in engine's frame loop in real time,
// about 60 frames a second, drawing the board as text in this terminal after each frame.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Only these console keys reach the game; any other key is still read below, so it leaves the
	/// input buffer but does nothing.
	/// </summary>
	private static readonly Dictionary<ConsoleKey, KeyCode> keys = new Dictionary<ConsoleKey, KeyCode>
	{
		{ ConsoleKey.Enter, KeyCode.Return }, { ConsoleKey.Escape, KeyCode.Escape }, { ConsoleKey.Spacebar, KeyCode.Space },
		{ ConsoleKey.UpArrow, KeyCode.UpArrow }, { ConsoleKey.DownArrow, KeyCode.DownArrow },
		{ ConsoleKey.RightArrow, KeyCode.RightArrow }, { ConsoleKey.LeftArrow, KeyCode.LeftArrow },
	};
	/// <summary>
	/// The last four log lines, shown under the board; a fifth message pushes out the oldest.
	/// </summary>
	private static readonly Queue<string> printed = new Queue<string>();

	public static void Main()
	{
		Engine.Log = message =>
		{
			// Only the first line of a message is kept, so an exception's stack trace takes one
			// row.
			printed.Enqueue(message.Split('\n')[0]);
			if (printed.Count > 4)
				printed.Dequeue();
		};
		Engine.Load(Level.Build);
		Console.Clear();
		Console.CursorVisible = false;
		Stopwatch clock = Stopwatch.StartNew();
		double last = 0;
		while (Application.isPlaying)
		{
			// Every key waiting is drained before the frame, so several presses between frames all
			// reach the next Frame, where GetKeyDown sees them.
			while (Console.KeyAvailable)
			{
				KeyCode key;
				if (keys.TryGetValue(Console.ReadKey(true).Key, out key))
					Engine.Press(key);
			}
			// The step is the real time since the last frame, so a slow draw gives a longer step
			// instead of a slower game; 15 ms of sleep plus the work gives about 60 frames a
			// second.
			double now = clock.Elapsed.TotalSeconds;
			Engine.Frame((float)(now - last));
			last = now;
			Draw();
			Thread.Sleep(15);
		}
		Console.CursorVisible = true;
	}

	// One character a cell: @ the head, O the line, o a loose dancer, x a dying one, # a block, G a gate.
	private static void Draw()
	{
		GameDirector director = GameObject.Find("Director").GetComponent<GameDirector>();
		// Before the director has built its grid there is nothing to draw.
		if (director.matrix == null)
			return;
		char[,] cells = new char[director.matrixColumns, director.matrixRows];
		Person head = GameObject.Find("Conga").GetComponent<Conga>().getPersonAtHead();
		// Later tags overwrite earlier ones in a cell, so a dancer shows over a block or gate.
		foreach (string tag in new string[] { "Block", "Gate", "Person" })
		{
			foreach (GameObject g in GameObject.FindGameObjectsWithTag(tag))
			{
				OTAnimatingSprite sprite = g.GetComponent<OTAnimatingSprite>();
				int x = (int)Math.Floor((g.transform.position.x - director.matrixRect.x) / director.matrixNodeSize);
				// Rows count up from the bottom: a gate placed at row 7 has y = 7 * 32 - rect.y +
				// rect.height + 16, which gives 7.5 cells here and floors to 7.
				int y = (int)Math.Floor((g.transform.position.y + director.matrixRect.y - director.matrixRect.height) / director.matrixNodeSize);
				if (!sprite.visible || x < 0 || y < 0 || x >= director.matrixColumns || y >= director.matrixRows)
					continue;
				Person person = g.GetComponent<Person>();
				// Person is null for blocks and gates, but their tags are tested first; Die comes
				// before the head test, so a dying head shows x.
				cells[x, y] = tag == "Block" ? '#' : tag == "Gate" ? 'G' : sprite.animationName == "Die" ? 'x'
					: person == head ? '@' : person.getOnConga() ? 'O' : 'o';
			}
		}
		// ESC[H moves the cursor home so each frame overwrites the last instead of scrolling;
		// ESC[K clears what a longer line left behind.
		StringBuilder screen = new StringBuilder("\x1b[H+" + new string('-', director.matrixColumns) + "+\x1b[K\n");
		for (int y = director.matrixRows - 1; y >= 0; y--)
		{
			screen.Append('|');
			for (int x = 0; x < director.matrixColumns; x++)
				screen.Append(cells[x, y] == '\0' ? ' ' : cells[x, y]);
			screen.Append("|\x1b[K\n");
		}
		screen.Append("+" + new string('-', director.matrixColumns) + "+\x1b[K\n");
		foreach (string text in new string[] { "textScore", "textParty", "textTime", "textEnter" })
			screen.Append(GameObject.Find(text).GetComponent<GUIText>().text + "\x1b[K\n");
		screen.Append("Enter: start   arrows: steer   Space: dance on the beat   Escape: quit\x1b[K\n");
		foreach (string line in printed)
			screen.Append(line + "\x1b[K\n");
		// ESC[J clears everything below, for when the screen has fewer lines than before.
		Console.Write(screen.Append("\x1b[J").ToString());
	}
}
