// Stand-in for RenderboxCommons: the show server's packets, decoded from JSON whose first member
// "$type" names the packet.
using System.Text.Json.Serialization;

namespace RenderboxCommons.proto_packets;

[JsonConverter(typeof(JsonStringEnumConverter<Mode>))]
public enum Mode { Waiting, PreMatch, Main, Shown, MatchEnded }

[JsonDerivedType(typeof(TimerPacket), "timer")]
[JsonDerivedType(typeof(TeamsPacket), "teams")]
[JsonDerivedType(typeof(ScorePacket), "score")]
public abstract class Packet;

public class TimerPacket : Packet
{
	public int Remaining { get; set; }
	public Mode Mode { get; set; }
}

public class TeamsPacket : Packet
{
	public TeamMeta Meta { get; set; }
}

public class TeamMeta
{
	public string name { get; set; }
	public TeamPallet pallet { get; set; }
}

public class TeamPallet
{
	public PalletColor glowColor { get; set; }
	public PalletColor cardColor { get; set; }
	public PalletColor cardContentColor { get; set; }
}

public class PalletColor
{
	public byte r { get; set; }
	public byte g { get; set; }
	public byte b { get; set; }
	public byte a { get; set; }
}

public class ScorePacket : Packet
{
	public int PointsA { get; set; }
	public int PointsB { get; set; }
	public int PointsC { get; set; }
	public int PointsD { get; set; }
	public int PointsTotal { get; set; }
}
