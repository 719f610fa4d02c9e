// Stand-in for the Godot engine: the scene tree, its main loop, the scene built from [Export]
// fields, and a text print of the canvas in place of the renderer.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Godot;

public class SceneTreeTimer
{
	public event Action Timeout;

	internal void Fire() => Timeout?.Invoke();
}

public class SceneTree
{
	private readonly int _mainThread = Environment.CurrentManagedThreadId;
	private static readonly ConcurrentQueue<Action> _calls = new();
	private readonly List<Tween> _tweens = new();
	private volatile bool _quit;
	private string _lastCanvas;

	public SceneTree() => Root.EnterTree(this);

	public Node Root { get; } = new() { Name = "root" };

	internal bool IsMainThread => Environment.CurrentManagedThreadId == _mainThread;

	/// <summary>One queue for the process, as Godot's message queue, run by the main loop.</summary>
	internal static void Queue(Action call) => _calls.Enqueue(call);

	public Tween CreateTween() => Add(new Tween());

	public SceneTreeTimer CreateTimer(double timeSec)
	{
		var timer = new SceneTreeTimer();
		// Filled before it is added, so the main loop never steps it empty and ends it at once.
		var tween = new Tween();
		tween.TweenInterval(timeSec).Finished += timer.Fire;
		Add(tween);
		return timer;
	}

	private Tween Add(Tween tween)
	{
		lock (_tweens) _tweens.Add(tween);
		return tween;
	}

	/// <summary>Ends the main loop: the root leaves the tree at the end of the next frame.</summary>
	public void Quit() => _quit = true;

	/// <summary>
	/// One frame: runs the queued calls, then advances every tween and timer by delta, firing
	/// their events. True once the tree has ended.
	/// </summary>
	public bool Process(double delta)
	{
		while (_calls.TryDequeue(out var call)) call();
		Tween[] tweens;
		lock (_tweens) tweens = _tweens.ToArray();
		foreach (var tween in tweens)
			if (tween.Advance(delta))
				lock (_tweens) _tweens.Remove(tween);
		if (_quit) Root.ExitTree();
		return _quit;
	}

	/// <summary>The main loop, about 60 frames a second, until Ctrl+C.</summary>
	public void Run()
	{
		Console.CancelKeyPress += (_, e) =>
		{
			e.Cancel = true;
			Quit();
		};
		var clock = Stopwatch.StartNew();
		while (true)
		{
			var delta = clock.Elapsed.TotalSeconds;
			clock.Restart();
			if (Process(delta)) return;
			Draw();
			Thread.Sleep(16);
		}
	}

	/// <summary>Prints the whole canvas once no tween or timer runs, if it changed.</summary>
	private void Draw()
	{
		lock (_tweens)
			if (_tweens.Count > 0) return;
		var canvas = new StringBuilder("== canvas\n");
		foreach (var node in Root.GetChildren()) Describe(node, 0, canvas);
		var text = canvas.ToString();
		if (text == _lastCanvas) return;
		Console.Write(_lastCanvas = text);
	}

	private static void Describe(Node node, int depth, StringBuilder canvas)
	{
		canvas.Append(' ', depth * 2).Append(node.Name);
		if (node is CanvasItem item)
			canvas.Append($" position={item.Position} modulate={item.Modulate} self_modulate={item.SelfModulate}");
		if (node is Label label) canvas.Append($" text=\"{label.Text}\" font={label.LabelSettings.FontColor}");
		if (node is ColorRect rect) canvas.Append($" color={rect.Color}");
		canvas.AppendLine();
		foreach (var child in node.GetChildren()) Describe(child, depth + 1, canvas);
	}

	/// <summary>
	/// Builds a scene as Godot would from its scene file: creates the node, then for each of its
	/// [Export] fields of a node type a node named after the field, set there and added as a child.
	/// </summary>
	public static T Instantiate<T>() where T : Node => (T)Instantiate(typeof(T));

	private static Node Instantiate(Type type)
	{
		var node = (Node)Activator.CreateInstance(type)!;
		foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			if (!field.IsDefined(typeof(ExportAttribute)) || !field.FieldType.IsAssignableTo(typeof(Node))) continue;
			var child = Instantiate(field.FieldType);
			child.Name = field.Name;
			field.SetValue(node, child);
			node.AddChild(child);
		}
		return node;
	}
}
