using System;
using System.Linq;

namespace UtilesPasaje6A7AltaEmpresa
{
    /// <summary>
    /// DatoAux and Triggers of the Oracle upgrade. Every command is one statement or one PL/SQL
    /// block, with plain line feeds, as Oracle takes them.
    /// </summary>
    public partial class UtilesAltaEmpresaOracle
    {
        /// <summary>
        /// The columns the mirror triggers copy between the line tables, but for the line number:
        /// posicion in facturas_linea, linea in lineas_facturas.
        /// </summary>
        private static readonly string[] ColumnasLinea =
        {
            "fecha", "tipodoc", "numero", "codlinea", "articulo", "servicio", "rubro", "numerorbro",
            "extension1", "extension2", "extension3", "extension4", "unidad", "decimales", "conver", "cantidad",
            "cantidadini", "precio", "preciocomp", "dtolinea", "dtolincomp1", "dtolincomp2", "dtolincomp3", "des",
            "tdatos", "partida", "vtopartida", "refepartida", "monefob", "saldoimpor", "saldomnimpor", "saldotrimpor",
            "enlacontvto", "enlaconttipoc", "enlacontsaldo", "comamorfisc", "comamorcont", "comrevalcont",
            "vidautilfisc", "vidautilcont", "fechaincorp", "comrevalfisc", "valororigmn", "valororigme",
            "enlafactfecha", "familia", "iva", "bromatolog", "impuesto3", "aplicadtog", "comilin", "fechaentrega",
            "masdatos"
        };

        private void DatoAux()
        {
            CrearFuncionDatoAux();
            CrearTriggerDatoAux();
        }

        /// <summary>
        /// For 'F' the date's digits YYYYMMDD, read as hex, are the four packed bytes, followed by
        /// eight space bytes (0x20); a null date gives null. Any other type gives the text padded
        /// to 12 bytes.
        /// </summary>
        private void CrearFuncionDatoAux()
        {
            string sentencia = @"CREATE OR REPLACE FUNCTION datoaux(tdatoaux CHAR, sdatoaux CHAR, fdatoaux DATE)
RETURN RAW DETERMINISTIC
IS
BEGIN
  IF tdatoaux = 'F' THEN
    IF fdatoaux IS NULL THEN
      RETURN NULL;
    END IF;
    RETURN HEXTORAW(TO_CHAR(fdatoaux, 'YYYYMMDD') || '2020202020202020');
  END IF;
  RETURN UTL_RAW.CAST_TO_RAW(RPAD(sdatoaux, 12));
END;";
            mContextoEmpresa.Database.ExecuteSqlCommand(sentencia.Replace("\r", ""));
        }

        /// <summary>
        /// Each slot's datoaux is computed first; then an 'F' slot keeps only its date, with the
        /// text blanked to 12 spaces, and any other slot keeps only its text. The trigger names are
        /// the MySQL class's, since TimeStamp gives every table its own BI_ and BU_ triggers.
        /// </summary>
        private void CrearTriggerDatoAux()
        {
            var cuerpo = string.Concat(Enumerable.Range(1, 10).Select(i => string.Format(
                "  :NEW.datoaux{0} := datoaux(:NEW.tdatoaux{0}, :NEW.sdatoaux{0}, :NEW.fdatoaux{0});\n" +
                "  IF :NEW.tdatoaux{0} = 'F' THEN :NEW.sdatoaux{0} := RPAD(' ', 12); ELSE :NEW.fdatoaux{0} := NULL; END IF;\n",
                i)));
            foreach (var disparador in new[] { "facturas_cabezal_ins BEFORE INSERT", "facturas_cabezal_upd BEFORE UPDATE" })
            {
                mContextoEmpresa.Database.ExecuteSqlCommand("CREATE OR REPLACE TRIGGER " + disparador +
                    " ON facturas_cabezal FOR EACH ROW\nBEGIN\n" + cuerpo + "END;");
            }
        }

        /// <summary>
        /// Columns come first, since the copy and the triggers name them; the copy runs before the
        /// triggers, so that it does not fire them.
        /// </summary>
        private void Triggers()
        {
            AgregarColumnasLineasFacturas();
            AgregarColumnaVersionPsig();
            CopiarLineasOracle();
            CrearTriggersFacturasLineasYLineasFacturas();
        }

        /// <summary>
        /// One ALTER for each facturas_linea column that lineas_facturas lacks, with its type,
        /// length or precision. posicion is left out: lineas_facturas holds it in linea. Oracle
        /// keeps defaults as LONG text, which SQL can't join, so the columns come without them.
        /// </summary>
        private void AgregarColumnasLineasFacturas()
        {
            string sentencia = @"SELECT 'ALTER TABLE lineas_facturas ADD ' || c.COLUMN_NAME || ' ' || c.DATA_TYPE ||
CASE
  WHEN c.DATA_TYPE IN ('CHAR', 'VARCHAR2', 'RAW') THEN '(' || c.DATA_LENGTH || ')'
  WHEN c.DATA_TYPE = 'NUMBER' AND c.DATA_PRECISION IS NOT NULL THEN '(' || c.DATA_PRECISION || ',' || c.DATA_SCALE || ')'
  ELSE ''
END || ' NULL'
FROM USER_TAB_COLUMNS c WHERE c.TABLE_NAME = :tabla AND c.COLUMN_NAME <> :posicion
AND c.COLUMN_NAME NOT IN (SELECT c2.COLUMN_NAME FROM USER_TAB_COLUMNS c2 WHERE c2.TABLE_NAME = :destino)";

            foreach (var alter in mContextoEmpresa.Database.SqlQuery<String>(sentencia.Replace("\r", ""),
                         Parametro("tabla", "FACTURAS_LINEA"), Parametro("posicion", "POSICION"),
                         Parametro("destino", "LINEAS_FACTURAS")).ToList())
            {
                mContextoEmpresa.Database.ExecuteSqlCommand(alter);
            }
        }

        private void AgregarColumnaVersionPsig()
        {
            string sentencia = @"SELECT 'ALTER TABLE ' || t.TABLE_NAME || ' ADD versionpsig CHAR(1) NULL'
FROM USER_TABLES t WHERE t.TABLE_NAME IN (:tabla1, :tabla2)
AND NOT EXISTS (SELECT 1 FROM USER_TAB_COLUMNS c WHERE c.TABLE_NAME = t.TABLE_NAME AND c.COLUMN_NAME = :columna)";

            foreach (var alter in mContextoEmpresa.Database.SqlQuery<String>(sentencia.Replace("\r", ""),
                         Parametro("tabla1", "FACTURAS_LINEA"), Parametro("tabla2", "LINEAS_FACTURAS"),
                         Parametro("columna", "VERSIONPSIG")).ToList())
            {
                mContextoEmpresa.Database.ExecuteSqlCommand(alter);
            }
        }

        /// <summary>
        /// lineas_repetidas keeps the dbl_fila of the facturas_linea rows already in lineas_facturas
        /// (same fecha, tipodoc, numero and posicion = linea); the other lines of document types
        /// whose multlineas is not 'S' are copied, and the scratch table is dropped.
        /// </summary>
        private void CopiarLineasOracle()
        {
            BorrarSiExiste("DROP TABLE lineas_repetidas", -942);
            mContextoEmpresa.Database.ExecuteSqlCommand("CREATE TABLE lineas_repetidas ( dbl_fila INTEGER )");
            mContextoEmpresa.Database.ExecuteSqlCommand(
                "CREATE UNIQUE INDEX lineas_repetidas_ix ON lineas_repetidas ( dbl_fila )");
            mContextoEmpresa.Database.ExecuteSqlCommand(@"INSERT INTO lineas_repetidas
SELECT DISTINCT f.dbl_fila FROM facturas_linea f
INNER JOIN lineas_facturas l ON l.fecha = f.fecha AND f.numero = l.numero AND f.tipodoc = l.tipodoc AND f.posicion = l.linea
INNER JOIN paramdoc c ON f.tipodoc = c.tipodoc
WHERE c.multlineas <> :multlineas".Replace("\r", ""), Parametro("multlineas", "S"));

            var columnas = string.Join(", ", ColumnasLinea);
            mContextoEmpresa.Database.ExecuteSqlCommand("INSERT INTO lineas_facturas (" + columnas + ", linea)\n" +
                "SELECT " + string.Join(", ", ColumnasLinea.Select(c => "f." + c)) + ", f.posicion\n" +
                "FROM facturas_linea f INNER JOIN paramdoc c ON f.tipodoc = c.tipodoc\n" +
                "WHERE f.dbl_fila NOT IN (SELECT dbl_fila FROM lineas_repetidas) AND c.multlineas <> :multlineas",
                Parametro("multlineas", "S"));
            mContextoEmpresa.Database.ExecuteSqlCommand("DROP TABLE lineas_repetidas");
        }

        /// <summary>
        /// The line tables mirror each other for document types whose paramdoc.multlineas is not
        /// 'S': facturas_linea's '6' rows go to lineas_facturas and lineas_facturas' '7' rows come
        /// back. The copy keeps versionpsig, so it never fires the other side's trigger, and no
        /// trigger reads the table that fired it, which Oracle refuses while it changes.
        /// </summary>
        private void CrearTriggersFacturasLineasYLineasFacturas()
        {
            CrearTriggersEspejo("facturas_linea", "posicion", "lineas_facturas", "linea", "6");
            CrearTriggersEspejo("lineas_facturas", "linea", "facturas_linea", "posicion", "7");
        }

        private void CrearTriggersEspejo(string pOrigen, string pLineaOrigen, string pDestino, string pLineaDestino,
            string pVersionPsig)
        {
            var columnas = ColumnasLinea.Concat(new[] { "versionpsig" }).ToList();
            var claveVieja = "fecha = :OLD.fecha AND tipodoc = :OLD.tipodoc AND numero = :OLD.numero AND " +
                             pLineaDestino + " = :OLD." + pLineaOrigen;
            var acciones = new[]
            {
                Tuple.Create("afterinsert_", "INSERT", "NEW",
                    "INSERT INTO " + pDestino + " (" + string.Join(", ", columnas) + ", " + pLineaDestino + ")\n" +
                    "    VALUES (" + string.Join(", ", columnas.Select(c => ":NEW." + c)) + ", :NEW." + pLineaOrigen + ");"),
                Tuple.Create("afterupdate_", "UPDATE", "NEW",
                    "UPDATE " + pDestino + " SET " + string.Join(", ", columnas.Select(c => c + " = :NEW." + c)) +
                    ", " + pLineaDestino + " = :NEW." + pLineaOrigen + "\n    WHERE " + claveVieja + ";"),
                Tuple.Create("afterdelete_", "DELETE", "OLD", "DELETE FROM " + pDestino + " WHERE " + claveVieja + ";")
            };

            foreach (var accion in acciones)
            {
                var nombre = accion.Item1 + pOrigen;
                BorrarSiExiste("DROP TRIGGER " + nombre, -4080);
                mContextoEmpresa.Database.ExecuteSqlCommand(
                    "CREATE OR REPLACE TRIGGER " + nombre + " AFTER " + accion.Item2 + " ON " + pOrigen + " FOR EACH ROW\n" +
                    "WHEN (" + accion.Item3 + ".versionpsig = '" + pVersionPsig + "')\n" +
                    "DECLARE\n  multlineas paramdoc.multlineas%TYPE;\nBEGIN\n" +
                    "  SELECT MAX(p.multlineas) INTO multlineas FROM paramdoc p WHERE p.tipodoc = :" + accion.Item3 + ".tipodoc;\n" +
                    "  IF multlineas <> 'S' THEN\n    " + accion.Item4 + "\n  END IF;\nEND;");
            }
        }

        /// <summary>
        /// Runs the DROP and lets pass only the error that says the object is not there.
        /// </summary>
        private void BorrarSiExiste(string pSentenciaDrop, int pCodigoNoExiste)
        {
            mContextoEmpresa.Database.ExecuteSqlCommand("BEGIN\n  EXECUTE IMMEDIATE '" + pSentenciaDrop + "';\n" +
                "EXCEPTION WHEN OTHERS THEN\n  IF SQLCODE <> " + pCodigoNoExiste + " THEN RAISE; END IF;\nEND;");
        }

        private System.Data.Common.DbParameter Parametro(string pNombre, object pValor)
        {
            return UtilesModificacionesBDEmpresa.Parametro(mContextoEmpresa, pNombre, pValor);
        }
    }
}
