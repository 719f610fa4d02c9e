using Godot;

namespace RenderBoxDisplay.scripts;

/// <summary>
/// Root of the main scene. The scene sets the four displays; NetworkManager drives them.
/// </summary>
[GlobalClass]
public partial class RootManager : Node
{
	[Export] public IdleDisplay Idle;
	[Export] public CountdownDisplay Countdown;
	[Export] public InGameDisplay Timer;
	[Export] public ResultDisplay Result;

	public override void _Ready()
	{
		// Added here, so NetworkManager's _EnterTree attaches the handlers and its _Ready starts
		// receiving.
		AddChild(new NetworkManager(this));
	}
}
