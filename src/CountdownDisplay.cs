/*
 * Drives a three-step countdown overlay by tweening the self_modulate color of three labels, their
 * gradient sprites and a logo with parallel sine tweens. ShowDisplay fades the logo in and dims
 * the labels, TimerUpdate then highlights the label and gradient matching the remaining count, and
 * HideDisplay fades every node out. A shared _shown flag gates all three, and TimerUpdate is
 * ignored until a show has started. The Safe wrappers queue the same calls through CallThreadSafe
 * so callers on other threads can use them.
 */
using Godot;

namespace RenderBoxDisplay.scripts;

[GlobalClass]
public partial class CountdownDisplay : Node2D, IDisplay
{
    [Export] private Label? _1;
    [Export] private Sprite2D? _1Gradient;
    [Export] private Label? _2;
    [Export] private Sprite2D? _2Gradient;
    [Export] private Label? _3;
    [Export] private Sprite2D? _3Gradient;
    [Export] private Sprite2D? _cdLogo;
    
    /// <summary>
    /// Set as soon as a show starts but cleared only after the hide fade completes, so a
    /// ShowDisplay during that fade returns early.
    /// </summary>
    private bool _shown;
    
    /// <summary>
    /// All three colors keep white RGB and differ only in alpha, so tweening between them fades
    /// without tinting, and a fade back in from Transparent never passes through black.
    /// </summary>
    private static readonly Color SemiTransparentWhite = new(1, 1, 1, 0.16666667f);
    private static readonly Color White = new(1, 1, 1, 1);
    private static readonly Color Transparent = new(1, 1, 1, 0);
    
    
    /// <summary>
    /// CallThreadSafe defers the call to the main thread instead of running it on the caller's
    /// thread.
    /// </summary>
    public void ShowDisplaySafe() { CallThreadSafe(MethodName.ShowDisplay); }
    public void HideDisplaySafe() { CallThreadSafe(MethodName.HideDisplay); }
    
    
    
    public void ShowDisplay()
    {
        if (_shown) return;
        _shown = true;
        
        // SetParallel makes every following TweenProperty start at once, so all the fades run
        // together over the same duration instead of one after another.
        var tween = GetTree().CreateTween().SetParallel().SetTrans(Tween.TransitionType.Sine);

        // The gradient sprites are not tweened here; they keep their current self_modulate until
        // the first TimerUpdate sets them.
        tween.TweenProperty(_1, "self_modulate", SemiTransparentWhite, 0.80901700258255);
        tween.TweenProperty(_2, "self_modulate", SemiTransparentWhite, 0.80901700258255);
        tween.TweenProperty(_3, "self_modulate", SemiTransparentWhite, 0.80901700258255);
        tween.TweenProperty(_cdLogo, "self_modulate", White, 0.80901700258255);
    }

    public void HideDisplay()
    {
        if (!_shown) return;
        
        var tween = GetTree().CreateTween().SetParallel().SetTrans(Tween.TransitionType.Sine);
        tween.TweenProperty(_cdLogo, "self_modulate", Transparent, 0.80901700258255);
        tween.TweenProperty(_1, "self_modulate", Transparent, 0.80901700258255);
        tween.TweenProperty(_2, "self_modulate", Transparent, 0.80901700258255);
        tween.TweenProperty(_3, "self_modulate", Transparent, 0.80901700258255);
        tween.TweenProperty(_1Gradient, "self_modulate", Transparent, 0.80901700258255);
        tween.TweenProperty(_2Gradient, "self_modulate", Transparent, 0.80901700258255);
        tween.TweenProperty(_3Gradient, "self_modulate", Transparent, 0.80901700258255);
        
        // Because the flag clears only on Finished, a second HideDisplay during the fade still
        // passes the guard and starts another fade-out tween.
        tween.Finished += () => _shown = false;
    }

    /// <summary>
    /// Values 3, 2 and 1 light the matching label and gradient at full white and dim the other two;
    /// 0 turns all six lime green; any other value, such as 4 or -1, matches no case and changes
    /// nothing.
    /// </summary>
    public void TimerUpdate(int time)
    {
        if (!_shown) return;
        
        switch (time)
        {
            case 3:
                var cu3 = GetTree().CreateTween().SetParallel().SetTrans(Tween.TransitionType.Sine);
                cu3.TweenProperty(_3, "self_modulate", White, 0.25f);
                cu3.TweenProperty(_2, "self_modulate", SemiTransparentWhite, 0.25f);
                cu3.TweenProperty(_1, "self_modulate", SemiTransparentWhite, 0.25f);
                cu3.TweenProperty(_3Gradient, "self_modulate", White, 0.25f);
                cu3.TweenProperty(_2Gradient, "self_modulate", SemiTransparentWhite, 0.25f);
                cu3.TweenProperty(_1Gradient, "self_modulate", SemiTransparentWhite, 0.25f);
                break;
            case 2:
                var cu2 = GetTree().CreateTween().SetParallel().SetTrans(Tween.TransitionType.Sine);
                cu2.TweenProperty(_3, "self_modulate", SemiTransparentWhite, 0.25f);
                cu2.TweenProperty(_2, "self_modulate", White, 0.25f);
                cu2.TweenProperty(_1, "self_modulate", SemiTransparentWhite, 0.25f);
                cu2.TweenProperty(_3Gradient, "self_modulate", SemiTransparentWhite, 0.25f);
                cu2.TweenProperty(_2Gradient, "self_modulate", White, 0.25f);
                cu2.TweenProperty(_1Gradient, "self_modulate", SemiTransparentWhite, 0.25f);
                break;
            case 1:
                var cu1 = GetTree().CreateTween().SetParallel().SetTrans(Tween.TransitionType.Sine);
                cu1.TweenProperty(_3, "self_modulate", SemiTransparentWhite, 0.25f);
                cu1.TweenProperty(_2, "self_modulate", SemiTransparentWhite, 0.25f);
                cu1.TweenProperty(_1, "self_modulate", White, 0.25f);
                cu1.TweenProperty(_3Gradient, "self_modulate", SemiTransparentWhite, 0.25f);
                cu1.TweenProperty(_2Gradient, "self_modulate", SemiTransparentWhite, 0.25f);
                cu1.TweenProperty(_1Gradient, "self_modulate", White, 0.25f);
                break;
            case 0:
                // The logo is not part of this tween, so it stays at whatever color ShowDisplay
                // left it.
                var cu0 = GetTree().CreateTween().SetParallel().SetTrans(Tween.TransitionType.Sine);
                cu0.TweenProperty(_3, "self_modulate", Colors.LimeGreen, 0.25f);
                cu0.TweenProperty(_2, "self_modulate", Colors.LimeGreen, 0.25f);
                cu0.TweenProperty(_1, "self_modulate", Colors.LimeGreen, 0.25f);
                cu0.TweenProperty(_3Gradient, "self_modulate", Colors.LimeGreen, 0.25f);
                cu0.TweenProperty(_2Gradient, "self_modulate", Colors.LimeGreen, 0.25f);
                cu0.TweenProperty(_1Gradient, "self_modulate", Colors.LimeGreen, 0.25f);
                break;
        }
    }
    
    /// <summary>
    /// Unlike the other wrappers this one forwards an argument, passing remaining to TimerUpdate as
    /// time.
    /// </summary>
    public void TimerUpdateSafe(int remaining) { CallThreadSafe(MethodName.TimerUpdate, remaining); }
}
