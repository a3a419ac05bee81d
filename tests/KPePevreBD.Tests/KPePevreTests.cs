/*
 * Runs KPePevre against the KPePevreWCF service hosted in the same process. Each test's
 * constructor finds a free loopback port, opens the service there with user ana and password
 * secreto, points a client at it and logs in; Dispose disposes the client and aborts the host.
 * Most tests check that arguments come back as the service echoes or combines them. Others close
 * or restart the host and expect failures as COMException carrying the service's text, and after a
 * restart a renewed login or its rejection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KPePevreBD;
using KPePevreWCF;
using Xunit;

namespace KPePevreBD.Tests
{
    public class KPePevreTests : IDisposable
    {
        private readonly int puerto;
        private ServiceHost host;
        private readonly KPePevre kpevre;

        public KPePevreTests()
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once so the
            // service can bind that number.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint) libre.LocalEndpoint).Port;
            libre.Stop();
            host = Servidor.Abrir(puerto, "ana", "secreto");
            kpevre = Nuevo();
            object datos;
            string error;
            // Every test starts from a logged-in session, since the service refuses any other call
            // on a session until ProgramLogin succeeds.
            Assert.Equal(0, kpevre.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
        }

        public void Dispose()
        {
            kpevre.Dispose();
            // Abort ends the host without waiting for open sessions to close.
            host.Abort();
        }

        private KPePevre Nuevo()
        {
            var nuevo = new KPePevre();
            nuevo.Set_Appserver("localhost", puerto.ToString());
            return nuevo;
        }

        /// <summary>
        /// Opens a new host on the same port, so existing client sessions lose their logged-in
        /// state, which the restart tests rely on.
        /// </summary>
        private void Reinicia(string clave)
        {
            host.Close();
            host = Servidor.Abrir(puerto, "ana", clave);
        }

        [Fact]
        public void ProgramLogin_DevuelveUsuarioOError()
        {
            object datos;
            string error;
            // Fresh clients are used so a failed login leaves kpevre's session intact; with the
            // host closed, login reports 1 and an error instead of throwing.
            Assert.Equal(0, Nuevo().ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
            Assert.Equal(new object[] { "ana" }, datos);
            Assert.Equal(1, Nuevo().ProgramLogin(new object[] { "ana", "mala" }, out datos, out error));
            Assert.Equal("Usuario o clave incorrectos", error);
            host.Close();
            Assert.Equal(1, kpevre.ProgramLogin(new object[] { "ana", "secreto" }, out datos, out error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void AsignaEmpresa_LuegoGeneric()
        {
            kpevre.AsignaEmpresa(new object[] { "E01" });
            object datos;
            // The service returns the input count, 2, and puts the session's user and company
            // ahead of the inputs: ana, E01, a, 7.
            Assert.Equal(2, kpevre.Generic(new object[] { "a", 7 }, out datos));
            Assert.Equal(new object[] { "ana", "E01", "a", 7 }, datos);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFecha()
        {
            // A window of one minute either side of the local clock works because client and
            // service share the machine.
            Assert.InRange(kpevre.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            // The service logs each call to the console in this process, so capturing Console.Out
            // proves the call arrived; the writer is restored even if the call throws.
            var salida = new StringWriter();
            var anterior = Console.Out;
            Console.SetOut(salida);
            try
            {
                kpevre.ActualizarSalidas("P01");
            }
            finally
            {
                Console.SetOut(anterior);
            }
            Assert.Contains("ActualizarSalidas P01", salida.ToString());
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveProgramaYParametros()
        {
            object datos;
            kpevre.BuscarPathProgramaArreglo(new object[] { "P01" }, "par", "T", "U1", out datos);
            Assert.Equal(new object[] { "P01", "par", "T", "U1" }, datos);
        }

        [Fact]
        public void GenerarRMT_DevuelveElResultado()
        {
            // The service returns the number of items sent, so three items give 3.
            Assert.Equal(3, kpevre.GenerarRMT(new object[] { 1, 2, 3 }));
        }

        [Fact]
        public void EjecutarSQL_DevuelveDatos()
        {
            object datos;
            string error;
            Assert.Equal(0, kpevre.EjecutarSQL(new object[] { "select 1" }, out datos, out error));
            Assert.Equal(new object[] { "select 1" }, datos);
            Assert.Equal("", error);
        }

        [Fact]
        public void Proveedor_GuardaYLeeFilas()
        {
            int errores, leidas;
            object dueno = "", parametros = DBNull.Value;
            // A null result from the service is expected to reach the caller as DBNull.Value.
            Assert.Equal(DBNull.Value, kpevre.AS_ApplyUpdates("pFilas", "f1", 0, out errores, ref dueno));
            kpevre.AS_ApplyUpdates("pFilas", "f2", 0, out errores, ref dueno);
            // Count -1 takes every stored row, f1 and f2; Count 1 takes only the first.
            Assert.Equal(new object[] { "f1", "f2" }, kpevre.AS_GetRecords("pFilas", -1, out leidas, 0, null, ref parametros, ref dueno));
            Assert.Equal(2, leidas);
            Assert.Equal(new object[] { "f1" }, kpevre.AS_GetRecords("pFilas", 1, out leidas, 0, null, ref parametros, ref dueno));
            // Names arrive as one comma-joined string, and the row store is static and shared by
            // all tests, so only membership is checked.
            Assert.Contains("pFilas", ((string) kpevre.AS_GetProviderNames()).Split(','));
        }

        [Fact]
        public void Proveedor_ParametrosYPeticiones()
        {
            object dueno = "", parametros = new object[] { "x", 1 };
            kpevre.AS_Execute("pExec", "update", ref parametros, ref dueno);
            Assert.Equal(new object[] { "x", 1 }, kpevre.AS_GetParams("pExec", ref dueno));
            Assert.Equal("fila", kpevre.AS_RowRequest("pExec", "fila", 0, ref dueno));
            // DBNull.Value sent as data is expected back as an array holding one empty string.
            Assert.Equal(new object[] { "" }, kpevre.AS_DataRequest("pExec", DBNull.Value));
        }

        [Fact]
        public void LlamadaSinIngreso_LanzaComExceptionConElTextoDelServidor()
        {
            // A client that never logged in gets the service's fault text wrapped in a
            // COMException.
            var ex = Assert.Throws<COMException>(() => Nuevo().GenerarRMT(new object[0]));
            Assert.Contains("no ha ingresado", ex.Message);
        }

        [Fact]
        public void TrasReiniciarElServidor_IngresaDeNuevo()
        {
            Reinicia("secreto");
            object datos, dueno = "", parametros = DBNull.Value;
            string error;
            int leidas, errores;
            // After each restart the first call is expected to fail with an inactivity message,
            // and the next to succeed after a fresh login.
            var ex = Assert.Throws<COMException>(() => kpevre.EjecutarSQL(new object[] { "s" }, out datos, out error));
            Assert.Contains("El tiempo de inactividad", ex.Message);
            Assert.Equal(0, kpevre.EjecutarSQL(new object[] { "s" }, out datos, out error));
            Reinicia("secreto");
            Assert.Throws<COMException>(() => kpevre.AS_ApplyUpdates("pReinicio", "d1", 0, out errores, ref dueno));
            Reinicia("secreto");
            // Right after a restart this call is expected to return without throwing, with 0 rows
            // for pReinicio.
            kpevre.AS_GetRecords("pReinicio", -1, out leidas, 0, "", ref parametros, ref dueno);
            Assert.Equal(0, leidas);
            Reinicia("secreto");
            ex = Assert.Throws<COMException>(() => kpevre.Generic(new object[0], out datos));
            Assert.Contains("El tiempo de inactividad", ex.Message);
        }

        [Fact]
        public void TrasReiniciarElServidor_RechazaElIngreso()
        {
            Reinicia("otra");
            object datos;
            string error;
            var ex = Assert.Throws<COMException>(() => kpevre.EjecutarSQL(new object[] { "s" }, out datos, out error));
            // The restarted service has a different password, so the renewed login is rejected and
            // the message is exactly the service's login error.
            Assert.Equal("Usuario o clave incorrectos", ex.Message);
        }

        [Fact]
        public void Dispose_CierraLaConexion()
        {
            kpevre.Dispose();
            // A disposed client must fail with COMException instead of reaching the service.
            Assert.Throws<COMException>(() => kpevre.BuscarFechaServidor());
        }
    }
}
