// Stand-in for the Godot engine's start: makes the scene tree, builds the main scene from
// RootManager, adds it to the root and runs the main loop until Ctrl+C.
using Godot;
using RenderBoxDisplay.scripts;

var tree = new SceneTree();
tree.Root.AddChild(SceneTree.Instantiate<RootManager>());
tree.Run();
