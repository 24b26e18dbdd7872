// The host: stands where Unity's player would. Loads a scene, runs frames and passes typed input to the game.
// Commands (one a line): click <object>, key <KeyCode>, tap <object>, set <object> <value>, frames <n>, show <object>, prefs,
// call <object> <Component> <method> [args] (or <field> <value>: an inspector edit), trigger <object> <other>, quit.
// Option --editor: the scene runs as in Unity's editor (Application.isPlaying false); -screen-width <n> -screen-height <n>: the screen size.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Host
{
	/// <summary>
	/// The number of Engine.errors entries already printed, so Report prints only those added by
	/// the last command.
	/// </summary>
	static int seenErrors;

	static void Main(string[] args)
	{
		// The option may stand anywhere in args, and it is set before the scene loads, so
		// components see it from their first call.
		Application.isPlaying = !args.Contains("--editor");
		Engine.CommandLine(args);
		// The first argument is the scene only when it is not an option, so "--editor level" still
		// loads main_menu.
		Engine.LoadScene(args.Length > 0 && !args[0].StartsWith("-") ? args[0] : "main_menu");
		// One frame runs before any command, so errors from the scene's start are reported before
		// the first input.
		Engine.Frames(1);
		Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
		Report();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			// Empty entries are dropped, so runs of spaces count as one separator.
			string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
			// Blank lines and lines starting with # give no output and no report.
			if (w.Length == 0 || w[0].StartsWith("#")) continue;
			if (w[0] == "quit") break;
			// The scene name is kept so a command that loads another scene can be detected after
			// it runs.
			string scene = SceneManager.GetActiveScene().name;
			// A failing command prints its message after "!" and the loop goes on, and the scene
			// check and Report still run.
			try { Console.WriteLine(Run(w)); }
			catch (Exception e) { Console.WriteLine("! " + e.Message); }
			if (SceneManager.GetActiveScene().name != scene)
			{
				Engine.Frames(1); // the new scene's Start runs before the player can give it input, as in Unity
				Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
			}
			Report();
			// This is checked after Report, so errors raised on the way out are printed first.
			if (Application.quitRequested) { Console.WriteLine("quit asked"); break; }
		}
	}

	static void Report()
	{
		foreach (string e in Engine.errors.Skip(seenErrors)) Console.WriteLine("error: " + e);
		seenErrors = Engine.errors.Count;
	}

	static GameObject Obj(string name) => Engine.Find(name) ?? throw new ArgumentException("no object " + name);

	static string Run(string[] w)
	{
		// The words after the second are joined with single spaces, so "set name Ann Lee" gives an
		// input field the text "Ann Lee".
		string rest = string.Join(" ", w.Skip(2));
		switch (w[0])
		{
			case "click":
				GameObject b = Obj(w[1]);
				if (!b.activeInHierarchy) return w[1] + " is not shown";
				// When an object has both a Button and a Toggle, the Button wins, and a click
				// flips a Toggle rather than setting it.
				if (b.GetComponent<Button>() is Button button)
				{
					if (!button.interactable) return w[1] + " is not interactable";
					button.onClick.Invoke();
				}
				else if (b.GetComponent<Toggle>() is Toggle toggle)
				{
					if (!toggle.IsInteractable()) return w[1] + " is not interactable";
					toggle.isOn = !toggle.isOn;
				}
				else return w[1] + " has no button";
				// Each input runs one frame so its effects are in place before the report.
				Engine.Frames(1);
				return "clicked " + w[1];
			case "key":
				// Enum.Parse here is case-sensitive, and an unknown key throws and is printed with
				// "!".
				Engine.Key((KeyCode)Enum.Parse(typeof(KeyCode), w[1]));
				Engine.Frames(1);
				return "key " + w[1];
			case "set":
				GameObject s = Obj(w[1]);
				// A slider value is parsed in the invariant culture, so "0.5" works on any locale.
				if (s.GetComponent<Slider>() is Slider slider) slider.value = float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture);
				else if (s.GetComponent<Toggle>() is Toggle t) t.isOn = bool.Parse(rest);
				else if (s.GetComponent<InputField>() is InputField input) input.text = rest;
				else if (s.GetComponent<Dropdown>() is Dropdown drop) drop.value = int.Parse(rest);
				else return w[1] + " takes no value";
				Engine.Frames(1);
				return Show(s);
			case "frames":
				Engine.Frames(int.Parse(w[1]));
				return "time " + Time.time.ToString("0.00");
			case "show":
				// Unlike the other commands, show takes every word after it, so names with spaces
				// work.
				return Show(Obj(string.Join(" ", w.Skip(1))));
			case "prefs":
				return string.Join("\n", Engine.Prefs.OrderBy(p => p.Key).Select(p => p.Key + " = " + p.Value));
			case "call":
				GameObject o = Obj(w[1]);
				// A component is matched by its type's short name, and the first match wins.
				MonoBehaviour m = o.GetComponents<MonoBehaviour>().FirstOrDefault(c => c.GetType().Name == w[2]) ?? throw new ArgumentException("no " + w[2] + " on " + w[1]);
				// A public field given a value is converted in the invariant culture, then
				// OnValidate runs and the field is read back. A field named without a value falls
				// through to a method call.
				if (m.GetType().GetField(w[3]) is System.Reflection.FieldInfo f && w.Length > 4)
				{ f.SetValue(m, Convert.ChangeType(w[4], f.FieldType, System.Globalization.CultureInfo.InvariantCulture)); Engine.Call(m, "OnValidate"); Engine.Frames(1); return "set " + w[2] + "." + w[3] + " = " + f.GetValue(m); }
				object r = Engine.Call(m, w[3], w.Skip(4).ToArray());
				Engine.Frames(1);
				// The result is printed unless it is null or a Coroutine.
				return "called " + w[2] + "." + w[3] + (r == null || r is Coroutine ? "" : " -> " + r);
			case "tap":
				Engine.Tap(Obj(w[1]));
				Engine.Frames(1);
				return "tapped " + w[1];
			case "trigger":
				GameObject a = Obj(w[1]);
				// Inactive children are searched too, and the first collider found is passed.
				Collider other = Obj(w[2]).GetComponentInChildren<Collider>(true) ?? throw new ArgumentException(w[2] + " has no collider");
				// Only the components on the object itself get the call, not those on its
				// children.
				foreach (MonoBehaviour mb in a.GetComponents<MonoBehaviour>()) Engine.Call(mb, "OnTriggerEnter", other);
				Engine.Frames(1);
				return "trigger " + w[1] + " <- " + w[2];
			default:
				// A known command missing its words throws an index error, which is printed with
				// "!".
				return "commands: click, key, tap, set, frames, show, prefs, call, trigger, quit";
		}
	}

	static string Show(GameObject g)
	{
		var parts = new List<string> { g.name + (g.activeInHierarchy ? " shown" : " hidden") };
		// One part per known component type, in component order, and other components are skipped.
		foreach (Component c in g.GetComponents<Component>())
			switch (c)
			{
				// Colours print as RRGGBBAA hex.
				case Text t: parts.Add("text \"" + t.text + "\" colour " + ColorUtility.ToHtmlStringRGBA(t.color)); break;
				case TMPro.TMP_Text t: parts.Add("text \"" + t.text + "\""); break;
				case Image i: parts.Add("sprite " + (i.sprite ? i.sprite.name : "none") + " colour " + ColorUtility.ToHtmlStringRGBA(i.color) + (i.enabled ? "" : " not drawn")); break;
				case Slider s: parts.Add("value " + s.value + (s.interactable ? "" : " not interactable")); break;
				case Toggle t: parts.Add("on " + t.isOn + (t.interactable ? "" : " not interactable")); break;
				case InputField f: parts.Add("input \"" + f.text + "\""); break;
				case Dropdown d: parts.Add("value " + d.value); break;
				case Button b: parts.Add(b.interactable ? "interactable" : "not interactable"); break;
				case CanvasScaler s: parts.Add("match " + s.matchWidthOrHeight); break;
				case Renderer r when r.sharedMaterial: parts.Add("material " + r.sharedMaterial.name + " opacity " + r.sharedMaterial.GetFloat("_Opacity") + " emission " + ColorUtility.ToHtmlStringRGBA(r.sharedMaterial.GetColor("_Emission"))); break;
			}
		return string.Join(", ", parts);
	}
}
