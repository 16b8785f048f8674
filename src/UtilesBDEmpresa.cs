/*
 * Checks the connection settings of a company before it is registered, and looks for existing
 * companies that clash with it. For the dblink check, the code sets process environment variables
 * and then walks the native client library through connect, login, open database, close, logout
 * and disconnect. Each wrapper returns an empty string on success or error text built by
 * GetErrorDblink. It then confirms that the expected client and server DLL files exist under the
 * configured folder. The public validators show a Yes/No dialog on each problem and throw when the
 * user does not answer Yes. Other public methods read the company code from the company database
 * and compare a company's connection attributes and description with the companies already stored.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using PSIGDatos;
using UtilesGenerales;
using SevenDatos;
using SevenUtilidades;
using UtilesPasaje6A7Conexion;

namespace UtilesPasaje6A7AltaEmpresa
{
    /// <summary>
    /// Stateless static helpers: the only state they touch is the native library's session and the
    /// process environment variables that ChequeoDBLINKyBD sets and clears.
    /// </summary>
    public static class UtilesBDEmpresa
    {
        #region Dlls

        [DllImport("kernel32", EntryPoint = "FreeLibrary", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Writes the library version into a caller-supplied buffer; DarVersionDblink gives it a
        /// capacity of 25 characters.
        /// </summary>
        [DllImport("cliente.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi,
            EntryPoint = "dar_version")]
        private static extern int dar_version(StringBuilder buffer);

        [DllImport("cliente.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int conectar(string ipPuerto); //Ip : Servidor Dblink

        [DllImport("cliente.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern int desconectar();

        /// <summary>
        /// dar_error_desc, dar_error_tipo, dar_error_sql and dar_error_isam report the library's
        /// last error, and GetErrorDblink reads all four right after a failed call.
        /// </summary>
        [DllImport("cliente.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int dar_error_desc(StringBuilder buffer);

        [DllImport("cliente.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern char dar_error_tipo();

        [DllImport("cliente.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int dar_error_sql();

        [DllImport("cliente.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int dar_error_isam();

        /// <summary>
        /// One entry point for several operations, chosen by the first argument: the wrappers below
        /// pass 1, 2, 16 and 17 and pass null pointers and zero for the arguments that operation
        /// does not use. A nonzero return means failure.
        /// </summary>
        [DllImport("cliente.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int clisql(int operacion,
            string tabla,
            string clave,
            string modo,
            string parametros,
            StringBuilder buffer,
            int* largo,
            int* handle,
            int cant_lineas,
            uint largo_param);

        #endregion

        #region Metodos hallados en Test.cs del dblink3Nodos

        /// <summary>
        /// Builds the argument for conectar: the server value goes first with no key, followed by
        /// key=value pairs. Example: server "srv:9000", folder "C:\d", motor "m", code "c", program
        /// "p" gives "srv:9000;DLLS_CLIENTE=C:\d;DBLINK_MOTOR=m;CODIGO_EMPRESA=c;PROGRAMA=p".
        /// Returns "" on success, otherwise the error text.
        /// </summary>
        private static string Conectar(string pServidorPuertoDblink
            , string pRutaDLLSClienteDblink
            , string pNombreProgramaDblink
            , string pMotorDblink
            , string pCodigoEmpresaDblink)
        {
            var paramConectPsig = "" +
                                  pServidorPuertoDblink
                                  + ";DLLS_CLIENTE="
                                  + pRutaDLLSClienteDblink
                                  + ";DBLINK_MOTOR="
                                  + pMotorDblink
                                  + ";CODIGO_EMPRESA="
                                  + pCodigoEmpresaDblink
                                  + ";PROGRAMA="
                                  + pNombreProgramaDblink;

            if (conectar(paramConectPsig) != 0)
            {
                return GetErrorDblink();
            }

            return "";
        }

        /// <summary>
        /// The return code of dar_version is not checked, so on failure the result is whatever the
        /// buffer holds, possibly "".
        /// </summary>
        private static string DarVersionDblink()
        {
            var buffer = new StringBuilder(25);
            dar_version(buffer);

            return buffer.ToString();
        }

        /// <summary>
        /// Joins address, user and password with colons (for example "srv:u:k") and passes that
        /// length as the parameter size.
        /// </summary>
        private static unsafe string Login_DB(string pIpPuertoBD, string pUsuarioBD, string pClaveBD)
        {
            var Param = pIpPuertoBD + ":" + pUsuarioBD + ":" + pClaveBD;
            if (clisql(1, null, null, null, Param, null, null, null, 0, Convert.ToUInt32(Param.Length)) != 0)
            {
                return GetErrorDblink();
            }

            return "";
        }

        private static unsafe string Conectar_DB(string pNombreBD)
        {
            if (clisql(2, pNombreBD, null, null, null, null, null, null, 0, 0) != 0)
            {
                return GetErrorDblink();
            }

            return "";
        }

        private static unsafe string Desconectar_DB()
        {
            if (clisql(16, null, null, null, null, null, null, null, 0, 0) != 0)
            {
                return GetErrorDblink();
            }

            return "";
        }

        private static unsafe string LogOutDblink()
        {
            if (clisql(17, null, null, null, null, null, null, null, 0, 0) != 0)
            {
                return GetErrorDblink();
            }

            return "";
        }

        private static string DesconectarClienteDLL()
        {
            if (desconectar() != 0)
            {
                return GetErrorDblink();
            }

            return "";
        }

        /// <summary>
        /// Formats the last library error as four lines: description (buffer capacity 240), error
        /// type character, SQL code and ISAM code. It must be called before any other library call,
        /// or the error state can be replaced.
        /// </summary>
        private static string GetErrorDblink()
        {
            var buffer = new StringBuilder(240);
            dar_error_desc(buffer);

            var tipo = dar_error_tipo();
            var sql = dar_error_sql();
            var isam = dar_error_isam();

            return "ERROR: " + buffer +
                   Environment.NewLine +
                   "TipoError: " + tipo +
                   Environment.NewLine +
                   "ErrorSQL: " + sql +
                   Environment.NewLine +
                   "ErrorISAM: " + isam;
        }

        /// <summary>
        /// Runs the full session cycle once to prove that dblink and the database are reachable.
        /// When a step fails, the steps already opened are undone in reverse order, but their
        /// results are ignored, so the text returned is the first failure. For example, if
        /// Conectar_DB fails, LogOutDblink and DesconectarClienteDLL still run. If Conectar itself
        /// fails, nothing is torn down. If every step succeeds, the result is that of
        /// DesconectarClienteDLL.
        /// </summary>
        private static string ChequeoDBLINKyBD(string pMotorDblink
            , string pVersionPSIGDblink
            , string pCodigoEmpresaDblink
            , string pServidorPuertoDblink
            , string pRutaDLLSClienteDblink
            , string pNombreProgramaDblink
            , string pIpPuertoBD
            , string pUsuarioBD
            , string pClaveBD
            , string pNombreBD
            , string pPsigDblinkServices)
        {
            try
            {
                // Set only at process scope and cleared in finally, so they exist just while this
                // check runs. Only CODIGO_EMPRESA is trimmed here; the connect string below
                // receives the code untrimmed.
                Environment.SetEnvironmentVariable("DBLINK_MOTOR", pMotorDblink, EnvironmentVariableTarget.Process);
                Environment.SetEnvironmentVariable("VERSION_PSIG", pVersionPSIGDblink, EnvironmentVariableTarget.Process);
                Environment.SetEnvironmentVariable("CONVERSION_DE_DATOS", "cliente", EnvironmentVariableTarget.Process);
                Environment.SetEnvironmentVariable("CODIGO_EMPRESA", pCodigoEmpresaDblink.Trim(),
                    EnvironmentVariableTarget.Process);

                var result = Conectar(pServidorPuertoDblink, pRutaDLLSClienteDblink
                    , pNombreProgramaDblink, pMotorDblink, pCodigoEmpresaDblink);
                if (string.IsNullOrEmpty(result))
                {
                    result = Login_DB(pIpPuertoBD, pUsuarioBD, pClaveBD);
                    if (string.IsNullOrEmpty(result))
                    {
                        result = Conectar_DB(pNombreBD);
                        if (string.IsNullOrEmpty(result))
                        {
                            result = Desconectar_DB();
                            if (string.IsNullOrEmpty(result))
                            {
                                result = LogOutDblink();
                                if (string.IsNullOrEmpty(result))
                                {
                                    result = DesconectarClienteDLL();
                                }
                                else
                                {
                                    DesconectarClienteDLL();
                                }
                            }
                            else
                            {
                                LogOutDblink();
                                DesconectarClienteDLL();
                            }
                        }
                        else
                        {
                            LogOutDblink();
                            DesconectarClienteDLL();
                        }
                    }
                    else
                    {
                        DesconectarClienteDLL();
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs on success, on failure text and on exceptions, so a later check starts
                // without leftover values.
                Environment.SetEnvironmentVariable("DBLINK_MOTOR", null, EnvironmentVariableTarget.Process);
                Environment.SetEnvironmentVariable("VERSION_PSIG", null, EnvironmentVariableTarget.Process);
                Environment.SetEnvironmentVariable("CONVERSION_DE_DATOS", null, EnvironmentVariableTarget.Process);
                Environment.SetEnvironmentVariable("CODIGO_EMPRESA", null, EnvironmentVariableTarget.Process);
            }
        }
        #endregion

        /// <summary>
        /// Checks every expected DLL path in order. Each missing file raises its own Yes/No prompt.
        /// Answering Yes moves on to the next file; any other answer throws with the missing path,
        /// so several prompts can appear in a single call.
        /// </summary>
        private static void ChequearExisteDllsAtgDBL(string pPsigCodigoEmpresa
            , string pPsigRutaDLLSCliente
            , string pPsigMotor
            , string pPsigVersionPsig)
        {
            var DLLs = GetListaAtgDblDblinkConRutaCompleta(pPsigCodigoEmpresa, pPsigRutaDLLSCliente, pPsigMotor
                , pPsigVersionPsig);

            //Hago la misma logica que en Conectar_en_depurado.bat para chequear que estan los Dlls
            //Solo el de la lista de atgdbl_psig6std_ora9_p63_d5.0.2_cvtc_.dll 
            //Dependiendo de la version PSIG y del motor
            foreach (var DLL in DLLs)
            {
                if (!File.Exists(DLL))
                {
                    var mensaje = "No se pudo encontrar la dll: " + DLL;
                    if (MessageBox.Show(mensaje + Environment.NewLine + "¿Desea continuar?",
                            "Error verificando dlls", MessageBoxButtons.YesNo, MessageBoxIcon.Question) !=
                        DialogResult.Yes)
                    {
                        throw new Exception(mensaje);
                    }
                }
            }
        }

        /// <summary>
        /// Always returns the standard pair (server, then client). For special codes it appends the
        /// company-specific pair after it, so the list holds two or four paths.
        /// </summary>
        private static List<string> GetListaAtgDblDblinkConRutaCompleta(string pPsigCodigoEmpresa
            , string pPsigRutaDLLSCliente
            , string pPsigMotor
            , string pPsigVersionPsig)
        {
            var lista = GetListaAtgDblEstandarConRutaCompleta(pPsigCodigoEmpresa, pPsigRutaDLLSCliente, pPsigMotor
                , pPsigVersionPsig);

            if (!EsDblinkConLibsEspeciales(pPsigCodigoEmpresa))
            {
                return lista;
            }

            lista.AddRange(GetListaAtgDblNoEstandarConRutaCompleta(pPsigCodigoEmpresa, pPsigRutaDLLSCliente, pPsigMotor
                , pPsigVersionPsig));
            return lista;
        }

        /// <summary>
        /// Examples: "psig6std" or " psig6std " gives false; "abc" gives true; "abc|psig6std" gives
        /// true, because any '|' makes the code special. The comparison is exact and case-sensitive
        /// after trimming.
        /// </summary>
        private static bool EsDblinkConLibsEspeciales(string pPsigCodigoEmpresa)
        {
            //Si la empresa es estandar no tiene dependencias especiales
            return pPsigCodigoEmpresa.Contains("|") || !pPsigCodigoEmpresa.Trim().Equals("psig6std");
        }

        /// <summary>
        /// Uses the part of the trimmed code before '|', which is the whole code when there is no
        /// '|'. Example: code "abc|xyz", motor "m", version "7", folder "C:\d" gives
        /// "C:\d\atgdbl_abc_m_p7_d5.0.2_cvts_.dll" and then
        /// "C:\d\atgdbl_abc_m_p7_d5.0.2_cvtc_.dll".
        /// </summary>
        private static List<string> GetListaAtgDblNoEstandarConRutaCompleta(string pPsigCodigoEmpresa
            , string pPsigRutaDLLSCliente
            , string pPsigMotor
            , string pPsigVersionPsig)
        {
            var lista = new List<string>();

            var partesCodEmpresa = pPsigCodigoEmpresa.Trim().Split('|');

            var dependenciaDblinkNoEstandar = "atgdbl_" + partesCodEmpresa[0] + "_" + pPsigMotor + "_p" +
                                              pPsigVersionPsig + "_d5.0.2_";
            var dllNoEstandarServer = dependenciaDblinkNoEstandar + "cvts_.dll";
            var dllNoEstandarCliente = dependenciaDblinkNoEstandar + "cvtc_.dll";

            // Adds a backslash only when the folder does not already end in one, so "C:\d" and
            // "C:\d\" give the same path.
            var rutaDLLServerEspecifica = pPsigRutaDLLSCliente.EndsWith("\\")
                ? pPsigRutaDLLSCliente + dllNoEstandarServer
                : pPsigRutaDLLSCliente + "\\" + dllNoEstandarServer;

            lista.Add(rutaDLLServerEspecifica);

            var rutaDLLClienteEspecifica = pPsigRutaDLLSCliente.EndsWith("\\")
                ? pPsigRutaDLLSCliente + dllNoEstandarCliente
                : pPsigRutaDLLSCliente + "\\" + dllNoEstandarCliente;

            lista.Add(rutaDLLClienteEspecifica);
            return lista;
        }

        /// <summary>
        /// Picks the name stem in three cases. A code with '|' uses the part after it: "abc|xyz"
        /// gives "atgdbl_xyz_…". A special code without '|' falls back to psig6std: "abc" gives
        /// "atgdbl_psig6std_…". The standard code uses itself. With "abc|xyz", the full list from
        /// GetListaAtgDblDblinkConRutaCompleta is therefore the xyz pair followed by the abc pair.
        /// </summary>
        private static List<string> GetListaAtgDblEstandarConRutaCompleta(string pPsigCodigoEmpresa
            , string pPsigRutaDLLSCliente
            , string pPsigMotor
            , string pPsigVersionPsig)
        {
            //Solo el de la lista de atgdbl_psig6std_ora9_p63_d5.0.2_cvtc_.dll 
            var rutasCompletasDLLDblinkEstandar = new List<string>();
            var dependenciaDblink = "";
            if (EsDblinkConLibsEspeciales(pPsigCodigoEmpresa))
            {
                if (pPsigCodigoEmpresa.Trim().Contains('|'))
                {
                    // Only index 1 is read, so anything after a second '|' is ignored, and "abc|"
                    // yields an empty middle part.
                    var partesCodEmpresa = pPsigCodigoEmpresa.Trim().Split('|');
                    dependenciaDblink = "atgdbl_" + partesCodEmpresa[1] + "_" + pPsigMotor + "_p" +
                                        pPsigVersionPsig + "_d5.0.2_";
                }
                else
                {
                    dependenciaDblink = "atgdbl_psig6std_" + pPsigMotor + "_p" +
                                        pPsigVersionPsig + "_d5.0.2_";
                }
            }
            else
            {
                dependenciaDblink = "atgdbl_" + pPsigCodigoEmpresa.Trim() + "_" + pPsigMotor + "_p" +
                                       pPsigVersionPsig + "_d5.0.2_";
            }

            //Arme los nombres de dlls segun estan de forma constante el el depurado
            //En el paquete de Conectar_en_depurado.bat
            var dllEstandarServer = dependenciaDblink + "cvts_.dll";
            // The server file is added before the client file, which sets the order in which
            // ChequearExisteDllsAtgDBL prompts.
            var rutaDLLServerEstandar = pPsigRutaDLLSCliente.EndsWith("\\")
                ? pPsigRutaDLLSCliente + dllEstandarServer
                : pPsigRutaDLLSCliente + "\\" + dllEstandarServer;

            rutasCompletasDLLDblinkEstandar.Add(rutaDLLServerEstandar);

            var dllEstandarCliente = dependenciaDblink + "cvtc_.dll";
            var rutaDLLClienteEstandar = pPsigRutaDLLSCliente.EndsWith("\\")
                ? pPsigRutaDLLSCliente + dllEstandarCliente
                : pPsigRutaDLLSCliente + "\\" + dllEstandarCliente;
            rutasCompletasDLLDblinkEstandar.Add(rutaDLLClienteEstandar);

            return rutasCompletasDLLDblinkEstandar;
        }

        /// <summary>
        /// Public entry point for the dblink validation. pPsigServidor becomes the dblink server
        /// value, pPsigInstancia the address used for the database login, and the program name is
        /// fixed. A connection error is shown with a Yes/No prompt and throws unless the user
        /// answers Yes.
        /// </summary>
        public static void GetValidacionesDblink(string pUsuarioBD
            , string pClaveBD
            , string pPsigInstancia
            , string pPsigBaseDatos
            , string pPsigServidor, string pPsigMotor
            , string pPsigCodigoEmpresa
            , string pPsigVersionPsig
            , string pPsigDblinkServices
            , string pPsigRutaDLLSCliente
            , string pRutaAdministradorDblink)
        {
            var resultado = ChequeoDBLINKyBD(pPsigMotor,
                pPsigVersionPsig,
                pPsigCodigoEmpresa,
                pPsigServidor,
                pPsigRutaDLLSCliente,
                "Alta Empresa Chequeo Conexión",
                pPsigInstancia,
                pUsuarioBD,
                pClaveBD,
                pPsigBaseDatos,
                pPsigDblinkServices);

            if (!string.IsNullOrEmpty(resultado))
            {
                if (MessageBox.Show(resultado + Environment.NewLine + "¿Desea continuar?"
                        , "Error chequeando conexiones"
                        , MessageBoxButtons.YesNo
                        , MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    throw new Exception(resultado);
                }
            }

            // Also runs when the connection check failed and the user chose to continue, so both
            // kinds of problem can be reported in one pass.
            ChequearExisteDllsAtgDBL(pPsigCodigoEmpresa, pPsigRutaDLLSCliente, pPsigMotor,
                pPsigVersionPsig);
        }

        /// <summary>
        /// Builds a connection string for the company's provider and port, tests it, and reads the
        /// code column of dblink_version. It returns the first row, or null when the table has no
        /// rows. When the test fails, it throws a message naming the database, the motor
        /// description and the test's own text.
        /// </summary>
        public static string GetCodigoEmpresa(string pProveedorEmpresa
            , string pServidorEmpresa
            , string pPuerto
            , string pBaseDeDatosEmpresa
            , string pUsuarioBDEmpresa
            , string pClaveBDEmpresa)
        {
            var command = "Select codigo from dblink_version;";
            var conexionEmpresa =
                UtilesConexion.GetConnectionStringEmpresa(ConstantesEmpresaProveedor.GetConstantesMotores(pProveedorEmpresa)
                    , pServidorEmpresa
                    , UtilesGral.GetNumPuerto(pPuerto)
                    , pBaseDeDatosEmpresa
                    , pUsuarioBDEmpresa
                    , pClaveBDEmpresa);
            var retorno = UtilesConexionPasaje6A7.ChequearConexion(conexionEmpresa, pProveedorEmpresa);
            if (retorno.Ret)
            {
                // The context is disposed when the query returns, so the connection lives only for
                // this read.
                using (var context = new PsigEntities(conexionEmpresa))
                {
                    return context.Database.SqlQuery<string>(command).FirstOrDefault();
                }
            }

            throw new Exception("No pude conectarme a la BD de la Empresa: " + pBaseDeDatosEmpresa + Environment.NewLine
                                + "Error: No se tuvo acceso al motor: " +
                                ConstantesEmpresaProveedor.GetDescripcionMotor(pProveedorEmpresa) + Environment.NewLine
                                + retorno.TextoMensaje);
        }

        /// <summary>
        /// Looks for another registered company whose connection attributes equal those of
        /// pEmpresa. Type 1 attributes are compared first and a match returns message 28. Only when
        /// that fails, and pVerificoAtributosConexionDblink is true, are type 2 attributes
        /// compared, and a match returns message 29. The first clashing company in list order
        /// decides the result; "" means no clash.
        /// </summary>
        public static string ExisteEmpresaConMismaConexion(SevenDatos.Empresa pEmpresa, SevenAuthEntities pContextoSistema
            , bool pEsAlta, bool pVerificoAtributosConexionDblink)
        {
            // Materialized once, so every comparison below works on the same in-memory attribute
            // list.
            var atributosDesdeLaEmpresa = pEmpresa.EmpresaAtributosConexion.ToList();
            List<SevenDatos.Empresa> empresasEnElSistema;
            // On a new company it is compared with every stored company. On an edit, its own row
            // is excluded by id, so it does not clash with itself.
            if (pEsAlta)
            {
                empresasEnElSistema = pContextoSistema.Empresa.ToList();
            }
            else
            {
                empresasEnElSistema =
                    pContextoSistema.Empresa.Where(e => e.IdEmpresa != pEmpresa.IdEmpresa)
                        .ToList();
            }

            foreach (var empresa in empresasEnElSistema)
            {
                // Reset for each company, so a partial match with one company does not carry over
                // to the next.
                var mismaConexion = false;
                if (empresa.Proveedor == pEmpresa.Proveedor)
                {
                    // A company with no type 1 attributes never matches on type 1, even if
                    // pEmpresa also has none.
                    if (empresa.EmpresaAtributosConexion.Where(e => e.AtributosConexion.Tipo == 1)
                            .Count() > 0)
                    {
                        if (empresa.EmpresaAtributosConexion.Where(e => e.AtributosConexion.Tipo == 1)
                                .Count() == atributosDesdeLaEmpresa.Where(e => e.AtributosConexion.Tipo == 1).Count())
                        {
                            //Ya verifico en mayor o menor que hay la misma cantidad de atributos
                            //Ahora compruebo a nivel grueso que tienen los mismos atributos.
                            mismaConexion = true;
                            foreach (var atributoActual in
                                empresa.EmpresaAtributosConexion.Where(e => e.AtributosConexion.Tipo == 1)
                                    .ToList())
                            {
                                // The counts must be equal, and each of the other company's
                                // attributes must find one in pEmpresa with the same id and the
                                // same trimmed value. The search runs in one direction only, so
                                // when attributes repeat, two lists with equal counts but
                                // different contents can still be judged equal.
                                if (atributosDesdeLaEmpresa.Where(a =>
                                    //Busco que exista un atributo con el mismo valor y el mismo id de atributo
                                    a.IdAtributoConexion == atributoActual.IdAtributoConexion
                                    && a.Valor.Trim() == atributoActual.Valor.Trim())
                                        .FirstOrDefault() == null)
                                {
                                    mismaConexion = false;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (mismaConexion)
                {
                    return ConstantesEmpresa.GetDescripcion(28);
                }
                else
                {
                    // Reached with mismaConexion still false. It becomes true only if the type 2
                    // comparison below succeeds, using the same count and id/trimmed-value rule as
                    // type 1.
                    if (pVerificoAtributosConexionDblink)
                    {
                        if (empresa.EmpresaAtributosConexion.Where(e => e.AtributosConexion.Tipo == 2)
                                .Count() > 0)
                        {
                            if (empresa.EmpresaAtributosConexion.Where(e => e.AtributosConexion.Tipo == 2)
                                    .Count() ==
                                atributosDesdeLaEmpresa.Where(e => e.AtributosConexion.Tipo == 2).Count())
                            {
                                //Ya verifico en mayor o menor que hay la misma cantidad de atributos
                                //Ahora compruebo a nivel grueso que tienen los mismos atributos.
                                mismaConexion = true;
                                foreach (var atributoActual in
                                    empresa.EmpresaAtributosConexion.Where(e => e.AtributosConexion.Tipo == 2)
                                        .ToList())
                                {
                                    if (atributosDesdeLaEmpresa.Where(a =>
                                        //Busco que exista un atributo con el mismo valor y el mismo id de atributo
                                        a.IdAtributoConexion == atributoActual.IdAtributoConexion
                                        && a.Valor.Trim() == atributoActual.Valor.Trim())
                                            .FirstOrDefault() == null)
                                    {
                                        mismaConexion = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // The flag is tested again so that message 29 is returned only when the type 2
                    // comparison actually ran.
                    if (pVerificoAtributosConexionDblink && mismaConexion)
                    {
                        return ConstantesEmpresa.GetDescripcion(29);
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Returns message 30 when another company has the same description, otherwise "". The
        /// check runs on the list already loaded into memory, so it is an exact, case-sensitive
        /// comparison with no trimming. As with the connection check, an edit excludes the
        /// company's own id.
        /// </summary>
        public static string ExisteEmpresaConMismaDescripcion(SevenDatos.Empresa pEmpresa, SevenAuthEntities pContextoSistema
            , bool pEsAlta)
        {
            List<SevenDatos.Empresa> empresasEnElSistema;
            if (pEsAlta)
            {
                empresasEnElSistema = pContextoSistema.Empresa.ToList();
            }
            else
            {
                empresasEnElSistema =
                    pContextoSistema.Empresa.Where(e => e.IdEmpresa != pEmpresa.IdEmpresa)
                        .ToList();
            }

            if (empresasEnElSistema.Where(x => x.Descripcion == pEmpresa.Descripcion).FirstOrDefault() != null)
            {
                return ConstantesEmpresa.GetDescripcion(30);
            }

            return "";
        }
    }
}
