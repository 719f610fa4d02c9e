/*
 * Forwards packets received by a Communicator to the displays held by RootManager. Handlers are
 * attached in _EnterTree, the receiving thread starts in _Ready, and the connection closes in
 * _ExitTree. Timer packets update both countdowns and choose which display is visible. Team
 * packets turn byte color channels into Godot colors. Score packets refresh the in-game and result
 * scores.
 */
using System;
using Godot;
using RenderboxCommons;
using RenderboxCommons.proto_packets;

namespace RenderBoxDisplay.scripts;

public partial class NetworkManager : Node
{
	private RootManager _root;
	private readonly Communicator _comm;

	public NetworkManager(RootManager root)
	{
		_root = root;
		_comm = new Communicator();
	}

	public override void _EnterTree()
	{
		_comm.OnTimer += (_, e) =>
		{
			Console.WriteLine($"TimerPacket => {e.Packet.Remaining}, {e.Packet.Mode}");
			_root.Timer.SetTimeSafe(e.Packet.Remaining);
			_root.Countdown.TimerUpdateSafe(e.Packet.Remaining);

			// PreMatch, Shown and Main each show exactly one of Countdown, Result and Timer and
			// hide the other three displays.
			switch (e.Packet.Mode)
			{
				case Mode.MatchEnded:
				case Mode.Waiting:
					_root.Timer.HideDisplaySafe();
					_root.Countdown.HideDisplaySafe();
					_root.Result.HideDisplaySafe();
					// Idle appears one second later, matching the length of the InGameDisplay hide
					// tween. The timer is made on the main thread, as this handler runs on the
					// receiving thread.
					Callable.From(() => GetTree().CreateTimer(1).Timeout += () => { _root.Idle.ShowDisplaySafe(); }).CallDeferred();
					break;
				case Mode.PreMatch:
					_root.Idle.HideDisplaySafe();
					_root.Countdown.ShowDisplaySafe();
					_root.Result.HideDisplaySafe();
					_root.Timer.HideDisplaySafe();
					break;
				case Mode.Shown:
					_root.Idle.HideDisplaySafe();
					_root.Countdown.HideDisplaySafe();
					_root.Result.ShowDisplaySafe();
					_root.Timer.HideDisplaySafe();
					break;
				case Mode.Main:
					_root.Idle.HideDisplaySafe();
					_root.Countdown.HideDisplaySafe();
					_root.Result.HideDisplaySafe();
					_root.Timer.ShowDisplaySafe();
					break;
				default:
					// An unrecognised mode throws inside the event handler.
					throw new ArgumentOutOfRangeException();
			}
		};

		_comm.OnTeamsUpdate += (_, e) =>
		{
			Console.WriteLine("TeamUpdate => (" + e.packet.Meta?.name + ")");
			// A missing Meta yields a null name and a null color. Otherwise each channel is
			// divided by 255f, so 255 becomes 1.0 and 128 about 0.502.
			_root.Timer.SetTeamsSafe(e.packet.Meta?.name,
				e.packet.Meta?.pallet?.glowColor is not null
					? new Color(
						e.packet.Meta.pallet.glowColor.r / 255f,
						e.packet.Meta.pallet.glowColor.g / 255f,
						e.packet.Meta.pallet.glowColor.b / 255f,
						e.packet.Meta.pallet.glowColor.a / 255f
					)
					: null
			);

			// Result receives the glow, card and card content colors, each converted the same way
			// and null when absent.
			_root.Result.SetTeamsSafe(e.packet.Meta?.name,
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
			_root.Timer.SetScoreSafe(e.packet.PointsTotal);
			// Result is called through CallThreadSafe directly rather than a wrapper, with the
			// four component scores and the total.
			_root.Result.CallThreadSafe(ResultDisplay.MethodName.SetScore,
				e.packet.PointsA, e.packet.PointsB, e.packet.PointsC, e.packet.PointsD,
				e.packet.PointsTotal);
		};
	}

	public override void _Ready()
	{
		// Reception starts only once the node is ready, so the handlers are attached and GetTree
		// is available when the first packet arrives.
		_comm.StartReceivingThread();
	}

	public override void _ExitTree()
	{
		_comm.Close();
	}
}
