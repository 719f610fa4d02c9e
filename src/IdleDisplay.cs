/*
 * Fades a single logo sprite in over one second and out over half a second, with a _shown flag so
 * repeated show or hide calls are ignored; the Safe wrappers route both through CallThreadSafe.
 */
using Godot;

namespace RenderBoxDisplay.scripts;

[GlobalClass]
public partial class IdleDisplay : Node2D, IDisplay
{
    [Export] private Sprite2D? _logo;

    private bool _shown;

    public void ShowDisplaySafe() { CallThreadSafe(MethodName.ShowDisplay); }
    public void HideDisplaySafe() { CallThreadSafe(MethodName.HideDisplay); }
    
    public void ShowDisplay()
    {
        if (_shown) return;
        _shown = true;
        GetTree().CreateTween()
            .SetParallel()
            .SetTrans(Tween.TransitionType.Sine)
            .TweenProperty(_logo, "self_modulate", new Color(1, 1, 1, 1), 1);
    }

    public void HideDisplay()
    {
        // The flag stays true until the fade-out finishes, so a ShowDisplay during that half
        // second returns early and the logo still ends hidden.
        if (!_shown) return;

        var tween = GetTree().CreateTween()
            .SetParallel()
            .SetTrans(Tween.TransitionType.Sine);
        
        // =========== LOGO CLOSE ANIMATION ===========
        tween.TweenProperty(_logo, "self_modulate",
            new Color(1, 1, 1, 0), 0.5f);
        // ============================================
        
        tween.Finished += () => _shown = false;
    }
}
