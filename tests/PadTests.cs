using System;
using System.IO;
using System.Threading;
using Xunit;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using LifeOfPixel;
using LifeOfPixel.Stubs;

namespace LifeOfPixel.Tests
{
	public class PadTests
	{
		static void Near(float want, float got)
		{
			Assert.InRange(got, want - 0.0001f, want + 0.0001f);
		}

		[Fact]
		public void NetPadReadsServerButtonsAndSticks()
		{
			PadServer server = new PadServer();
			server.Start(1777);
			ILXPAD_Net pad = new ILXPAD_Net();
			try
			{
				pad.start();

				// A button going down shows in New and Cur, not yet in Repeat.
				server.Apply("CROSS lx=0.5 ly=-0.25 rx=1 ry=-1");
				pad.update();
				Assert.True(pad.Cur.CROSS);
				Assert.True(pad.New.CROSS);
				Assert.False(pad.Repeat.CROSS);
				Assert.False(pad.Cur.CIRCLE);
				Near(0.5f, pad.LStick.X);
				Near(-0.25f, pad.LStick.Y);
				Near(1.0f, pad.RStick.X);
				Near(-1.0f, pad.RStick.Y);

				// Held: Repeat, no longer New; a second button joining is New on its own.
				server.Apply("CROSS DOWN");
				pad.update();
				Assert.True(pad.Cur.CROSS);
				Assert.True(pad.Repeat.CROSS);
				Assert.False(pad.New.CROSS);
				Assert.True(pad.New.DOWN);
				Assert.False(pad.Repeat.DOWN);
				Near(0.0f, pad.LStick.X);

				// The server's bit order: START confirms and SELECT goes back on this source.
				server.Apply("START SELECT L2 R3 LEFT");
				pad.update();
				Assert.True(pad.Cur.START && pad.Cur.SELECT && pad.Cur.L2 && pad.Cur.R3 && pad.Cur.LEFT);
				Assert.False(pad.Cur.CROSS || pad.Cur.DOWN || pad.Cur.R2 || pad.Cur.L3 || pad.Cur.L1 || pad.Cur.RIGHT);
				Assert.True(pad.Cur.ENTER);
				Assert.True(pad.Cur.BACK);

				server.Apply("");
				pad.update();
				Assert.False(pad.Cur.START || pad.Cur.LEFT || pad.New.START || pad.Repeat.START);
			}
			finally
			{
				// The pad says goodbye to the server, so it must stop while the server still runs.
				pad.stop();
				server.Stop();
			}
		}

		[Fact]
		public void VitaPadReadsDeviceButtons()
		{
			ILXPAD_Vita pad = new ILXPAD_Vita();
			string[] lines = { "Cross Left", "Cross Right", "Circle Start Select L R Up Down Square Triangle", "" };
			SystemEvents.Input = new StringReader(string.Join("\n", lines) + "\n");

			SystemEvents.CheckEvents();
			pad.update();
			Assert.True(pad.Cur.CROSS && pad.Cur.LEFT);
			Assert.True(pad.New.CROSS && pad.New.LEFT);
			Assert.False(pad.Repeat.CROSS);
			Assert.True(pad.Cur.ENTER);
			Assert.False(pad.Cur.BACK || pad.Cur.RIGHT || pad.Cur.CIRCLE);
			Assert.Equal(Vector2.Zero, pad.LStick);

			SystemEvents.CheckEvents();
			pad.update();
			Assert.True(pad.Repeat.CROSS);
			Assert.False(pad.New.CROSS);
			Assert.True(pad.New.RIGHT && pad.Cur.RIGHT);
			Assert.False(pad.Cur.LEFT || pad.Repeat.LEFT);

			// The device's bit order, Left up to R; CIRCLE goes back; no L2, R2, L3 or R3 here.
			SystemEvents.CheckEvents();
			pad.update();
			ILXPAD.ILXGPBUTTONS c = pad.Cur;
			Assert.True(c.CIRCLE && c.START && c.SELECT && c.L1 && c.R1 && c.UP && c.DOWN && c.SQUARE && c.TRIANGLE);
			Assert.False(c.CROSS || c.LEFT || c.RIGHT || c.L2 || c.R2 || c.L3 || c.R3 || c.ENTER);
			Assert.True(c.BACK);

			SystemEvents.CheckEvents();
			pad.update();
			Assert.False(pad.Cur.CIRCLE || pad.Cur.START || pad.Cur.UP || pad.Repeat.CIRCLE);
		}

		[Fact]
		public void NetPadWithoutServerKeepsItsState()
		{
			ILXPAD_Net pad = new ILXPAD_Net();
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				pad.start();
			}
			finally
			{
				Console.SetOut(console);
			}
			Assert.Contains("Unable to connect to Gamepad server.", output.ToString());

			pad.Cur.CROSS = true;
			pad.LStick = new Vector2(0.5f, 0.5f);
			pad.update();
			Assert.True(pad.Cur.CROSS);
			Assert.Equal(new Vector2(0.5f, 0.5f), pad.LStick);
			pad.stop();
		}
	}
}
