using System;
using System.Drawing;
using System.Linq;
using Xunit;

public class Wires
{
	static Bitmap Draw(Action<Graphics> draw)
	{
		Bitmap bitmap = new Bitmap(300, 300);
		using (Graphics g = Graphics.FromImage(bitmap))
		{
			g.Clear(Color.White);
			draw(g);
		}
		return bitmap;
	}

	static bool Is(Bitmap bitmap, int x, int y, Color colour) => bitmap.GetPixel(x, y).ToArgb() == colour.ToArgb();

	[Fact]
	public void AutoWireTakesEachRoute()
	{
		// Each point lies only on the route expected: direct (the end left of the start, though
		// far below), crank through 60 above the end, crank through 60 below it, and under both.
		Assert.True(Is(Draw(g => Module1.AutoWire(200, 50, 50, 200, g, 0)), 125, 125, Color.Blue));
		Assert.True(Is(Draw(g => Module1.AutoWire(100, 20, 150, 200, g, 0)), 125, 140, Color.Blue));
		Assert.True(Is(Draw(g => Module1.AutoWire(100, 200, 150, 20, g, 0)), 125, 80, Color.Blue));
		Assert.True(Is(Draw(g => Module1.AutoWire(100, 100, 250, 120, g, 0)), 175, 180, Color.Blue));
	}

	[Fact]
	public void WireColourFollowsDepthAndLinesTheChannels()
	{
		Color[] colours = { Color.Blue, Color.Purple, Color.Green, Color.YellowGreen, Color.Lime, Color.Orange, Color.Red, Color.Gray };
		for (int depth = 0; depth < 8; depth++)
		{
			Assert.True(Is(Draw(g => Module1.WireN(g, depth, 1, 10, 50, 110, 50)), 60, 50, colours[depth]));
		}
		Assert.True(Is(Draw(g => Module1.StraightWire(10, 50, 110, 50, g, -1)), 60, 50, Color.Gray));
		// Type 16 is depth 0 with three channels: three lines, at y = 52, 50 and 48.
		Bitmap wire = Draw(g => Module1.StraightWire(10, 50, 110, 50, g, 16));
		Assert.Equal(new[] { false, true, false, true, false, true, false },
			new[] { 54, 52, 51, 50, 49, 48, 46 }.Select(y => Is(wire, 60, y, Color.Blue)));
	}
}
