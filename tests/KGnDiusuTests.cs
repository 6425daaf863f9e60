/*
 * Exercises KGnDiusu end to end over net.tcp against ServidorAplicacion, which the static
 * initializers start once on a free loopback port. Each test logs in through Conectar, builds its
 * own tables through Sql, calls one operation and checks what comes back, including how the client
 * turns DBNull, single values and a null CommandText into what ServicioKGnDiusu receives.
 * ServicioKGnDiusu keeps one static in-memory SQLite database, so tables outlive each test and
 * each restart of the host. CanalVencido_ReconectaOFalla assigns a new host to the static
 * servidor, and the tests after it use that one.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using AppServer;
using KGnDiusuBD;
using Xunit;

// The stand-in server is closed and opened again by some tests: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Drives KGnDiusu as the desktop client does, against the stand-in application server hosted
    /// in this process. The tests share one database, so each uses its own tables.
    /// </summary>
    public class KGnDiusuTests
    {
        /// <summary>
        /// The text expected in COMException messages after a timeout or a lost channel, right
        /// after the exception's type name.
        /// </summary>
        private const string Inactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Static fields initialize in textual order, so this must stay above servidor, which reads
        /// the port.
        /// </summary>
        private static readonly int puerto = PuertoLibre();
        /// <summary>
        /// Not readonly: CanalVencido_ReconectaOFalla closes this host and opens another on the
        /// same port.
        /// </summary>
        private static ServidorAplicacion servidor = new ServidorAplicacion(puerto);

        private static int PuertoLibre()
        {
            // Binding port 0 lets the OS pick an unused loopback port; stopping the listener at
            // once leaves that number for the server to bind.
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int libre = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return libre;
        }

        /// <summary>
        /// Logs in as ana and ignores the result, so Conectar("") gives a client whose login was
        /// refused; otroPuerto 0 selects the shared server.
        /// </summary>
        private static KGnDiusu Conectar(string clave = "clave", int otroPuerto = 0)
        {
            KGnDiusu kg = new KGnDiusu();
            kg.Set_Appserver("net.tcp://localhost:" + (otroPuerto == 0 ? puerto : otroPuerto), "KGnDiusuWCF");
            object datos;
            string error;
            kg.ProgramLogin(new object[] { "ana", clave }, out datos, out error);
            return kg;
        }

        private static object[] Sql(KGnDiusu kg, params object[] datos)
        {
            object filas;
            string error;
            Assert.Equal(0, kg.EjecutarSQL(datos, out filas, out error));
            return (object[])filas;
        }

        /// <summary>
        /// Count -1 asks for every row; the client is expected to hand Params back as an empty
        /// string.
        /// </summary>
        private static object[] Leer(KGnDiusu kg, string proveedor, object parametros, string sql = null)
        {
            int leidos;
            object dueno = null;
            object filas = kg.AS_GetRecords(proveedor, -1, out leidos, 0, sql, ref parametros, ref dueno);
            Assert.Equal("", parametros);
            return (object[])filas;
        }

        [Fact]
        public void ProgramLogin_AceptaYRechaza()
        {
            using (KGnDiusu kg = Conectar())
            {
                object datos;
                string error;
                Assert.Equal(0, kg.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
                Assert.Equal(new object[] { "ana" }, datos);
                Assert.Equal(1, kg.ProgramLogin(new object[] { "ana", "" }, out datos, out error));
                Assert.Equal("Falta la clave", error);
            }
        }

        [Fact]
        public void AS_GetRecords_DevuelveFilasYRecsOut()
        {
            using (KGnDiusu kg = Conectar())
            {
                Sql(kg, "create table registros (id, nombre); insert into registros values (1, 'a'), (2, null), (3, 'c')");
                int leidos;
                object parametros = new object[] { 1 };
                object dueno = null;
                object filas = kg.AS_GetRecords("registros", 1, out leidos, 0, "select * from registros where id > @p1", ref parametros, ref dueno);
                // Count 1 keeps the first match: ids above 1 are 2 and 3, so the row with id 2
                // remains; SQLite returns integers as long and NULL as null.
                Assert.Equal(new object[] { new object[] { 2L, null } }, filas);
                Assert.Equal(1, leidos);
            }
        }

        [Fact]
        public void AS_GetRecords_NormalizaCommandTextYParams()
        {
            using (KGnDiusu kg = Conectar())
            {
                Sql(kg, "create table normales (id); insert into normales values (5), (6)");
                // DBNull.Value as Params and a null CommandText are expected to give the whole
                // table, which ServicioKGnDiusu only returns for an empty CommandText.
                Assert.Equal(2, Leer(kg, "normales", DBNull.Value).Length);
                // A single value rather than an array is expected to bind as @p1, so only id 5
                // matches.
                Assert.Equal(new object[] { new object[] { 5L } }, Leer(kg, "normales", 5, "select * from normales where id = @p1"));
            }
        }

        [Fact]
        public void AS_ApplyUpdates_GuardaFilasYDevuelveDBNull()
        {
            using (KGnDiusu kg = Conectar())
            {
                Sql(kg, "create table cambios (id, nombre)");
                int errores;
                object dueno = null;
                object resultado = kg.AS_ApplyUpdates("cambios", new object[] { new object[] { 1, "a" }, new object[] { 2, "b" } }, -1, out errores, ref dueno);
                // ServicioKGnDiusu returns null when every row inserts; the client is expected to
                // pass that on as DBNull.Value.
                Assert.Same(DBNull.Value, resultado);
                Assert.Equal(0, errores);
                Assert.Equal(new object[] { new object[] { 1L, "a" }, new object[] { 2L, "b" } }, Sql(kg, "select * from cambios"));
            }
        }

        [Fact]
        public void AS_GetProviderNamesYAS_GetParams()
        {
            using (KGnDiusu kg = Conectar())
            {
                Sql(kg, "create table proveedores (codigo, nombre)");
                // The provider names arrive as one comma-separated string.
                Assert.Contains("proveedores", ((string)kg.AS_GetProviderNames()).Split(','));
                object dueno = null;
                // The column names come back in table order.
                Assert.Equal(new object[] { "codigo", "nombre" }, kg.AS_GetParams("proveedores", ref dueno));
            }
        }

        [Fact]
        public void AS_DataRequestYAS_RowRequest()
        {
            using (KGnDiusu kg = Conectar())
            {
                Sql(kg, "create table pedidos (id, nombre); insert into pedidos values (1, 'a'), (2, 'b')");
                // The provider's name is echoed ahead of the data.
                Assert.Equal(new object[] { "pedidos", 1, "x" }, kg.AS_DataRequest("pedidos", new object[] { 1, "x" }));
                // DBNull.Value as Data is expected to arrive as one empty string, and a bare
                // non-array value to throw InvalidCastException.
                Assert.Equal(new object[] { "pedidos", "" }, kg.AS_DataRequest("pedidos", DBNull.Value));
                Assert.Throws<InvalidCastException>(() => kg.AS_DataRequest("pedidos", 1));
                object dueno = null;
                // The row is matched on the first column, id, so 2 selects (2, "b").
                Assert.Equal(new object[] { 2L, "b" }, kg.AS_RowRequest("pedidos", 2, 0, ref dueno));
            }
        }

        [Fact]
        public void AS_Execute_CambiaLosDatos()
        {
            using (KGnDiusu kg = Conectar())
            {
                Sql(kg, "create table ejecutados (id)");
                object parametros = new object[] { 7 };
                object dueno = null;
                kg.AS_Execute("ejecutados", "insert into ejecutados values (@p1)", ref parametros, ref dueno);
                Assert.Equal(new object[] { new object[] { 7L } }, Sql(kg, "select * from ejecutados"));
            }
        }

        [Fact]
        public void AsignaEmpresaYGeneric()
        {
            using (KGnDiusu kg = Conectar())
            {
                kg.AsignaEmpresa(new object[] { "E01" });
                object datos;
                Assert.Equal(2, kg.Generic(new object[] { 1, "x" }, out datos));
                // The session's user and company come ahead of the input, and the return value is
                // the input's length.
                Assert.Equal(new object[] { "ana", "E01", 1, "x" }, datos);
                // DBNull.Value counts as one empty string, hence 1 and a trailing ""; a plain
                // string throws instead.
                Assert.Equal(1, kg.Generic(DBNull.Value, out datos));
                Assert.Equal(new object[] { "ana", "E01", "" }, datos);
                Assert.Throws<InvalidCastException>(() => kg.Generic("x", out datos));
            }
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaActual()
        {
            using (KGnDiusu kg = Conectar())
            {
                // Server and test read the same machine's clock, so a minute either way is ample.
                Assert.InRange(kg.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            }
        }

        [Fact]
        public void ActualizarSalidas_RegistraLaSalida()
        {
            using (KGnDiusu kg = Conectar())
            {
                kg.ActualizarSalidas("NOM001");
                // The first ActualizarSalidas call creates salidas; filtering on the program keeps
                // rows from other tests out.
                object[] fila = (object[])Sql(kg, "select usuario, programa from salidas where programa = @p1", "NOM001")[0];
                Assert.Equal(new object[] { "ana", "NOM001" }, fila);
            }
        }

        [Fact]
        public void BuscarPathProgramaArreglo_GeneraLasRutas()
        {
            using (KGnDiusu kg = Conectar())
            {
                object rutas;
                kg.BuscarPathProgramaArreglo(new object[] { "NOM001", "NOM002" }, "-a", "U", "ana", out rutas);
                // Each program name gets ".exe" and, since the parameters aren't empty, a space
                // and those parameters.
                Assert.Equal(new object[] { "NOM001.exe -a", "NOM002.exe -a" }, rutas);
            }
        }

        [Fact]
        public void GenerarRMT_CuentaLosDatos()
        {
            using (KGnDiusu kg = Conectar())
            {
                // The answer is the number of items sent.
                Assert.Equal(3, kg.GenerarRMT(new object[] { 1, 2, 3 }));
            }
        }

        [Fact]
        public void EjecutarSQL_FilasYError()
        {
            using (KGnDiusu kg = Conectar())
            {
                // 2 and "x" bind to @p1 and @p2, so the row is 3 (as long) and "x".
                Assert.Equal(new object[] { new object[] { 3L, "x" } }, Sql(kg, "select @p1 + 1, @p2", 2, "x"));
                object filas;
                string error;
                Assert.Equal(1, kg.EjecutarSQL(new object[] { "select * from inexistente" }, out filas, out error));
                // A failing statement gives status 1 with SQLite's message in error, not an
                // exception.
                Assert.Contains("no such table: inexistente", error);
            }
        }

        [Fact]
        public void TiempoAgotado_ReconectaSinRepetirLosCambios()
        {
            // A server of its own: Mono's keeps the sessions whose client timed out, and then drops a
            // new connection that comes from one of their ports.
            int propio = PuertoLibre();
            // Closed at the end of the test; its port differs from the shared server's.
            ServidorAplicacion lento = new ServidorAplicacion(propio);
            using (KGnDiusu kg = Conectar("clave", propio))
            {
                // Each insert into lentos keeps the server busy for a few seconds, longer than the client waits.
                Sql(kg, "create table lentos (id); create table numeros (n); insert into numeros with recursive c(x) as (select 1 union all select x + 1 from c where x < 500) select x from c; "
                    + "create trigger lento after insert on lentos begin select count(*) from numeros a, numeros b, numeros c; end");
                // With 500 rows in numeros, the trigger's count walks 500 × 500 × 500 =
                // 125,000,000 joined rows per insert. The test relies on KGnDiusu keeping its
                // channel in a private instance field named com that casts to IContextChannel.
                FieldInfo com = typeof(KGnDiusu).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance);
                ((IContextChannel)com.GetValue(kg)).OperationTimeout = TimeSpan.FromMilliseconds(500);
                object filas;
                string error;
                // The 500 ms limit expires first, and the timeout is expected to surface as a
                // COMException with the inactivity text after two spaces.
                COMException e = Assert.Throws<COMException>(() => kg.EjecutarSQL(new object[] { "insert into lentos values (1)" }, out filas, out error));
                Assert.Equal("System.TimeoutException  " + Inactividad, e.Message);
                ((IContextChannel)com.GetValue(kg)).OperationTimeout = TimeSpan.FromMilliseconds(500);
                int errores;
                object dueno = null;
                // com is read again and given 500 ms once more, so this call times out too; here
                // the text follows the type name with no space.
                e = Assert.Throws<COMException>(() => kg.AS_ApplyUpdates("lentos", new object[] { new object[] { 2 } }, -1, out errores, ref dueno));
                Assert.Equal("System.TimeoutException" + Inactividad, e.Message);
                // Exactly one 1 and one 2: neither insert was sent twice, even though the client
                // gave up on both.
                Assert.Equal(new object[] { new object[] { 1L }, new object[] { 2L } }, Sql(kg, "select * from lentos"));
            }
            lento.Close();
        }

        [Fact]
        public void ErrorDelServidor_LlegaComoCOMException()
        {
            using (KGnDiusu kg = Conectar())
            {
                object dueno = null;
                COMException e = Assert.Throws<COMException>(() => kg.AS_GetParams("inexistente", ref dueno));
                // Faults include exception details, so SQLite's message reaches the client inside
                // the COMException.
                Assert.Contains("no such table: inexistente", e.Message);
            }
        }

        [Fact]
        public void Dispose_LiberaElCanal()
        {
            KGnDiusu kg = Conectar();
            kg.Dispose();
            // Any call after Dispose is expected to fail as a COMException.
            Assert.Throws<COMException>(() => kg.BuscarFechaServidor());
        }

        [Fact]
        public void CanalVencido_ReconectaOFalla()
        {
            // All seven clients log in before the restart; rechazado's login is refused for its
            // empty password.
            KGnDiusu registros = Conectar(), sql = Conectar(), rechazado = Conectar(""), login = Conectar(), generic = Conectar(), fecha = Conectar(), execute = Conectar();
            Sql(sql, "create table vencidos (id); insert into vencidos values (1)");
            // Restarting on the same port drops every open session, but the table survives because
            // the SQLite connection is static and the process keeps running.
            servidor.Close();
            servidor = new ServidorAplicacion(puerto);

            // Reads and EjecutarSQL are expected to reconnect and find the row written before the
            // restart.
            Assert.Single(Leer(registros, "vencidos", DBNull.Value));
            Assert.Single(Sql(sql, "select * from vencidos"));
            // rechazado's reconnection is expected to fail with the login's own error.
            COMException e = Assert.Throws<COMException>(() => Leer(rechazado, "vencidos", DBNull.Value));
            Assert.Equal("Falta la clave", e.Message);
            object datos;
            string error;
            // ProgramLogin is expected to report success yet leave a non-empty error.
            Assert.Equal(0, login.ProgramLogin(new object[] { "ana", "clave" }, out datos, out error));
            Assert.NotEmpty(error);
            e = Assert.Throws<COMException>(() => generic.Generic(new object[0], out datos));
            // Generic, BuscarFechaServidor and AS_Execute are expected to fail instead; the text
            // follows the type name directly for Generic and after two spaces for
            // BuscarFechaServidor.
            Assert.Matches(@"^System\.[\w.]*Exception" + Inactividad + "$", e.Message);
            e = Assert.Throws<COMException>(() => fecha.BuscarFechaServidor());
            Assert.Matches(@"^System\.[\w.]*Exception  " + Inactividad + "$", e.Message);
            object parametros = new object[0], dueno = null;
            Assert.Throws<COMException>(() => execute.AS_Execute("vencidos", "delete from vencidos", ref parametros, ref dueno));
            foreach (KGnDiusu kg in new[] { registros, sql, rechazado, login, generic, fecha, execute })
                kg.Dispose();
        }
    }
}
