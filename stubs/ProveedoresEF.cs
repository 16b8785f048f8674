// STAND-IN: replaces the Entity Framework 6 providers for PostgreSQL (EntityFramework6.Npgsql) and
// MySQL (MySql.Data.EntityFramework), which the package registry does not serve. It hands every
// connection and command to the served ADO.NET providers Npgsql and MySqlConnector. EF's own SQL
// Server manifest stands for the store's, and EF's own SQL Server generator writes the SQL of LINQ
// queries, with its [x] quoting and SELECT TOP (n) turned into the engine's.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.SqlServer;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;
using Npgsql;

namespace Stubs
{
    /// <summary>
    /// Found by EF by itself, being the DbConfiguration in the contexts' assembly.
    /// </summary>
    public class ConfiguracionProveedoresEF : DbConfiguration
    {
        public ConfiguracionProveedoresEF()
        {
            SetProviderFactory("Npgsql", NpgsqlFactory.Instance);
            SetProviderServices("Npgsql", new ServiciosProveedorEF(NpgsqlFactory.Instance, "\""));
            SetProviderFactory("MySqlConnector", MySqlConnectorFactory.Instance);
            SetProviderServices("MySqlConnector", new ServiciosProveedorEF(MySqlConnectorFactory.Instance, "`"));
        }
    }

    public class ServiciosProveedorEF : DbProviderServices
    {
        private const string Token = "2008";
        private static readonly Regex Corchetes = new Regex(@"\[([^\]]*)\]");
        private static readonly Regex Top = new Regex(@"^SELECT TOP \((\d+)\)");
        private readonly DbProviderFactory mFabrica;
        private readonly string mComilla;

        public ServiciosProveedorEF(DbProviderFactory pFabrica, string pComilla)
        {
            mFabrica = pFabrica;
            mComilla = pComilla;
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return Token;
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return SqlProviderServices.Instance.GetProviderManifest(Token);
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest,
            DbCommandTree commandTree)
        {
            var comandoSql = SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree)
                .CreateCommand();
            var texto = Corchetes.Replace(comandoSql.CommandText, mComilla + "$1" + mComilla);
            var top = Top.Match(texto);
            if (top.Success)
            {
                texto = "SELECT" + texto.Substring(top.Length) + " LIMIT " + top.Groups[1].Value;
            }

            return new DefinicionComando(mFabrica, texto, comandoSql.Parameters.Cast<DbParameter>().ToList());
        }
    }

    public class DefinicionComando : DbCommandDefinition
    {
        private readonly DbProviderFactory mFabrica;
        private readonly string mTexto;
        private readonly List<DbParameter> mParametros;

        public DefinicionComando(DbProviderFactory pFabrica, string pTexto, List<DbParameter> pParametros)
        {
            mFabrica = pFabrica;
            mTexto = pTexto;
            mParametros = pParametros;
        }

        public override DbCommand CreateCommand()
        {
            var comando = mFabrica.CreateCommand();
            comando.CommandText = mTexto;
            foreach (var parametro in mParametros)
            {
                var copia = comando.CreateParameter();
                copia.ParameterName = parametro.ParameterName;
                copia.DbType = parametro.DbType;
                copia.Value = parametro.Value;
                comando.Parameters.Add(copia);
            }

            return comando;
        }
    }
}
