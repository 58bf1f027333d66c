/*
 * Finds a controller on the local network over UDP. SpuxDiscoveryStart binds port 9777, sends a
 * query to QueryEndPoint and blocks until a matching reply arrives, then records that controller
 * in the static DiscoveredControllers map keyed by IP address. SpuxDiscoveryStop closes the socket
 * to end a pending wait and records when polling stopped. One shared instance is reached through
 * Global, and progress is logged to an optional connection-state repository.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Collections.Concurrent;
using System.Threading;
using System.Linq;

namespace Veltelio
{
    public class ControllerDetails
    {
        public string IpAddress { get; set; }
        public string SerialNumber { get; set; }
        public bool IsMaster { get; set; }
    }

	public class ControllerDiscovery
	{
		/// <summary>
		/// Used both as the local port the socket binds to and as the default query port.
		/// </summary>
		private static int _listenPort = 9777;

		/// <summary>
		/// Where "query_ctrl" is sent: by default the broadcast address on port 9777, so that every
		/// controller on the local network answers; set it to one controller's end point to ask that
		/// controller alone.
		/// </summary>
		public static IPEndPoint QueryEndPoint { get; set; } = new IPEndPoint(IPAddress.Broadcast, _listenPort);
		static ControllerDiscovery _data = null;
		private static readonly object DataLock = new object();

		static IConnectionStateRepository _repo;
		
		public static ConcurrentDictionary<string, ControllerDetails> DiscoveredControllers = new ConcurrentDictionary<string, ControllerDetails>();
		private UdpClient _udpClient;
		public CancellationTokenSource CancellationToken;
		
		public static DateTime LastTimePooledUtc { get; set; }
		public static bool IsPoolingControllers { get; set; } = false;

		/// <summary>
		/// Created lazily under DataLock. The setter can replace the shared instance, and assigning
		/// null makes the next read build a fresh one.
		/// </summary>
		public static ControllerDiscovery Global
		{
			get
			{
				lock (DataLock )
				{
					if (_data == null)
					{
						_data = new ControllerDiscovery();
					}
				}
				return _data;
			}
			set
			{
				lock (DataLock )
				{
					_data = value;
				}
			}
		}

		private ControllerDiscovery()
		{

		}

		public void SpuxDiscoveryStop(Action completion = null)
		{
			IsPoolingControllers = false;
			LastTimePooledUtc = DateTime.UtcNow;
			completion?.Invoke();
			_repo?.AddMessage($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} SpuxDiscovery Exiting", DebugOptions.Socket);
			try
			{
				// Closing the socket makes a Receive blocked in SpuxDiscoveryStart throw, which
				// that method catches and logs, ending its loop. The completion above has already
				// run by then.
				_udpClient?.Close();
			}
			catch(Exception ex)
			{
				_repo?.AddMessage($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} SpuxDiscoveryStop Exception " + ex.ToString(), DebugOptions.Socket);
			}        
		}

        // Sends "query_ctrl" as a UDP broadcast and waits for the first controller answering with "1 io123 ..."
        public void SpuxDiscoveryStart(IConnectionStateRepository repo = null, Action completion = null)
		{
			try
			{
				_udpClient = new UdpClient(_listenPort); // UDP listening port            
				IPEndPoint RemoteEp = QueryEndPoint;
				string bcastaddr = IPAddress.Broadcast.ToString();
				_repo = repo;

				// Each start clears earlier results before querying.
				DiscoveredControllers.Clear();

				byte[] queryCtrl = Encoding.ASCII.GetBytes("query_ctrl");  
				IsPoolingControllers = true;
				_udpClient.Send(queryCtrl, queryCtrl.Length, RemoteEp);  // Send UDP request
				_repo?.AddMessage($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} query_ctrl >>", DebugOptions.Socket);

				IPEndPoint RemoteIpEndPoint;
				byte[] receiveData;
				string fromAddr, fromMessage;
				string[] allstr;

				while (true)
				{
					RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
					// Blocks with no timeout. The loop ends only on a qualifying reply or when
					// Receive throws, for example because SpuxDiscoveryStop closed the socket.
					receiveData = _udpClient.Receive(ref RemoteIpEndPoint); // Receive response
					fromMessage = Encoding.ASCII.GetString(receiveData);
					_repo?.AddMessage($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} SpuxDiscovery << " + fromMessage,  DebugOptions.Socket);
					if (fromMessage.StartsWith("1 io123"))
					{
						_repo?.AddMessage($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} query_ctrl << " + fromMessage, DebugOptions.Socket);
						fromAddr = RemoteIpEndPoint.Address.ToString();
						if (!DiscoveredControllers.ContainsKey(fromAddr))
						{
							allstr = fromMessage.Split(' ');
							// Replies with fewer than six space-separated fields are ignored, and
							// the wait continues.
							if (allstr.Count() >= 6)
							{
								break;
							}
						}
					}
				}

				ControllerDetails cd = new ControllerDetails();

				cd.IpAddress = fromAddr;
				// The reply "1 io123 Master f3 f4 a@B@c" gives IsMaster true and SerialNumber B. A
				// sixth field without exactly two @ signs leaves SerialNumber null.
				cd.IsMaster = allstr[2].Equals("master", StringComparison.InvariantCultureIgnoreCase);
				var sn = allstr[5].Split('@');
				if (sn.Count() == 3)
				{
					cd.SerialNumber = sn[1];
				}

				DiscoveredControllers.TryAdd(fromAddr, cd);
				_repo?.AddMessage($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} SpuxDiscovery master {cd.SerialNumber}", DebugOptions.Socket);
			}
			catch (Exception ex)
			{
				// Bind failures, socket errors and a close from SpuxDiscoveryStop all end here and
				// are only logged, never rethrown.
				_repo?.AddMessage($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} SpuxDiscovery Exception " + ex.ToString(), DebugOptions.Socket);
			}
		}
	}
}
