/*
 * Drives a play session from text lines. The constructor resets the host and every static field,
 * builds the scene and runs its opening frames; Run then passes each input line to Do until the
 * input ends or the session quits. Do parses one action and turns it into input state, pointer
 * events or direct calls on UI controls, then advances frames. Frames records that time passed, so
 * an action that ran none still gets one frame. Find resolves the object names used by actions and
 * by the screen listing, walking every object depth first from the roots, and ShowScreen prints
 * what is visible.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does Unity's part for the scripts: starts a fresh play session with the scene built, then turns
/// each action line into input and frames; "screen" prints what a user would see.
/// </summary>
public class Player
{
	/// <summary>
	/// Path prefix of the overlay canvas. Find accepts names relative to it and ShowScreen strips
	/// it, so "Canvas/UIOverlay/StatusPanel" can be written as "StatusPanel" and is printed that
	/// way.
	/// </summary>
	const string Overlay = "Canvas/UIOverlay/";
	readonly TextWriter output;
	/// <summary>
	/// Set by Frames and cleared at the start of each action, so Do can tell whether the action
	/// advanced time and add one frame if it did not.
	/// </summary>
	bool ranFrames;

	public Player(string dataPath, TextWriter output)
	{
		this.output = output;
		// Console output goes to the same writer, so whatever the scene's scripts write to the
		// console lands in the same stream as the player's replies.
		if (output != Console.Out) Console.SetOut(output);
		Host.Reset();
		// Statics are restored before Scene.Build runs, so the static values the build assigns are
		// kept for the session and not overwritten by the snapshot.
		ResetStatics();
		Application.SetDataPath(dataPath);
		Screen.SetSize(1280, 720);
		// The pointer starts at the centre of the 1280×720 screen.
		Input.SetMousePosition(new Vector3(640, 360, 0));
		Host.BeginLoad();
		Scene.Build();
		Host.EndLoad();
		// The first second of a start: the scene comes up before a user can act.
		Frames(30);
	}

	public bool Quitted => Host.quitRequested;
	public int Exceptions => Host.Exceptions.Count;

	// A new play session starts with every static field at its initial value, as Unity's domain
	// reload gives it: the values are taken once, before the first scene runs, and copied back.
	static Dictionary<FieldInfo, object> initialStatics;

	static void ResetStatics()
	{
		// The snapshot is taken only once, by the first Player. Later Players restore from it, so
		// values changed in one session do not carry into the next.
		if (initialStatics == null)
		{
			initialStatics = new Dictionary<FieldInfo, object>();
			foreach (Type type in typeof(RayCaster).Assembly.GetTypes())
			{
				// Open generic types are skipped because their static fields have no value to read
				// until the type is closed.
				if (type.ContainsGenericParameters) continue;
				// Constants and readonly fields are left out, so only fields a session can
				// reassign are captured and restored.
				foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsLiteral && !f.IsInitOnly) initialStatics[f] = Copy(f.GetValue(null));
			}
		}
		// Copying again on restore keeps the snapshot's arrays and lists apart from the ones the
		// session will change, so every restore starts from the same contents.
		foreach (var pair in initialStatics) pair.Key.SetValue(null, Copy(pair.Value));
	}

	/// <summary>
	/// Arrays are cloned and lists are rebuilt through their collection constructor; both copies
	/// are shallow, so the elements are shared. Every other value, including other reference types,
	/// is kept as it is.
	/// </summary>
	static object Copy(object value) => value switch
	{
		Array a => a.Clone(),
		System.Collections.IList list => Activator.CreateInstance(value.GetType(), list),
		_ => value
	};

	public void Run(TextReader input)
	{
		// Lines are read only while the session has not quit, so any actions after a quit are left
		// unread.
		string line;
		while (!Quitted && (line = input.ReadLine()) != null) Do(line);
		// Closing the window runs OnApplicationQuit, as in Unity.
		if (!Quitted) Host.Quit();
	}

	public void Do(string action)
	{
		string line = action.Trim();
		// Blank lines and lines starting with "#" return before the frame step, so they cost no
		// frame.
		if (line.Length == 0 || line.StartsWith("#")) return;
		ranFrames = false;
		bool known;
		// Argument parse failures count as an unknown action, and other exceptions propagate. For
		// example, "wait x" throws FormatException in Int and prints "? wait x".
		try { known = Act(line); }
		catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException || e is IndexOutOfRangeException) { known = false; }
		if (!known) output.WriteLine("? " + line);
		// An action that ran no frames of its own, such as an unknown line or a press on a missing
		// object, still advances one frame unless the session has quit.
		if (!ranFrames && !Quitted) Host.Frame();
	}

	bool Act(string line)
	{
		// A null separator array splits on any whitespace. rest keeps the original spacing after
		// the verb, which names with spaces need. The trimmed line is not empty here, so a[0]
		// exists.
		string[] a = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		string rest = line.Substring(a[0].Length).Trim();
		int n = a.Length;
		switch (a[0].ToLowerInvariant())
		{
			// "wait 0" still sets ranFrames through Frames, so it runs no frame at all; a negative
			// count behaves the same way.
			case "wait" when n == 2: Frames(Int(a[1])); break;
			case "move" when n == 3: Move(Num(a[1]), Num(a[2])); break;
			// A click moves the pointer (one frame), holds the optional modifier, then presses and
			// releases (one frame each), so three frames in all.
			case "click" when n == 3 || n == 4:
				KeyCode[] mods = n == 4 ? new[] { Modifier(a[3]) } : new KeyCode[0];
				Move(Num(a[1]), Num(a[2]));
				Hold(mods, true);
				Click(0);
				Hold(mods, false);
				break;
			// Two clicks on consecutive frames after the move make five frames in all.
			case "doubleclick" when n == 3:
				Move(Num(a[1]), Num(a[2]));
				Click(0);
				Click(0);
				break;
			case "drag" when n == 6 || n == 7:
				// The button name is compared exactly, so "Left" is not recognised and the action
				// is reported as unknown.
				int button = Array.IndexOf(new[] { "left", "right", "middle" }, a[1]);
				if (button < 0) return false;
				Drag(button, Num(a[2]), Num(a[3]), Num(a[4]), Num(a[5]), n == 7 ? new[] { Modifier(a[6]) } : new KeyCode[0]);
				break;
			// The wheel axis is set for the single frame that follows.
			case "scroll" when n == 2:
				Input.SetAxis("Mouse ScrollWheel", Num(a[1]));
				Frames(1);
				break;
			case "key" when n == 2 || n == 3:
				// For example, "key ctrl+z 3" holds LeftControl and Z for three frames, releases
				// both, and runs one more frame.
				KeyCode[] keys = a[1].Split('+').Select(Key).ToArray();
				int held = n == 3 ? Int(a[2]) : 1;
				Hold(keys, true);
				Frames(held);
				Hold(keys, false);
				Frames(1);
				break;
			case "press" when n > 1:
				// A trailing integer is a frame count only when a name comes before it. "press
				// Save 5" holds Save for five frames, and a name whose last word is a number loses
				// that word to the count.
				bool counted = n > 2 && int.TryParse(a[n - 1], out _);
				Press(counted ? Head(rest) : rest, counted ? Int(a[n - 1]) : 1);
				break;
			// The toggle is pressed only when its state differs from the one asked for, so "toggle
			// X on" on a toggle that is already on changes nothing.
			case "toggle" when n > 2 && (a[n - 1] == "on" || a[n - 1] == "off"):
				Control<Toggle>(Head(rest), t => { if (t.isOn != (a[n - 1] == "on")) t.Press(); });
				break;
			case "choose" when n > 2:
				int index = Int(a[n - 1]);
				Control<Dropdown>(Head(rest), d => d.Choose(index));
				break;
			case "slide" when n > 2:
				float value = Num(a[n - 1]);
				Control<Slider>(Head(rest), s => s.Slide(value));
				break;
			case "type" when n > 1: TypeText(rest); break;
			case "screen" when n == 1: ShowScreen(); break;
			case "quit" when n == 1: Host.Quit(); break;
			default: return false;
		}
		return true;
	}

	static int Int(string s) => int.Parse(s, CultureInfo.InvariantCulture);
	static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
	/// <summary>
	/// Returns the part of rest before its last space; "Load previous 3" gives "Load previous". It
	/// is called only when n &gt; 2, so a space exists.
	/// </summary>
	static string Head(string rest) => rest.Substring(0, rest.LastIndexOf(' ')).Trim();

	static KeyCode Modifier(string s) => s.ToLowerInvariant() switch
	{
		"shift" => KeyCode.LeftShift,
		"ctrl" => KeyCode.LeftControl,
		"cmd" => KeyCode.LeftCommand,
		_ => throw new FormatException(),
	};

	static KeyCode Key(string s)
	{
		// Modifier words map to the left-hand keys. Digits and a leading '-' are refused because
		// Enum.Parse would accept them as numeric values instead of key names.
		if (s.ToLowerInvariant() is "shift" or "ctrl" or "cmd") return Modifier(s);
		if (s.Length == 0 || char.IsDigit(s[0]) || s[0] == '-') throw new FormatException();
		return Enum.Parse<KeyCode>(s, true);
	}

	void Frames(int count)
	{
		for (int i = 0; i < count; i++) Host.Frame();
		ranFrames = true;
	}

	static void Hold(KeyCode[] keys, bool down)
	{
		foreach (KeyCode k in keys) Input.SetKey(k, down);
	}

	// Unity's mouse axes are the pointer's movement this frame times 0.1.
	void Move(float x, float y)
	{
		// For example, moving from (640, 360) to (650, 340) sets Mouse X to 1 and Mouse Y to −2
		// for that frame.
		Vector3 from = Input.mousePosition;
		Input.SetAxis("Mouse X", (x - from.x) * 0.1f);
		Input.SetAxis("Mouse Y", (y - from.y) * 0.1f);
		Input.SetMousePosition(new Vector3(x, y, 0));
		EventSystem es = EventSystem.current;
		// Pointer moves reach the event system only for buttons already held, which is what turns
		// the steps inside Drag into drag events.
		for (int b = 0; b < 3 && es != null; b++)
			if (Input.GetMouseButton(b)) es.PointerMove(new Vector2(x, y), (PointerEventData.InputButton)b);
		Frames(1);
	}

	void Mouse(int button, bool down)
	{
		// The button state is set before the event is sent, so handlers that poll Input already
		// see the new state.
		Input.SetMouseButton(button, down);
		EventSystem es = EventSystem.current;
		var position = (Vector2)Input.mousePosition;
		if (es != null && down) es.PointerDown(position, (PointerEventData.InputButton)button);
		else if (es != null) es.PointerUp(position, (PointerEventData.InputButton)button);
		Frames(1);
	}

	void Click(int button)
	{
		Mouse(button, true);
		Mouse(button, false);
	}

	void Drag(int button, float x1, float y1, float x2, float y2, KeyCode[] mods)
	{
		// The drag takes ten interpolated steps of one frame each; from (100, 100) to (200, 300),
		// step 5 is at (150, 200). The modifiers are held from before the press until after the
		// release.
		Move(x1, y1);
		Hold(mods, true);
		Mouse(button, true);
		for (int i = 1; i <= 10; i++) Move(x1 + (x2 - x1) * i / 10f, y1 + (y2 - y1) * i / 10f);
		Mouse(button, false);
		Hold(mods, false);
	}

	// Exceptions from a control's listeners are logged as Unity's event system logs them.
	static void Guard(Action call)
	{
		try { call(); }
		catch (Exception e) { Host.Report(e); }
	}

	GameObject Named(string name)
	{
		GameObject g = Find(name);
		if (g == null) output.WriteLine("no " + name);
		return g;
	}

	bool Usable(Selectable s, string name)
	{
		// Only the first failing check is reported: an inactive control is never also reported as
		// not interactable.
		if (!s.IsActive()) output.WriteLine(name + " is inactive");
		else if (!s.IsInteractable()) output.WriteLine(name + " is not interactable");
		else return true;
		return false;
	}

	void Control<T>(string name, Action<T> use) where T : Selectable
	{
		GameObject g = Named(name);
		if (g == null) return;
		T control = g.GetComponent<T>();
		if (control == null) output.WriteLine(name + " has no " + typeof(T).Name);
		else if (Usable(control, name)) Guard(() => use(control));
	}

	void Press(string name, int frames)
	{
		GameObject g = Named(name);
		if (g == null) return;
		// Behaviours other than the Selectable that handle pointer down or up get the raw events.
		// Otherwise a Button is pressed, or failing that a Toggle, through Control. The pointer
		// data carries the mouse position, not the object's.
		var handlers = g.GetComponents<MonoBehaviour>().Where(c => !(c is Selectable) && (c is IPointerDownHandler || c is IPointerUpHandler)).ToArray();
		if (handlers.Length == 0)
		{
			if (g.GetComponent<Button>() != null) Control<Button>(name, b => b.Press());
			else if (g.GetComponent<Toggle>() != null) Control<Toggle>(name, t => t.Press());
			else output.WriteLine(name + " has no Button or Toggle");
			return;
		}
		// On this path only activity in the hierarchy is checked; no interactable check applies.
		if (!g.activeInHierarchy)
		{
			output.WriteLine(name + " is inactive");
			return;
		}
		var data = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
		foreach (var h in handlers.OfType<IPointerDownHandler>()) Guard(() => h.OnPointerDown(data));
		// The pointer stays down for the given number of frames, and one more frame follows the
		// release.
		Frames(frames);
		foreach (var h in handlers.OfType<IPointerUpHandler>()) Guard(() => h.OnPointerUp(data));
		Frames(1);
	}

	// TEXT may hold spaces, so NAME is the shortest start of the line that names an object.
	void TypeText(string rest)
	{
		// For example, "FileName my file.txt" tries "FileName" first, finds it and types "my
		// file.txt". When no space is left, the whole line is tried as a name and typed empty.
		for (int i = rest.IndexOf(' '); ; i = rest.IndexOf(' ', i + 1))
		{
			string name = i < 0 ? rest : rest.Substring(0, i);
			if (Find(name) != null)
			{
				string text = i < 0 ? "" : rest.Substring(i + 1);
				Control<InputField>(name, f => f.Type(text));
				return;
			}
			if (i < 0) break;
		}
		// When no prefix names an object, the first word is reported as missing.
		Named(rest.Split(' ')[0]);
	}

	static IEnumerable<GameObject> All()
	{
		// Roots are pushed in reverse and children from the last one, so the pops give a
		// depth-first walk in root order and child order.
		var stack = new Stack<Transform>(Host.RootObjects.Reverse().Select(g => g.transform));
		while (stack.Count > 0)
		{
			Transform t = stack.Pop();
			yield return t.gameObject;
			for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
		}
	}

	static string PathOf(GameObject g)
	{
		string path = g.name;
		for (Transform t = g.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
		return path;
	}

	// NAME, a path (from a root or below Canvas/UIOverlay), NAME#K for the K-th active one, and
	// NAME#K/child/path below it.
	public GameObject Find(string name)
	{
		string original = name;
		// The suffix counts only when '#' is not the first character and the text after it parses
		// as an integer. "Text#2" gives k = 2, while "A#b" stays a plain name.
		int k = 1, hash = name.LastIndexOf('#');
		if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int number))
		{
			k = number;
			name = name.Substring(0, hash);
		}
		List<GameObject> all = All().Where(g => g.name == name || PathOf(g) == name || PathOf(g) == Overlay + name).ToList();
		List<GameObject> active = all.Where(g => g.activeInHierarchy).ToList();
		// Active matches win. Inactive ones count only when none is active, so a hidden panel can
		// still be found by name.
		List<GameObject> list = active.Count > 0 ? active : all;
		if (list.Count == 0 && original.Contains('/'))
		{
			// NAME#K/child/path: a child of the object that NAME#K names.
			int slash = original.IndexOf('/');
			// For example, "SampleElement#3/Toggles/OnOffToggle" finds its head through the
			// recursive call and the rest through Transform.Find below it.
			Transform child = Find(original.Substring(0, slash))?.transform.Find(original.Substring(slash + 1));
			return child != null ? child.gameObject : null;
		}
		// A k below 1 or past the end of the list gives null.
		return k >= 1 && k <= list.Count ? list[k - 1] : null;
	}

	void ShowScreen()
	{
		GameObject list = Find("ListOfSamples");
		foreach (GameObject g in All().ToList())
		{
			// Objects inside the sample list are skipped here and printed below in the list's own
			// format.
			if (!g.activeInHierarchy || (list != null && g.transform.IsChildOf(list.transform))) continue;
			string path = PathOf(g);
			if (path.StartsWith(Overlay)) path = path.Substring(Overlay.Length);
			Text text = g.GetComponent<Text>();
			// Line breaks become " | " so that each text stays on one output line.
			if (text != null && text.enabled && text.text.Length > 0) output.WriteLine(path + ": " + text.text.Replace("\r", "").Replace("\n", " | "));
			Toggle toggle = g.GetComponent<Toggle>();
			if (toggle != null && toggle.IsActive()) output.WriteLine(path + (toggle.isOn ? " [on]" : " [off]") + (toggle.IsInteractable() ? "" : " (locked)"));
		}
		if (list != null && list.activeInHierarchy)
		{
			foreach (Transform child in list.transform)
			{
				if (!child.gameObject.activeInHierarchy) continue;
				SampleHeadingToggleController heading = child.GetComponent<SampleHeadingToggleController>();
				SampleButton sample = child.GetComponent<SampleButton>();
				if (heading != null)
				{
					Toggle t = heading.headingToggle != null ? heading.headingToggle : child.GetComponentInChildren<Toggle>();
					// A heading counts as mixed when its toggle's background's second child is
					// active, which is the mark Scene.ToggleOn builds. Mixed is reported in place
					// of on or off.
					bool mixed = t != null && t.transform.childCount > 0 && t.transform.GetChild(0).childCount > 1 && t.transform.GetChild(0).GetChild(1).gameObject.activeInHierarchy;
					output.WriteLine("# " + child.name + (mixed ? " [mixed]" : t != null && t.isOn ? " [on]" : " [off]"));
				}
				else if (sample != null)
				{
					// Empty texts are dropped, so a sample with only its type and dip set prints
					// as "  - TYPE DIP [on]".
					var parts = new[] { sample.typeText, sample.nameText, sample.dipText, sample.dipDirectionText }.Select(x => x != null ? x.text.Trim() : "").Where(x => x.Length > 0);
					Toggle own = child.GetComponent<Toggle>();
					bool circle = sample.greatCircleToggle != null && sample.greatCircleToggle.isOn && sample.greatCircleToggle.gameObject.activeInHierarchy;
					output.WriteLine("  - " + string.Join(" ", parts) + (sample.onOffToggle != null && sample.onOffToggle.isOn ? " [on]" : " [off]")
						+ (sample.onOffToggle != null && !sample.onOffToggle.interactable ? " (locked)" : "")
						+ (circle ? " (circle)" : "") + (own != null && own.isOn ? " (selected)" : ""));
				}
			}
		}
		GameObject model = Find("ImportedColladaScene");
		Camera cam = Camera.main;
		MeshRenderer[] renderers = model != null ? model.GetComponentsInChildren<MeshRenderer>() : new MeshRenderer[0];
		if (cam == null || renderers.Length == 0) return;
		// Starting from the first renderer's bounds keeps the origin out of the union.
		Bounds b = renderers[0].bounds;
		foreach (MeshRenderer r in renderers) b.Encapsulate(r.bounds);
		var screen = new List<Vector3>();
		// Bits 0, 1 and 2 of i pick the min or max of x, y and z, so the loop projects all eight
		// corners. The printed ranges are the minimum and maximum of those projections.
		for (int i = 0; i < 8; i++)
			screen.Add(cam.WorldToScreenPoint(new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z)));
		output.WriteLine(string.Format(CultureInfo.InvariantCulture, "model on screen: x {0:F0}..{1:F0} y {2:F0}..{3:F0}",
			screen.Min(p => p.x), screen.Max(p => p.x), screen.Min(p => p.y), screen.Max(p => p.y)));
	}
}
