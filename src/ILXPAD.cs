/*
 * Gamepad state is read each update, either from the local device or from a loopback TCP server.
 * It becomes three button sets: Cur (down now), New (down now but not in the previous update) and
 * Repeat (down now and before). Each subclass keeps the previous raw mask in its own buttons field
 * to derive New and Repeat, and each decodes bits with its own layout. ILXPAD_Net needs start to
 * connect before update does anything, and stop disconnects it.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;

namespace LifeOfPixel
{
public class ILXPAD
{
	public class ILXGPBUTTONS
	{
		public bool TRIANGLE;
		public bool CIRCLE;
		public bool CROSS;
		public bool SQUARE;
		
		public bool L2;
		public bool R2;
		public bool L1;
		public bool R1;
		
		public bool SELECT;
		public bool START;
		public bool L3;
		public bool R3;
		
		public bool LEFT;
		public bool RIGHT;
		public bool UP;
		public bool DOWN;
		
		public bool ENTER;
		public bool BACK;
		
		private uint uval;
		/// <summary>
		/// Consumes bits from the least significant upward, so the call order inside a decoder
		/// fixes which bit maps to which button.
		/// </summary>
		private bool readbool()
		{
			bool result = (uval & 1) != 0;
			uval >>= 1;
			return result;
		}
		
		/// <summary>
		/// Bit 0 is CROSS through bit 15 DOWN. ENTER and BACK mirror START and SELECT.
		/// </summary>
		public void decodeNet(uint uvalue)
		{
			uval = uvalue;
			
			CROSS = readbool();
			CIRCLE = readbool();
			SQUARE = readbool();
			TRIANGLE = readbool();
			
			L1 = readbool();
			R1 = readbool();
			SELECT = readbool();
			START = readbool();
			
			R2 = readbool();
			L2 = readbool();
			L3 = readbool();
			R3 = readbool();
			
			LEFT = readbool();
			RIGHT = readbool();
			UP = readbool();
			DOWN = readbool();
			
			ENTER = START;
			BACK = SELECT;
		}
		
		/// <summary>
		/// Reads only the low 12 bits, from bit 0 LEFT to bit 11 R1. L2, R2, L3 and R3 are forced
		/// false, and ENTER and BACK mirror CROSS and CIRCLE.
		/// </summary>
		public void decodeVita(uint uvalue)
		{
			uval = uvalue;
			
			LEFT = readbool();
			UP = readbool();
			RIGHT = readbool();
			DOWN = readbool();
			
			SQUARE = readbool();
			TRIANGLE = readbool();
			CIRCLE = readbool();
			CROSS = readbool();
			
			START = readbool();
			SELECT = readbool();
			L1 = readbool();
			R1 = readbool();
			
			L2 = false;
			R2 = false;
			L3 = false;
			R3 = false;
			
			ENTER = CROSS;
			BACK = CIRCLE;
		}
	}
	
	public Vector2 LStick = new Vector2(0.0f, 0.0f);
	public Vector2 RStick = new Vector2(0.0f, 0.0f);
	
	public ILXGPBUTTONS Cur = new ILXGPBUTTONS();
	public ILXGPBUTTONS New = new ILXGPBUTTONS();
	public ILXGPBUTTONS Repeat = new ILXGPBUTTONS();	// valid when a button is pressed for second consecutive update
	
	public virtual void update ()
	{
	}
	
	public virtual void start ()
	{
	}
	
	public virtual void stop ()
	{
	}
}

public class ILXPAD_Vita : ILXPAD
{
	private uint buttons = 0;

	public override void update()
	{
		GamePadData input = GamePad.GetData(0);
		LStick.X = input.AnalogLeftX;
		LStick.Y = input.AnalogLeftY;
		RStick.X = input.AnalogRightX;
		RStick.Y = input.AnalogRightY;
		
		uint current = (uint)input.Buttons;
		// Example: a previous mask of 0b0011 and a current one of 0b0110 give pressed 0b0100 and
		// held 0b0010.
		uint pressed = current & (~buttons);
		uint held = current & buttons;
		buttons = current;
		Cur.decodeVita(current);
		New.decodeVita(pressed);
		Repeat.decodeVita(held);
	}
}

public class ILXPAD_Net : ILXPAD
{
	private byte[] obuf = new byte[1];
	private byte[] ibuf = new byte[4 * 6];
	private Socket socket = null;
	private uint buttons = 0;
	
	public override void update()
	{
		if (socket == null)
			return;
		// Each poll is a one-byte request followed by a fixed 24-byte reply.
		obuf[0] = (byte)'i';
		socket.Send(obuf);
		// A reply may come in parts; zero bytes means the server closed the connection.
		int got = 0;
		while (got < ibuf.Length)
		{
			int part = socket.Receive(ibuf, got, ibuf.Length - got, SocketFlags.None);
			if (part == 0)
			{
				stop();
				return;
			}
			got += part;
		}
		// The reply starts with its own length, which must be 24. Four floats for the sticks
		// follow at offsets 4 to 16, then the button mask at 20, all read in the machine's byte
		// order.
		int len = BitConverter.ToInt32(ibuf, 0);
		if (len != ibuf.Length)
		{
			Console.WriteLine("bad size returned: " + len);
			stop();
			return;
		}
		LStick.X = BitConverter.ToSingle(ibuf, 4);
		LStick.Y = BitConverter.ToSingle(ibuf, 8);
		RStick.X = BitConverter.ToSingle(ibuf, 12);
		RStick.Y = BitConverter.ToSingle(ibuf, 16);
		uint current = BitConverter.ToUInt32(ibuf, 20);
		uint pressed = current & (~buttons);
		uint held = current & buttons;
		buttons = current;
		Cur.decodeNet(current);
		New.decodeNet(pressed);
		Repeat.decodeNet(held);
	}

	public override void start()
	{
		var localEndPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse("127.0.0.1"), 1777);
		
		// Create a TCP/IP client socket.
		var remoteSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
		
		try
		{
			// Only a successful connect stores the socket, so after a failure both update and stop
			// return at once.
			remoteSocket.Connect(localEndPoint);
			socket = remoteSocket;
		}
		catch (System.Net.Sockets.SocketException e)
		{
			Console.WriteLine("Unable to connect to Gamepad server.");
			Console.WriteLine(e.ToString());
			remoteSocket.Dispose();
			socket = null;
		}
	}
	
	public override void stop()
	{
		if (socket == null)
			return;
		obuf[0] = (byte)'s';
		try
		{
			socket.Send(obuf);
			socket.Shutdown(System.Net.Sockets.SocketShutdown.Both);
		}
		catch (SocketException)
		{
			// The server has already dropped the connection.
		}
		socket.Close();
		socket.Dispose();
		socket = null;
		// A press seen before the stop is not reported as new again.
		New.decodeNet(0);
		Repeat.decodeNet(0);
	}
}
}
