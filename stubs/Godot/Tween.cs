// Stand-in for the Godot engine: tweens, all run in parallel with linear easing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Godot;

public class Tweener
{
	/// <summary>Called when the tween starts; gives the step that applies progress from 0 to 1.</summary>
	internal Func<Action<double>> Start;
	internal double Duration;
	internal bool Done;
	private Action<double> _step;

	public event Action Finished;

	internal void Advance(double elapsed)
	{
		if (Done) return;
		_step ??= Start?.Invoke();
		var progress = Duration > 0 ? Math.Min(elapsed / Duration, 1) : 1;
		_step?.Invoke(progress);
		if (progress < 1) return;
		Done = true;
		Finished?.Invoke();
	}
}

public class Tween
{
	public enum TransitionType { Linear, Sine, Back, Spring }

	private readonly List<Tweener> _tweeners = new();
	private double _elapsed;

	public event Action Finished;

	/// <summary>
	/// The argument is ignored and tweeners always run in parallel, unlike Godot, where a tween
	/// runs its tweeners in sequence unless SetParallel(true) is set.
	/// </summary>
	public Tween SetParallel(bool parallel = true) => this;

	/// <summary>
	/// The transition type is ignored and easing is always linear in this stub, unlike Godot, which
	/// applies the chosen curve.
	/// </summary>
	public Tween SetTrans(TransitionType trans) => this;

	/// <summary>The snake_case property is the C# property in PascalCase.</summary>
	public Tweener TweenProperty(Node node, string property, object finalValue, double duration)
	{
		var info = node.GetType().GetProperty(string.Concat(property.Split('_').Select(w => char.ToUpper(w[0]) + w[1..])))!;
		return Add(new Tweener
		{
			Duration = duration,
			Start = () =>
			{
				var from = info.GetValue(node);
				return progress => info.SetValue(node, Interpolate(from, finalValue, progress));
			},
		});
	}

	public Tweener TweenInterval(double time) => Add(new Tweener { Duration = time });

	public Tweener TweenMethod(Callable method, object from, object to, double duration) =>
		Add(new Tweener { Duration = duration, Start = () => progress => method.Call(Interpolate(from, to, progress)) });

	private Tweener Add(Tweener tweener)
	{
		_tweeners.Add(tweener);
		return tweener;
	}

	/// <summary>Advances every tweener; true once all are done and Finished has fired.</summary>
	internal bool Advance(double delta)
	{
		_elapsed += delta;
		foreach (var tweener in _tweeners) tweener.Advance(_elapsed);
		if (!_tweeners.All(tweener => tweener.Done)) return false;
		Finished?.Invoke();
		return true;
	}

	private static object Interpolate(object from, object to, double progress)
	{
		if (progress >= 1) return to;
		float Lerp(float a, float b) => a + (b - a) * (float)progress;
		return (from, to) switch
		{
			(Color a, Color b) => new Color(Lerp(a.R, b.R), Lerp(a.G, b.G), Lerp(a.B, b.B), Lerp(a.A, b.A)),
			(Vector2 a, Vector2 b) => new Vector2(Lerp(a.X, b.X), Lerp(a.Y, b.Y)),
			(int a, int b) => (int)(a + (b - a) * progress),
			_ => from,
		};
	}
}
