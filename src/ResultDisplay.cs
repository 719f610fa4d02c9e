/*
 * Animates a Godot 2D results screen. Showing slides the title, total score, logo and four
 * category labels into place, fades in a gradient, then counts each category and the total up from
 * zero. ShowDisplay builds one parallel tween whose intervals act as timers, and each interval's
 * Finished handler starts its own tween. SetScore only stores the numbers, which the count-up
 * handlers read when they fire. The _shown flag turns a repeated show or hide into a no-op, and
 * the public Safe methods route calls through CallThreadSafe.
 */
using Godot;

namespace RenderBoxDisplay.scripts;

[GlobalClass]
public partial class ResultDisplay : Node2D, IDisplay
{
    #region Labels' templates
    /// <summary>
    /// {0} receives the current count, for example "16x Category A".
    /// </summary>
    const string ATemplate = "{0}x Category A";
    const string BTemplate = "{0}x Category B";
    const string CTemplate = "{0}x Category C";
    const string DTemplate = "{0}x Category D";
    #endregion
    
    #region Nodes
    [Export] private Label _categoryA;
    [Export] private Label _categoryB;
    [Export] private Label _categoryC;
    [Export] private Label _categoryD;
    [Export] private Sprite2D _cdLogo;
    [Export] private Sprite2D _gradient;
    [Export] private ColorRect _headerBox;
    [Export] private Label _teamName;
    [Export] private Node2D _title;
    [Export] private Label _totalScore;
    #endregion
    #region Data
    /// <summary>
    /// Tracks whether the screen is shown, so ShowDisplay and HideDisplay do nothing when it is
    /// already in the requested state.
    /// </summary>
    private bool _shown;
    /// <summary>
    /// Used as the counts if SetScore is never called.
    /// </summary>
    private int _a = 16;
    private int _b = 2;
    private int _c = 3;
    private int _d = 5;
    private int _total = 99;
    #endregion
    
    #region Thread safe wrappers
    /// <summary>
    /// CallThreadSafe defers the call to the main thread, so other threads can trigger the
    /// animations.
    /// </summary>
    public void ShowDisplaySafe() => CallThreadSafe(MethodName.ShowDisplay);

    public void HideDisplaySafe() => CallThreadSafe(MethodName.HideDisplay);
    #endregion
    
    #region Display functions
    private void ShowDisplay()
    {
        if (_shown) return;
        _shown = true;
        
        
        // SetParallel starts every tweener at once, so each TweenInterval below measures its delay
        // from this moment rather than from the previous interval's end.
        var tween = GetTree().CreateTween().SetParallel().SetTrans(Tween.TransitionType.Back); 
        tween.TweenProperty(_title, "position", new Vector2(0f, 0f), 1);
        tween.TweenProperty(_totalScore, "position", new Vector2(1370f, 430f), 1);
        tween.TweenProperty(_cdLogo, "position", new Vector2(1630, 980), 1);
        tween.TweenInterval(0.809016994374947).Finished += () =>
        {
            var gradientTween = GetTree().CreateTween().SetParallel().SetTrans(Tween.TransitionType.Back);
            var fadeInColor = new Color(1, 1, 1, 1);
            gradientTween.TweenProperty(_gradient, "modulate", fadeInColor, 1);
        };
        double delay = 0.809016994374947;
        int i = 0;
        foreach (var label in new[]{_categoryA, _categoryB, _categoryC, _categoryD})
        {
            // i is declared outside the loop and all closures share it, so each closure would see
            // 4 by the time it runs; order keeps this iteration's value.
            var order = i;
            // Staggered by 1/3 s. A starts at about 0.809 s and moves to y 256, B at about 1.142 s
            // to y 400, C at about 1.476 s to y 544, and D at about 1.809 s to y 688.
            tween.TweenInterval(delay + i / 3d).Finished += () =>
            {
                var categoryTween = GetTree().CreateTween().SetParallel().SetTrans(Tween.TransitionType.Back);
                categoryTween.TweenProperty(label, "position", new Vector2(70f, 256+144 * order), 1);
            };
            i++;
        }

        // Resets the texts to zero before the count-ups start, so a repeated show counts up from
        // zero again.
        _categoryA.SetText(string.Format(ATemplate, 0));
        _categoryB.SetText(string.Format(BTemplate, 0));
        _categoryC.SetText(string.Format(CTemplate, 0));
        _categoryD.SetText(string.Format(DTemplate, 0));
        _totalScore.SetText("00");
        
        // The categories start counting at 3, 3.5, 4 and 4.5 s. TweenMethod passes interpolated
        // ints from 0 to the field's value at the time the timer fires.
        tween.TweenInterval(3).Finished += () =>
        {
            var scoreTween = GetTree().CreateTween().SetParallel().SetTrans(Tween.TransitionType.Linear);
            scoreTween.TweenMethod(Callable.From<int>((x) =>
            {
                _categoryA.SetText(string.Format(ATemplate, x));
            }), 0, _a, CalculateDuration(_a));
        };
        tween.TweenInterval(3.5).Finished += () =>
        {
            var scoreTween = GetTree().CreateTween().SetParallel().SetTrans(Tween.TransitionType.Linear);
            scoreTween.TweenMethod(Callable.From<int>((x) =>
            {
                _categoryB.SetText(string.Format(BTemplate, x));
            }), 0, _b, CalculateDuration(_b));
        };
        tween.TweenInterval(4).Finished += () =>
        {
            var scoreTween = GetTree().CreateTween().SetParallel().SetTrans(Tween.TransitionType.Linear);
            scoreTween.TweenMethod(Callable.From<int>((x) =>
            {
                _categoryC.SetText(string.Format(CTemplate, x));
            }), 0, _c, CalculateDuration(_c));
        };
        tween.TweenInterval(4.5).Finished += () =>
        {
            var scoreTween = GetTree().CreateTween().SetParallel().SetTrans(Tween.TransitionType.Linear);
            scoreTween.TweenMethod(Callable.From<int>((x) =>
            {
                _categoryD.SetText(string.Format(DTemplate, x));
            }), 0, _d, CalculateDuration(_d));
        };
        
        tween.TweenInterval(6).Finished += () =>
        {
            var scoreTween = GetTree().CreateTween().SetParallel().SetTrans(Tween.TransitionType.Linear);
            scoreTween.TweenMethod(Callable.From<int>((x) =>
            {
                // D2 pads to two digits, so 7 shows as "07", matching the "00" placeholder.
                _totalScore.SetText($"{x:D2}");
            }), 0, _total, CalculateDuration(_total));
        };
        
    }

    /// <summary>
    /// Returns 1 for any value, so every count-up lasts one second.
    /// </summary>
    double CalculateDuration(int value)
    {
        return 1;
    }

    /// <summary>
    /// Labels leave in reverse order, D first, each 1/3 s apart and sliding to y 70.
    /// </summary>
    private void HideDisplay()
    {
        if (!_shown) return;
        _shown = false;
        
        var tween = GetTree().CreateTween().SetParallel().SetTrans(Tween.TransitionType.Back);
        var i = 0;
        foreach (var label in new[]{_categoryD, _categoryC, _categoryB, _categoryA})
        {
            tween.TweenInterval(i / 3d).Finished += () =>
            {
                var hideTween = GetTree().CreateTween().SetParallel().SetTrans(Tween.TransitionType.Back);
                hideTween.TweenProperty(label, "position", new Vector2(70f, 70f), 1);
            };

            i++;
        }
        // The last label starts at 1 s. At 4/3 s the title, score and logo slide off-screen and
        // the gradient fades to transparent.
        tween.TweenInterval(4f/3).Finished += () =>
        {
            var subHideTween = GetTree().CreateTween().SetParallel().SetTrans(Tween.TransitionType.Back);
            var fadeOutColor = new Color(1, 1, 1, 0);
            subHideTween.TweenProperty(_title, "position", new Vector2(-1920, 0), 1);
            subHideTween.TweenProperty(_totalScore, "position", new Vector2(2000, 430), 1);
            subHideTween.TweenProperty(_cdLogo, "position", new Vector2(2222, 980), 1);
            subHideTween.TweenProperty(_gradient, "modulate", fadeOutColor, 1);
        };
    }
    #endregion
    
    #region Setters
    /// <summary>
    /// Does not touch any label. The values are displayed only when the next ShowDisplay reaches
    /// its count-up timers.
    /// </summary>
    public void SetScore(int a, int b, int c, int d, int total)
    {
        _a = a;
        _b = b;
        _c = c;
        _d = d;
        _total = total;
    }
    #endregion
    
    #region Thread safe setters
    /// <summary>
    /// Any colour left null becomes opaque white.
    /// </summary>
    public void SetTeamsSafe(string teamName, Color? gradientColor=null, Color? plateColor=null, Color? plateContentColor=null) =>
        CallThreadSafe(MethodName.SetTeams, teamName, gradientColor ?? new Color(1, 1, 1, 1), plateColor ?? new Color(1, 1, 1, 1), plateContentColor ?? new Color(1, 1, 1, 1));
    #endregion
    #region Unsafe setters
    private void SetTeams(string teamName, Color gradientColor, Color plateColor, Color plateContentColor)
    {
        _teamName.SetText(teamName);
        _teamName.LabelSettings.FontColor = plateContentColor;
        // This tints SelfModulate, while show and hide animate modulate. The team colour and the
        // fade therefore do not overwrite each other.
        _gradient.SelfModulate = gradientColor;
        _headerBox.SetColor(plateColor);
    }
    #endregion
    }
