// Stand-in for the application server's service (see Program.cs): the providers are kept in
// memory, shared by all sessions and empty at start; no database, no configuration.
using System;
using System.Collections.Generic;
using System.Linq;
using KNmTraopBD.ServiceReference;


namespace AppServer
{
    public class Service : IKNmTraopWCF
    {
        static readonly Dictionary<string, List<object>> Providers = new Dictionary<string, List<object>>();
        static readonly Dictionary<string, object> ProviderParams = new Dictionary<string, object>();

        /// <summary>
        /// The user of this session once ProgramLogin succeeds; until then every other call fails.
        /// </summary>
        public string User { get; private set; }
        string company = "";

        static object[] Rows(string ProviderName)
        {
            lock (Providers)
            {
                if (!Providers.TryGetValue(ProviderName, out List<object> rows))
                {
                    throw new Exception("Proveedor desconocido: " + ProviderName);
                }
                return rows.ToArray();
            }
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (Providers)
            {
                if (!Providers.TryGetValue(ProviderName, out List<object> rows))
                {
                    Providers[ProviderName] = rows = new List<object>();
                }
                rows.AddRange((object[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] rows = Rows(ProviderName);
            if (Count != -1)
            {
                rows = rows.Take(Count).ToArray();
            }
            RecsOut = rows.Length;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        public object AS_GetProviderNames()
        {
            lock (Providers)
            {
                return Providers.Keys.OrderBy(name => name, StringComparer.Ordinal).ToArray<object>();
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (Providers)
            {
                return ProviderParams.TryGetValue(ProviderName, out object parameters) ? parameters : null;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object key = ((object[])Row)[0];
            return Rows(ProviderName).FirstOrDefault(row => Equals(((object[])row)[0], key));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Console.WriteLine(User + " AS_Execute " + ProviderName + ": " + CommandText);
            lock (Providers)
            {
                ProviderParams[ProviderName] = Params;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            if (pDataIN.Length < 2 || string.IsNullOrEmpty(Convert.ToString(pDataIN[1])))
            {
                pDataOUT = new object[0];
                pStError = "Usuario o clave no válidos";
                return 1;
            }
            User = Convert.ToString(pDataIN[0]);
            pDataOUT = new object[] { User };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Console.WriteLine(User + " ActualizarSalidas: " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(code => (object)(company + "/" + code + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Console.WriteLine(User + " GenerarRMT: " + string.Join(", ", pDataIN));
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = Convert.ToString(pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string sql = Convert.ToString(pDataIN[0]);
            if (sql == "")
            {
                pDataOUT = new object[0];
                pStError = "Sentencia vacía";
                return 1;
            }
            Console.WriteLine(User + " EjecutarSQL: " + sql);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }
}
