// A plain stand-in for the Unity engine, which no registry serves: the scene's objects and
// components, and a frame loop that the start (or a test) drives one frame at a time with
// Engine.Frame. It calls Awake, Start and Update by name, runs coroutines, destroys at the end of
// a frame and loads level 0 again. Nothing is drawn here; the start draws the board as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		// Where print and the scripts' uncaught exceptions go; the start keeps them on screen.
		public static Action<string> Log = Console.WriteLine;
		public static readonly List<Exception> errors = new List<Exception>();

		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> toDestroy = new List<Object>();
		internal static Action level0;
		internal static bool loadLevel;
		internal static bool running;
		internal static int frame;
		static readonly Dictionary<(Type, string), Action<object>> methods = new Dictionary<(Type, string), Action<object>>();

		/// <summary>Registers the scene builder as level 0 and builds it in a fresh scene.</summary>
		public static void Load(Action buildLevel0)
		{
			level0 = buildLevel0;
			Time.time = 0;
			frame = 0;
			errors.Clear();
			Input.pressed.Clear();
			Input.down.Clear();
			running = true;
			Reload();
		}

		/// <summary>Takes a built object and its children out of the scene, as a prefab.</summary>
		public static GameObject Prefab(GameObject g)
		{
			foreach (Transform t in g.transform.GetComponentsInChildren<Transform>())
			{
				objects.Remove(t.gameObject);
				t.gameObject.inScene = false;
			}
			return g;
		}

		/// <summary>A key pressed since the last frame; Input.GetKeyDown sees it in the next one.</summary>
		public static void Press(KeyCode key)
		{
			Input.pressed.Add(key);
		}

		public static void Frame(float deltaTime)
		{
			frame++;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Input.down = new HashSet<KeyCode>(Input.pressed);
			Input.pressed.Clear();

			// Start for every new component, also those that a Start made, before any Update.
			List<MonoBehaviour> fresh;
			while ((fresh = Behaviours().Where(b => !b.started).ToList()).Count > 0)
			{
				foreach (MonoBehaviour b in fresh)
				{
					b.started = true;
					Call(b, "Start");
				}
			}
			foreach (MonoBehaviour b in Behaviours().ToList())
			{
				if (b != null)
					Call(b, "Update");
			}
			foreach (Coroutine c in coroutines.ToList())
			{
				if (c.owner == null)
					coroutines.Remove(c);
				else if (c.frame < frame && Time.time >= c.resumeAt)
					Step(c);
			}

			foreach (Object o in toDestroy.ToList())
				Remove(o);
			toDestroy.Clear();
			if (loadLevel)
				Reload();
		}

		static IEnumerable<MonoBehaviour> Behaviours()
		{
			return objects.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>());
		}

		static void Reload()
		{
			loadLevel = false;
			foreach (GameObject g in objects.ToList())
				Remove(g);
			coroutines.Clear();
			level0();
		}

		static void Remove(Object o)
		{
			GameObject g = o as GameObject;
			if (o.destroyed)
				return;
			if (g is null)
			{
				Component c = (Component)o;
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				return;
			}
			if (!(g.transform.parent is null))
				g.transform.parent.children.Remove(g.transform);
			foreach (Transform t in g.transform.GetComponentsInChildren<Transform>())
			{
				t.gameObject.destroyed = true;
				objects.Remove(t.gameObject);
				foreach (Component c in t.gameObject.components)
					c.destroyed = true;
			}
		}

		internal static void Call(object target, string name)
		{
			Type type = target.GetType();
			Action<object> method;
			if (!methods.TryGetValue((type, name), out method))
			{
				// Found by name at any access level, the most derived declaration first.
				for (Type t = type; t != null && method == null; t = t.BaseType)
				{
					MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					if (m != null)
						method = o => ((Action)Delegate.CreateDelegate(typeof(Action), o, m))();
				}
				methods[(type, name)] = method;
			}
			if (method != null)
				Guard(() => method(target));
		}

		// As in the engine, a script's exception is logged and the frame goes on.
		static void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				errors.Add(e);
				Log(e.ToString());
			}
		}

		internal static void Step(Coroutine c)
		{
			bool more = false;
			Guard(() => more = c.routine.MoveNext());
			coroutines.Remove(c);
			if (!more)
				return;
			WaitForSeconds wait = c.routine.Current as WaitForSeconds;
			c.resumeAt = Time.time + (wait == null ? 0 : wait.seconds);
			c.frame = frame;
			coroutines.Add(c);
		}

		internal static GameObject Copy(GameObject original, Transform parent, List<Component> copied)
		{
			GameObject g = new GameObject(original.name, false);
			g.tag = original.tag;
			g.transform.localScale = original.transform.localScale;
			g.transform.parent = parent;
			g.transform.local = original.transform.local;
			foreach (Component c in original.components.Where(c => !(c is Transform)))
			{
				// A new component with the original's public field values, not its runtime state.
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
					f.SetValue(copy, f.GetValue(c));
				copy.gameObject = g;
				g.components.Add(copy);
				copied.Add(copy);
			}
			foreach (Transform child in original.transform.children)
				Copy(child.gameObject, g.transform, copied);
			return g;
		}
	}

	public class Object
	{
		public string name;
		internal bool destroyed;

		public static void Destroy(Object obj)
		{
			if (obj != null)
				Engine.toDestroy.Add(obj);
		}

		public static Object Instantiate(Object original)
		{
			List<Component> copied = new List<Component>();
			GameObject copy = Engine.Copy((GameObject)original, null, copied);
			foreach (Transform t in copy.transform.GetComponentsInChildren<Transform>())
			{
				t.gameObject.inScene = true;
				Engine.objects.Add(t.gameObject);
			}
			foreach (Component c in copied)
				Engine.Call(c, "Awake");
			return copy;
		}

		// A destroyed object equals null, as the scripts' null checks expect.
		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return base.Equals(other);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	public class GameObject : Object
	{
		public string tag = "Untagged";
		public readonly Transform transform;
		internal readonly List<Component> components = new List<Component>();
		internal bool inScene;

		public GameObject(string name) : this(name, true)
		{
		}

		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			this.inScene = inScene;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			if (inScene)
				Engine.objects.Add(this);
		}

		public static GameObject Find(string name)
		{
			return Engine.objects.FirstOrDefault(g => g.name == name);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return Engine.objects.Where(g => g.tag == tag).ToArray();
		}

		public T AddComponent<T>() where T : Component
		{
			T c = (T)Activator.CreateInstance(typeof(T), true);
			c.gameObject = this;
			components.Add(c);
			if (inScene)
				Engine.Call(c, "Awake");
			return c;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public string tag
		{
			get { return gameObject.tag; }
			set { gameObject.tag = value; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		/// <summary>This object's components of T, then its descendants'.</summary>
		public T[] GetComponentsInChildren<T>()
		{
			List<T> found = new List<T>(gameObject.components.OfType<T>());
			foreach (Transform child in transform.children)
				found.AddRange(child.GetComponentsInChildren<T>());
			return found.ToArray();
		}
	}

	public class Transform : Component
	{
		internal Vector3 local;
		internal readonly List<Transform> children = new List<Transform>();
		private Transform parentTransform;
		public Vector3 localScale = new Vector3(1, 1, 1);

		/// <summary>World position; a child's follows its parent's.</summary>
		public Vector3 position
		{
			get { return parentTransform is null ? local : parentTransform.position + local; }
			set { local = parentTransform is null ? value : value - parentTransform.position; }
		}

		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 world = position;
				if (!(parentTransform is null))
					parentTransform.children.Remove(this);
				parentTransform = value;
				if (!(value is null))
					value.children.Add(this);
				position = world;
			}
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool started;

		/// <summary>Runs the routine to its first yield now, the rest as its waits pass.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine { owner = this, routine = routine };
			Engine.Step(c);
			return c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			Engine.coroutines.Remove(routine);
		}

		public static void print(object message)
		{
			Engine.Log(message == null ? "Null" : message.ToString());
		}
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal float resumeAt;
		internal int frame;
	}

	public class WaitForSeconds
	{
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public static class Application
	{
		public static bool isPlaying
		{
			get { return Engine.running; }
		}

		/// <summary>Empties the scene at the end of the frame and builds level 0 again.</summary>
		public static void LoadLevel(int index)
		{
			Engine.loadLevel = true;
		}

		public static void Quit()
		{
			Engine.running = false;
		}
	}
}
