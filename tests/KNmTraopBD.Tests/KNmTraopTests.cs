using System;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;


namespace KNmTraopBD.Tests
{
    /// <summary>
    /// Uses KNmTraop as a COM client does, against the stand-in server started in this process.
    /// </summary>
    public class KNmTraopTests
    {
        /// <summary>
        /// Port 0 lets the listener take a free port. The field is set once, when the class is
        /// first used, and the listener runs on background threads.
        /// </summary>
        internal static readonly int Port = AppServer.Program.Start(0, 600);

        internal static KNmTraop Connect(int port, string password = "clave")
        {
            KNmTraop server = new KNmTraop();
            server.Set_Appserver("127.0.0.1:" + port, "KNmTraopWCF");
            server.ProgramLogin(new object[] { "ana", password }, out object dataOut, out string error);
            return server;
        }

        [Fact]
        public void ProgramLogin_AcceptsOrRefuses()
        {
            KNmTraop server = new KNmTraop();
            server.Set_Appserver("127.0.0.1:" + Port, "KNmTraopWCF");
            Assert.Equal(1, server.ProgramLogin(new object[] { "ana", "" }, out object dataOut, out string error));
            Assert.Equal("Usuario o clave no válidos", error);
            Assert.Equal(0, server.ProgramLogin(new object[] { "ana", "clave" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ApplyUpdates_ThenGetRecords()
        {
            KNmTraop server = Connect(Port);
            object ownerData = null;
            object delta = new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } };
            Assert.Equal(DBNull.Value, server.AS_ApplyUpdates("Records", delta, 0, out int errorCount, ref ownerData));
            Assert.Equal(0, errorCount);

            object parameters = DBNull.Value;
            // Count -1 asks for every row, so both delta rows come back in order; the test also
            // expects the ref parameters to come back as an empty string.
            object rows = server.AS_GetRecords("Records", -1, out int recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(delta, rows);
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);

            rows = server.AS_GetRecords("Records", 1, out recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1, "Ana" } }, rows);
            Assert.Equal(1, recsOut);
        }

        [Fact]
        public void ProviderCalls()
        {
            KNmTraop server = Connect(Port);
            object ownerData = null;
            server.AS_ApplyUpdates("Providers", new object[] { new object[] { 1, "Ana" }, new object[] { 2, "Luis" } }, 0, out int errorCount, ref ownerData);

            // Other tests add providers to the shared dictionary, so the list is checked for
            // containing this name and for ordinal order rather than for an exact value.
            object[] names = (object[])server.AS_GetProviderNames();
            Assert.Contains("Providers", names);
            object[] sorted = (object[])names.Clone();
            Array.Sort(sorted, StringComparer.Ordinal);
            Assert.Equal(sorted, names);

            // No AS_Execute has run for this name yet, so no params are stored; the AS_Execute
            // that follows stores its params for the next AS_GetParams.
            Assert.Null(server.AS_GetParams("Providers", ref ownerData));
            object parameters = new object[] { "desde", 10 };
            server.AS_Execute("Providers", "UPDATE", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "desde", 10 }, server.AS_GetParams("Providers", ref ownerData));

            Assert.Equal(new object[] { "" }, server.AS_DataRequest("Providers", DBNull.Value));
            Assert.Equal(new object[] { 2, "Luis" }, server.AS_RowRequest("Providers", new object[] { 2 }, 0, ref ownerData));
        }

        [Fact]
        public void CustomCalls()
        {
            KNmTraop server = Connect(Port);
            Assert.Equal(2, server.Generic(new object[] { "a", 1 }, out object dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            // The company is kept per session, so AsignaEmpresa must run on the same connection
            // before BuscarPathProgramaArreglo, which builds company/code.exe for each code.
            server.AsignaEmpresa(new object[] { "E01" });
            server.BuscarPathProgramaArreglo(new object[] { "NM001", "NM002" }, "", "", "ana", out dataOut);
            Assert.Equal(new object[] { "E01/NM001.exe", "E01/NM002.exe" }, dataOut);
            server.ActualizarSalidas("NM001");
            Assert.Equal(3, server.GenerarRMT(new object[] { "a", "b", "c" }));

            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out dataOut, out string error));
            Assert.Equal(new object[] { "SELECT 1" }, dataOut);
            // An empty statement is refused with code 1 and an error text, not with an exception.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "" }, out dataOut, out error));
            Assert.Equal("Sentencia vacía", error);
        }

        [Fact]
        public void ServerFaults_AreComExceptions()
        {
            KNmTraop server = Connect(Port);
            object parameters = DBNull.Value, ownerData = null;
            COMException ex = Assert.Throws<COMException>(() => server.AS_GetRecords("Nadie", -1, out int recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal("Proveedor desconocido: Nadie", ex.Message);

            server = new KNmTraop();
            server.Set_Appserver("127.0.0.1:" + Port, "KNmTraopWCF");
            ex = Assert.Throws<COMException>(() => server.Generic(new object[0], out object dataOut));
            Assert.Equal("Debe iniciar sesión", ex.Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            KNmTraop server = Connect(Port);
            server.Dispose();
            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }
    }

    /// <summary>
    /// Against a stand-in that closes a session after one idle second, as the real server closes
    /// idle sessions.
    /// </summary>
    public class ReconnectTests
    {
        /// <summary>
        /// With an idle limit of one second, each 2000 ms sleep below outlasts the server session.
        /// </summary>
        static readonly int Port = AppServer.Program.Start(0, 1);

        static KNmTraop ConnectAndIdle(string password = "clave")
        {
            KNmTraop server = KNmTraopTests.Connect(Port, password);
            // Sleeping past the limit leaves the client holding a session the server has already
            // closed.
            Thread.Sleep(2000);
            return server;
        }

        [Fact]
        public void DataCallsAndEjecutarSQL_ReconnectAndLogInAgain()
        {
            KNmTraop server = KNmTraopTests.Connect(Port);
            object ownerData = null;
            server.AS_ApplyUpdates("Reconnect", new object[] { new object[] { 1 } }, 0, out int errorCount, ref ownerData);
            Thread.Sleep(2000);
            object parameters = DBNull.Value;
            // The rows live in the static provider store rather than in the session, so they
            // survive the session that the sleep ended, and the reconnected call still reads them.
            Assert.Equal(new object[] { new object[] { 1 } }, server.AS_GetRecords("Reconnect", -1, out int recsOut, 0, null, ref parameters, ref ownerData));

            Thread.Sleep(2000);
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT 1" }, out object dataOut, out string error));
        }

        [Fact]
        public void CustomCall_FailsWithTheInactivityMessage()
        {
            KNmTraop server = ConnectAndIdle();
            COMException ex = Assert.Throws<COMException>(() => server.Generic(new object[0], out object dataOut));
            // Unlike the data calls, Generic is expected not to reconnect; it should fail with
            // this text at the end of its message.
            Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
        }

        [Fact]
        public void AS_Execute_FailsWithoutRetrying()
        {
            KNmTraop server = ConnectAndIdle();
            object parameters = new object[] { 1 }, ownerData = null;
            Assert.Throws<COMException>(() => server.AS_Execute("NoRetry", "UPDATE", ref parameters, ref ownerData));
            // AS_Execute stores its params under NoRetry whenever it runs, so a null here shows
            // that the failed call was not resent on a new session.
            Assert.Null(server.AS_GetParams("NoRetry", ref ownerData));
        }

        [Fact]
        public void RefusedStoredLogin_MakesTheReconnectThrow()
        {
            // The empty password makes the first login fail. After the idle timeout the test
            // expects the reconnect to send the same login again and to throw with the text of
            // that refusal.
            KNmTraop server = ConnectAndIdle("");
            object parameters = DBNull.Value, ownerData = null;
            COMException ex = Assert.Throws<COMException>(() => server.AS_GetRecords("Reconnect", -1, out int recsOut, 0, null, ref parameters, ref ownerData));
            Assert.Equal("Usuario o clave no válidos", ex.Message);
        }
    }
}
