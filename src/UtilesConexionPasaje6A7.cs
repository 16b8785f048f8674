using System;
using SevenUtilidades;

namespace UtilesPasaje6A7Conexion
{
    public class Retorno
    {
        public bool Ret { get; set; }
        public string TextoMensaje { get; set; }
    }

    public static class UtilesConexionPasaje6A7
    {
        /// <summary>
        /// Opens and closes the connection that UtilesConexion.GetConnectionStringEmpresa built.
        /// Ret tells whether it opened; TextoMensaje says why not.
        /// </summary>
        public static Retorno ChequearConexion(string pConexion, string pProveedor)
        {
            try
            {
                using (var conexion = UtilesConexion.CrearConexion(pConexion))
                {
                    conexion.Open();
                }

                return new Retorno { Ret = true, TextoMensaje = "" };
            }
            catch (Exception ex)
            {
                return new Retorno { Ret = false, TextoMensaje = pProveedor + ": " + ex.Message };
            }
        }
    }
}
