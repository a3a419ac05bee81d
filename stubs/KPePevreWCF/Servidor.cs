// Stand-in for the KPePevreWCF service of the Kactus application server, a whole ERP server that is not
// rebuilt here: it answers KPePevreBD's calls with values computed from what it is given.
// Start: mono KPePevreWCF.exe <port> <user> <password>
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KactusDiscovery;
using KPePevreBD.ServiceReference;

namespace KPePevreWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKPePevreWCF
    {
        private static string g_usuario;
        private static string g_clave;
        private static readonly Dictionary<string, List<object>> g_filas = new Dictionary<string, List<object>>();
        private static readonly Dictionary<string, object> g_params = new Dictionary<string, object>();
        private bool g_ingreso;
        private object g_empresa;

        public static ServiceHost Abrir(int puerto, string usuario, string clave)
        {
            g_usuario = usuario;
            g_clave = clave;
            var host = new ServiceHost(typeof(Servidor));
            KnownTypesBehavior.Apply(host.AddServiceEndpoint(typeof(IKPePevreWCF), new NetTcpBinding(SecurityMode.Transport),
                "net.tcp://localhost:" + puerto + "/" + typeof(IKPePevreWCF).Name).Contract);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            var host = Abrir(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("KPePevreWCF escucha en el puerto " + args[0] + "; Enter para terminar");
            Console.ReadLine();
            host.Close();
        }

        private void Registra(string operacion, object primero)
        {
            Console.WriteLine(operacion + " " + (primero is object[] ? string.Join(",", (object[]) primero) : primero));
            if (!g_ingreso && operacion != "ProgramLogin")
            {
                throw new FaultException("La sesion no ha ingresado: llame primero a ProgramLogin");
            }
        }

        // Callers hold the lock on g_filas
        private static List<object> Filas(string ProviderName)
        {
            if (!g_filas.ContainsKey(ProviderName)) g_filas[ProviderName] = new List<object>();
            return g_filas[ProviderName];
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Registra("AS_ApplyUpdates", ProviderName);
            lock (g_filas) Filas(ProviderName).Add(Delta);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Registra("AS_GetRecords", ProviderName);
            lock (g_filas)
            {
                g_params[ProviderName] = Params;
                var filas = Filas(ProviderName).Take(Count >= 0 ? Count : int.MaxValue).ToArray();
                RecsOut = filas.Length;
                return filas;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Registra("AS_DataRequest", ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Registra("AS_GetProviderNames", null);
            // The contract gives this operation no known types: the names go as one text
            lock (g_filas) return string.Join(",", g_filas.Keys.ToArray());
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Registra("AS_GetParams", ProviderName);
            lock (g_filas) return g_params.ContainsKey(ProviderName) ? g_params[ProviderName] : null;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Registra("AS_RowRequest", ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Registra("AS_Execute", ProviderName);
            lock (g_filas) g_params[ProviderName] = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registra("ProgramLogin", pDataIN[0]);
            g_ingreso = g_usuario.Equals(pDataIN[0]) && g_clave.Equals(pDataIN[1]);
            pDataOUT = g_ingreso ? new object[] { g_usuario } : new object[0];
            pStError = g_ingreso ? "" : "Usuario o clave incorrectos";
            return g_ingreso ? 0 : 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Registra("Generic", pDataIN);
            pDataOUT = new object[] { g_usuario, g_empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Registra("BuscarFechaServidor", null);
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Registra("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Registra("BuscarPathProgramaArreglo", pArrPrograma);
            pDataOUT = pArrPrograma.Concat(new object[] { pStParams, pStTipUsua, pStCodUsua }).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Registra("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Registra("AsignaEmpresa", pDataIN);
            g_empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Registra("EjecutarSQL", pDataIN);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
