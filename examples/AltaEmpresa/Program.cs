/*
 * Runs the registration of one company from the command line. It merges the settings, calls the
 * dblink validation, prints the company code, and builds an Empresa with five connection
 * attributes read from the system database. It then runs two duplicate checks in order and, only
 * when both return an empty message, runs the engine's upgrade on the company database. Exit code
 * 0 means success, 1 a duplicate and 2 any exception inside the try.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PSIGDatos;
using SevenDatos;
using SevenUtilidades;
using UtilesGenerales;
using UtilesPasaje6A7AltaEmpresa;

namespace AltaEmpresa
{
    /// <summary>
    /// Does the registration screen's part: checks the dblink, reads the company code, looks for a
    /// duplicate company in the system database and upgrades the company database.
    /// Usage: AltaEmpresa.exe settings-file [Key=value ...]; a Key=value given here wins over the
    /// file's.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Lines from the settings file come before the command-line pairs, and each key keeps
            // its last value, so Puerto=5432 in the file and Puerto=5433 as an argument give 5433.
            // Lines without '=' or starting with '#' are dropped, and the split stops at the first
            // '=', so a value may hold '='. This runs before the try, so a missing args[0] or file
            // is not turned into exit code 2.
            var conf = File.ReadAllLines(args[0]).Concat(args.Skip(1))
                .Where(l => l.Contains("=") && !l.StartsWith("#"))
                .Select(l => l.Split(new[] { '=' }, 2))
                .GroupBy(p => p[0].Trim())
                .ToDictionary(g => g.Key, g => g.Last()[1].Trim());
            // A setting missing from conf throws KeyNotFoundException inside this block and ends
            // with exit code 2.
            try
            {
                UtilesBDEmpresa.GetValidacionesDblink(conf["DblinkUsuario"], conf["DblinkClave"], conf["DblinkInstancia"],
                    conf["DblinkBase"], conf["Dblink"], conf["MotorDblink"], conf["CodigoEmpresa"], conf["VersionPsig"],
                    "", conf["RutaDlls"], "");
                Console.WriteLine("Dblink y dlls verificados");

                var proveedor = conf["Proveedor"];
                Console.WriteLine("Codigo de la empresa: " + UtilesBDEmpresa.GetCodigoEmpresa(proveedor, conf["Servidor"],
                    conf["Puerto"], conf["BaseDeDatos"], conf["Usuario"], conf["Clave"]));

                var sistema = new SevenAuthEntities(UtilesConexion.GetConnectionStringEmpresa(
                    ConstantesEmpresaProveedor.GetConstantesMotores(conf["SistemaProveedor"]), conf["SistemaServidor"],
                    UtilesGral.GetNumPuerto(conf["SistemaPuerto"]), conf["SistemaBase"], conf["SistemaUsuario"],
                    conf["SistemaClave"]));
                var empresa = new Empresa { Proveedor = proveedor, Descripcion = conf["Descripcion"] };
                // The attributes of the system database's script: 1 to 3 the database's, 4 and 5 the dblink's.
                var valores = new[] { "Servidor", "Puerto", "BaseDeDatos", "Dblink", "CodigoEmpresa" };
                // id runs from 1 to 5 and picks valores[id - 1], so attribute 4 gets the Dblink
                // setting, and Find loads the attribute row with that same key.
                for (var id = 1; id <= valores.Length; id++)
                {
                    empresa.EmpresaAtributosConexion.Add(new EmpresaAtributosConexion
                    {
                        IdAtributoConexion = id, Valor = conf[valores[id - 1]],
                        AtributosConexion = sistema.Set<AtributosConexion>().Find(id)
                    });
                }

                // The connection check runs only when the description check returned an empty
                // message, so at most one message is printed.
                var mensaje = UtilesBDEmpresa.ExisteEmpresaConMismaDescripcion(empresa, sistema, true);
                if (mensaje == "")
                {
                    mensaje = UtilesBDEmpresa.ExisteEmpresaConMismaConexion(empresa, sistema, true, true);
                }

                if (mensaje != "")
                {
                    Console.WriteLine(mensaje);
                    return 1;
                }

                var conexion = UtilesConexion.GetConnectionStringEmpresa(
                    ConstantesEmpresaProveedor.GetConstantesMotores(proveedor), conf["Servidor"],
                    UtilesGral.GetNumPuerto(conf["Puerto"]), conf["BaseDeDatos"], conf["Usuario"], conf["Clave"]);
                // The engine's description picks the upgrade class that runs on the company
                // context; Oracle.ManagedDataAccess.Client gives "Oracle".
                UtilesAltaEmpresaFactory.GetUtilesAltaEmpresa(ConstantesEmpresaProveedor.GetDescripcionMotor(proveedor),
                    new PsigEntities(conexion)).ModificacionesBDEmpresa();
                Console.WriteLine("Actualizacion de la base de la empresa terminada");
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: " + ex.Message);
                return 2;
            }
        }
    }
}
