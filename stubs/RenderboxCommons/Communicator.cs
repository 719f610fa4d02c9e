// Stand-in for RenderboxCommons: receives the show server's packets as UDP datagrams on port 4747
// and raises an event for each on the receiving thread.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using RenderboxCommons.proto_packets;

namespace RenderboxCommons;

public record TimerEventArgs(TimerPacket Packet);

public record PacketEventArgs<T>(T packet);

public class Communicator
{
	public const int Port = 4747;

	private UdpClient _udp;

	public event EventHandler<TimerEventArgs> OnTimer;
	public event EventHandler<PacketEventArgs<TeamsPacket>> OnTeamsUpdate;
	public event EventHandler<PacketEventArgs<ScorePacket>> OnScoreUpdate;

	public void StartReceivingThread()
	{
		_udp = new UdpClient(new IPEndPoint(IPAddress.Any, Port));
		new Thread(Receive) { IsBackground = true, Name = nameof(Communicator) }.Start();
	}

	/// <summary>Closes the socket, which ends the receiving thread.</summary>
	public void Close() => _udp?.Close();

	private void Receive()
	{
		var sender = new IPEndPoint(IPAddress.Any, 0);
		while (true)
		{
			byte[] datagram;
			try
			{
				datagram = _udp.Receive(ref sender);
			}
			catch (Exception e) when (e is SocketException or ObjectDisposedException)
			{
				return;
			}

			try
			{
				Raise(JsonSerializer.Deserialize<Packet>(datagram));
			}
			catch (Exception e)
			{
				Console.WriteLine($"Packet from {sender} dropped: {e.Message}");
			}
		}
	}

	private void Raise(Packet packet)
	{
		switch (packet)
		{
			case TimerPacket timer:
				OnTimer?.Invoke(this, new TimerEventArgs(timer));
				break;
			case TeamsPacket teams:
				OnTeamsUpdate?.Invoke(this, new PacketEventArgs<TeamsPacket>(teams));
				break;
			case ScorePacket score:
				OnScoreUpdate?.Invoke(this, new PacketEventArgs<ScorePacket>(score));
				break;
			default:
				throw new JsonException("not a packet");
		}
	}
}
