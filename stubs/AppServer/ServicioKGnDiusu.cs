// Stand-in for the application server's service: each operation of IKGnDiusuWCF computed from what
// the call sends, over one SQLite database in memory. A provider's name is a table's name; a row
// travels as an object[] of its values, NULL as null.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Mono.Data.Sqlite;
using KGnDiusuBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class ServicioKGnDiusu : IKGnDiusuWCF
    {
        private static readonly SqliteConnection conexion = Abrir();
        private string usuario;
        private object empresa;

        private static SqliteConnection Abrir()
        {
            SqliteConnection nueva = new SqliteConnection("Data Source=:memory:");
            nueva.Open();
            return nueva;
        }

        /// <summary>
        /// Runs sql with valores bound as @p1, @p2…; returns its rows, or its column names when
        /// columnas is set.
        /// </summary>
        private static object[] Consultar(string sql, object[] valores, bool columnas = false)
        {
            lock (conexion)
            {
                using (SqliteCommand comando = new SqliteCommand(sql, conexion))
                {
                    for (int i = 0; valores != null && i < valores.Length; i++)
                        comando.Parameters.AddWithValue("@p" + (i + 1), valores[i]);
                    using (SqliteDataReader lector = comando.ExecuteReader())
                    {
                        if (columnas)
                            return Enumerable.Range(0, lector.FieldCount).Select(i => (object)lector.GetName(i)).ToArray();
                        List<object> filas = new List<object>();
                        while (lector.Read())
                        {
                            object[] fila = new object[lector.FieldCount];
                            lector.GetValues(fila);
                            filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                        }
                        return filas.ToArray();
                    }
                }
            }
        }

        private static string Valor(object[] datos, int i)
        {
            return datos != null && datos.Length > i ? Convert.ToString(datos[i]) : "";
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            List<object> errores = new List<object>();
            foreach (object[] fila in (object[])Delta)
            {
                try
                {
                    Consultar("insert into " + ProviderName + " values (" + string.Join(", ", fila.Select((v, i) => "@p" + (i + 1))) + ")", fila);
                }
                catch (Exception e)
                {
                    errores.Add(e.Message);
                }
            }
            ErrorCount = errores.Count;
            return errores.Count == 0 ? null : errores.ToArray();
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] filas = Consultar(CommandText == "" ? "select * from " + ProviderName : CommandText, Params);
            if (Count != -1)
                filas = filas.Take(Count).ToArray();
            RecsOut = filas.Length;
            return filas;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return new object[] { ProviderName }.Concat(Data).ToArray();
        }

        /// <summary>
        /// The tables' names in one string, separated by commas: the contract declares no known
        /// type for this operation, so its result can't be an array.
        /// </summary>
        public object AS_GetProviderNames()
        {
            return string.Join(",", Consultar("select name from sqlite_master where type = 'table'", null).Select(f => ((object[])f)[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Consultar("select * from " + ProviderName, null, true);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            string primera = (string)Consultar("select * from " + ProviderName, null, true)[0];
            return Consultar("select * from " + ProviderName + " where " + primera + " = @p1 limit 1", new object[] { Row }).FirstOrDefault();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Consultar(CommandText, (object[])Params);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[0];
            pStError = Valor(pDataIN, 0) == "" ? "Falta el usuario" : Valor(pDataIN, 1) == "" ? "Falta la clave" : "";
            if (pStError != "")
                return 1;
            usuario = Valor(pDataIN, 0);
            pDataOUT = new object[] { usuario };
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { usuario, empresa }.Concat(pDataIN).ToArray();
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Consultar("create table if not exists salidas (usuario, programa, fecha); insert into salidas values (@p1, @p2, @p3)", new object[] { usuario, pStCodProg, DateTime.Now });
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = pArrPrograma.Select(p => (object)(p + ".exe" + (string.IsNullOrEmpty(pStParams) ? "" : " " + pStParams))).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            empresa = pDataIN[0];
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pStError = "";
            try
            {
                pDataOUT = Consultar(Valor(pDataIN, 0), pDataIN.Skip(1).ToArray());
                return 0;
            }
            catch (Exception e)
            {
                pDataOUT = new object[0];
                pStError = e.Message;
                return 1;
            }
        }
    }
}
