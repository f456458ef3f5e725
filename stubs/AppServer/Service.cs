// Stand-in for the application server's service behind IKNmRcNSwWCF: one object per connection,
// answering plainly from what it receives. No database stands behind it.
using System;
using System.Collections.Generic;
using System.Linq;
using KNmRcNSwBD.ServiceReference;

namespace AppServer
{
    /// <summary>
    /// A named list of records, a record being an object array.
    /// </summary>
    class Provider
    {
        public readonly List<object[]> Records = new List<object[]>();
        // What the last AS_GetRecords or AS_Execute received.
        public object[] Params = new object[0];
    }

    class Service : IKNmRcNSwWCF
    {
        readonly Dictionary<string, Provider> providers;
        readonly string user;
        readonly string password;
        object[] company;

        public Service(Dictionary<string, Provider> providers, string user, string password)
        {
            this.providers = providers;
            this.user = user;
            this.password = password;
        }

        /// <summary>True once a ProgramLogin has succeeded on this session.</summary>
        public bool Open { get; private set; }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            bool ok = pDataIN.Length >= 2 && user.Equals(pDataIN[0]) && password.Equals(pDataIN[1]);
            Open |= ok;
            pDataOUT = ok ? new object[] { user } : new object[0];
            pStError = ok ? "" : "El usuario o la contraseña no son correctos";
            return ok ? 0 : 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (providers)
            {
                if (!providers.TryGetValue(ProviderName, out Provider provider))
                    providers[ProviderName] = provider = new Provider();
                provider.Records.AddRange(((object[])Delta).Cast<object[]>());
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (providers)
            {
                Provider provider = Find(ProviderName);
                object[] values = provider.Params = Params;
                object[] found = provider.Records.Where(r => Holds(r, values)).Take(Count < 0 ? int.MaxValue : Count).ToArray<object>();
                RecsOut = found.Length;
                return found;
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Data;
        }

        /// <summary>
        /// The contract knows no array type for this operation, so the names go as one string,
        /// separated by commas.
        /// </summary>
        public object AS_GetProviderNames()
        {
            lock (providers)
                return string.Join(",", providers.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (providers)
                return Find(ProviderName).Params;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object[] values = Values(Row);
            lock (providers)
                return Find(ProviderName).Records.FirstOrDefault(r => Holds(r, values));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            lock (providers)
            {
                Provider provider = Find(ProviderName);
                object[] values = provider.Params = Values(Params);
                provider.Records.RemoveAll(r => Holds(r, values));
            }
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
            Console.WriteLine("Salidas actualizadas del programa " + pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(programa => programa + ".exe " + pStParams).ToArray<object>();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            company = pDataIN;
            Console.WriteLine("Empresa asignada: " + string.Join(", ", company));
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }

        Provider Find(string name)
        {
            if (!providers.TryGetValue(name, out Provider provider))
                throw new KeyNotFoundException("El proveedor " + name + " no existe");
            return provider;
        }

        static object[] Values(object value)
        {
            return value as object[] ?? new[] { value };
        }

        /// <summary>
        /// Whether the record holds every value other than "".
        /// </summary>
        static bool Holds(object[] record, object[] values)
        {
            return values.All(v => "".Equals(v) || record.Contains(v));
        }
    }
}
