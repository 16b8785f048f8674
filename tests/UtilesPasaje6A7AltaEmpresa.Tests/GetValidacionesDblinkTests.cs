using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace UtilesPasaje6A7AltaEmpresa.Tests
{
    /// <summary>
    /// Runs under xvfb-run, with the stand-in client library from stubs/ beside the assembly and
    /// MONO_IOMAP=all for the DLL paths' backslashes. No middleware server exists here: the
    /// PostgreSQL server's listening address stands for it.
    /// </summary>
    public class GetValidacionesDblinkTests
    {
        private const string Codigo = "abc|psig6std";
        private readonly string mDblink = BasesDePrueba.Servidor + ":" + BasesDePrueba.PuertoPg;
        private readonly string mDlls = Path.Combine(Path.GetTempPath(), "dlls_" + Guid.NewGuid().ToString("N"));
        private readonly string mBase = BasesDePrueba.NuevaPostgres("empresa_postgres.sql");

        public GetValidacionesDblinkTests()
        {
            Directory.CreateDirectory(mDlls);
            foreach (var parte in new[] { "psig6std", "abc" })
            foreach (var tipo in new[] { "cvts", "cvtc" })
            {
                File.WriteAllText(Path.Combine(mDlls, "atgdbl_" + parte + "_pgsql_p63_d5.0.2_" + tipo + "_.dll"), "");
            }
        }

        private void Validar(string pClave)
        {
            UtilesBDEmpresa.GetValidacionesDblink("postgres", pClave, mDblink, mBase, mDblink, "pgsql", Codigo, "63",
                "", mDlls, "");
        }

        /// <summary>
        /// Answers No to the question whose caption is given, as a person would, within a time
        /// limit: waits for the box, then presses n while it stays open, since a key sent before
        /// the box takes input is lost.
        /// </summary>
        private static Process ResponderNo(string pTitulo)
        {
            var buscar = "xdotool search --onlyvisible --name '" + pTitulo + "'";
            return Process.Start("timeout", "60 sh -c \"until " + buscar + " > /dev/null; do sleep 0.2; done; " +
                                            "while " + buscar + " key --window %1 n; do sleep 0.5; done\"");
        }

        [Fact]
        public void TodoBienNoPreguntaNada()
        {
            Validar(BasesDePrueba.ClavePg);
        }

        [Fact]
        public void ConLaClaveMalaPreguntaYAlResponderNoLanzaElErrorDelCliente()
        {
            using (var respuesta = ResponderNo("Error chequeando conexiones"))
            {
                var error = Assert.Throws<Exception>(() => Validar("mala"));
                Assert.StartsWith("ERROR: ", error.Message);
                Assert.Contains("password authentication failed", error.Message);
                Assert.True(respuesta.WaitForExit(60000) && respuesta.ExitCode == 0);
            }
        }

        [Fact]
        public void SiFaltaUnaDllPreguntaYAlResponderNoLanzaSuRuta()
        {
            var falta = Path.Combine(mDlls, "atgdbl_abc_pgsql_p63_d5.0.2_cvtc_.dll");
            File.Delete(falta);
            using (var respuesta = ResponderNo("Error verificando dlls"))
            {
                var error = Assert.Throws<Exception>(() => Validar(BasesDePrueba.ClavePg));
                Assert.Equal("No se pudo encontrar la dll: " + mDlls + "\\atgdbl_abc_pgsql_p63_d5.0.2_cvtc_.dll",
                    error.Message);
                Assert.True(respuesta.WaitForExit(60000) && respuesta.ExitCode == 0);
            }
        }
    }
}
