// Part of the plain stand-in for the Unity engine: the value types, time, input and the other
// small classes that the game's scripts use.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static implicit operator Vector3(Vector2 v)
		{
			return new Vector3(v.x, v.y, 0);
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static implicit operator Vector2(Vector3 v)
		{
			return new Vector2(v.x, v.y);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public enum KeyCode
	{
		/// <summary>
		/// Only these seven keys exist here, unlike Unity's KeyCode, which lists every key with
		/// other numeric values.
		/// </summary>
		Return, Escape, Space, UpArrow, DownArrow, RightArrow, LeftArrow
	}

	public static class Input
	{
		internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> down = new HashSet<KeyCode>();

		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(key);
		}
	}

	public static class Mathf
	{
		public static float Floor(float f)
		{
			return (float)Math.Floor(f);
		}
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();

		/// <summary>An int from min up to, not including, max.</summary>
		public static int Range(int min, int max)
		{
			return random.Next(min, max);
		}
	}

	public class GUIText : Component
	{
		public string text = "";
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute
	{
	}
}
