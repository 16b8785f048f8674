using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using SevenUtilidades;

namespace SevenDatos
{
    /// <summary>
    /// The system database's context: the registered companies and their connection attributes.
    /// </summary>
    public class SevenAuthEntities : DbContext
    {
        static SevenAuthEntities()
        {
            Database.SetInitializer<SevenAuthEntities>(null);
        }

        /// <summary>
        /// Takes the string that UtilesConexion.GetConnectionStringEmpresa builds.
        /// </summary>
        public SevenAuthEntities(string pConexion)
            : base(UtilesConexion.CrearConexion(pConexion), true)
        {
        }

        public virtual DbSet<Empresa> Empresa { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Each table is named as its entity, in the default schema dbo.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            modelBuilder.Entity<Empresa>().HasKey(e => e.IdEmpresa)
                .HasMany(e => e.EmpresaAtributosConexion).WithRequired().HasForeignKey(a => a.IdEmpresa);
            modelBuilder.Entity<AtributosConexion>().HasKey(a => a.IdAtributoConexion);
            modelBuilder.Entity<EmpresaAtributosConexion>().HasKey(a => new { a.IdEmpresa, a.IdAtributoConexion })
                .HasRequired(a => a.AtributosConexion).WithMany().HasForeignKey(a => a.IdAtributoConexion);
        }
    }

    public class Empresa
    {
        public Empresa()
        {
            EmpresaAtributosConexion = new HashSet<EmpresaAtributosConexion>();
        }

        public int IdEmpresa { get; set; }
        public string Proveedor { get; set; }
        public string Descripcion { get; set; }

        public virtual ICollection<EmpresaAtributosConexion> EmpresaAtributosConexion { get; set; }
    }

    /// <summary>
    /// The value one company gives one connection attribute.
    /// </summary>
    public class EmpresaAtributosConexion
    {
        public int IdEmpresa { get; set; }
        public int IdAtributoConexion { get; set; }
        public string Valor { get; set; }

        public virtual AtributosConexion AtributosConexion { get; set; }
    }

    /// <summary>
    /// A connection attribute. Tipo 1 describes the database connection, tipo 2 the dblink one.
    /// </summary>
    public class AtributosConexion
    {
        public int IdAtributoConexion { get; set; }
        public int Tipo { get; set; }
    }
}
