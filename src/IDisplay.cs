namespace RenderBoxDisplay.scripts;

/// <summary>
/// The display's show and hide, safe to call from any thread.
/// </summary>
public interface IDisplay
{
    void ShowDisplaySafe();
    void HideDisplaySafe();
}
