// Part of a plain stand-in for the Unity engine, written for this project: keyboard and mouse input as
// the host sets it each frame, the IMGUI key event, frame time and the screen size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// Unity's names and numeric values (the scripts keep KeyCodes in PlayerPrefs as ints).
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
		LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
		Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
		KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
		Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
		RightAlt = 307, LeftAlt = 308, RightCommand = 309, LeftCommand = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
		Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> heldBefore = new HashSet<KeyCode>();
		static readonly List<KeyCode> pressedOrder = new List<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Vector3 mouse;

		public static Vector3 mousePosition => mouse;

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldBefore.Contains(key);
		public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && heldBefore.Contains(key);
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

		// "Mouse X", "Mouse Y" and "Mouse ScrollWheel" are set by the host; "Horizontal" and "Vertical"
		// come from the held keys (A/D/Left/Right, W/S/Up/Down) unless the host set them this frame.
		public static float GetAxis(string axisName) => GetAxisRaw(axisName);
		public static float GetAxisRaw(string axisName)
		{
			if (axes.TryGetValue(axisName, out float v)) return v;
			switch (axisName)
			{
				case "Horizontal": return KeyAxis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
				case "Vertical": return KeyAxis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
				case "Mouse X": case "Mouse Y": case "Mouse ScrollWheel": return 0f;
				default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
			}
		}

		static float KeyAxis(KeyCode pos, KeyCode altPos, KeyCode neg, KeyCode altNeg) =>
			(GetKey(pos) || GetKey(altPos) ? 1f : 0f) - (GetKey(neg) || GetKey(altNeg) ? 1f : 0f);

		// Keys that went down this frame, in the order the host pressed them.
		internal static List<KeyCode> KeysDownThisFrame() => pressedOrder.FindAll(k => GetKeyDown(k) && k < KeyCode.Mouse0);

		// host: mouse position in screen pixels, (0,0) bottom left.
		public static void SetMousePosition(Vector3 position) => mouse = new Vector3(position.x, position.y, 0f);
		// host: holds or releases a key.
		public static void SetKey(KeyCode key, bool down)
		{
			if (down && held.Add(key)) pressedOrder.Add(key);
			else if (!down) held.Remove(key);
		}
		// host: holds or releases mouse button 0, 1 or 2.
		public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
		// host: sets an axis for this frame (reset to 0 by EndFrame).
		public static void SetAxis(string axisName, float value) => axes[axisName] = value;
		// host: called by Host.Frame after the frame; what is held now is "before" for the next frame.
		public static void EndFrame()
		{
			heldBefore.Clear();
			heldBefore.UnionWith(held);
			pressedOrder.Clear();
			axes.Clear();
		}
		// host: releases everything.
		public static void Reset()
		{
			held.Clear();
			heldBefore.Clear();
			pressedOrder.Clear();
			axes.Clear();
			mouse = Vector3.zero;
		}
	}

	public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }

	public class Event
	{
		public EventType type = EventType.Layout;
		public KeyCode keyCode;
		public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;

		// The first key pressed this frame as a KeyDown event, else a Layout event.
		public static Event current
		{
			get
			{
				List<KeyCode> down = Input.KeysDownThisFrame();
				if (down.Count == 0) return new Event();
				KeyCode k = down[0];
				return new Event { type = EventType.KeyDown, keyCode = k };
			}
		}
	}

	public static class Time
	{
		public static float deltaTime => 1f / 30f;
		public static float time { get; private set; }

		// host: called by Host.Frame at the start of each frame.
		public static void BeginFrame()
		{
			time += deltaTime;
		}
		// host: back to the start.
		public static void Reset()
		{
			time = 0f;
		}
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;

		// host: the window size in pixels.
		public static void SetSize(int w, int h)
		{
			width = w;
			height = h;
		}
	}
}
