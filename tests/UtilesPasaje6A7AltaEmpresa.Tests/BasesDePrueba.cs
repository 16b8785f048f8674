/*
 * Creates throwaway PostgreSQL and MariaDB databases for the tests and runs SQL in them. Ports and
 * passwords come from environment variables with fixed defaults. NuevaPostgres and NuevaMySql
 * create a uniquely named database through each server's maintenance database, then load a script
 * that Script finds by climbing to the sql folder. ConexionPostgres and ConexionMySql build the
 * strings handed to the code under test. EjecutarPostgres and EjecutarMySql open a fresh
 * connection per statement.
 */
using System;
using System.IO;
using MySqlConnector;
using Npgsql;
using PSIGDatos;
using SevenUtilidades;

namespace UtilesPasaje6A7AltaEmpresa.Tests
{
    /// <summary>
    /// Fresh databases on the servers that scripts/servidores.sh starts, made from the scripts in
    /// sql/.
    /// </summary>
    public static class BasesDePrueba
    {
        public const string Servidor = "127.0.0.1";
        /// <summary>
        /// Ports stay strings here; ConexionPostgres and ConexionMySql parse them with int.Parse,
        /// so a non-numeric PG_PORT or MY_PORT fails only there.
        /// </summary>
        public static readonly string PuertoPg = Environment.GetEnvironmentVariable("PG_PORT") ?? "55432";
        public static readonly string ClavePg = Environment.GetEnvironmentVariable("PG_CLAVE") ?? "postgres";
        public static readonly string PuertoMy = Environment.GetEnvironmentVariable("MY_PORT") ?? "53306";
        public static readonly string ClaveMy = Environment.GetEnvironmentVariable("MY_CLAVE") ?? "psig";

        public static string Script(string pNombre)
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the assembly's folder to the first ancestor holding sql/; if none does,
            // GetDirectoryName returns null at the root and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(dir, "sql")))
            {
                dir = Path.GetDirectoryName(dir);
            }

            return File.ReadAllText(Path.Combine(dir, "sql", pNombre));
        }

        /// <summary>
        /// A new PostgreSQL database made from the script; returns its name.
        /// </summary>
        public static string NuevaPostgres(string pScript)
        {
            // Format N gives 32 lower-case hex digits without dashes, so the name is 39 characters
            // of letters, digits and underscores and needs no quoting.
            var nombre = "prueba_" + Guid.NewGuid().ToString("N");
            EjecutarPostgres("postgres", "CREATE DATABASE " + nombre);
            EjecutarPostgres(nombre, Script(pScript));
            return nombre;
        }

        public static string ConexionPostgres(string pBase)
        {
            return UtilesConexion.GetConnectionStringEmpresa(ConstantesMotores.PostgreSQL, Servidor,
                int.Parse(PuertoPg), pBase, "postgres", ClavePg);
        }

        public static object EjecutarPostgres(string pBase, string pSql)
        {
            using (var conexion = new NpgsqlConnection("Host=" + Servidor + ";Port=" + PuertoPg + ";Database=" + pBase +
                                                       ";Username=postgres;Password=" + ClavePg))
            using (var comando = new NpgsqlCommand(pSql, conexion))
            {
                conexion.Open();
                // Gives the first column of the first row, or null for statements with no result;
                // callers compare count(*) against long because both servers return it as a 64-bit
                // integer.
                return comando.ExecuteScalar();
            }
        }

        /// <summary>
        /// A new MariaDB database made from the script; returns its name.
        /// </summary>
        public static string NuevaMySql(string pScript)
        {
            var nombre = "prueba_" + Guid.NewGuid().ToString("N");
            EjecutarMySql("mysql", "CREATE DATABASE " + nombre);
            EjecutarMySql(nombre, Script(pScript));
            return nombre;
        }

        public static string ConexionMySql(string pBase)
        {
            return UtilesConexion.GetConnectionStringEmpresa(ConstantesMotores.MySQL, Servidor,
                int.Parse(PuertoMy), pBase, "psig", ClaveMy);
        }

        public static object EjecutarMySql(string pBase, string pSql)
        {
            using (var conexion = new MySqlConnection("Server=" + Servidor + ";Port=" + PuertoMy + ";Database=" + pBase +
                                                      ";User ID=psig;Password=" + ClaveMy + ";AllowUserVariables=true"))
            using (var comando = new MySqlCommand(pSql, conexion))
            {
                conexion.Open();
                return comando.ExecuteScalar();
            }
        }
    }
}
