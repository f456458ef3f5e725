/*
 * Checks how KNmRcNSw fails when nothing answers on its port: ProgramLogin reports the failure
 * through its return value and out parameters, other calls raise a COMException with the
 * inactivity text, and a non-array argument fails on the cast. ServerTests also uses FreePort to
 * pick the Host's port.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Xunit;

namespace KNmRcNSwBD.Tests
{
    /// <summary>
    /// KNmRcNSw pointed at a loopback port where nothing listens.
    /// </summary>
    public class WithoutServerTests
    {
        /// <summary>
        /// Shared with ServerTests, which expects this text after a timeout or a lost connection.
        /// </summary>
        internal const string Inactivity = "El tiempo de inactividad ha sido superado";

        internal static int FreePort()
        {
            // Port 0 lets the system choose an unused port, and stopping the listener frees that
            // port again before it is used.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static KNmRcNSw Unreachable()
        {
            var com = new KNmRcNSw();
            com.Set_Appserver("127.0.0.1:" + FreePort(), "KNmRcNSwWCF");
            return com;
        }

        [Fact]
        public void LoginReportsTheFailureWhileCallsWithoutRetryRaiseTheInactivityMessage()
        {
            var com = Unreachable();

            Assert.Equal(1, com.ProgramLogin(new object[] { "usuario", "clave" }, out object dataOut, out string error));
            // A failed login gives 0 as the out data rather than an array.
            Assert.Equal(0, dataOut);
            Assert.False(string.IsNullOrEmpty(error));

            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => com.BuscarFechaServidor()).Message);
            Assert.Contains(Inactivity, Assert.Throws<COMException>(() => com.Generic(new object[] { 1 }, out _)).Message);
        }

        [Fact]
        public void NonArrayArgumentIsARawCastFailureExceptInProgramLogin()
        {
            var com = Unreachable();

            Assert.Throws<InvalidCastException>(() => com.AS_DataRequest("clientes", 5));
            Assert.Throws<InvalidCastException>(() => com.Generic("texto", out _));
            Assert.Throws<COMException>(() => com.ProgramLogin("texto", out _, out _));
        }
    }
}
