using System;
using Godot;
using RenderboxCommons;
using RenderboxCommons.proto_packets;

namespace RenderBoxDisplay.scripts;

public partial class NetworkManager : Node
{
	private RootManager l;
	private readonly Communicator _comm;

	public NetworkManager(RootManager root)
	{
		l = root;
		_comm = new Communicator();
	}

	public override void _EnterTree()
	{
		// Handlers are attached here and receiving starts in _Ready, which runs after _EnterTree,
		// so no packet arrives before they exist.
		_comm.OnTimer += (_, e) =>
		{
			Console.WriteLine($"TimerPacket => {e.Packet.Remaining}, {e.Packet.Mode}");
			l.Timer.SetTimeSafe(e.Packet.Remaining);
			// Every timer packet updates both timers before the mode decides which display is
			// visible.
			l.Countdown.TimerUpdateSafe(e.Packet.Remaining);

			switch (e.Packet.Mode)
			{
				case Mode.MatchEnded:
				case Mode.Waiting:
					l.Timer.HideDisplaySafe();
					l.Countdown.HideDisplaySafe();
					l.Result.HideDisplaySafe();
					// Idle appears one second later, matching the length of the InGameDisplay hide
					// tween. The timer is made on the main thread, as this handler runs on the
					// receiving thread.
					Callable.From(() => GetTree().CreateTimer(1).Timeout += () => { l.Idle.ShowDisplaySafe(); }).CallDeferred();
					break;
				case Mode.PreMatch:
					l.Idle.HideDisplaySafe();
					l.Countdown.ShowDisplaySafe();
					l.Result.HideDisplaySafe();
					l.Timer.HideDisplaySafe();
					break;
				case Mode.Shown:
					l.Idle.HideDisplaySafe();
					l.Countdown.HideDisplaySafe();
					l.Result.ShowDisplaySafe();
					l.Timer.HideDisplaySafe();
					break;
				case Mode.Main:
					l.Idle.HideDisplaySafe();
					l.Countdown.HideDisplaySafe();
					l.Result.HideDisplaySafe();
					l.Timer.ShowDisplaySafe();
					break;
				default:
					// Any mode not listed throws inside the handler.
					throw new ArgumentOutOfRangeException();
			}
		};

		_comm.OnTeamsUpdate += (_, e) =>
		{
			Console.WriteLine("TeamUpdate => (" + e.packet.Meta?.name + ")");
			// Channel bytes scale to 0–1: 255 gives 1.0, 128 about 0.502. A missing glowColor
			// passes null, which InGameDisplay turns into white.
			l.Timer.SetTeamsSafe(e.packet.Meta?.name,
				e.packet.Meta?.pallet?.glowColor is not null
					? new Color(
						e.packet.Meta.pallet.glowColor.r / 255f,
						e.packet.Meta.pallet.glowColor.g / 255f,
						e.packet.Meta.pallet.glowColor.b / 255f,
						e.packet.Meta.pallet.glowColor.a / 255f
					)
					: null
			);

			// Result gets the same glow colour plus the card colours, each null when absent.
			l.Result.SetTeamsSafe(e.packet.Meta?.name,
				e.packet.Meta?.pallet?.glowColor is not null
					? new Color(
						e.packet.Meta.pallet.glowColor.r / 255f,
						e.packet.Meta.pallet.glowColor.g / 255f,
						e.packet.Meta.pallet.glowColor.b / 255f,
						e.packet.Meta.pallet.glowColor.a / 255f
					)
					: null,
				e.packet.Meta?.pallet?.cardColor is not null
					? new Color(
						e.packet.Meta.pallet.cardColor.r / 255f,
						e.packet.Meta.pallet.cardColor.g / 255f,
						e.packet.Meta.pallet.cardColor.b / 255f,
						e.packet.Meta.pallet.cardColor.a / 255f
					)
					: null,
				e.packet.Meta?.pallet?.cardContentColor is not null
					? new Color(
						e.packet.Meta.pallet.cardContentColor.r / 255f,
						e.packet.Meta.pallet.cardContentColor.g / 255f,
						e.packet.Meta.pallet.cardContentColor.b / 255f,
						e.packet.Meta.pallet.cardContentColor.a / 255f
					)
					: null
			);
		};
		_comm.OnScoreUpdate += (_, e) =>
		{
			Console.WriteLine($"ScoreUpdate => {e.packet.PointsTotal}");
			l.Timer.SetScoreSafe(e.packet.PointsTotal);
			l.Result.CallThreadSafe(ResultDisplay.MethodName.SetScore,
				e.packet.PointsA, e.packet.PointsB, e.packet.PointsC, e.packet.PointsD,
				e.packet.PointsTotal);
		};
	}

	public override void _Ready()
	{
		_comm.StartReceivingThread();
	}

	public override void _ExitTree()
	{
		_comm.Close();
	}
}
