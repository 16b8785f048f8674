using System;
using System.Linq;

namespace UtilesPasaje6A7AltaEmpresa
{
    /// <summary>
    /// TimeStamp and DatoAux of the Informix upgrade. Informix lets a trigger change the row it
    /// fires on only through a trigger routine (EXECUTE PROCEDURE ... WITH TRIGGER REFERENCES), so
    /// each trigger runs one.
    /// </summary>
    public partial class UtilesAltaEmpresaInformix
    {
        /// <summary>
        /// Every table with a dbl_fila column, but for the dblink_ tables and those that have
        /// tstamp already, gets tstamp: its default fills it on insert, and a trigger routine on
        /// update.
        /// </summary>
        private void TimeStamp()
        {
            string sentencia = @"SELECT t.tabname FROM systables t, syscolumns c
WHERE c.tabid = t.tabid AND c.colname = ? AND t.tabname NOT LIKE ?
AND NOT EXISTS (SELECT 1 FROM syscolumns c2 WHERE c2.tabid = t.tabid AND c2.colname = ?)";

            foreach (var tabla in mContextoEmpresa.Database.SqlQuery<String>(sentencia,
                         Parametro("dbl_fila", "dbl_fila"), Parametro("dblink", "dblink_%"),
                         Parametro("tstamp", "tstamp")).ToList())
            {
                var nombre = tabla.Trim();
                mContextoEmpresa.Database.ExecuteSqlCommand("ALTER TABLE " + nombre +
                    " ADD tstamp DATETIME YEAR TO FRACTION(5) DEFAULT CURRENT YEAR TO FRACTION(5) NOT NULL");
                mContextoEmpresa.Database.ExecuteSqlCommand("DROP TRIGGER IF EXISTS settstamp_" + nombre);
                mContextoEmpresa.Database.ExecuteSqlCommand("DROP PROCEDURE IF EXISTS setea_tstamp_" + nombre);
                mContextoEmpresa.Database.ExecuteSqlCommand("CREATE PROCEDURE setea_tstamp_" + nombre +
                    "() REFERENCING NEW AS n FOR " + nombre + ";\n" +
                    "LET n.tstamp = CURRENT YEAR TO FRACTION(5);\nEND PROCEDURE;");
                mContextoEmpresa.Database.ExecuteSqlCommand("CREATE TRIGGER settstamp_" + nombre + " UPDATE ON " +
                    nombre + " REFERENCING NEW AS n FOR EACH ROW (EXECUTE PROCEDURE setea_tstamp_" + nombre +
                    "() WITH TRIGGER REFERENCES)");
            }
        }

        /// <summary>
        /// The triggers go first, since the routines they run can't be dropped under them.
        /// </summary>
        private void DatoAux()
        {
            mContextoEmpresa.Database.ExecuteSqlCommand("DROP TRIGGER IF EXISTS bi_facturas_cabezal");
            mContextoEmpresa.Database.ExecuteSqlCommand("DROP TRIGGER IF EXISTS bu_facturas_cabezal");
            mContextoEmpresa.Database.ExecuteSqlCommand("DROP PROCEDURE IF EXISTS datoaux_facturas_cabezal");
            CrearFuncionDatoAux();
            CrearTriggerDatoAux();
        }

        /// <summary>
        /// datoaux gives 12 bytes. For 'F' the date is packed two decimal digits a byte (2024-03-15
        /// gives 0x20 0x24 0x03 0x15), followed by eight spaces; a null date gives null. Any other
        /// type gives the text padded to 12.
        /// </summary>
        private void CrearFuncionDatoAux()
        {
            mContextoEmpresa.Database.ExecuteSqlCommand("DROP FUNCTION IF EXISTS datoaux");
            string sentencia = @"CREATE FUNCTION datoaux(tdatoaux CHAR(1), sdatoaux CHAR(12), fdatoaux DATE)
RETURNING CHAR(12);
DEFINE anio, mes, dia INTEGER;
IF tdatoaux = 'F' THEN
  IF fdatoaux IS NULL THEN
    RETURN NULL;
  END IF;
  LET anio = YEAR(fdatoaux);
  LET mes = MONTH(fdatoaux);
  LET dia = DAY(fdatoaux);
  RETURN CHR(TRUNC(anio / 1000) * 16 + MOD(TRUNC(anio / 100), 10))
      || CHR(MOD(TRUNC(anio / 10), 10) * 16 + MOD(anio, 10))
      || CHR(TRUNC(mes / 10) * 16 + MOD(mes, 10))
      || CHR(TRUNC(dia / 10) * 16 + MOD(dia, 10))
      || '        ';
END IF;
RETURN RPAD(sdatoaux, 12);
END FUNCTION;";
            mContextoEmpresa.Database.ExecuteSqlCommand(sentencia);
        }

        /// <summary>
        /// Each slot's datoaux is computed first; then an 'F' slot keeps only its date, with the
        /// text blanked to 12 spaces, and any other slot keeps only its text.
        /// </summary>
        private void CrearTriggerDatoAux()
        {
            var cuerpo = string.Concat(Enumerable.Range(1, 10).Select(i => string.Format(
                "LET n.datoaux{0} = datoaux(n.tdatoaux{0}, n.sdatoaux{0}, n.fdatoaux{0});\n" +
                "IF n.tdatoaux{0} = 'F' THEN LET n.sdatoaux{0} = '            '; ELSE LET n.fdatoaux{0} = NULL; END IF;\n",
                i)));
            mContextoEmpresa.Database.ExecuteSqlCommand(
                "CREATE PROCEDURE datoaux_facturas_cabezal() REFERENCING NEW AS n FOR facturas_cabezal;\n" +
                cuerpo + "END PROCEDURE;");
            foreach (var disparador in new[] { "bi_facturas_cabezal INSERT", "bu_facturas_cabezal UPDATE" })
            {
                mContextoEmpresa.Database.ExecuteSqlCommand("CREATE TRIGGER " + disparador +
                    " ON facturas_cabezal REFERENCING NEW AS n FOR EACH ROW" +
                    " (EXECUTE PROCEDURE datoaux_facturas_cabezal() WITH TRIGGER REFERENCES)");
            }
        }

        private System.Data.Common.DbParameter Parametro(string pNombre, object pValor)
        {
            return UtilesModificacionesBDEmpresa.Parametro(mContextoEmpresa, pNombre, pValor);
        }
    }
}
