/*
 * Checks the PostgreSQL company-database upgrade. A fresh database is seeded with a tabcab row, a
 * paramdoc row, one invoice line, extra columns on facturas_linea and a placeholder
 * ptr_saldos_por_mes view. The results are then queried with EjecutarPostgres.
 */
using System;
using PSIGDatos;
using Xunit;

namespace UtilesPasaje6A7AltaEmpresa.Tests
{
    public class UtilesAltaEmpresaPostgresTests
    {
        [Fact]
        public void LaActualizacionDejaTstampDatoAuxLineasEspejadasYVistas()
        {
            var nombre = BasesDePrueba.NuevaPostgres("empresa_postgres.sql");
            BasesDePrueba.EjecutarPostgres(nombre, "INSERT INTO tabcab (puntero) VALUES (7)");
            BasesDePrueba.EjecutarPostgres(nombre, "INSERT INTO paramdoc (tipodoc, multlineas) VALUES ('FAC', 'N')");
            BasesDePrueba.EjecutarPostgres(nombre, "INSERT INTO facturas_linea (fecha, tipodoc, numero, posicion, cantidad) VALUES ('2024-03-15', 'FAC', 9, 2, 3)");
            BasesDePrueba.EjecutarPostgres(nombre, "ALTER TABLE facturas_linea ALTER cantidad SET DEFAULT 0, ADD observacion varchar(30), ADD alta timestamp");
            // A view that already exists with another body; the upgrade must replace it, since
            // afterwards it returns the 7 seeded into tabcab.
            BasesDePrueba.EjecutarPostgres(nombre, "CREATE VIEW ptr_saldos_por_mes AS SELECT 0 AS puntero");

            UtilesAltaEmpresaFactory.GetUtilesAltaEmpresa("PostgreSQL",
                new PsigEntities(BasesDePrueba.ConexionPostgres(nombre))).ModificacionesBDEmpresa();

            Func<string, object> valor = sql => BasesDePrueba.EjecutarPostgres(nombre, sql);
            Assert.NotNull(valor("SELECT tstamp FROM tabcab"));
            Assert.Equal(3m, valor("SELECT cantidad FROM lineas_facturas WHERE numero = 9 AND linea = 2"));
            // No table_schema filter is needed here because PostgreSQL's information_schema only
            // lists the connected database.
            Assert.Equal(0L, valor("SELECT count(*) FROM information_schema.columns WHERE table_name = 'dblink_version' AND column_name = 'tstamp'"));

            valor("INSERT INTO facturas_cabezal (tdatoaux1, fdatoaux1, sdatoaux1, tdatoaux2, sdatoaux2, fdatoaux2) " +
                  "VALUES ('F', '2024-03-15', 'x', 'S', 'abc', '2024-01-01')");
            // The leading \x is how PostgreSQL prints a bytea value as text, in hex form.
            Assert.Equal("\\x202403152020202020202020", valor("SELECT datoaux1::text FROM facturas_cabezal"));
            // With type 'F' the string field becomes twelve spaces, and with type 'S' the date
            // field becomes NULL, even though both were given values.
            Assert.Equal("            ", valor("SELECT sdatoaux1 FROM facturas_cabezal"));
            Assert.Equal("\\x616263202020202020202020", valor("SELECT datoaux2::text FROM facturas_cabezal"));
            Assert.Equal(true, valor("SELECT fdatoaux2 IS NULL FROM facturas_cabezal"));

            Assert.Equal(1L, valor("SELECT count(*) FROM information_schema.columns WHERE table_name = 'lineas_facturas' AND column_name = 'versionpsig'"));
            // The default, the varchar column and the timestamp column added to facturas_linea
            // before the upgrade all reach lineas_facturas.
            Assert.Equal("0", valor("SELECT column_default FROM information_schema.columns WHERE table_name = 'lineas_facturas' AND column_name = 'cantidad'"));
            Assert.Equal(2L, valor("SELECT count(*) FROM information_schema.columns WHERE table_name = 'lineas_facturas' AND column_name IN ('observacion', 'alta')"));

            // Same two-way mirroring as on MySQL, checked with versionpsig '6' and '7'.
            valor("INSERT INTO facturas_linea (fecha, tipodoc, numero, posicion, cantidad, versionpsig) VALUES ('2024-03-15', 'FAC', 1, 1, 2.5, '6')");
            Assert.Equal(2.5m, valor("SELECT cantidad FROM lineas_facturas WHERE numero = 1 AND linea = 1"));
            valor("INSERT INTO lineas_facturas (fecha, tipodoc, numero, linea, cantidad, versionpsig) VALUES ('2024-03-15', 'FAC', 2, 1, 4, '7')");
            Assert.Equal(4m, valor("SELECT cantidad FROM facturas_linea WHERE numero = 2 AND posicion = 1"));
            valor("DELETE FROM facturas_linea WHERE numero = 1");
            Assert.Equal(0L, valor("SELECT count(*) FROM lineas_facturas WHERE numero = 1"));

            Assert.Equal(7, valor("SELECT puntero FROM ptr_saldos_por_mes"));
            // These views exist even with no source data, returning no rows.
            Assert.Equal(0L, valor("SELECT count(*) FROM ptr_tabmestk_saldos_por_mes"));
            Assert.Equal(0L, valor("SELECT count(*) FROM ptr_stock_por_mes"));
        }
    }
}
