// Stand-in for the application server's service: one instance per session, each answer computed
// from what it was sent. Records and parameters are kept by provider name in the Server.
namespace AppServer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using KNmIprerBD.ServiceReference;

    class Service : IKNmIprerWCF
    {
        readonly Server server;
        string user;
        object[] process;

        public Service(Server server)
        {
            this.server = server;
        }

        void SignedIn()
        {
            if (user == null)
                throw new FaultException("La sesión no ha ingresado: llame primero a ProgramLogin");
        }

        object[] Records(string ProviderName)
        {
            SignedIn();
            lock (server)
                return server.Records.TryGetValue(ProviderName, out List<object> records) ? records.ToArray() : new object[0];
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN[0] as string, password = pDataIN[1] as string;
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password))
            {
                pDataOUT = null;
                pStError = "El usuario o la contraseña están vacíos";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            SignedIn();
            lock (server)
            {
                if (!server.Records.TryGetValue(ProviderName, out List<object> records))
                    server.Records[ProviderName] = records = new List<object>();
                records.Add(Delta);
            }
            ErrorCount = 0;
            return null;
        }

        /// <summary>
        /// The contract gives this operation no known types, so the names come back as one string,
        /// separated by commas.
        /// </summary>
        public object AS_GetProviderNames()
        {
            SignedIn();
            lock (server)
                return string.Join(",", server.Records.Keys);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] records = Records(ProviderName);
            if (Count != -1)
                records = records.Take(Count).ToArray();
            RecsOut = records.Length;
            OwnerData = new object[] { CommandText, Params };
            return records;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Records(ProviderName)[Convert.ToInt32(Row)];
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            SignedIn();
            lock (server)
                server.Params[ProviderName] = Params;
            OwnerData = CommandText;
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            SignedIn();
            lock (server)
                return server.Params.TryGetValue(ProviderName, out object Params) ? Params : null;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            SignedIn();
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            SignedIn();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            return Generic(pDataIN, out pDataOUT);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Generic(pArrPrograma, out pDataOUT);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Generic(pDataIN, out _);
        }

        public DateTime BuscarFechaServidor()
        {
            SignedIn();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            SignedIn();
            if (string.IsNullOrEmpty(pStCodProg))
                throw new FaultException("El código del programa está vacío");
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            SignedIn();
            if (string.IsNullOrEmpty(Convert.ToString(pDataIN[0])))
                throw new FaultException("El código de la empresa está vacío");
        }

        public int procesar(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            SignedIn();
            process = pDataIn;
            pDataOut = pDataIn;
            pStError = "";
            return 0;
        }

        public int progreso(object[] pDataIn, out object[] pDataOut, out string pStError)
        {
            SignedIn();
            pDataOut = process ?? new object[0];
            pStError = "";
            return pDataOut.Length;
        }
    }
}
