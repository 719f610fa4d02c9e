// Stand-in for the Godot engine: the node, its place in the scene tree and its calls by name.
using System.Collections.Generic;
using System.Reflection;

namespace Godot;

public class Node
{
	/// <summary>
	/// Godot's source generator declares these in every script; here they are plain strings.
	/// </summary>
	public class MethodName
	{
		public const string ShowDisplay = "ShowDisplay";
		public const string HideDisplay = "HideDisplay";
		public const string TimerUpdate = "TimerUpdate";
		public const string SetTime = "SetTime";
		public const string SetTeams = "SetTeams";
		public const string SetScore = "SetScore";
		public const string SetText = "SetText";
		public const string SetModulate = "SetModulate";
	}

	private readonly List<Node> _children = new();
	private SceneTree _tree;

	public Node() => Name = GetType().Name;

	public string Name { get; set; }

	public SceneTree GetTree() => _tree;

	public IReadOnlyList<Node> GetChildren() => _children;

	public virtual void _EnterTree() { }

	public virtual void _Ready() { }

	public virtual void _ExitTree() { }

	/// <summary>
	/// A node added to a node in the tree enters it: _EnterTree parents first, then _Ready
	/// children first.
	/// </summary>
	public void AddChild(Node node)
	{
		_children.Add(node);
		if (_tree == null) return;
		node.EnterTree(_tree);
		node.Ready();
	}

	/// <summary>Runs the method at once on the main thread, else queues it for the main loop.</summary>
	public void CallThreadSafe(string method, params object[] args)
	{
		if (_tree.IsMainThread) Call(method, args);
		else CallDeferred(method, args);
	}

	/// <summary>Queues the method for the end of the frame.</summary>
	public void CallDeferred(string method, params object[] args) => SceneTree.Queue(() => Call(method, args));

	private void Call(string method, object[] args) =>
		GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!
			.Invoke(this, args);

	internal void EnterTree(SceneTree tree)
	{
		_tree = tree;
		_EnterTree();
		foreach (var child in _children.ToArray()) child.EnterTree(tree);
	}

	internal void Ready()
	{
		foreach (var child in _children.ToArray()) child.Ready();
		_Ready();
	}

	internal void ExitTree()
	{
		for (var i = _children.Count - 1; i >= 0; i--) _children[i].ExitTree();
		_ExitTree();
		_tree = null;
	}
}
