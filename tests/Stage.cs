using System;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Godot;
using RenderboxCommons;
using RenderboxCommons.proto_packets;
using RenderBoxDisplay.scripts;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenderBoxDisplay.Tests;

/// <summary>
/// The program as it joins itself: the scene built from RootManager in a SceneTree, fed packets
/// over UDP and stepped with fixed deltas. Disposing ends the tree, which frees the port.
/// </summary>
sealed class Stage : IDisposable
{
	public readonly SceneTree Tree = new();
	public readonly RootManager Root = SceneTree.Instantiate<RootManager>();
	private readonly UdpClient _sender = new();
	private readonly SemaphoreSlim _handled = new(0);

	/// <summary>
	/// A handler added after NetworkManager's tells when it has handled a packet.
	/// </summary>
	public Stage()
	{
		Tree.Root.AddChild(Root);
		var communicator = Get<Communicator>(Root.GetChildren()[4], "_comm");
		communicator.OnTimer += (_, _) => _handled.Release();
		communicator.OnTeamsUpdate += (_, _) => _handled.Release();
		communicator.OnScoreUpdate += (_, _) => _handled.Release();
	}

	public void Post(string datagram) =>
		_sender.Send(Encoding.UTF8.GetBytes(datagram), "127.0.0.1", Communicator.Port);

	public void Send(string json)
	{
		Post(json);
		Assert.True(_handled.Wait(5000));
	}

	public void Timer(int remaining, Mode mode) =>
		Send($$"""{"$type":"timer","Remaining":{{remaining}},"Mode":"{{mode}}"}""");

	public void Wait(double seconds)
	{
		for (var frame = 0; frame < seconds * 60; frame++) Tree.Process(1 / 60d);
	}

	public static T Get<T>(object node, string field) =>
		(T)node.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)!.GetValue(node);

	public static bool Shown(object display) => Get<bool>(display, "_shown");

	public void Dispose()
	{
		Tree.Quit();
		Tree.Process(0);
		_sender.Dispose();
	}
}
