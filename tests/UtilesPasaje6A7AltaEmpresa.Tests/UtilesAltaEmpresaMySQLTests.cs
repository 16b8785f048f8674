/*
 * Checks the MySQL company-database upgrade from outside. It seeds a new database from
 * empresa_mysql.sql, runs ModificacionesBDEmpresa on it, then queries the result with
 * EjecutarMySql. The assertions cover the added tstamp column, the derived datoaux and clave
 * columns of facturas_cabezal and the two-way mirroring between facturas_linea and
 * lineas_facturas. They also cover the new views and a second upgrade run on the same data.
 */
using System;
using PSIGDatos;
using Xunit;

namespace UtilesPasaje6A7AltaEmpresa.Tests
{
    public class UtilesAltaEmpresaMySQLTests
    {
        /// <summary>
        /// Another company database on the same server is upgraded first, so the upgrade must
        /// look only at its own database's information_schema rows.
        /// </summary>
        [Fact]
        public void LaActualizacionDejaTstampDatoAuxLineasEspejadasYVistasYSePuedeRepetir()
        {
            UtilesAltaEmpresaFactory.GetUtilesAltaEmpresa("MySQL", new PsigEntities(
                BasesDePrueba.ConexionMySql(BasesDePrueba.NuevaMySql("empresa_mysql.sql")))).ModificacionesBDEmpresa();
            var nombre = BasesDePrueba.NuevaMySql("empresa_mysql.sql");
            Func<string, object> valor = sql => BasesDePrueba.EjecutarMySql(nombre, sql);
            valor("INSERT INTO paramdoc (tipodoc, multlineas) VALUES ('FAC', 'N')");
            valor("INSERT INTO facturas_linea (fecha, tipodoc, numero, posicion, cantidad) VALUES ('2024-03-15', 'FAC', 9, 1, 3)");
            valor("ALTER TABLE facturas_linea ALTER cantidad SET DEFAULT 0, ADD observacion varchar(30), ADD alta datetime");

            UtilesAltaEmpresaFactory.GetUtilesAltaEmpresa("MySQL",
                new PsigEntities(BasesDePrueba.ConexionMySql(nombre))).ModificacionesBDEmpresa();

            Assert.NotNull(valor("SELECT tstamp FROM facturas_linea"));
            Assert.Equal(0L, valor("SELECT count(*) FROM information_schema.columns WHERE table_schema = DATABASE() " +
                                   "AND table_name = 'dblink_version' AND column_name = 'tstamp'"));
            // The existing facturas_linea row now appears in lineas_facturas, with posicion read
            // as linea.
            Assert.Equal(3m, valor("SELECT cantidad FROM lineas_facturas WHERE numero = 9 AND linea = 1"));
            Assert.Equal("0.00000", valor("SELECT column_default FROM information_schema.columns WHERE table_schema = DATABASE() " +
                                          "AND table_name = 'lineas_facturas' AND column_name = 'cantidad'"));
            Assert.Equal("varchar(30)", valor("SELECT column_type FROM information_schema.columns WHERE table_schema = DATABASE() " +
                                              "AND table_name = 'lineas_facturas' AND column_name = 'observacion'"));

            valor("INSERT INTO facturas_cabezal (fecha, tipodoc, numero, tdatoaux1, fdatoaux1, sdatoaux1, tdatoaux2, sdatoaux2, fdatoaux2, tdatoaux5, fdatoaux5) " +
                  "VALUES ('2024-03-15', 'FAC', 5, 'F', '2024-03-15', 'x', 'S', 'abc', '2024-01-01', 'S', '2024-01-01')");
            Assert.Equal("202403152020202020202020", valor("SELECT hex(datoaux1) FROM facturas_cabezal"));
            Assert.Equal("616263202020202020202020", valor("SELECT hex(datoaux2) FROM facturas_cabezal"));
            // The typed field that does not match tdatoaux is cleared: fdatoaux2 and fdatoaux5
            // were given dates but their type is 'S', so both end NULL; switching tdatoaux5 to 'F'
            // empties sdatoaux5 instead.
            Assert.Equal(1L, valor("SELECT count(*) FROM facturas_cabezal WHERE fdatoaux2 IS NULL AND fdatoaux5 IS NULL"));
            valor("UPDATE facturas_cabezal SET tdatoaux5 = 'F', sdatoaux5 = 'abc', fdatoaux5 = '2024-03-15'");
            Assert.Equal(1L, valor("SELECT count(*) FROM facturas_cabezal WHERE sdatoaux5 = ''"));
            // clave1 joins fecha, tipodoc and numero with '|', so the row inserted as
            // ('2024-03-15', 'FAC', 5) yields 2024-03-15|FAC|5.
            Assert.Equal("2024-03-15|FAC|5", valor("SELECT facturas_cabezal_clave1 FROM facturas_cabezal"));
            // Three rows in one insert with no fecha; each must get clave2 from tipodoc, numero
            // and its own dbl_fila.
            valor("INSERT INTO facturas_cabezal (tipodoc, numero) VALUES ('FAC', 6), ('FAC', 7), ('FAC', 8)");
            Assert.Equal(0L, valor("SELECT count(*) FROM facturas_cabezal WHERE facturas_cabezal_clave2 <> CONCAT_WS('|', tipodoc, numero, dbl_fila)"));

            // Mirroring both ways: an insert into facturas_linea marked version '6' shows up in
            // lineas_facturas, one into lineas_facturas marked '7' shows up in facturas_linea with
            // linea as posicion, and a delete on facturas_linea removes the copy.
            valor("INSERT INTO facturas_linea (fecha, tipodoc, numero, posicion, cantidad, versionpsig) VALUES ('2024-03-15', 'FAC', 1, 1, 2.5, '6')");
            Assert.Equal(2.5m, valor("SELECT cantidad FROM lineas_facturas WHERE numero = 1 AND linea = 1"));
            valor("INSERT INTO lineas_facturas (fecha, tipodoc, numero, linea, cantidad, versionpsig) VALUES ('2024-03-15', 'FAC', 2, 1, 4, '7')");
            Assert.Equal(4m, valor("SELECT cantidad FROM facturas_linea WHERE numero = 2 AND posicion = 1"));
            valor("DELETE FROM facturas_linea WHERE numero = 1");
            Assert.Equal(0L, valor("SELECT count(*) FROM lineas_facturas WHERE numero = 1"));

            // The three views must exist for these counts to run; on the seeded data each is
            // empty.
            Assert.Equal(0L, valor("SELECT count(*) FROM ptr_saldos_por_mes"));
            Assert.Equal(0L, valor("SELECT count(*) FROM ptr_tabmestk_saldos_por_mes"));
            Assert.Equal(0L, valor("SELECT count(*) FROM ptr_stock_por_mes"));

            UtilesAltaEmpresaFactory.GetUtilesAltaEmpresa("MySQL",
                new PsigEntities(BasesDePrueba.ConexionMySql(nombre))).ModificacionesBDEmpresa();
            Assert.Equal(1L, valor("SELECT count(*) FROM lineas_facturas WHERE numero = 9"));
        }
    }
}
