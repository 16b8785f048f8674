/*
 * Tests the company helpers against real PostgreSQL databases and in-memory Empresa objects. The
 * factory test pins the exact engine names, and GetCodigoEmpresa is read from a company database.
 * The duplicate checks run candidate companies, built by the Empresa helper, against a system
 * database holding one company from SistemaConUnaEmpresa. Each check returns an empty string when
 * there is no clash and otherwise a message from ConstantesEmpresa.GetDescripcion.
 */
using System;
using System.Linq;
using PSIGDatos;
using SevenDatos;
using Xunit;

namespace UtilesPasaje6A7AltaEmpresa.Tests
{
    public class UtilesBDEmpresaTests
    {
        [Fact]
        public void LaFabricaDaLaClaseDeCadaMotorYNullParaOtro()
        {
            Assert.IsType<UtilesAltaEmpresaPostgres>(UtilesAltaEmpresaFactory.GetUtilesAltaEmpresa("PostgreSQL", null));
            Assert.IsType<UtilesAltaEmpresaMySQL>(UtilesAltaEmpresaFactory.GetUtilesAltaEmpresa("MySQL", null));
            Assert.IsType<UtilesAltaEmpresaSQLServer>(UtilesAltaEmpresaFactory.GetUtilesAltaEmpresa("SQL Server", null));
            Assert.IsType<UtilesAltaEmpresaOracle>(UtilesAltaEmpresaFactory.GetUtilesAltaEmpresa("Oracle", null));
            Assert.IsType<UtilesAltaEmpresaInformix>(UtilesAltaEmpresaFactory.GetUtilesAltaEmpresa("IBM Informix", null));
            // Names are matched exactly, so lower-case postgresql gets null; null entities are
            // accepted when only the returned type is checked.
            Assert.Null(UtilesAltaEmpresaFactory.GetUtilesAltaEmpresa("postgresql", null));
        }

        [Fact]
        public void GetCodigoEmpresaLeeDblinkVersionYFallaConLaClaveMala()
        {
            var nombre = BasesDePrueba.NuevaPostgres("empresa_postgres.sql");
            BasesDePrueba.EjecutarPostgres(nombre, "UPDATE dblink_version SET codigo = 'abc|psig6std'");

            Assert.Equal("abc|psig6std", UtilesBDEmpresa.GetCodigoEmpresa("Npgsql", BasesDePrueba.Servidor,
                BasesDePrueba.PuertoPg, nombre, "postgres", BasesDePrueba.ClavePg));

            // A wrong password surfaces as a plain Exception whose message names the database and
            // the engine and carries the server's password error text.
            var error = Assert.Throws<Exception>(() => UtilesBDEmpresa.GetCodigoEmpresa("Npgsql",
                BasesDePrueba.Servidor, BasesDePrueba.PuertoPg, nombre, "postgres", "mala"));
            Assert.StartsWith("No pude conectarme a la BD de la Empresa: " + nombre, error.Message);
            Assert.Contains("No se tuvo acceso al motor: PostgreSQL", error.Message);
            Assert.Contains("password", error.Message);
        }

        private static SevenAuthEntities SistemaConUnaEmpresa()
        {
            var nombre = BasesDePrueba.NuevaPostgres("sistema_postgres.sql");
            // Company 1, provider Npgsql, described as Empresa Uno, with attributes 1 to 5: srv1,
            // 5432, base1, dbl1:5000 and cod1.
            BasesDePrueba.EjecutarPostgres(nombre,
                "INSERT INTO dbo.\"Empresa\" VALUES (1, 'Npgsql', 'Empresa Uno');" +
                "INSERT INTO dbo.\"EmpresaAtributosConexion\" VALUES (1, 1, 'srv1'), (1, 2, '5432'), (1, 3, 'base1'), " +
                "(1, 4, 'dbl1:5000'), (1, 5, 'cod1')");
            return new SevenAuthEntities(BasesDePrueba.ConexionPostgres(nombre));
        }

        /// <summary>
        /// A company with the given id, provider and values of the attributes 1 to 5 (1 to 3 are
        /// tipo 1, 4 and 5 tipo 2); a null value leaves the attribute out.
        /// </summary>
        private static Empresa Empresa(int pId, string pProveedor, params string[] pValores)
        {
            // The description always equals the seeded one, so description checks change it on the
            // object afterwards. Example: Empresa(0, "Npgsql", "srv1", null, "base1") adds
            // attributes 1 and 3, both tipo 1.
            var empresa = new Empresa { IdEmpresa = pId, Proveedor = pProveedor, Descripcion = "Empresa Uno" };
            for (var i = 0; i < pValores.Length; i++)
            {
                if (pValores[i] == null) continue;
                empresa.EmpresaAtributosConexion.Add(new EmpresaAtributosConexion
                {
                    IdEmpresa = pId, IdAtributoConexion = i + 1, Valor = pValores[i],
                    AtributosConexion = new AtributosConexion { IdAtributoConexion = i + 1, Tipo = i < 3 ? 1 : 2 }
                });
            }

            return empresa;
        }

        [Fact]
        public void ExisteEmpresaConMismaConexionComparaTipo1PorProveedorYTipo2SoloSiSeVerificaDblink()
        {
            var sistema = SistemaConUnaEmpresa();

            // Leading and trailing spaces in the candidate's values do not stop a match with srv1,
            // 5432 and base1 under the same provider.
            Assert.Equal(SevenUtilidades.ConstantesEmpresa.GetDescripcion(28), UtilesBDEmpresa.ExisteEmpresaConMismaConexion(
                Empresa(0, "Npgsql", " srv1", "5432 ", "base1"), sistema, true, false));
            Assert.Equal("", UtilesBDEmpresa.ExisteEmpresaConMismaConexion(
                Empresa(0, "MySqlConnector", "srv1", "5432", "base1"), sistema, true, false));
            // Leaving out attribute 3 is enough to give no match.
            Assert.Equal("", UtilesBDEmpresa.ExisteEmpresaConMismaConexion(
                Empresa(0, "Npgsql", "srv1", "5432", null), sistema, true, false));

            var otraBaseMismoDblink = Empresa(0, "Npgsql", "srv1", "5432", "base2", "dbl1:5000", "cod1");
            // Same dblink and code but another base: not a clash unless the last argument asks for
            // the tipo 2 check, and then only while attribute 5 also matches.
            Assert.Equal("", UtilesBDEmpresa.ExisteEmpresaConMismaConexion(otraBaseMismoDblink, sistema, true, false));
            Assert.Equal(SevenUtilidades.ConstantesEmpresa.GetDescripcion(29),
                UtilesBDEmpresa.ExisteEmpresaConMismaConexion(otraBaseMismoDblink, sistema, true, true));
            Assert.Equal("", UtilesBDEmpresa.ExisteEmpresaConMismaConexion(
                Empresa(0, "Npgsql", "srv1", "5432", "base2", "dbl1:5000", "cod2"), sistema, true, true));

            // Identical values give no clash when the candidate has id 1 and the third argument is
            // false, the case of editing the stored company itself.
            Assert.Equal("", UtilesBDEmpresa.ExisteEmpresaConMismaConexion(
                Empresa(1, "Npgsql", "srv1", "5432", "base1", "dbl1:5000", "cod1"), sistema, false, true));
        }

        [Fact]
        public void ExisteEmpresaConMismaDescripcionDejaFueraALaQueSeEdita()
        {
            var sistema = SistemaConUnaEmpresa();

            Assert.Equal(SevenUtilidades.ConstantesEmpresa.GetDescripcion(30),
                UtilesBDEmpresa.ExisteEmpresaConMismaDescripcion(Empresa(0, "Npgsql"), sistema, true));
            Assert.Equal("", UtilesBDEmpresa.ExisteEmpresaConMismaDescripcion(Empresa(1, "Npgsql"), sistema, false));
            var otra = Empresa(0, "Npgsql");
            otra.Descripcion = "empresa uno";
            // A description differing only in letter case is not taken as a duplicate.
            Assert.Equal("", UtilesBDEmpresa.ExisteEmpresaConMismaDescripcion(otra, sistema, true));
        }
    }
}
