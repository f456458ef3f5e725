using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using Xunit;

namespace KNmRcNSwBD.Tests
{
    /// <summary>
    /// KNmRcNSw as a COM caller uses it, against the stand-in application server on a free
    /// loopback port.
    /// </summary>
    public class ServerTests : IDisposable
    {
        const string User = "usuario";
        const string Password = "clave";

        /// <summary>
        /// Chosen once per test, and a second Host started by Serve listens on this same port.
        /// </summary>
        readonly int port = WithoutServerTests.FreePort();
        /// <summary>
        /// Holds every Host started for this test, so that Dispose stops each one, including a
        /// replacement started with another password.
        /// </summary>
        readonly List<Host> servers = new List<Host>();
        readonly KNmRcNSw com = new KNmRcNSw();

        public ServerTests()
        {
            Serve(Password);
            com.Set_Appserver("127.0.0.1:" + port, "KNmRcNSwWCF");
        }

        public void Dispose()
        {
            servers.ForEach(s => s.Stop());
        }

        void Serve(string password)
        {
            var server = new Host(port, User, password);
            server.Start();
            servers.Add(server);
        }

        void LogIn()
        {
            Assert.Equal(0, com.ProgramLogin(new object[] { User, Password }, out _, out _));
        }

        void AddClients()
        {
            object owner = "dueño";
            object result = com.AS_ApplyUpdates("clientes", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out int errors, ref owner);
            Assert.Equal(DBNull.Value, result);
            Assert.Equal(0, errors);
            Assert.Equal("dueño", owner);
        }

        object[] GetRecords(object parameters, out int recsOut)
        {
            object owner = null;
            object records = com.AS_GetRecords("clientes", -1, out recsOut, 0, null, ref parameters, ref owner);
            // Whatever was passed in, the test expects Params to come back as an empty string.
            Assert.Equal("", parameters);
            return (object[])records;
        }

        /// <summary>
        /// Makes the stand-in answer later than the channel waits, so that a call times out after
        /// the server has served it.
        /// </summary>
        void SlowDown()
        {
            // Reaches the component's private channel field by reflection to shorten its operation
            // timeout.
            var channel = (IContextChannel)typeof(KNmRcNSw).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(com);
            channel.OperationTimeout = TimeSpan.FromSeconds(0.5);
            // The Host sleeps after serving and before replying, so with a 1.5 s delay against a
            // 0.5 s timeout the server has done the work by the time the client gives up.
            servers[0].ReplyDelay = TimeSpan.FromSeconds(1.5);
        }

        [Fact]
        public void LogInGivesTheUserAndAWrongPasswordGivesOneAndItsText()
        {
            Assert.Equal(0, com.ProgramLogin(new object[] { User, Password }, out object dataOut, out string error));
            Assert.Equal(new object[] { User }, dataOut);
            Assert.Equal("", error);

            Assert.Equal(1, com.ProgramLogin(new object[] { User, "otra" }, out _, out error));
            Assert.Contains("contraseña no son correctos", error);
        }

        [Fact]
        public void ReadsThroughMidas()
        {
            LogIn();
            AddClients();

            // Provider names come back as one comma-joined string, and only clientes exists
            // because each test has its own Host.
            Assert.Equal("clientes", com.AS_GetProviderNames());
            Assert.Equal(2, GetRecords(DBNull.Value, out int all).Length);
            Assert.Equal(2, all);
            Assert.Equal(new object[] { new object[] { 2, "Luis" } }, GetRecords(2, out int one));
            Assert.Equal(1, one);

            object owner = null;
            Assert.Equal(new object[] { 2 }, com.AS_GetParams("clientes", ref owner));
            // A row request with a single value returns the first record holding that value.
            Assert.Equal(new object[] { 1, "Ana" }, com.AS_RowRequest("clientes", "Ana", 0, ref owner));
        }

        [Fact]
        public void WritesThroughMidas()
        {
            LogIn();
            AddClients();

            object parameters = new object[] { "Ana" }, owner = null;
            // Removes every record holding the given value, which leaves one of the two records.
            com.AS_Execute("clientes", "DELETE", ref parameters, ref owner);

            Assert.Equal(new object[] { new object[] { 2, "Luis" } }, GetRecords("", out _));

            // A delta that timed out after the server applied it is not sent again.
            SlowDown();
            Assert.Contains(WithoutServerTests.Inactivity, Assert.Throws<COMException>(AddClients).Message);
            // The timeout stays at 0.5 s, so the next reply must come at once.
            servers[0].ReplyDelay = TimeSpan.Zero;
            // The result is three, not five: the one record left plus the two that the timed-out
            // call added, whereas a resent delta would have made five.
            Assert.Equal(3, GetRecords("", out _).Length);
        }

        [Fact]
        public void CustomRequestsSendDBNullAsOneEmptyString()
        {
            LogIn();

            Assert.Equal(new object[] { "" }, com.AS_DataRequest("clientes", DBNull.Value));
            Assert.Equal(1, com.Generic(DBNull.Value, out object dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void GivesTheServerDate()
        {
            LogIn();

            Assert.InRange(com.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void RunsTheProgramServices()
        {
            LogIn();

            com.ActualizarSalidas("NOM01");
            com.AsignaEmpresa(new object[] { "001" });
            com.BuscarPathProgramaArreglo(new object[] { "NOM01", "CON02" }, "/e", "U", User, out object paths);
            Assert.Equal(new object[] { "NOM01.exe /e", "CON02.exe /e" }, paths);
            Assert.Equal(3, com.GenerarRMT(new object[] { "a", "b", "c" }));
        }

        [Fact]
        public void RunsSql()
        {
            LogIn();

            Assert.Equal(0, com.EjecutarSQL(new object[] { "SELECT 1" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            Assert.Equal("", error);

            // A statement that timed out after the server ran it is not sent again.
            SlowDown();
            Assert.Contains(WithoutServerTests.Inactivity, Assert.Throws<COMException>(() => com.EjecutarSQL(new object[] { "UPDATE" }, out _, out _)).Message);
        }

        [Fact]
        public void AServerFaultReachesTheCallerWithItsText()
        {
            // No login has happened yet, so the Host answers with a fault whose reason is the
            // exception text, and the component raises that text as a COMException.
            var ex = Assert.Throws<COMException>(() => com.AS_GetProviderNames());
            Assert.StartsWith("La sesión no ha sido iniciada", ex.Message);
        }

        [Fact]
        public void AfterTheServerDropsTheConnectionRetryingCallsLogInAgainAndTheOthersRaiseTheInactivityMessage()
        {
            LogIn();
            AddClients();
            // Stop closes this session's connection, and Start listens again on the same port with
            // the providers still holding the two records.
            servers[0].Stop();
            servers[0].Start();

            Assert.Contains(WithoutServerTests.Inactivity, Assert.Throws<COMException>(() => com.Generic(new object[] { 1 }, out _)).Message);
            // Two records, because the Host kept its providers across Stop and Start.
            Assert.Equal(2, GetRecords("", out _).Length);
        }

        [Fact]
        public void AReplayedLoginThatTheServerRefusesRaisesItsText()
        {
            LogIn();
            servers[0].Stop();
            // A new Host on the same port that accepts only the password otra, so the replayed
            // login with clave is refused.
            Serve("otra");

            var ex = Assert.Throws<COMException>(() => GetRecords("", out _));
            Assert.Contains("contraseña no son correctos", ex.Message);
        }

        [Fact]
        public void DisposeClosesTheChannelOrAbortsAFaultedOne()
        {
            LogIn();
            com.Dispose();
            // The test expects the disposal exception's type name to appear in the message.
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => com.BuscarFechaServidor()).Message);

            // The first call after the server went down fails on the reply, the second on the
            // send, which faults the channel.
            com.Set_Appserver("127.0.0.1:" + port, "KNmRcNSwWCF");
            LogIn();
            servers[0].Stop();
            Assert.Throws<COMException>(() => com.BuscarFechaServidor());
            Assert.Throws<COMException>(() => com.BuscarFechaServidor());
            // The test passes only if disposing the faulted channel does not throw.
            com.Dispose();
        }
    }
}
