// Stand-in for the Godot engine: the drawn nodes, holding what the renderer would draw.
namespace Godot;

/// <summary>
/// Starts with settings here, unlike Godot, where a Label's LabelSettings is null until set.
/// </summary>
public class CanvasItem : Node
{
	public Color Modulate { get; set; } = new(1, 1, 1);
	public Color SelfModulate { get; set; } = new(1, 1, 1);
	public Vector2 Position { get; set; }

	public void SetModulate(Color modulate) => Modulate = modulate;
}

public class Node2D : CanvasItem;

public class Sprite2D : Node2D;

public class Control : CanvasItem;

public class LabelSettings
{
	public Color FontColor { get; set; } = new(1, 1, 1);
}

public class Label : Control
{
	public string Text { get; set; } = "";
	public LabelSettings LabelSettings { get; set; } = new();

	public void SetText(string text) => Text = text;
}

public class ColorRect : Control
{
	public Color Color { get; set; } = new(1, 1, 1);

	public void SetColor(Color color) => Color = color;
}
