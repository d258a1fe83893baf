// Stand-in for an SAP system (not SAP): `mono SapStandIn.exe PORT` serves SOAP RFC calls until killed.
using System;
using System.Threading;

namespace SapStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port;
			if (args.Length != 1 || !int.TryParse(args[0], out port))
			{
				Console.Error.WriteLine("usage: mono SapStandIn.exe PORT");
				return 2;
			}
			Server server = new Server();
			server.Start(port);
			Console.WriteLine("SAP stand-in (not SAP) ready at " + server.Url);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
