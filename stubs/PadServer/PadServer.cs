// Stands in for the pad server that the game's network pad reader (ILXPAD_Net) polls; it is not the real one.
// Listens on 127.0.0.1 (port 1777 unless given), answers each 'i' with the 24-byte reply of the current pad
// state, closes the client on 's'. Each stdin line sets the whole state: names of the buttons held and sticks
// as lx=, ly=, rx=, ry= (unnamed sticks are 0); an empty line releases all; end of input stops the server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LifeOfPixel.Stubs
{
	public class PadServer
	{
		// Bit order of ILXPAD.ILXGPBUTTONS.decodeNet, bit 0 first.
		static readonly string[] ButtonNames = { "CROSS", "CIRCLE", "SQUARE", "TRIANGLE", "L1", "R1", "SELECT", "START",
			"R2", "L2", "L3", "R3", "LEFT", "RIGHT", "UP", "DOWN" };
		static readonly string[] StickNames = { "lx", "ly", "rx", "ry" };

		readonly object mLock = new object();
		readonly List<Socket> mClients = new List<Socket>();
		// The reply to 'i': int32 size (24), floats LStick.X, LStick.Y, RStick.X, RStick.Y, uint32 button bits.
		// Apply builds a new array and swaps it in; a published array is never changed.
		volatile byte[] mReply;
		TcpListener mListener;
		Thread mAcceptThread;

		public PadServer()
		{
			Apply("");
		}

		public void Start(int port)
		{
			mListener = new TcpListener(IPAddress.Loopback, port);
			mListener.Start();
			mAcceptThread = new Thread(AcceptLoop) { IsBackground = true };
			mAcceptThread.Start();
		}

		public void Stop()
		{
			mListener.Stop();
			mAcceptThread.Join();
			lock (mLock)
			{
				foreach (Socket client in mClients)
				{
					try
					{
						client.Shutdown(SocketShutdown.Both);
					}
					catch (SocketException) { }
				}
			}
		}

		// Sets the whole state from one line; throws FormatException on an unknown word and keeps the old state.
		public void Apply(string line)
		{
			byte[] reply = new byte[24];
			BitConverter.TryWriteBytes(reply.AsSpan(0), reply.Length);
			uint buttons = 0;
			foreach (string word in line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = word.IndexOf('=');
				int index = eq > 0 ? Array.IndexOf(StickNames, word.Substring(0, eq).ToLowerInvariant()) : Array.IndexOf(ButtonNames, word.ToUpperInvariant());
				if (index < 0)
					throw new FormatException("unknown button or stick: " + word);
				if (eq > 0)
					BitConverter.TryWriteBytes(reply.AsSpan(4 + 4 * index), float.Parse(word.Substring(eq + 1), CultureInfo.InvariantCulture));
				else
					buttons |= 1u << index;
			}
			BitConverter.TryWriteBytes(reply.AsSpan(20), buttons);
			mReply = reply;
		}

		void AcceptLoop()
		{
			try
			{
				while (true)
				{
					Socket client = mListener.AcceptSocket();
					lock (mLock)
						mClients.Add(client);
					new Thread(() => Serve(client)) { IsBackground = true }.Start();
				}
			}
			catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { }
		}

		void Serve(Socket client)
		{
			byte[] request = new byte[1];
			try
			{
				while (client.Receive(request) == 1 && request[0] != 's')
				{
					if (request[0] == 'i')
						client.Send(mReply);
				}
			}
			catch (SocketException) { }
			lock (mLock)
				mClients.Remove(client);
			client.Close();
		}

		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 1777;
			PadServer server = new PadServer();
			server.Start(port);
			Console.WriteLine("pad server listening on 127.0.0.1:" + port);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				try
				{
					server.Apply(line);
				}
				catch (FormatException e)
				{
					Console.Error.WriteLine(e.Message);
				}
			}
			server.Stop();
		}
	}
}
