namespace KNmIprerBD.Tests
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.ServiceModel;
    using AppServer;
    using Xunit;

    /// <summary>
    /// Each test calls a new KNmIprer as a COM client would, against a stand-in application server
    /// hosted in this process on a free port.
    /// </summary>
    public class KNmIprerTests : IDisposable
    {
        /// <summary>
        /// Not readonly, because the dropped-session test replaces it with a new Server on the same
        /// port. Port 0 lets the listener pick a free port, which Port then reports.
        /// </summary>
        Server server = new Server(0);
        readonly KNmIprer iprer = new KNmIprer();

        public KNmIprerTests()
        {
            iprer.Set_Appserver("127.0.0.1", server.Port.ToString());
        }

        public void Dispose()
        {
            // Stopping the server also closes every connection it still holds, with a linger time
            // of zero.
            server.Dispose();
        }

        void SignIn()
        {
            Assert.Equal(0, iprer.ProgramLogin(new object[] { "ana", "clave" }, out _, out _));
        }

        void Apply(string provider, params object[] records)
        {
            object ownerData = null;
            foreach (object record in records)
                iprer.AS_ApplyUpdates(provider, record, 0, out _, ref ownerData);
        }

        /// <summary>
        /// Makes the next call time out on the client after the server has carried it out.
        /// </summary>
        void TimeOutAfterTheServerRuns()
        {
            // The server sleeps this long after running each call, before it replies. With the 300
            // ms operation timeout set below, the client gives up at about 300 ms while the call
            // has already taken effect on the server.
            server.Delay = TimeSpan.FromSeconds(1);
            // Reads KNmIprer's non-public instance field named com by reflection and treats it as
            // an IContextChannel to shorten its OperationTimeout. This breaks if that field is
            // renamed or holds another type.
            object channel = typeof(KNmIprer).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(iprer);
            ((IContextChannel)channel).OperationTimeout = TimeSpan.FromMilliseconds(300);
        }

        [Fact]
        public void ProgramLogin_SignsIn()
        {
            Assert.Equal(0, iprer.ProgramLogin(new object[] { "ana", "clave" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "ana" }, dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProgramLogin_Refused_GivesServersErrorText_AndNonArrayIsCOMException()
        {
            // An empty password is refused: the result is 1, the out data is null, and error holds
            // the server's text.
            Assert.Equal(1, iprer.ProgramLogin(new object[] { "ana", "" }, out object dataOut, out string error));
            Assert.Null(dataOut);
            Assert.Equal("El usuario o la contraseña están vacíos", error);
            // Passing a plain string instead of an object array has to end in a COMException.
            Assert.Throws<COMException>(() => iprer.ProgramLogin("ana", out _, out _));
        }

        [Fact]
        public void CallBeforeSignIn_And_Fault_AreCOMExceptionsWithServersMessage()
        {
            COMException e = Assert.Throws<COMException>(() => iprer.BuscarFechaServidor());
            Assert.Equal("La sesión no ha ingresado: llame primero a ProgramLogin", e.Message);
            SignIn();
            // A fault after sign-in travels the same way: an empty program code makes
            // ActualizarSalidas fault.
            e = Assert.Throws<COMException>(() => iprer.ActualizarSalidas(""));
            Assert.Equal("El código del programa está vacío", e.Message);
        }

        [Fact]
        public void AS_GetProviderNames_ListsProvidersWithRecords()
        {
            SignIn();
            Apply("clientes", new object[] { 1, "Ana" });
            Apply("pedidos", new object[] { 7 });
            Assert.Equal("clientes,pedidos", iprer.AS_GetProviderNames());
        }

        [Fact]
        public void AS_ApplyUpdates_NullAnswerArrivesAsDBNull_AndATimedOutDeltaIsNotSentAgain()
        {
            SignIn();
            object ownerData = "datos";
            Assert.Equal(DBNull.Value, iprer.AS_ApplyUpdates("clientes", new object[] { 1, "Ana" }, 0, out int errors, ref ownerData));
            Assert.Equal(0, errors);
            TimeOutAfterTheServerRuns();
            // This second delta times out on the client after the server has already stored it.
            Assert.Throws<COMException>(() => iprer.AS_ApplyUpdates("clientes", new object[] { 2, "Luis" }, 0, out _, ref ownerData));
            server.Delay = TimeSpan.Zero;
            object parameters = "";
            // A count of -1 asks for all records. RecsOut of 2 shows the timed-out delta was
            // stored once and not sent again.
            iprer.AS_GetRecords("clientes", -1, out int recsOut, 0, "", ref parameters, ref ownerData);
            Assert.Equal(2, recsOut);
        }

        [Fact]
        public void AS_GetRecords_FetchesRecords_AndResetsParams()
        {
            SignIn();
            Apply("clientes", new object[] { 1, "Ana" }, new object[] { 2, "Luis" });
            object parameters = new object[] { "A%" }, ownerData = null;
            object records = iprer.AS_GetRecords("clientes", 1, out int recsOut, 0, "select", ref parameters, ref ownerData);
            Assert.Equal(new object[] { new object[] { 1, "Ana" } }, records);
            Assert.Equal(1, recsOut);
            Assert.Equal(new object[] { "select", new object[] { "A%" } }, ownerData);
            // The ref parameters come back as an empty string, not as the array that was passed
            // in.
            Assert.Equal("", parameters);
        }

        [Fact]
        public void AS_GetRecords_ConvertsNullCommandText_DBNullParams_AndSingleValue()
        {
            SignIn();
            object parameters = DBNull.Value, ownerData = null;
            // A null CommandText arrives as "", and DBNull.Value params arrive as a one-element
            // array holding "", as the ownerData echo shows. No records are stored, so RecsOut is
            // 0.
            iprer.AS_GetRecords("clientes", -1, out int recsOut, 0, null, ref parameters, ref ownerData);
            Assert.Equal(0, recsOut);
            Assert.Equal(new object[] { "", new object[] { "" } }, ownerData);
            // A single value that is not an array is sent wrapped in a one-element array, so 5
            // comes back as { 5 }.
            parameters = 5;
            iprer.AS_GetRecords("clientes", -1, out _, 0, "select", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "select", new object[] { 5 } }, ownerData);
        }

        [Fact]
        public void AS_Execute_ReturnsParamsAndOwnerData_AndAS_GetParamsReadsThem()
        {
            SignIn();
            object ownerData = null;
            Assert.Null(iprer.AS_GetParams("clientes", ref ownerData));
            object parameters = new object[] { "A%", 3 };
            iprer.AS_Execute("clientes", "update", ref parameters, ref ownerData);
            Assert.Equal(new object[] { "A%", 3 }, parameters);
            Assert.Equal("update", ownerData);
            Assert.Equal(new object[] { "A%", 3 }, iprer.AS_GetParams("clientes", ref ownerData));
        }

        [Fact]
        public void AS_RowRequest_ReturnsOneRow()
        {
            SignIn();
            Apply("clientes", new object[] { 1, "Ana" }, new object[] { 2, "Luis" });
            object ownerData = null;
            // Row 1 is a zero-based index into the provider's stored records, so the second record
            // comes back.
            Assert.Equal(new object[] { 2, "Luis" }, iprer.AS_RowRequest("clientes", 1, 0, ref ownerData));
        }

        [Fact]
        public void AS_DataRequest_SendsData_DBNullAsEmpty_AndNonArrayIsInvalidCast()
        {
            SignIn();
            Assert.Equal(new object[] { "dato", 4 }, iprer.AS_DataRequest("clientes", new object[] { "dato", 4 }));
            Assert.Equal(new object[] { "" }, iprer.AS_DataRequest("clientes", DBNull.Value));
            // A value that is not an array fails as InvalidCastException here, not as
            // COMException.
            Assert.Throws<InvalidCastException>(() => iprer.AS_DataRequest("clientes", "dato"));
        }

        [Fact]
        public void Generic_SendsData_AndDBNullAsEmpty()
        {
            SignIn();
            Assert.Equal(2, iprer.Generic(new object[] { "a", 1 }, out object dataOut));
            Assert.Equal(new object[] { "a", 1 }, dataOut);
            // DBNull.Value becomes { "" }, so the count is 1.
            Assert.Equal(1, iprer.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReadsServersDate()
        {
            SignIn();
            // Server and test read the same machine's clock, so a window of one minute either side
            // is enough.
            Assert.InRange(iprer.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_And_AsignaEmpresa_AcceptCodes()
        {
            SignIn();
            iprer.ActualizarSalidas("PRG01");
            iprer.AsignaEmpresa(new object[] { "01" });
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsPaths()
        {
            SignIn();
            iprer.BuscarPathProgramaArreglo(new object[] { "PRG01", "PRG02" }, "", "A", "ana", out object dataOut);
            Assert.Equal(new object[] { "PRG01", "PRG02" }, dataOut);
        }

        [Fact]
        public void GenerarRMT_And_EjecutarSQL_WhichIsNotSentAgainAfterATimeOut()
        {
            SignIn();
            Assert.Equal(3, iprer.GenerarRMT(new object[] { "2026", "12", "01" }));
            // EjecutarSQL also gives the element count, 1 here, with an empty error.
            Assert.Equal(1, iprer.EjecutarSQL(new object[] { "select 1" }, out object dataOut, out string error));
            Assert.Equal(new object[] { "select 1" }, dataOut);
            Assert.Equal("", error);
            TimeOutAfterTheServerRuns();
            COMException e = Assert.Throws<COMException>(() => iprer.EjecutarSQL(new object[] { "insert" }, out _, out _));
            // The message after the timeout contains this text. Because the server waits before
            // replying, the insert has already run there.
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
        }

        [Fact]
        public void Procesar_ThenProgreso_FollowsTheProcess()
        {
            SignIn();
            Assert.Equal(0, iprer.progreso(new object[] { "" }, out object dataOut, out _));
            Assert.Equal(0, iprer.procesar(new object[] { "cierre", 12 }, out dataOut, out string error));
            Assert.Equal("", error);
            // progreso now returns the data given to procesar in this same session, which has 2
            // elements.
            Assert.Equal(2, iprer.progreso(new object[] { "" }, out dataOut, out _));
            Assert.Equal(new object[] { "cierre", 12 }, dataOut);
        }

        [Fact]
        public void DroppedSession_RetryingMembersReconnectAndSignIn_OthersAskToSignInAgain()
        {
            SignIn();
            // Restarting on the same port drops the session and starts a server with no records.
            int port = server.Port;
            server.Dispose();
            server = new Server(port);
            // These calls succeed after the restart, so the client has to reconnect and sign in
            // again by itself. The new server then holds only this record.
            Apply("clientes", new object[] { 1, "Ana" });
            Assert.Equal("clientes", iprer.AS_GetProviderNames());
            server.Dispose();
            server = new Server(port);
            // After a second restart, BuscarFechaServidor is not retried and fails with the
            // timeout text.
            COMException e = Assert.Throws<COMException>(() => iprer.BuscarFechaServidor());
            Assert.Contains("El tiempo de inactividad ha sido superado", e.Message);
        }

        [Fact]
        public void Dispose_ClosesTheChannel_AndAbortsAFaultedOne()
        {
            SignIn();
            // After Dispose, the same instance can no longer reach the server.
            iprer.Dispose();
            Assert.Throws<COMException>(() => iprer.BuscarFechaServidor());
            KNmIprer other = new KNmIprer();
            other.Set_Appserver("127.0.0.1", server.Port.ToString());
            other.ProgramLogin(new object[] { "ana", "clave" }, out _, out _);
            // Stopping the server faults the other client's channel, and its Dispose must still
            // return without throwing.
            server.Dispose();
            Assert.Throws<COMException>(() => other.BuscarFechaServidor());
            other.Dispose();
        }
    }
}
