using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using PSIGDatos;
using UtilesPasaje6A7Conexion;

namespace UtilesPasaje6A7AltaEmpresa
{
    public static class UtilesModificacionesBDEmpresa
    {
        /// <summary>
        /// Creates three views over the distinct puntero values. If any create fails, it drops all
        /// three and creates them again.
        /// </summary>
        public static void CrearVistas(PsigEntities pContextoEmpresa)
        {
            var command =
                "Create view ptr_saldos_por_mes as select distinct puntero from tabcab";

            var command2 =
                "Create view ptr_tabmestk_saldos_por_mes as select distinct puntero from tabmestk_tabcab ";

            var command3 =
                "Create view ptr_stock_por_mes as select distinct puntero from stock_por_mes ";

            try
            {
                pContextoEmpresa.Database.ExecuteSqlCommand(command);
                pContextoEmpresa.Database.ExecuteSqlCommand(command2);
                pContextoEmpresa.Database.ExecuteSqlCommand(command3);
            }
            catch (Exception)
            {
                // A view that was never created can't be dropped: that drop's failure is let pass,
                // so the views are made again and any real error comes from the creates below.
                //Puede ser que la vista exista porque este datos viejos o lo que fuera
                var dropView = "Drop view ptr_saldos_por_mes";
                var dropView2 = "Drop view ptr_tabmestk_saldos_por_mes";
                var dropView3 = "Drop view ptr_stock_por_mes";

                BorrarVista(pContextoEmpresa, dropView);
                BorrarVista(pContextoEmpresa, dropView2);
                BorrarVista(pContextoEmpresa, dropView3);

                // These run outside any try block, so a second failure goes straight to the caller
                // and may leave only some of the views created.
                pContextoEmpresa.Database.ExecuteSqlCommand(command);
                pContextoEmpresa.Database.ExecuteSqlCommand(command2);
                pContextoEmpresa.Database.ExecuteSqlCommand(command3);
            }
        }

        private static void BorrarVista(PsigEntities pContextoEmpresa, string pDropView)
        {
            try
            {
                pContextoEmpresa.Database.ExecuteSqlCommand(pDropView);
            }
            catch (Exception)
            {
                // La vista no existia
            }
        }

        /// <summary>
        /// A parameter of the context's own provider, for the values of new SQL.
        /// </summary>
        internal static DbParameter Parametro(PsigEntities pContextoEmpresa, string pNombre, object pValor)
        {
            var parametro = pContextoEmpresa.Database.Connection.CreateCommand().CreateParameter();
            parametro.ParameterName = pNombre;
            parametro.Value = pValor;
            return parametro;
        }
    }
}
