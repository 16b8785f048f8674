using System.Data.Entity;
using SevenUtilidades;

namespace PSIGDatos
{
    /// <summary>
    /// The company database's context. The upgrade and the company code send raw SQL through
    /// Database only, so it maps no entity sets.
    /// </summary>
    public class PsigEntities : DbContext
    {
        static PsigEntities()
        {
            // The company database is made and upgraded by its own scripts, never by EF.
            Database.SetInitializer<PsigEntities>(null);
        }

        /// <summary>
        /// Takes the string that UtilesConexion.GetConnectionStringEmpresa builds.
        /// </summary>
        public PsigEntities(string pConexion)
            : base(UtilesConexion.CrearConexion(pConexion), true)
        {
        }
    }
}
