/*
 * Maps each company's provider invariant name to an engine and a description, builds per-engine
 * connection strings that carry that name under a Provider key, and turns such a string back into
 * an unopened connection. GetConnectionStringEmpresa writes Provider, and CrearConexion reads and
 * removes it before asking EF's dependency resolver for that provider's factory, so the two must
 * be used as a pair. It also maps duplicate-company codes to their messages.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Linq;

namespace SevenUtilidades
{
    public enum ConstantesMotores
    {
        PostgreSQL,
        MySQL,
        SQLServer,
        Oracle,
        Informix
    }

    /// <summary>
    /// A company's provider is the invariant name of its ADO.NET provider; the engine's name is
    /// the one UtilesAltaEmpresaFactory takes.
    /// </summary>
    public static class ConstantesEmpresaProveedor
    {
        /// <summary>
        /// Each invariant name, engine and description appears once, so Single finds exactly one
        /// row; an unknown provider name makes Single throw InvalidOperationException.
        /// </summary>
        private static readonly List<Tuple<string, ConstantesMotores, string>> Motores =
            new List<Tuple<string, ConstantesMotores, string>>
            {
                Tuple.Create("Npgsql", ConstantesMotores.PostgreSQL, "PostgreSQL"),
                Tuple.Create("MySqlConnector", ConstantesMotores.MySQL, "MySQL"),
                Tuple.Create("System.Data.SqlClient", ConstantesMotores.SQLServer, "SQL Server"),
                Tuple.Create("Oracle.ManagedDataAccess.Client", ConstantesMotores.Oracle, "Oracle"),
                Tuple.Create("IBM.Data.DB2", ConstantesMotores.Informix, "IBM Informix")
            };

        public static ConstantesMotores GetConstantesMotores(string pProveedor)
        {
            return Motores.Single(m => m.Item1 == pProveedor).Item2;
        }

        public static string GetDescripcionMotor(string pProveedor)
        {
            return Motores.Single(m => m.Item1 == pProveedor).Item3;
        }

        public static string GetProveedor(ConstantesMotores pMotor)
        {
            return Motores.Single(m => m.Item2 == pMotor).Item1;
        }
    }

    public static class ConstantesEmpresa
    {
        /// <summary>
        /// Only codes 28 to 30 exist; any other code makes GetDescripcion throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<int, string> Descripciones = new Dictionary<int, string>
        {
            { 28, "Ya existe una empresa con la misma conexión a la base de datos." },
            { 29, "Ya existe una empresa con la misma conexión al dblink." },
            { 30, "Ya existe una empresa con la misma descripción." }
        };

        public static string GetDescripcion(int pCodigo)
        {
            return Descripciones[pCodigo];
        }
    }

    public static class UtilesConexion
    {
        private const string ClaveProveedor = "Provider";

        /// <summary>
        /// The engine's own connection string, led by Provider=invariant name so that the same
        /// string opens the right engine wherever it goes. A port of 0 leaves the engine's
        /// default.
        /// </summary>
        public static string GetConnectionStringEmpresa(ConstantesMotores pMotor, string pServidor, int pPuerto,
            string pBaseDeDatos, string pUsuario, string pClave)
        {
            var cadena = new DbConnectionStringBuilder();
            cadena[ClaveProveedor] = ConstantesEmpresaProveedor.GetProveedor(pMotor);
            // Host and port joined with a colon, used by Oracle and Informix: server db1 with port
            // 1521 gives db1:1521, and with port 0 just db1.
            var servidorPuerto = pPuerto > 0 ? pServidor + ":" + pPuerto : pServidor;
            switch (pMotor)
            {
                case ConstantesMotores.PostgreSQL:
                    cadena["Host"] = pServidor;
                    // A port of 0 leaves Port out entirely, so the driver uses its default.
                    if (pPuerto > 0) cadena["Port"] = pPuerto;
                    cadena["Database"] = pBaseDeDatos;
                    cadena["Username"] = pUsuario;
                    break;
                case ConstantesMotores.MySQL:
                    cadena["Server"] = pServidor;
                    if (pPuerto > 0) cadena["Port"] = pPuerto;
                    cadena["Database"] = pBaseDeDatos;
                    cadena["User ID"] = pUsuario;
                    // The upgrade's scripts use user variables (@anio, @dbl_fila).
                    cadena["AllowUserVariables"] = true;
                    break;
                case ConstantesMotores.SQLServer:
                    // SQL Server separates the port with a comma instead: db1 and 1433 give
                    // db1,1433.
                    cadena["Data Source"] = pPuerto > 0 ? pServidor + "," + pPuerto : pServidor;
                    cadena["Initial Catalog"] = pBaseDeDatos;
                    cadena["User ID"] = pUsuario;
                    break;
                case ConstantesMotores.Oracle:
                    // Easy Connect form: server db1, port 1521 and base ORCL give //db1:1521/ORCL.
                    cadena["Data Source"] = "//" + servidorPuerto + "/" + pBaseDeDatos;
                    cadena["User Id"] = pUsuario;
                    break;
                case ConstantesMotores.Informix:
                    cadena["Server"] = servidorPuerto;
                    cadena["Database"] = pBaseDeDatos;
                    cadena["User ID"] = pUsuario;
                    break;
            }

            // Every engine takes the password under the same key, and the builder quotes values
            // that hold separators such as ';'.
            cadena["Password"] = pClave;
            return cadena.ConnectionString;
        }

        /// <summary>
        /// A closed connection of the provider that the string names, with the rest of the string.
        /// </summary>
        public static DbConnection CrearConexion(string pConexion)
        {
            var cadena = new DbConnectionStringBuilder { ConnectionString = pConexion };
            // A string without the Provider key makes the indexer throw, so only strings that
            // carry that key, as GetConnectionStringEmpresa builds them, are accepted.
            var proveedor = (string)cadena[ClaveProveedor];
            // Removed so that the provider's connection receives only its own keywords.
            cadena.Remove(ClaveProveedor);

            // The providers are registered by the DbConfiguration of this assembly.
            DbConfiguration.LoadConfiguration(typeof(UtilesConexion).Assembly);
            // The factory is looked up by the invariant name, so it must be registered with EF
            // under exactly that name.
            var conexion = DbConfiguration.DependencyResolver.GetService<DbProviderFactory>(proveedor)
                .CreateConnection();
            conexion.ConnectionString = cadena.ConnectionString;
            return conexion;
        }
    }
}
