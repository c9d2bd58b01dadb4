using System;
using System.IO;
using Opc.Ua;
using SumoOpc;
using Xunit;

namespace Program.Tests.Opc
{
    // The wrapper against the in-process stand-in server, connected with the shipped Sumo.Config.xml.
    public class OpcUaWrapperTests
    {
        /// <summary>
        /// The file must be copied under Data/Opc in the test output folder, since the path is
        /// built from the base directory and not the source tree.
        /// </summary>
        private static readonly string ConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Opc", "Sumo.Config.xml");

        /// <summary>
        /// Browse in the first test expects the identifiers in exactly this order and with these
        /// types, so adding, removing or reordering tags here changes that assertion. Plant.Flows
        /// is the only array tag.
        /// </summary>
        private static StandInServer StartServer(string url)
        {
            var server = new StandInServer(url);
            server.AddFolder("SumoControl");
            server.AddVariable("SumoControl.FastModeMultiplier", 2.5, "SumoControl");
            server.AddVariable("SumoControl.MasterSumo", false, "SumoControl");
            server.AddFolder("SumoMapping");
            server.AddVariable("SumoMapping.Second", (ushort)30, "SumoMapping");
            server.AddVariable("Plant.Flows", new float[] { 1f, 2f, 3f });
            server.AddVariable("Plant.Name", "line 1");
            server.Start();
            return server;
        }

        /// <summary>
        /// Values default to one null per identifier and StatusCodes to one zero per identifier, so
        /// Read and Write can fill both in place by index.
        /// </summary>
        private static OpcInfo Info(string[] ids, object[] values = null)
        {
            return new OpcInfo { Identifiers = ids, Values = values ?? new object[ids.Length], StatusCodes = new uint[ids.Length] };
        }

        [Fact]
        public void ConnectBrowseReadWriteClose()
        {
            // Each test starts its server on a port no other test uses, and 52305 is kept free so
            // the no-server case finds nothing.
            var server = StartServer("opc.tcp://localhost:52301/StandIn");
            try
            {
                var (err, winst) = OpcUaWrapper.Connect(ConfigFile, server.EndpointUrl);
                Assert.Null(err);

                // An empty start node lists every tag, including those inside folders, by their
                // dotted names.
                var (browseErr, bi) = winst.Browse("");
                Assert.Null(browseErr);
                Assert.Equal(new[] { "SumoControl.FastModeMultiplier", "SumoControl.MasterSumo", "SumoMapping.Second", "Plant.Flows", "Plant.Name" }, bi.Identifiers);
                Assert.Equal(new[] { DataType.DOUBLE, DataType.BOOL, DataType.USHORT, DataType.FLOAT, DataType.STRING }, bi.DataTypes);
                Assert.Equal(new[] { false, false, false, true, false }, bi.ArrayFlags);

                var read = Info(bi.Identifiers);
                Assert.Null(winst.Read(read));
                Assert.Equal(new object[] { 2.5, false, (ushort)30, new float[] { 1f, 2f, 3f }, "line 1" }, read.Values);
                Assert.All(read.StatusCodes, c => Assert.False(OpcUaWrapper.IsBadStatus(c)));

                // The one-element array replaces the three-element one, and the read-back below
                // must match it, so the array length may change on write.
                var write = Info(bi.Identifiers, new object[] { 5.0, true, (ushort)59, new float[] { 4f }, "line 2" });
                Assert.Null(winst.Write(write));
                Assert.All(write.StatusCodes, c => Assert.False(OpcUaWrapper.IsBadStatus(c)));
                var back = Info(bi.Identifiers);
                Assert.Null(winst.Read(back));
                Assert.Equal(write.Values, back.Values);

                Assert.Null(winst.Close());
            }
            finally
            {
                server.Stop();
            }
        }

        // An unknown tag on read and a value of the wrong type on write come back as bad status codes
        // per tag, while the call itself succeeds.
        [Fact]
        public void BadStatusIsReportedPerTag()
        {
            var server = StartServer("opc.tcp://localhost:52302/StandIn");
            try
            {
                var (err, winst) = OpcUaWrapper.Connect(ConfigFile, server.EndpointUrl);
                Assert.Null(err);

                // The second tag does not exist on the server. It must give a bad status for that
                // tag alone, not an error for the call.
                var read = Info(new[] { "SumoMapping.Second", "SumoMapping.Nothing" });
                Assert.Null(winst.Read(read));
                Assert.False(OpcUaWrapper.IsBadStatus(read.StatusCodes[0]));
                Assert.True(OpcUaWrapper.IsBadStatus(read.StatusCodes[1]));

                // 59 is boxed as an int while the tag holds a ushort. That mismatch is what
                // produces the bad status.
                var write = Info(new[] { "SumoMapping.Second" }, new object[] { 59 });
                Assert.Null(winst.Write(write));
                Assert.True(OpcUaWrapper.IsBadStatus(write.StatusCodes[0]));
                winst.Close();
            }
            finally
            {
                server.Stop();
            }
        }

        // A never-opened instance gets the wrapper's own message; a closed session fails in the call.
        [Fact]
        public void CallsWithoutSessionFail()
        {
            // This instance never went through Connect, so it has no session at all.
            var never = new WrapperInstance();
            Assert.Equal("No OPC connection established.", never.Read(Info(new[] { "Plant.Name" })).Error());
            Assert.Equal("No OPC connection established.", never.Browse("").err.Error());

            var server = StartServer("opc.tcp://localhost:52303/StandIn");
            try
            {
                var (err, winst) = OpcUaWrapper.Connect(ConfigFile, server.EndpointUrl);
                Assert.Null(err);
                // After Close the instance still exists, but its calls now fail inside the read
                // and carry the "Read error:" prefix.
                Assert.Null(winst.Close());
                IError readErr = winst.Read(Info(new[] { "Plant.Name" }));
                Assert.StartsWith("Read error:", readErr.Error());
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ConnectFailsWithoutConfigurationOrServer()
        {
            var server = StartServer("opc.tcp://localhost:52304/StandIn");
            try
            {
                // The server is running, so the null instance and the message come from the
                // missing configuration alone.
                var (err, winst) = OpcUaWrapper.Connect(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "missing.Config.xml"), server.EndpointUrl);
                Assert.Equal("Bad configuration file.", err.Error());
                Assert.Null(winst);
            }
            finally
            {
                server.Stop();
            }

            // No server listens on this port, so the connection error is expected to carry the
            // BadNotConnected status text.
            var (noServerErr, noServer) = OpcUaWrapper.Connect(ConfigFile, "opc.tcp://localhost:52305/Nobody");
            Assert.StartsWith("Connection error:", noServerErr.Error());
            Assert.Contains("BadNotConnected", noServerErr.Error());
            Assert.Null(noServer);
        }
    }
}
