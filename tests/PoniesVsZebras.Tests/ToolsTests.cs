/*
 * Unit tests for the game's tool helpers: a keyed ordered list, dictionary list helpers, an
 * ordered cancellable event, Poisson disk sampling, folder resource loading and cursor hovering.
 * Test parallelization is turned off for the whole assembly, so tests that warp the mouse or
 * register resource paths never run at the same time. Each test builds its own objects and checks
 * results only through asserts.
 */
using System.Collections.Generic;
using Godot;
using Quavelia.PoniesVsZebras.Tools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quavelia.PoniesVsZebras.Tests;

public class ToolsTests
{
	[Fact]
	public void OrderedListKeepsValuesSortedByKeyAndGroupsThem()
	{
		var list = new OrderedList<List<string>>();
		list.AddToCollectionDict(5, "e");
		list.AddToCollectionDict(1, "a");
		list.AddToCollectionDict(3, "c");
		list.AddToCollectionDict(1, "b");
		// Indexing by position follows key order, while Get looks up by key; key 1 keeps "a" and
		// "b" in insertion order.
		Assert.Equal(new[] { "a", "b" }, list[0]);
		Assert.Equal(new[] { "c" }, list[1]);
		Assert.Equal(new[] { "e" }, list.Get(5));

		list.RemoveFromCollectionDict(1, "a");
		list.RemoveFromCollectionDict(3, "c");
		// Removing from a key that was never added is expected to do nothing.
		list.RemoveFromCollectionDict(7, "x");
		// Key 1 still holds "b" and key 5 holds "e", while key 3 is dropped once its list empties,
		// which leaves 2.
		Assert.Equal(2, list.Count);
		Assert.Null(list.Get(3));
		// Remove reports false because key 3 is already gone.
		Assert.False(list.Remove(3));
	}

	[Fact]
	public void DictToolsCreatesListsAndDropsEmptyOnes()
	{
		var dict = new Dictionary<string, List<int>>();
		dict.AddToCollectionDict("k", 1);
		dict.AddToCollectionDict("k", 2);
		Assert.Equal(new[] { 1, 2 }, dict["k"]);
		dict.RemoveFromCollectionDict("k", 1);
		dict.RemoveFromCollectionDict("k", 2);
		// A missing key must not throw.
		dict.RemoveFromCollectionDict("missing", 2);
		Assert.Empty(dict);
	}

	[Fact]
	public void OrderedEventCallsInOrderUntilCancelled()
	{
		var calls = new List<string>();
		var evt = new OrderedEvent<int>();
		// Clearing and invoking an event with no subscribers must both be harmless.
		evt.UnsubscribeAll();
		evt.Invoke(0);
		System.Action<int> second = v => calls.Add("second " + v);
		evt.Subscribe(v => calls.Add("first " + v));
		evt.Subscribe(second);
		// Cancel stops later handlers only for the current Invoke; the next Invoke runs "third"
		// again.
		evt.Subscribe(v => { calls.Add("third"); evt.Cancel(); });
		evt.Subscribe(v => calls.Add("never"));
		evt.Invoke(1);
		Assert.Equal(new[] { "first 1", "second 1", "third" }, calls);

		calls.Clear();
		evt.Unsubscribe(second);
		evt.Invoke(2);
		Assert.Equal(new[] { "first 2", "third" }, calls);

		// Orders given out of sequence, and a default order after an Unsubscribe, still run ascending.
		calls.Clear();
		var sorted = new OrderedEvent<int>();
		System.Action<int> b = v => calls.Add("b");
		sorted.Subscribe(v => calls.Add("a"), 5);
		sorted.Subscribe(b, 1);
		sorted.Invoke(3);
		sorted.Subscribe(v => calls.Add("c"));
		sorted.Unsubscribe(b);
		sorted.Subscribe(v => calls.Add("d"));
		sorted.Invoke(4);
		// Invoke(3) runs b at order 1, then a at order 5; the two default subscriptions are then
		// placed after order 5, so Invoke(4) runs a, c, d.
		Assert.Equal(new[] { "b", "a", "a", "c", "d" }, calls);
	}

	[Fact]
	public void PoissonSamplesStayInsideAndTheGridKeepsThemApart()
	{
		var poisson = new Poisson { minDistance = 2, sampleRetries = 100, dimensions = new Vector2(10, 7), seed = 1 };
		var samples = poisson.SampleRegion();
		// The first sample is the region centre, half of 10 and half of 7.
		Assert.Equal(new Vector2(5, 3.5f), samples[0]);
		foreach (var sample in samples)
		{
			// The grid is 5 by 3 cells of 2, so nothing lies at y 6 or more.
			Assert.InRange(sample.X, 0, 10);
			Assert.InRange(sample.Y, 0, 6);
		}
		Assert.True(samples.Count > 3);
		foreach (var a in samples)
			foreach (var b in samples)
				if (a != b) Assert.True((a - b).Length() > 2);
	}

	[Fact]
	public void ResourceLoaderExtensionLoadsTheFolderResourcesOfTheType()
	{
		// Registered under res:// only, as in an exported build, with no such folder on disk.
		string folder = "LoaderTest";
		var a = new Texture2D();
		a.TakeOverPath($"res://{folder}/a.tres");
		new Resource().TakeOverPath($"res://{folder}/b.tres");

		// The plain Resource in the folder is left out, since only Texture2D matches the type.
		Assert.Equal(new[] { a }, ResourceLoaderExtension.LoadAllResourcesInFolder<Texture2D>(folder));
		Assert.Empty(ResourceLoaderExtension.LoadAllResourcesInFolder<Texture2D>("NoSuchFolder"));
	}

	[Fact]
	public void HoveringReportsWhatIsUnderTheCursorOnALayer()
	{
		var tree = new SceneTree();
		var scene = new Node2D();
		scene.AddChild(new Camera2D { Position = new Vector2(100, 0) });
		var hovering = new Hovering();
		scene.AddChild(hovering);
		var area = new Area2D { CollisionLayer = 4, Position = new Vector2(150, 50) };
		area.AddChild(new CollisionShape2D { Shape = new RectangleShape2D { Size = new Vector2(20, 20) } });
		scene.AddChild(area);
		tree.Root.AddChild(scene);

		var changes = new List<Node>();
		// The callback gets the hovered object each time it changes on layer 4.
		hovering.SubcribeLayer(4, info => changes.Add(info.Obj));
		Input.WarpMouse(new Vector2(50, 50));
		tree.Frame(SceneTree.FrameTime);
		var info = hovering.GetSelectionForMask(4);
		Assert.Same(area, info.Obj);
		Assert.Equal(new Vector2(150, 50), info.Hit["position"].AsVector2());

		Input.WarpMouse(new Vector2(80, 50));
		tree.Frame(SceneTree.FrameTime);
		// Leaving the area fires the callback again with null, so there is exactly one entry per
		// change.
		Assert.Equal(new Node[] { area, null }, changes);
		// Mask 8 has nothing on it, so no hit is reported.
		Assert.False(hovering.GetSelectionForMask(8).HitDetect);
	}
}
