/*
 * Drives the whole program through Stage. Each test builds the scene and sends JSON packets over
 * UDP to the Communicator's port. It waits until a handler has seen each packet, then steps the
 * tree in 1/60 s frames and reads the displays' private fields by reflection. Timer packets pick
 * the shown display by Mode, while teams and score packets set texts and colours. The positions,
 * tints and texts asserted are where the displays' tweens have come to rest.
 */
using System.Linq;
using System.Net.Sockets;
using Godot;
using RenderboxCommons;
using RenderboxCommons.proto_packets;
using RenderBoxDisplay.scripts;
using Xunit;
using static RenderBoxDisplay.Tests.Stage;

namespace RenderBoxDisplay.Tests;

public class DisplayTests
{
	private static readonly Color White = new(1, 1, 1);
	private static readonly Color Transparent = new(1, 1, 1, 0);
	/// <summary>
	/// The tint of an unlit countdown digit and its gradient, white at one-sixth alpha, as the
	/// countdown test asserts.
	/// </summary>
	private static readonly Color Dim = new(1, 1, 1, 0.16666667f);

	/// <summary>
	/// Glow red, card (0, 0, 128), content yellow: the test expects glow on both gradients, content
	/// on the result's name font and card on the header box, whose blue 128/255 = 0.50196 rounds to
	/// 0.502.
	/// </summary>
	private const string Red = """{"$type":"teams","Meta":{"name":"Red","pallet":{"glowColor":{"r":255,"g":0,"b":0,"a":255},"cardColor":{"r":0,"g":0,"b":128,"a":255},"cardContentColor":{"r":255,"g":255,"b":0,"a":255}}}}""";

	[Fact]
	public void StartHoldsTheDisplaysAndReceives()
	{
		using var stage = new Stage();
		var root = stage.Root;
		Node[] displays = { root.Idle, root.Countdown, root.Timer, root.Result };
		Assert.Equal(displays, root.GetChildren().Take(4));
		// Child counts as the scene builder makes them, one node per [Export] node field of each
		// display.
		Assert.Equal(new[] { 1, 7, 5, 10 }, displays.Select(display => display.GetChildren().Count));
		Assert.IsType<NetworkManager>(root.GetChildren()[4]);
		// Binding the port again fails because NetworkManager, added fifth in RootManager's
		// _Ready, already receives on it.
		Assert.Throws<SocketException>(() => new UdpClient(Communicator.Port));
	}

	[Fact]
	public void TimerPacketsSwitchTheDisplays()
	{
		using var stage = new Stage();
		var root = stage.Root;
		object[] displays = { root.Idle, root.Countdown, root.Timer, root.Result };
		// Compares every display's _shown flag in a fixed order, so exactly the named displays are
		// shown and no other.
		void AssertShown(params object[] shown) =>
			Assert.Equal(displays.Select(shown.Contains), displays.Select(Shown));

		stage.Timer(3, Mode.PreMatch);
		stage.Wait(1.5);
		AssertShown(root.Countdown);
		// The in-game timer label already holds the time during PreMatch.
		Assert.Equal("00:03", Get<Label>(root.Timer, "_timer").Text);
		stage.Timer(125, Mode.Main);
		stage.Wait(1.5);
		AssertShown(root.Timer);
		stage.Timer(0, Mode.Shown);
		stage.Wait(1.5);
		AssertShown(root.Result);
		stage.Timer(0, Mode.MatchEnded);
		stage.Wait(0.9);
		// After MatchEnded no display is shown at 0.9 s, and the idle one is up by 1.2 s.
		AssertShown();
		stage.Wait(0.3);
		AssertShown(root.Idle);
	}

	[Fact]
	public void BadPacketsAreDroppedAndReceivingGoesOn()
	{
		using var stage = new Stage();
		// Posted without waiting, since a dropped datagram never reaches the handlers; the valid
		// packet after them shows receiving goes on.
		stage.Post("not json");
		stage.Post("""{"$type":"timer","Remaining":5,"Mode":9}""");
		stage.Timer(5, Mode.Main);
		stage.Wait(1);
		Assert.True(Shown(stage.Root.Timer));
	}

	[Fact]
	public void CountdownLightsOneDigitTurnsGreenAtZeroAndIgnoresUpdatesWhileHidden()
	{
		using var stage = new Stage();
		string[] nodes = { "_1", "_1Gradient", "_2", "_2Gradient", "_3", "_3Gradient" };
		Color[] Tints() => nodes.Select(node => Get<CanvasItem>(stage.Root.Countdown, node).SelfModulate).ToArray();

		stage.Timer(3, Mode.PreMatch);
		stage.Wait(1);
		stage.Timer(1, Mode.PreMatch);
		stage.Wait(1);
		stage.Timer(2, Mode.PreMatch);
		stage.Wait(1);
		// The countdown ran 3, 1, 2: only the last digit and its gradient are lit.
		Assert.Equal(new[] { Dim, Dim, White, White, Dim, Dim }, Tints());
		stage.Timer(0, Mode.PreMatch);
		stage.Wait(1);
		Assert.All(Tints(), tint => Assert.Equal(Colors.LimeGreen, tint));
		stage.Timer(0, Mode.Main);
		stage.Wait(1);
		stage.Timer(1, Mode.Main);
		stage.Wait(1);
		// Once Main hides the countdown, a later time of 1 does not relight it.
		Assert.All(Tints(), tint => Assert.Equal(Transparent, tint));
	}

	[Fact]
	public void InGameScreenShowsTheTimeSlidesInAndOut()
	{
		using var stage = new Stage();
		var inGame = stage.Root.Timer;
		string[] labels = { "_timer", "_teamName", "_totalPoints" };
		Vector2[] Positions() => labels.Select(label => Get<Label>(inGame, label).Position).ToArray();
		Color[] Fades() => new[] { "_gradient", "_cdLogo" }.Select(node => Get<Sprite2D>(inGame, node).SelfModulate).ToArray();

		stage.Timer(125, Mode.Main);
		stage.Wait(2);
		Assert.Equal("02:05", Get<Label>(inGame, "_timer").Text);
		// 125 s is 2 min 5 s, so the label reads "02:05".
		Assert.Equal(new Vector2[] { new(800, 0), new(70, 860), new(60, 550) }, Positions());
		stage.Timer(0, Mode.Waiting);
		stage.Wait(1.5);
		Assert.Equal(new Vector2[] { new(2000, 0), new(-930, 860), new(-450, 550) }, Positions());
		Assert.Equal(new[] { Transparent, Transparent }, Fades());
		stage.Timer(0, Mode.Main);
		stage.Wait(2.5);
		Assert.Equal(new[] { White, White }, Fades());
	}

	[Fact]
	public void ResultCountsUpTheLastScoreAndSlidesOut()
	{
		using var stage = new Stage();
		var result = stage.Root.Result;
		string[] labels = { "_categoryA", "_categoryB", "_categoryC", "_categoryD", "_totalScore" };
		string[] Texts() => labels.Select(label => Get<Label>(result, label).Text).ToArray();

		stage.Send("""{"$type":"score","PointsA":4,"PointsB":3,"PointsC":2,"PointsD":1,"PointsTotal":42}""");
		stage.Timer(0, Mode.Shown);
		stage.Wait(2);
		// Two seconds in, the counts still read zero, with the total padded to two digits.
		Assert.Equal(new[] { "0x Category A", "0x Category B", "0x Category C", "0x Category D", "00" }, Texts());
		stage.Wait(6);
		Assert.Equal(new[] { "4x Category A", "3x Category B", "2x Category C", "1x Category D", "42" }, Texts());
		Assert.Equal(new Vector2(70, 688), Get<Label>(result, "_categoryD").Position);
		stage.Timer(0, Mode.Waiting);
		stage.Wait(3);
		Assert.Equal(new Vector2(70, 70), Get<Label>(result, "_categoryA").Position);
		Assert.Equal(new Vector2(-1920, 0), Get<Node2D>(result, "_title").Position);
	}

	[Fact]
	public void IdleLogoFadesInAndIgnoresAShowDuringItsFadeOut()
	{
		using var stage = new Stage();
		var logo = Get<Sprite2D>(stage.Root.Idle, "_logo");

		stage.Timer(0, Mode.Waiting);
		stage.Wait(2.5);
		stage.Timer(0, Mode.PreMatch);
		stage.Wait(1);
		Assert.Equal(Transparent, logo.SelfModulate);
		stage.Timer(0, Mode.Waiting);
		stage.Wait(2.5);
		Assert.Equal(White, logo.SelfModulate);
		stage.Timer(0, Mode.Waiting);
		stage.Wait(0.8);
		stage.Timer(0, Mode.PreMatch);
		stage.Wait(2);
		Assert.Equal(Transparent, logo.SelfModulate);
	}

	[Fact]
	public void TeamsPacketColoursBothScreens()
	{
		using var stage = new Stage();
		var inGame = stage.Root.Timer;
		var result = stage.Root.Result;

		stage.Send(Red);
		stage.Wait(0.1);
		Assert.Equal("Red", Get<Label>(inGame, "_teamName").Text);
		Assert.Equal(new Color(1, 0, 0), Get<Sprite2D>(inGame, "_gradient").Modulate);
		var name = Get<Label>(result, "_teamName");
		Assert.Equal("Red", name.Text);
		Assert.Equal(new Color(1, 1, 0), name.LabelSettings.FontColor);
		Assert.Equal(0.502, Get<ColorRect>(result, "_headerBox").Color.B, 3);
		Assert.Equal(new Color(1, 0, 0), Get<Sprite2D>(result, "_gradient").SelfModulate);
		// A pallet without colours leaves the gradient white.
		stage.Send("""{"$type":"teams","Meta":{"name":"Blue","pallet":{}}}""");
		stage.Wait(0.1);
		Assert.Equal(White, Get<Sprite2D>(inGame, "_gradient").Modulate);
	}

	[Fact]
	public void ScorePacketSetsTheTotalAndWhatTheShownResultCountsTo()
	{
		using var stage = new Stage();
		var result = stage.Root.Result;

		stage.Timer(0, Mode.Shown);
		stage.Wait(1);
		stage.Send("""{"$type":"score","PointsA":5,"PointsB":6,"PointsC":7,"PointsD":8,"PointsTotal":7}""");
		stage.Wait(7);
		// The total is PointsTotal as sent (7), not the sum of 5 to 8 (26), padded to "07".
		Assert.Equal("07", Get<Label>(stage.Root.Timer, "_totalPoints").Text);
		Assert.Equal("8x Category D", Get<Label>(result, "_categoryD").Text);
		Assert.Equal("07", Get<Label>(result, "_totalScore").Text);
	}
}
