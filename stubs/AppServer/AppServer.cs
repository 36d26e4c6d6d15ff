// Stand-in for the application server, which is not on these machines: a plain WCF host of
// IKAcAcupoWCF that lets the bridge run. It does none of the real server's work; each answer is
// the call's arguments and the session's state, so a caller can check what went through.
using System;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using KAcAcupoBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServer : IKAcAcupoWCF
    {
        string user, company, lastExit;

        /// <summary>Usage: AppServer.exe HOST:PORT SERVICE. Runs until stopped.</summary>
        static void Main(string[] args)
        {
            Open(args[0], args[1]);
            Console.WriteLine("Stand-in application server on net.tcp://" + args[0] + "/" + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static ServiceHost Open(string hostPort, string service)
        {
            var host = new ServiceHost(typeof(AppServer));
            host.AddServiceEndpoint(typeof(IKAcAcupoWCF), new NetTcpBinding(SecurityMode.None),
                                    "net.tcp://" + hostPort + "/" + service);
            host.Open();
            return host;
        }

        static string Show(object value)
        {
            if (value is byte[] bytes) { return "byte[" + BitConverter.ToString(bytes) + "]"; }
            if (value is object[] items) { return "{" + string.Join(", ", items.Select(Show)) + "}"; }
            return value == null ? "null" : value.ToString();
        }

        /// <summary>Prints the call and returns the same line, which serves as the answer.</summary>
        string Print(string operation, object[] args)
        {
            string line = operation + " [" + user + " " + company + " " + lastExit + "] " + Show(args);
            Console.WriteLine(line);
            return line;
        }

        string Received(string operation, params object[] args)
        {
            string line = Print(operation, args);
            if (user == null) { throw new FaultException(operation + ": no user has logged in on this session"); }
            return line;
        }

        string ReceivedFor(string operation, string providerName, params object[] args)
        {
            string line = Received(operation, new object[] { providerName }.Concat(args).ToArray());
            if (string.IsNullOrEmpty(providerName)) { throw new FaultException(operation + ": the provider name is empty"); }
            return line;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Print("ProgramLogin", pDataIN);
            string name = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(name))
            {
                pDataOUT = new object[0];
                pStError = "ProgramLogin: no user was given";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            OwnerData = ReceivedFor("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string line = ReceivedFor("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = Count;
            OwnerData = line;
            return line;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return ReceivedFor("AS_DataRequest", ProviderName, new object[] { Data });
        }

        public object AS_GetProviderNames()
        {
            return Received("AS_GetProviderNames");
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return OwnerData = ReceivedFor("AS_GetParams", ProviderName, OwnerData);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return OwnerData = ReceivedFor("AS_RowRequest", ProviderName, Row, RequestType, OwnerData);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            OwnerData = ReceivedFor("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Received("Generic", pDataIN) };
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Received("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Received("ActualizarSalidas", pStCodProg);
            lastExit = pStCodProg;
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Received("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua) };
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Received("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Received("AsignaEmpresa", pDataIN);
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[] { Received("EjecutarSQL", pDataIN) };
            pStError = "";
            return pDataIN.Length;
        }
    }
}
