// Stand-in for UnityEngine immediate-mode GUI (engine API): GUI, GUILayout, GUISkin, GUITexture; nothing is drawn and no control is ever clicked.
using System;

namespace UnityEngine
{
	public class GUISkin : ScriptableObject
	{
	}

	public sealed class GUILayoutOption
	{
	}

	public class GUIElement : Behaviour
	{
	}

	public class GUITexture : GUIElement
	{
		public Texture texture;
	}

	public static class GUI
	{
		public static Color color = Color.white;
		public static GUISkin skin;
		public static Matrix4x4 matrix = Matrix4x4.identity;

		public static void Label(Rect position, string text)
		{
		}

		public static bool Toggle(Rect position, bool value, string text)
		{
			return value;
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
		{
		}
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption();
		}

		public static void Label(string text, params GUILayoutOption[] options)
		{
		}

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return false;
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			return value;
		}

		public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			return value;
		}

		public static void Space(float pixels)
		{
		}

		public static void FlexibleSpace()
		{
		}

		public static void BeginArea(Rect screenRect)
		{
		}

		public static void EndArea()
		{
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			return scrollPosition;
		}

		public static void EndScrollView()
		{
		}

		public static void BeginHorizontal(params GUILayoutOption[] options)
		{
		}

		public static void EndHorizontal()
		{
		}

		public static void BeginVertical(params GUILayoutOption[] options)
		{
		}

		public static void EndVertical()
		{
		}
	}
}
