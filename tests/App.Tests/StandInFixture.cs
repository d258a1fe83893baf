// Starts the stand-in for an SAP system (stubs/SapStandIn, not SAP) once for the tests of the "StandIn" collection.
using System;
using SapStandIn;
using Xunit;

namespace App.Tests
{
	public class StandInFixture : IDisposable
	{
		readonly Server server = new Server();

		public StandInFixture()
		{
			this.server.Start(Server.FindFreePort());
			this.Url = this.server.Url;
			this.ConnectionString = "RFCUrl=" + this.Url + ";User=TESTER;Password=secret;ConnectionType=Soap";
		}

		// The RFCUrl, http://127.0.0.1:PORT/sap/bc/soap/rfc
		public string Url { get; private set; }

		public string ConnectionString { get; private set; }

		public void Dispose()
		{
			this.server.Stop();
		}
	}

	[CollectionDefinition("StandIn")]
	public class StandInCollection : ICollectionFixture<StandInFixture>
	{
	}
}
