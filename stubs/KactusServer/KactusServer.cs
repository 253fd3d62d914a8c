// Stand-in for the Kactus application server, which can't be had here: a WCF host of IKNmCarmgWCF
// at net.tcp://localhost:PORT/KNmCarmgWCF. Sessions log in, providers keep their packets in memory,
// and the other calls answer from what they receive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KNmCarmgBD.ServiceReference;

namespace KactusServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KactusService : IKNmCarmgWCF
    {
        static readonly Dictionary<string, List<byte[]>> Providers = new Dictionary<string, List<byte[]>>();
        // What the calls that answer nothing of it (AS_GetRecords' Params, ActualizarSalidas, AsignaEmpresa) received
        public static readonly List<string> Received = new List<string>();
        bool loggedIn;

        public static ServiceHost Open(int port)
        {
            ServiceHost host = new ServiceHost(typeof(KactusService));
            host.AddServiceEndpoint(typeof(IKNmCarmgWCF), new NetTcpBinding(SecurityMode.Transport), "net.tcp://localhost:" + port + "/KNmCarmgWCF");
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            Open(int.Parse(args[0]));
            Console.WriteLine("KactusServer listening on net.tcp://localhost:" + args[0] + "/KNmCarmgWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        void CheckLogin()
        {
            if (!loggedIn) throw new FaultException("La sesion no ha iniciado con ProgramLogin");
        }

        List<byte[]> Provider(string ProviderName)
        {
            CheckLogin();
            lock (Providers)
            {
                if (!Providers.ContainsKey(ProviderName)) throw new FaultException("Proveedor desconocido: " + ProviderName);
                return Providers[ProviderName];
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            lock (Providers)
            {
                if (!Providers.ContainsKey(ProviderName)) Providers[ProviderName] = new List<byte[]>();
                Providers[ProviderName].Add((byte[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            byte[][] packets;
            lock (Received) Received.Add("AS_GetRecords:" + ProviderName + ":" + (CommandText ?? "null") + ":" + string.Join("|", Params));
            lock (Providers) packets = (Count < 0 ? Provider(ProviderName) : Provider(ProviderName).Take(Count)).ToArray();
            RecsOut = packets.Length;
            return packets.SelectMany(p => p).ToArray();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return ProviderName + ":" + string.Join("|", Data);
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            lock (Providers) return string.Join(",", Providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Provider(ProviderName).Count;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            CheckLogin();
            OwnerData = RequestType;
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            CheckLogin();
            OwnerData = Params;
            Params = ProviderName + ":" + CommandText;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "Usuario no informado";
                return 1;
            }
            loggedIn = true;
            pDataOUT = new object[] { "Bienvenido " + pDataIN[0], pDataIN.Length };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
            lock (Received) Received.Add("ActualizarSalidas:" + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(p => (object)("/" + pStTipUsua + "/" + pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
            lock (Received) Received.Add("AsignaEmpresa:" + string.Join("|", pDataIN));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            return Echo(pDataIN, out pDataOUT, out pStError);
        }

        public int Procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            return Echo(pDataIn, out pDataOut, out pStError);
        }

        int Echo(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            pStError = "";
            return pDataIN.Length;
        }
    }
}
