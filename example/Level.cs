// Level 0, the scene that the scripts look up, built in code in its plainest form: the objects
// found by name, and the prefabs that GameDirector and ObjectGenerator instantiate.
using UnityEngine;

public static class Level
{
	public static void Build()
	{
		GameObject director = new GameObject("Director");
		director.AddComponent<GameDirector>().personPrefab = Dancer("Person");
		director.AddComponent<SongPlayer>();
		ObjectGenerator generator = director.AddComponent<ObjectGenerator>();
		generator.florPrefab = Dancer("Flor");
		generator.afroPrefab = Dancer("Afro");
		generator.latinPrefab = Dancer("Latin");
		generator.elvisPrefab = Dancer("Elvis");
		generator.blockPrefab = Engine.Prefab(Sprite("Block", "Block", 32));
		generator.blockPrefab.AddComponent<Block>();
		generator.gatePrefab = Engine.Prefab(Sprite("Gate", "Gate", 32));

		new GameObject("Conga").AddComponent<Conga>();
		// 640 x 480 gives GameDirector a grid of 20 x 15 cells of 32.
		new GameObject("Board").transform.localScale = new Vector3(640, 480, 1);
		foreach (string text in new string[] { "textEnter", "textScore", "textTime", "textParty" })
			new GameObject(text).AddComponent<GUIText>();
	}

	// A dancer, with the power sprite that reaches over the cells around it.
	private static GameObject Dancer(string name)
	{
		GameObject dancer = Sprite(name, "Person", 32);
		dancer.AddComponent<Person>();
		Sprite("Power", "Power", 96).transform.parent = dancer.transform;
		return Engine.Prefab(dancer);
	}

	private static GameObject Sprite(string name, string tag, float size)
	{
		GameObject sprite = new GameObject(name);
		sprite.tag = tag;
		sprite.transform.localScale = new Vector3(size, size, 1);
		sprite.AddComponent<OTAnimatingSprite>().collidable = tag != "Power";
		return sprite;
	}
}
