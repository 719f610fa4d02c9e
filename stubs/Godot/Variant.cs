// Stand-in for the Godot engine: the attributes and value types that the scripts use.
using System;
using static System.FormattableString;

namespace Godot;

/// <summary>Registers a script class with the editor; nothing to do here.</summary>
[AttributeUsage(AttributeTargets.Class)]
public class GlobalClassAttribute : Attribute;

/// <summary>A field that the scene sets; the stand-in's scene builder fills it with a new node.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ExportAttribute : Attribute;

public record struct Color(float R, float G, float B, float A = 1)
{
	public override string ToString() => Invariant($"({R}, {G}, {B}, {A})");
}

public static class Colors
{
	public static Color LimeGreen => new(50 / 255f, 205 / 255f, 50 / 255f);
}

public record struct Vector2(float X, float Y)
{
	public override string ToString() => Invariant($"({X}, {Y})");
}

public readonly struct Callable
{
	internal readonly Action<object> Call;

	private Callable(Action<object> call) => Call = call;

	public static Callable From(Action action) => new(_ => action());

	public static Callable From<T>(Action<T> action) => new(value => action((T)value));

	/// <summary>Queues the call for the main loop; safe from any thread.</summary>
	public void CallDeferred()
	{
		var call = Call;
		SceneTree.Queue(() => call(null));
	}
}
