// The start: a player's taps and swipes, and the screen as text. Delivering touches and drawing the screen
// are Unity's part; this reads one command a line (tap, swipe, type, submit, wait, screen, pause, resume) and does it through the stand-ins.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public static class PlayerCommands
{
	// Runs each line of input until its end.
	public static void Run(TextReader input, TextWriter output)
	{
		string line;
		while ((line = input.ReadLine()) != null)
		{
			output.WriteLine("> " + line);
			output.WriteLine(Execute(line));
		}
	}

	public static string Execute(string line)
	{
		string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return "";
		string rest = line.Trim().Substring(words[0].Length).Trim();
		float[] numbers = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : float.NaN).ToArray();
		switch (words[0])
		{
			case "tap":
				return Tap(rest) ? "tapped " + rest : "not on screen: " + rest;
			case "swipe":
				if (numbers.Length < 4 || numbers.Skip(numbers.Length - 4).Any(float.IsNaN))
					return "swipe takes [<object>] <x0> <y0> <x1> <y1>";
				numbers = numbers.Skip(numbers.Length - 4).ToArray();
				string over = string.Join(" ", words.Skip(1).Take(words.Length - 5));
				GameObject widget = over.Length > 0 ? FindOnScreen(over) : null;
				if (over.Length > 0 && (widget == null || !IsButton(widget)))
					return "not on screen: " + over;
				Swipe(new Vector2(numbers[0], numbers[1]), new Vector2(numbers[2], numbers[3]), widget);
				return "swiped";
			case "type":
				if (words.Length < 3)
					return "type takes <input object> <text>";
				return Type(words[1], rest.Substring(words[1].Length).Trim()) ? "typed into " + words[1] : "no input field on screen: " + words[1];
			case "submit":
				return Submit(rest) ? "submitted " + rest : "no input field on screen: " + rest;
			case "player":
				if (rest.Length == 0)
					return "player takes <data folder>";
				GameHost.StartOtherPlayer(rest);
				return GameHost.RunUntilState("MainMenu", 3000) ? "player " + rest + " on the main menu" : "player " + rest + " did not reach the main menu";
			case "wait":
				if (numbers.Length != 1 || float.IsNaN(numbers[0]))
					return "wait takes <seconds>";
				Wait(numbers[0]);
				return "waited " + rest + " s";
			case "screen":
				return Screen();
			case "pause":
				EngineLoop.Pause();
				return "paused; scheduled notifications:" + Scheduled();
			case "resume":
				if (numbers.Length > 1 || numbers.Any(float.IsNaN))
					return "resume takes [seconds away]";
				EngineLoop.Resume(numbers.Length == 1 ? numbers[0] : 0);
				EngineLoop.Step();
				return "resumed; scheduled notifications:" + Scheduled();
		}
		return "unknown command: " + words[0];
	}

	// A tap as a finger gives it, on the active object of that name or path, then a frame. A widget takes it
	// through NGUI; an object in a camera's world view (a map tile) gets the finger down and up on its spot.
	public static bool Tap(string nameOrPath)
	{
		GameObject target = FindOnScreen(nameOrPath);
		if (target == null)
			return false;
		target = HighlightOver(target) ?? target;
		if (target.GetComponentInParent<UIPanel>() == null)
		{
			Camera camera = ViewOf(target);
			if (camera == null)
				return false;
			Vector2 spot = camera.WorldToScreenPoint(target.GetComponent<Collider>().bounds.center);
			foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
			{
				Input.SimulatedTouches.Clear();
				Input.SimulatedTouches.Add(new Touch { fingerId = 0, position = spot, rawPosition = spot, deltaTime = Time.deltaTime, tapCount = 1, phase = phase });
				EngineLoop.Step();
			}
			Input.SimulatedTouches.Clear();
			EngineLoop.Step();
			return true;
		}
		if (!UICamera.Click(target))
			return false;
		EngineLoop.Step();
		return true;
	}

	// A tutorial highlighting a target lays the tutorial panel's arrow collider over it (on its spot, at its size,
	// in front): a finger on the target or on anything drawn on it lands there, and the tutorial's finish does
	// what the target's own tap would.
	static GameObject HighlightOver(GameObject go)
	{
		if (!Singleton<TutorialManager>.HasInstance() || !Singleton<GuiManager>.HasInstance())
			return null;
		Tutorial tutorial = Singleton<TutorialManager>.Instance.GetTutorial(Singleton<TutorialManager>.Instance.GetActiveTutorialName());
		TutorialPanel panel = Singleton<GuiManager>.Instance.tutorialPanel;
		if (tutorial == null || tutorial.target == null || panel == null || panel._ArrowColliderObject == null)
			return null;
		GameObject arrow = panel._ArrowColliderObject.gameObject;
		for (Transform t = go.transform; t != null; t = t.parent)
			if (t == tutorial.target.transform)
				return UICamera.CanTouch(arrow) ? arrow : null;
		return null;
	}

	// A finger drag in screen pixels: down, moved over a few frames, up. NGUI gives its press, drags and release
	// to the widget the finger starts on (named, as the stand-in lays out no widgets), or with none to the
	// fall-through object.
	public static void Swipe(Vector2 from, Vector2 to, GameObject widget = null)
	{
		const int steps = 6;
		Vector2 last = from;
		for (int i = 0; i <= steps + 1; i++)
		{
			Vector2 position = from + (to - from) * (Mathf.Min(i, steps) / (float)steps);
			TouchPhase phase = i == 0 ? TouchPhase.Began : i > steps ? TouchPhase.Ended : TouchPhase.Moved;
			Input.SimulatedTouches.Clear();
			Input.SimulatedTouches.Add(new Touch { fingerId = 0, position = position, rawPosition = from, deltaPosition = position - last, deltaTime = Time.deltaTime, tapCount = 1, phase = phase });
			UICamera.Touch(widget, phase, position);
			last = position;
			EngineLoop.Step();
		}
		Input.SimulatedTouches.Clear();
		EngineLoop.Step();
	}

	// The keyboard's Done key on the active input field of that name or path: its text submitted, then a frame.
	public static bool Submit(string nameOrPath)
	{
		GameObject target = FindOnScreen(nameOrPath);
		UIInput input = target != null && target.activeInHierarchy ? target.GetComponent<UIInput>() : null;
		if (input == null)
			return false;
		try
		{
			input.Submit();
		}
		catch (System.Reflection.TargetInvocationException e)
		{
			// The key comes in a frame: the engine logs a script's exception and goes on, as it does in Update.
			Debug.LogException(e.InnerException ?? e);
		}
		EngineLoop.Step();
		return true;
	}

	// The device's pending local notifications, soonest first: id, time from now, title and text.
	static string Scheduled()
	{
		var text = new StringBuilder();
		foreach (LocalNotificationPlugin.ScheduledNotification n in LocalNotificationPlugin.GetInstance().pScheduled.OrderBy(n => n.FireTimeUtc))
			text.Append("\n  " + n.ID + " in " + (n.FireTimeUtc - DateTime.UtcNow).ToString(@"d\.hh\:mm\:ss") + ": " + n.Title + " - " + n.Message);
		return text.Length > 0 ? text.ToString() : " none";
	}

	// Runs the player loop for that much time on the player's clock, which runs on while the game is paused.
	public static void Wait(float seconds)
	{
		float end = Time.realtimeSinceStartup + seconds;
		EngineLoop.RunUntil(() => Time.realtimeSinceStartup >= end, int.MaxValue);
	}

	// The keyboard's text (the rest of the line) in the active input field of that name or path, then a frame.
	// The keyboard is up for a selected field: the field takes the selection as the finger on it gives it.
	public static bool Type(string nameOrPath, string text)
	{
		GameObject target = FindOnScreen(nameOrPath);
		UIInput input = target != null && target.activeInHierarchy ? target.GetComponent<UIInput>() : null;
		if (input == null)
			return false;
		UICamera.selectedObject = input.gameObject;
		input.value = text;
		EngineLoop.Step();
		return true;
	}

	// The state, then each active panel with its visible labels' text and the buttons that can be tapped.
	public static string Screen()
	{
		var text = new StringBuilder("state: " + (GameHost.pCurrentState ?? "-"));
		foreach (UIPanel panel in UnityEngine.Object.FindObjectsOfType<UIPanel>())
		{
			if (panel.alpha <= 0f)
				continue;
			var labels = new List<string>();
			var buttons = new List<string>();
			foreach (Transform part in OwnParts(panel.transform))
			{
				UILabel label = part.GetComponent<UILabel>();
				if (label != null && label.enabled && label.alpha > 0f && !string.IsNullOrEmpty(label.text))
					labels.Add(label.text.Replace("\n", " "));
				if (IsButton(part.gameObject))
					buttons.Add(part.name);
			}
			if (labels.Count == 0 && buttons.Count == 0)
				continue;
			text.Append("\npanel " + panel.name);
			if (labels.Count > 0)
				text.Append("\n  text: " + string.Join(" | ", labels));
			if (buttons.Count > 0)
				text.Append("\n  buttons: " + string.Join(", ", buttons));
		}
		foreach (Camera camera in WorldCameras())
		{
			// What a world camera shows: each tappable object in view, left to right, with its texts and its
			// visible parts (the active renderers under it).
			var shown = UnityEngine.Object.FindObjectsOfType<Collider>().Select(c => c.gameObject).Distinct()
				.Where(go => IsWorldButton(go) && ViewOf(go) == camera)
				.OrderBy(go => camera.WorldToScreenPoint(go.GetComponent<Collider>().bounds.center).x).ToList();
			if (shown.Count == 0)
				continue;
			text.Append("\nview " + camera.name);
			foreach (GameObject go in shown)
			{
				var texts = new List<string>();
				var parts = new List<string>();
				foreach (Transform part in WorldParts(go.transform))
				{
					TextMesh mesh = part.GetComponent<TextMesh>();
					if (mesh != null && !string.IsNullOrEmpty(mesh.text))
						texts.Add(mesh.text);
					Renderer renderer = part.GetComponent<Renderer>();
					if (renderer != null && renderer.enabled)
						parts.Add(part.name);
				}
				text.Append("\n  " + go.name + (texts.Count > 0 ? " \"" + string.Join(" ", texts) + "\"" : "") + (parts.Count > 0 ? ": " + string.Join(", ", parts) : ""));
			}
		}
		return text.ToString() + Match();
	}

	// During a match, where the match camera shows the ball, the goal's mouth, the keeper, the defenders and the collectibles,
	// in screen pixels as a swipe takes them (x from the left, y from the bottom): a kick goes the way the
	// finger goes from the ball.
	static string Match()
	{
		ScenarioLogic scenario = UnityEngine.Object.FindObjectOfType<ScenarioLogic>();
		Camera camera = Camera.main;
		if (scenario == null || scenario.ball == null || scenario.goal == null || camera == null || !camera.isActiveAndEnabled)
			return "";
		var text = new StringBuilder("\nmatch view " + camera.name + (scenario.AcceptingSwipes ? ", ready to kick" : ""));
		text.Append("\n  ball " + Pixel(camera, scenario.ball.position));
		Bounds? mouth = Around(scenario.goal._GoalTriggerParent.GetComponentsInChildren<Collider>(true));
		if (mouth.HasValue)
		{
			Bounds m = mouth.Value;
			text.Append("\n  goal: posts " + Pixel(camera, new Vector3(m.min.x, m.min.y, m.min.z)) + " and " + Pixel(camera, new Vector3(m.max.x, m.min.y, m.min.z)) + ", bar " + Pixel(camera, new Vector3(m.min.x, m.max.y, m.min.z)) + " to " + Pixel(camera, new Vector3(m.max.x, m.max.y, m.min.z)));
		}
		GoalieController keeper = scenario.goalieController;
		Bounds? body = keeper != null && keeper.gameObject.activeInHierarchy && keeper.goalieBody != null ? Around(keeper.goalieBody.GetComponentsInChildren<Collider>()) : null;
		if (body.HasValue)
			text.Append("\n  keeper " + Pixel(camera, body.Value.min) + " to " + Pixel(camera, body.Value.max));
		foreach (MonoBehaviour blocker in UnityEngine.Object.FindObjectsOfType<Defender>().Concat<MonoBehaviour>(UnityEngine.Object.FindObjectsOfType<ScenarioObstacles>()))
		{
			Bounds? box = Around(blocker.GetComponentsInChildren<Collider>());
			if (box.HasValue)
				text.Append("\n  defender " + Pixel(camera, box.Value.min) + " to " + Pixel(camera, box.Value.max));
		}
		foreach (Collectibles item in UnityEngine.Object.FindObjectsOfType<Collectibles>())
			text.Append("\n  collectible " + item.name + " " + Pixel(camera, item.transform.position));
		return text.ToString();
	}

	static Bounds? Around(IEnumerable<Collider> colliders)
	{
		Bounds? all = null;
		foreach (Collider collider in colliders)
		{
			Bounds b = collider.bounds;
			if (all.HasValue)
			{
				b.Encapsulate(all.Value.min);
				b.Encapsulate(all.Value.max);
			}
			all = b;
		}
		return all;
	}

	static string Pixel(Camera camera, Vector3 position)
	{
		Vector3 spot = camera.WorldToScreenPoint(position);
		return Mathf.RoundToInt(spot.x) + "," + Mathf.RoundToInt(spot.y);
	}

	// The enabled cameras that draw the world rather than a UI, highest depth first.
	static IEnumerable<Camera> WorldCameras()
	{
		return UnityEngine.Object.FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled && c.targetTexture == null && c.GetComponent<UICamera>() == null).OrderByDescending(c => c.depth);
	}

	// The world camera whose screen shows the object's collider, if any.
	static Camera ViewOf(GameObject go)
	{
		Collider collider = go.GetComponent<Collider>();
		if (collider == null)
			return null;
		foreach (Camera camera in WorldCameras())
		{
			Vector3 spot = camera.WorldToScreenPoint(collider.bounds.center);
			if (spot.z > 0f && camera.pixelRect.Contains(spot))
				return camera;
		}
		return null;
	}

	// An object of the world a finger can tap: outside the UI, with a collider and a script taking mouse messages.
	static bool IsWorldButton(GameObject go)
	{
		if (!go.activeInHierarchy || go.GetComponentInParent<UIPanel>() != null || go.GetComponent<Collider>() == null || !go.GetComponent<Collider>().enabled)
			return false;
		return go.GetComponents<MonoBehaviour>().Any(b => new[] { "OnMouseDown", "OnMouseUp", "OnMouseUpAsButton" }.Any(m => b.GetType().GetMethod(m, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null));
	}

	// The object and its active parts, not those of another tappable object under it.
	static IEnumerable<Transform> WorldParts(Transform root)
	{
		yield return root;
		foreach (Transform child in root)
		{
			if (!child.gameObject.activeInHierarchy || IsWorldButton(child.gameObject))
				continue;
			foreach (Transform part in WorldParts(child))
				yield return part;
		}
	}

	// The active objects under a panel, not under a nested panel.
	static IEnumerable<Transform> OwnParts(Transform root)
	{
		foreach (Transform child in root)
		{
			if (!child.gameObject.activeInHierarchy || child.GetComponent<UIPanel>() != null)
				continue;
			yield return child;
			foreach (Transform part in OwnParts(child))
				yield return part;
		}
	}

	// An object a finger can tap: touchable, with something that takes its click.
	static bool IsButton(GameObject go)
	{
		if (!UICamera.CanTouch(go) || go.GetComponent<Collider>() == null)
			return false;
		UIButton button = go.GetComponent<UIButton>();
		return button != null ? button.isEnabled : go.GetComponent<UIEventListener>() != null || go.GetComponents<MonoBehaviour>().Any(b => b.GetType().GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null);
	}

	// The active object of that name, or whose path ends with it; a button, or a world object in view, before
	// another object.
	static GameObject FindOnScreen(string nameOrPath)
	{
		if (string.IsNullOrEmpty(nameOrPath))
			return null;
		GameObject best = null;
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform>())
		{
			if (t.name != nameOrPath && !Path(t).EndsWith("/" + nameOrPath))
				continue;
			if (IsButton(t.gameObject) || (IsWorldButton(t.gameObject) && ViewOf(t.gameObject) != null))
				return t.gameObject;
			if (best == null)
				best = t.gameObject;
		}
		return best ?? FindByText(nameOrPath);
	}

	// The button that shows that text (an item in a list whose entries share one name), as a finger taps what it reads.
	static GameObject FindByText(string text)
	{
		foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
		{
			if (label.text != text || !label.enabled)
				continue;
			for (Transform t = label.transform; t != null; t = t.parent)
				if (IsButton(t.gameObject))
					return t.gameObject;
		}
		return null;
	}

	static string Path(Transform t)
	{
		return t.parent == null ? "/" + t.name : Path(t.parent) + "/" + t.name;
	}
}
