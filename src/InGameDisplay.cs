/*
 * Drives the in-match overlay: each public Safe method queues its private counterpart through
 * CallThreadSafe, which runs it on the main thread. Showing slides the score, team and timer
 * labels into view and then fades in the gradient and logo. Hiding fades and slides everything out
 * in one tween, and _shown stops a repeated call from restarting an animation.
 */
using System;
using Godot;

namespace RenderBoxDisplay.scripts;

[GlobalClass]
public partial class InGameDisplay : Node2D, IDisplay
{
	[Export] private Sprite2D _cdLogo;

	[Export] private Sprite2D _gradient;

	/// <summary>
	/// Set at the start of a show but cleared only when the hide tween finishes, so a show
	/// requested during that second is ignored.
	/// </summary>
	private bool _shown;

	[Export] private Label _teamName;

	[Export] private Label _timer;

	[Export] private Label _totalPoints;

	public void ShowDisplaySafe()
	{
		CallThreadSafe(MethodName.ShowDisplay);
	}

	public void HideDisplaySafe()
	{
		CallThreadSafe(MethodName.HideDisplay);
	}

	private void ShowDisplay()
	{
		if (_shown)
			return;

		_shown = true;

		var tween = GetTree().CreateTween().SetParallel()
			.SetTrans(Tween.TransitionType.Spring);
		tween.TweenProperty(_totalPoints, "position", new Vector2(60, 550), 1);
		tween.TweenProperty(_teamName, "position", new Vector2(70, 860), 1);
		tween.TweenProperty(_timer, "position", new Vector2(800, 0), 1);

		// The interval runs alongside the 1-second moves, so the fade starts before the labels
		// finish arriving.
		tween.TweenInterval(0.809016994374947).Finished += () =>
		{
			var tween2 = GetTree().CreateTween().SetParallel()
				.SetTrans(Tween.TransitionType.Spring);
			var white = new Color(1, 1, 1, 1);
			tween2.TweenProperty(_gradient, "self_modulate", white, 1);
			tween2.TweenProperty(_cdLogo, "self_modulate", white, 1);
		};
	}

	private void HideDisplay()
	{
		if (!_shown)
			return;

		var tween = GetTree().CreateTween().SetParallel()
			.SetTrans(Tween.TransitionType.Spring);
		var transparentColor = new Color(1, 1, 1, 0);
		tween.TweenProperty(_gradient, "self_modulate", transparentColor, 1);
		tween.TweenProperty(_cdLogo, "self_modulate", transparentColor, 1);
		tween.TweenProperty(_totalPoints, "position", new Vector2(-450, 550), 1);
		tween.TweenProperty(_teamName, "position", new Vector2(-930, 860), 1);
		tween.TweenProperty(_timer, "position", new Vector2(2000, 0), 1);

		tween.Finished += () => { _shown = false; };
	}

	private void SetTeams(string teamName, Color gradientColor)
	{
		_teamName.CallDeferred(Label.MethodName.SetText, teamName);
		// Tints through modulate, which multiplies with the self_modulate fade instead of being
		// overwritten by it.
		_gradient.CallDeferred(CanvasItem.MethodName.SetModulate, gradientColor);
	}

	private void SetTime(int timeRemainingSeconds)
	{
		// Minutes drops whole hours: 125 seconds gives 02:05, but 3700 seconds gives 01:40.
		var timeSpan = TimeSpan.FromSeconds(timeRemainingSeconds);
		_timer.SetText($"{timeSpan.Minutes:00}:{timeSpan.Seconds:00}");
	}

	private void SetScore(int score)
	{
		// D2 pads to at least two digits, so 7 shows as 07 and 123 stays 123.
		_totalPoints.Text = $"{score:D2}";
	}

	public void SetTimeSafe(int remaining)
	{
		CallThreadSafe(MethodName.SetTime, remaining);
	}

	public void SetTeamsSafe(string teamName, Color? gradientColor)
	{
		// A missing color becomes opaque white, which leaves the gradient untinted.
		CallThreadSafe(MethodName.SetTeams, teamName, gradientColor ?? new Color(1, 1, 1, 1));
	}

	public void SetScoreSafe(int score)
	{
		CallThreadSafe(MethodName.SetScore, score);
	}
}
