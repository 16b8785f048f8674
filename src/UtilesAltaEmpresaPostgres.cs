/*
 * Upgrades a company's PostgreSQL database by running raw SQL through one Entity Framework
 * context. ModificacionesBDEmpresa runs fixed steps in order: tstamp columns and triggers on every
 * table that has dbl_fila, the datoaux function and its facturas_cabezal triggers, column
 * alignment between facturas_linea and lineas_facturas, a one-time copy of lines between them, and
 * triggers that mirror later inserts, updates and deletes in both directions. Views are created
 * last through UtilesModificacionesBDEmpresa. Each step checks the catalog, uses CREATE OR REPLACE
 * or drops before creating, so running the upgrade again does not add duplicate columns or
 * triggers.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using UtilesPasaje6A7AltaEmpresa;


namespace UtilesPasaje6A7AltaEmpresa
{
    /// <summary>
    /// Overrides ModificacionesBDEmpresa. Every private step sends its SQL through the single
    /// context field and returns nothing, so a failing statement surfaces as an exception from the
    /// context.
    /// </summary>
    public class UtilesAltaEmpresaPostgres : IUtilesAltaEmpresa
    {
        /// <summary>
        /// Every statement in the class runs on this context. It is assigned only in the
        /// constructor.
        /// </summary>
        private PSIGDatos.PsigEntities mContextoEmpresa;

        /// <summary>
        /// Stores the context as given. There is no null check, so a null context fails at the
        /// first statement ModificacionesBDEmpresa runs, not here.
        /// </summary>
        public UtilesAltaEmpresaPostgres(PSIGDatos.PsigEntities pContextoEmpresa)
        {
            mContextoEmpresa = pContextoEmpresa;
        }
        /// <summary>
        /// The order matters. Triggers() copies columns and rows before it installs the mirroring
        /// triggers, and CrearVistas gets the same context once all earlier changes are done. An
        /// exception in one step stops the steps after it.
        /// </summary>
        public override void ModificacionesBDEmpresa()
        {
            TimeStamp();
            DatoAux();
            Triggers();
            UtilesModificacionesBDEmpresa.CrearVistas(this.mContextoEmpresa);
        }

        /// <summary>
        /// The function goes in before the trigger function whose body calls it, so datoaux already
        /// exists once the facturas_cabezal triggers start firing.
        /// </summary>
        private void DatoAux()
        {
            CrearFuncionDatoAux();
            CrearTriggerDatoAux();
           

        }

        /// <summary>
        /// Creates datoaux, which turns a type flag, a 12-character text and a date into a 12-byte
        /// bytea. It is IMMUTABLE, so the same three inputs always give the same bytes.
        /// </summary>
        private void CrearFuncionDatoAux()
        {
        // With flag 'F', each decimal digit of the date is placed in its own hex digit (year, then
        // month, then day), followed by a fixed 16-digit suffix and left-padded with zeros to 24
        // hex digits. Any other flag, including NULL because a NULL IF condition counts as false,
        // casts the text to char(12) and then to bytea. For a year below 1000, to_hex drops the
        // leading zero digit and the padding restores it.
        const string lcSentencia  = 
				@"CREATE OR REPLACE FUNCTION datoaux(tdatoaux char(1),sdatoaux char(12) ,fdatoaux date)
RETURNS bytea    AS
$BODY$
declare aux char(24);
declare anio INTEGER;
declare mes  INTEGER;
declare dia  INTEGER;
declare resto INTEGER;
declare resultado bytea;
begin 
resultado :=NULL;
if tdatoaux = 'F' then 
	 
	anio :=  date_part('year',fdatoaux);
	mes  :=  date_part('month',fdatoaux);
	dia  :=  date_part('day',fdatoaux);
	aux  := to_hex((((anio / 1000) * 16  +  ( anio / 100 )%10  )*256  
		+ ((( anio % 100 ) / 10 ) * 16  + (anio % 10 ))  ) * (256 * 256)
		+ 256 * ( (mes %10 )  + 16*(mes / 10)   ) + (dia %10 )  
		+ 16*(dia / 10 )) || '2020202020202020';
	resto := 24 - length(aux);
	if resto > 0 then
	   aux:= repeat('0',resto) || aux ;
        end if;	   
	resultado := decode (aux::char(24),'hex');
ELSE 
	resultado := (sdatoaux::char(12))::bytea ;
	--return NULL ;
END IF;
return resultado;
end;
$BODY$
  LANGUAGE plpgsql IMMUTABLE
  COST 100;
ALTER FUNCTION datoaux(char,char,date)
  OWNER TO psig;

";

            // Example for flag 'F' and 2021-03-15: the year part is (2*16+0)*256 + (2*16+1) =
            // 8225, times 65536 is 0x20210000. Month adds 256*3 = 0x300 and day adds 5 + 16*1 =
            // 0x15, so to_hex gives '20210315'. With the suffix that is 24 digits, resto is 0, and
            // decode yields 12 bytes.
            mContextoEmpresa.Database.ExecuteSqlCommand(lcSentencia);
        }


        /// <summary>
        /// Installs a row trigger function on facturas_cabezal that recomputes datoaux1 to
        /// datoaux10 from their t/s/f triples, then replaces the BEFORE INSERT and BEFORE UPDATE
        /// triggers that call it.
        /// </summary>
        private void CrearTriggerDatoAux()
        {
        // Because the triggers run BEFORE the write, changes to NEW are what gets stored. For each
        // of the ten slots: with flag 'F' the text becomes 12 spaces and the date is kept; with
        // any other flag the date becomes NULL and the text is kept. The normalizing does not
        // change datoaux, since datoaux reads only the field the flag keeps. The triggers are
        // dropped if present before being created, so reruns succeed.
        const string lcSentencia  =
            @"CREATE OR REPLACE FUNCTION datoaux_facturas_cabezal()
RETURNS trigger AS
$BODY$
BEGIN 
NEW.datoaux1:= datoaux(NEW.tdatoaux1,NEW.sdatoaux1,NEW.fdatoaux1);
NEW.datoaux2:= datoaux(NEW.tdatoaux2,NEW.sdatoaux2,NEW.fdatoaux2);
NEW.datoaux3:= datoaux(NEW.tdatoaux3,NEW.sdatoaux3,NEW.fdatoaux3);
NEW.datoaux4:= datoaux(NEW.tdatoaux4,NEW.sdatoaux4,NEW.fdatoaux4);
NEW.datoaux5:= datoaux(NEW.tdatoaux5,NEW.sdatoaux5,NEW.fdatoaux5);
NEW.datoaux6:= datoaux(NEW.tdatoaux6,NEW.sdatoaux6,NEW.fdatoaux6);
NEW.datoaux7:= datoaux(NEW.tdatoaux7,NEW.sdatoaux7,NEW.fdatoaux7);
NEW.datoaux8:= datoaux(NEW.tdatoaux8,NEW.sdatoaux8,NEW.fdatoaux8);
NEW.datoaux9:= datoaux(NEW.tdatoaux9,NEW.sdatoaux9,NEW.fdatoaux9);
NEW.datoaux10:= datoaux(NEW.tdatoaux10,NEW.sdatoaux10,NEW.fdatoaux10);
NEW.fdatoaux1 := case when NEW.tdatoaux1 = 'F' THEN NEW.fdatoaux1 ELSE NULL end ;
NEW.fdatoaux2 := case when NEW.tdatoaux2 = 'F' THEN NEW.fdatoaux2 ELSE NULL end ;
NEW.fdatoaux3 := case when NEW.tdatoaux3 = 'F' THEN NEW.fdatoaux3 ELSE NULL end ;
NEW.fdatoaux4 := case when NEW.tdatoaux4 = 'F' THEN NEW.fdatoaux4 ELSE NULL end ;
NEW.fdatoaux5 := case when NEW.tdatoaux5 = 'F' THEN NEW.fdatoaux5 ELSE NULL end ;
NEW.fdatoaux6 := case when NEW.tdatoaux6 = 'F' THEN NEW.fdatoaux6 ELSE NULL end ;
NEW.fdatoaux7 := case when NEW.tdatoaux7 = 'F' THEN NEW.fdatoaux7 ELSE NULL end ;
NEW.fdatoaux8 := case when NEW.tdatoaux8 = 'F' THEN NEW.fdatoaux8 ELSE NULL end ;
NEW.fdatoaux9 := case when NEW.tdatoaux9 = 'F' THEN NEW.fdatoaux9 ELSE NULL end ;
NEW.fdatoaux10 := case when NEW.tdatoaux10 = 'F' THEN NEW.fdatoaux10 ELSE NULL end ;
NEW.sdatoaux1 := case when NEW.tdatoaux1 = 'F' THEN repeat(' ',12) else NEW.sdatoaux1 end ;
NEW.sdatoaux2 := case when NEW.tdatoaux2 = 'F' THEN repeat(' ',12) else NEW.sdatoaux2 end ;
NEW.sdatoaux3 := case when NEW.tdatoaux3 = 'F' THEN repeat(' ',12) else NEW.sdatoaux3 end ;
NEW.sdatoaux4 := case when NEW.tdatoaux4 = 'F' THEN repeat(' ',12) else NEW.sdatoaux4 end ;
NEW.sdatoaux5 := case when NEW.tdatoaux5 = 'F' THEN repeat(' ',12) else NEW.sdatoaux5 end ;
NEW.sdatoaux6 := case when NEW.tdatoaux6 = 'F' THEN repeat(' ',12) else NEW.sdatoaux6 end ;
NEW.sdatoaux7 := case when NEW.tdatoaux7 = 'F' THEN repeat(' ',12) else NEW.sdatoaux7 end ;
NEW.sdatoaux8 := case when NEW.tdatoaux8 = 'F' THEN repeat(' ',12) else NEW.sdatoaux8 end ;
NEW.sdatoaux9 := case when NEW.tdatoaux9 = 'F' THEN repeat(' ',12) else NEW.sdatoaux9 end ;
NEW.sdatoaux10 := case when NEW.tdatoaux10 = 'F' THEN repeat(' ',12) else NEW.sdatoaux10 end ;
RETURN NEW;
END;
$BODY$
LANGUAGE plpgsql VOLATILE
COST 100;
ALTER FUNCTION  datoaux_facturas_cabezal()
OWNER TO postgres;

DROP TRIGGER IF EXISTS bi_facturas_cabezal on facturas_cabezal ;
DROP TRIGGER IF EXISTS bu_facturas_cabezal on facturas_cabezal ;

CREATE  TRIGGER bu_facturas_cabezal
BEFORE UPDATE
ON facturas_cabezal
FOR EACH ROW
EXECUTE PROCEDURE datoaux_facturas_cabezal();


CREATE  TRIGGER bi_facturas_cabezal
BEFORE INSERT
ON facturas_cabezal
FOR EACH ROW
EXECUTE PROCEDURE datoaux_facturas_cabezal();
";

            // The whole script is sent as one command, so the function and both triggers are
            // created together in a single call.
            mContextoEmpresa.Database.ExecuteSqlCommand(lcSentencia);
        }


        /// <summary>
        /// Gives each table that has dbl_fila a tstamp column kept current by a shared trigger. The
        /// function is created first because every per-table trigger made in the loop calls it.
        /// </summary>
        private void TimeStamp()
        {
            // Assigning the literal 'now' to a timestamp column stores the current transaction's
            // start time, so all rows written in one transaction share one stamp.
            string lcSentencia = @"CREATE OR REPLACE FUNCTION setea_tstamp() RETURNS TRIGGER AS $setea_tstamp$ 
   DECLARE                                        
   BEGIN                                          
   NEW.tstamp := 'now' ;                       
   RETURN NEW;                                    
   END;                                           
$setea_tstamp$ LANGUAGE plpgsql;        ";

            mContextoEmpresa.Database.ExecuteSqlCommand(lcSentencia);

            // Selects tables that have dbl_fila, are not dblink_ tables, and have no tstamp column
            // yet. Tables converted on an earlier run are left out, so the ADD COLUMN below does
            // not fail on a rerun.
            string lcSentencia2 = @"select table_name from information_schema.columns ic where ic.column_name = 'dbl_fila' and ic.table_name not like 'dblink_%' and not exists (SELECT 1 from information_schema.columns ic2 where ic.table_name = ic2.table_name and ic2.column_name = 'tstamp')";

            // ToList finishes the catalog query before the loop sends more commands on the same
            // connection, and the list stays fixed while columns are added.
            List<string> lcTablas = mContextoEmpresa.Database.SqlQuery<string>(lcSentencia2).ToList();
            foreach (string tabla in lcTablas)
            {
                // NOT NULL with a default fills existing rows with the time of this ALTER, so the
                // column can be added to tables that already hold data.
                string lcSentencia3 = "alter table " + Identificador(tabla) + " ADD tstamp timestamp not null default 'now';";
                mContextoEmpresa.Database.ExecuteSqlCommand(lcSentencia3);

                // Dropping an existing trigger first lets the CREATE below succeed when only the
                // trigger, not the column, is left from an earlier run.
                string lcSentencia4 = "DROP TRIGGER IF EXISTS " + Identificador("settstamp_" + tabla) + " on " + Identificador(tabla) + "; ";
                mContextoEmpresa.Database.ExecuteSqlCommand(lcSentencia4);

                // For table clientes this makes trigger "settstamp_clientes". Both names are
                // quoted with Identificador, so mixed case and unusual characters in catalog names
                // match exactly.
                string lcSentencia5 = "CREATE TRIGGER " + Identificador("settstamp_" + tabla) + " BEFORE INSERT OR UPDATE ON " + Identificador(tabla) + " FOR EACH ROW EXECUTE PROCEDURE setea_tstamp();";
                mContextoEmpresa.Database.ExecuteSqlCommand(lcSentencia5);
            }
        }

        /// <summary>
        /// Turns a name into a quoted SQL identifier by doubling each embedded double quote, so
        /// my"tab becomes "my""tab". Null is treated as empty, which gives "".
        /// </summary>
        private static string Identificador(string pNombre)
        {
            return "\"" + (pNombre ?? string.Empty).Replace("\"", "\"\"") + "\"";
        }


        /// <summary>
        /// Order matters. lineas_facturas must have every copied column and both tables must have
        /// versionpsig before CopiarLineasPostgres inserts rows and before the trigger functions
        /// refer to versionpsig. The mirroring triggers come last, so rows copied by this step are
        /// not passed through them.
        /// </summary>
        private void Triggers()
        {
            AgregarColumnasLineasFacturas();
            AgregarColumnaVersionPsig();
            CopiarLineasPostgres();
            CrearTriggersFacturasLineasYLineasFacturas();
        }

        private void AgregarColumnasLineasFacturas()
        {
            // Builds one ALTER TABLE statement for each facturas_linea column that lineas_facturas
            // lacks, reusing the column's type and default. integer, bytea, character, numeric
            // and date are mapped; any other type keeps its length, if it has one. posicion is
            // skipped because lineas_facturas holds that value in linea. Columns already present
            // are filtered out, so a rerun adds nothing twice.
            string lcSentencia = @"SELECT  'ALTER TABLE lineas_facturas ADD ' || ic.COLUMN_NAME || ' ' || ic.DATA_TYPE  
|| CASE ic.DATA_TYPE
when 'integer' then ' ' || COALESCE('DEFAULT ' || ic.COLUMN_DEFAULT, 'NULL')
when 'bytea' then ' ' || COALESCE('DEFAULT ' || ic.COLUMN_DEFAULT, 'NULL')
when 'character' then '(' || CAST(ic.CHARACTER_MAXIMUM_LENGTH as varchar)  || ') ' || COALESCE('DEFAULT ' || ic.COLUMN_DEFAULT, 'NULL')
when 'numeric' then '(' || CAST(ic.NUMERIC_PRECISION as varchar) || ',' || CAST(ic.NUMERIC_SCALE as varchar)  || ') ' || COALESCE('DEFAULT ' || ic.COLUMN_DEFAULT, 'NULL')
when 'date' then ' ' || COALESCE('DEFAULT ' || ic.COLUMN_DEFAULT, 'NULL')
else COALESCE('(' || CAST(ic.CHARACTER_MAXIMUM_LENGTH as varchar) || ')', '') || ' ' || COALESCE('DEFAULT ' || ic.COLUMN_DEFAULT, 'NULL')
END
from INFORMATION_SCHEMA.COLUMNS ic where ic.TABLE_NAME='facturas_linea'
and ic.COLUMN_NAME not in ('posicion')
and ic.COLUMN_NAME NOT IN (SELECT ic2.COLUMN_NAME from INFORMATION_SCHEMA.COLUMNS ic2 where ic2.TABLE_NAME = 'lineas_facturas')";

            // Each row of the result is a complete ALTER TABLE statement, run one at a time. The
            // generated text does not quote column names. If facturas_linea has no columns missing
            // from lineas_facturas, the list is empty and nothing runs.
            List<string> lcSentencias = mContextoEmpresa.Database.SqlQuery<string>(lcSentencia).ToList();
            foreach (string datos in lcSentencias)
            {
                mContextoEmpresa.Database.ExecuteSqlCommand(datos);
            }
        }

        /// <summary>
        /// Adds a nullable one-character versionpsig column to whichever of facturas_linea and
        /// lineas_facturas lacks it. The trigger functions read this column to decide which
        /// direction a change is mirrored.
        /// </summary>
        private void AgregarColumnaVersionPsig()
        {
            // information_schema.columns has one row per column, so without DISTINCT a table with
            // 50 columns would produce the same ALTER 50 times. A table that already has
            // versionpsig, or does not exist, produces no row.
            string lcSentencia = @"SELECT  DISTINCT('ALTER TABLE ' || ic.TABLE_NAME || ' ADD versionpsig character(1) NULL')
from INFORMATION_SCHEMA.COLUMNS ic 
where ic.TABLE_NAME in ('facturas_linea', 'lineas_facturas')
and NOT EXISTS (SELECT 1 from INFORMATION_SCHEMA.COLUMNS ic2 where ic.TABLE_NAME = ic2.TABLE_NAME and ic2.COLUMN_NAME = 'versionpsig')";

            List<string> lcSentencias = mContextoEmpresa.Database.SqlQuery<string>(lcSentencia).ToList();
            foreach (string datos in lcSentencias)
            {
                mContextoEmpresa.Database.ExecuteSqlCommand(datos);
            }
        }

        /// <summary>
        /// Copies facturas_linea rows into lineas_facturas for document types whose
        /// paramdoc.multlineas is not 'S'. Rows that already have a match on fecha, tipodoc, numero
        /// and posicion = linea are skipped, so a rerun inserts only the missing lines.
        /// </summary>
        private void CopiarLineasPostgres()
        {
        // Step 1 records, in a scratch table with a unique index, the dbl_fila of every
        // facturas_linea row that already has a counterpart. Step 2 inserts the others, putting
        // posicion into linea. Step 3 drops the scratch table. A NULL multlineas fails the <> 'S'
        // test, so those types are not copied. versionpsig is not copied and stays NULL. The
        // leading DROP IF EXISTS clears a scratch table left from an earlier run.
        string lcSentencia = @"DROP TABLE IF EXISTS lineas_repetidas;

		create table lineas_repetidas ( dbl_fila integer ); 
		create unique index lineas_repetidas_ix on lineas_repetidas( dbl_fila) ;
		
		insert into lineas_repetidas 
        select  distinct f.dbl_fila
		 from facturas_linea f inner join lineas_facturas l on 
		 l.fecha = f.fecha and f.numero = l.numero and f.tipodoc = l.tipodoc and f.posicion = l.linea
		 inner join paramdoc c on  
		 f.tipodoc = c.tipodoc 
		 where c.multlineas <> 'S';  
         



-- Paso 2 el Insert en lineas_facturas


INSERT INTO lineas_facturas
        (fecha,tipodoc,numero,codlinea,articulo,servicio,rubro,numerorbro,extension1,
        extension2,extension3,extension4,unidad,decimales,conver,cantidad,cantidadini,
        precio,preciocomp,dtolinea,dtolincomp1,dtolincomp2,dtolincomp3,des,tdatos,
        partida,vtopartida,refepartida,monefob,saldoimpor,saldomnimpor,saldotrimpor,
        enlacontvto,enlaconttipoc,enlacontsaldo,comamorfisc,comamorcont,comrevalcont,
        vidautilfisc,vidautilcont,fechaincorp,comrevalfisc,valororigmn,valororigme,
        enlafactfecha,familia,iva,bromatolog,impuesto3,aplicadtog,comilin,fechaentrega,
        masdatos,linea )
select f.fecha,f.tipodoc,f.numero,f.codlinea,f.articulo,f.servicio,f.rubro,f.numerorbro,f.extension1,
        f.extension2,f.extension3,f.extension4,f.unidad,f.decimales,f.conver,f.cantidad,f.cantidadini,
        f.precio,f.preciocomp,f.dtolinea,f.dtolincomp1,f.dtolincomp2,f.dtolincomp3,f.des,f.tdatos,
        f.partida,f.vtopartida,f.refepartida,f.monefob,f.saldoimpor,f.saldomnimpor,f.saldotrimpor,
        f.enlacontvto,f.enlaconttipoc,f.enlacontsaldo,f.comamorfisc,f.comamorcont,f.comrevalcont,
        f.vidautilfisc,f.vidautilcont,f.fechaincorp,f.comrevalfisc,f.valororigmn,f.valororigme,
        f.enlafactfecha,f.familia,f.iva,f.bromatolog,f.impuesto3,f.aplicadtog,f.comilin,f.fechaentrega,f.masdatos,posicion
        from facturas_linea f
        where 
        NOT EXISTS ( select 1 from lineas_repetidas lr where lr.dbl_fila = f.dbl_fila) 
		and 
		EXISTS ( SELECT 1 from paramdoc c where c.multlineas <> 'S' and c.tipodoc = f.tipodoc);
        
      
-- Paso 3 Borrar la tabla lineas_repetidas

DROP TABLE lineas_repetidas";

        // All three steps go in one command, so the scratch table is created, used and dropped in
        // a single call.
        mContextoEmpresa.Database.ExecuteSqlCommand(lcSentencia);
        }

        /// <summary>
        /// Installs AFTER DELETE, INSERT and UPDATE row triggers on facturas_linea and
        /// lineas_facturas. Each mirrors the change onto the other table, matching rows by fecha,
        /// tipodoc, numero and posicion = linea, and only when paramdoc.multlineas for the row's
        /// tipodoc is not 'S'.
        /// </summary>
        private void CrearTriggersFacturasLineasYLineasFacturas()
        {

            // Loops are blocked in two ways. Inserts and updates are mirrored from facturas_linea
            // only when versionpsig is '6' and from lineas_facturas only when it is '7', and the
            // copy keeps the same value, so it never passes the opposite check. Deletes require
            // the counterpart to exist: when the mirrored delete fires the other table's trigger,
            // the original row is already gone and nothing more happens. A tipodoc without a
            // paramdoc row yields NULL, so nothing is mirrored. Example: inserting a
            // facturas_linea row with posicion 3 and versionpsig '6' adds a lineas_facturas row
            // with linea 3.
            string lcSentencia = @"
-- ESTE SCRIPT GENERA LOS TRIGGERS DE LINEAS Y SUS FUNCIONES ASOCIADAS.



/*
-- Esta parte es solo por si se quiere modificar los triggers, 
-- es para uso en desarrollo, se descomentan los drops y  se ejecuta todo.
*/

DROP TRIGGER IF EXISTS afterinsert_facturas_linea on facturas_linea;
DROP TRIGGER IF EXISTS afterupdate_facturas_linea on facturas_linea;
DROP TRIGGER IF EXISTS afterdelete_facturas_linea on facturas_linea;
DROP TRIGGER IF EXISTS afterinsert_lineas_facturas on lineas_facturas;
DROP TRIGGER IF EXISTS afterupdate_lineas_facturas on lineas_facturas;
DROP TRIGGER IF EXISTS afterdelete_lineas_facturas on lineas_facturas;



CREATE OR REPLACE FUNCTION afterdelete_facturas_linea()
  RETURNS trigger AS
$BODY$
BEGIN 

IF ((select x0.multlineas from paramdoc x0 where x0.tipodoc = OLD.tipodoc ) <> 'S' 
	and EXISTS ( Select * from lineas_facturas f 
			where f.fecha = OLD.fecha 
			and f.tipodoc = OLD.tipodoc 
			and   f.numero = OLD.numero 
			and f.linea = OLD.posicion )
    ) 
THEN
     DELETE FROM lineas_facturas 
		where   fecha = OLD.fecha 
		and 
		tipodoc = OLD.tipodoc
		and 
		numero  =  OLD.numero
		and 
		linea   =  OLD.posicion ;
	END IF;
     RETURN OLD;
END;
$BODY$
  LANGUAGE plpgsql VOLATILE
  COST 100;
ALTER FUNCTION afterdelete_facturas_linea()
  OWNER TO postgres;




CREATE OR REPLACE FUNCTION afterdelete_lineas_facturas()
  RETURNS trigger AS
$BODY$
BEGIN 

IF ((select x0.multlineas from paramdoc x0 where x0.tipodoc = OLD.tipodoc ) <> 'S'  
	and EXISTS ( Select * from facturas_linea f 
			where f.fecha = OLD.fecha and f.tipodoc = OLD.tipodoc 
			and   f.numero = OLD.numero and f.posicion = OLD.linea   ))
THEN

     DELETE FROM facturas_linea 
		where   fecha = OLD.fecha 
		and 
		tipodoc = OLD.tipodoc
		and 
		numero  =  OLD.numero
		and 
		posicion =  OLD.linea ;
END IF;
     RETURN OLD;
END;
$BODY$
  LANGUAGE plpgsql VOLATILE
  COST 100;
ALTER FUNCTION afterdelete_lineas_facturas()
  OWNER TO postgres;


-- DROP FUNCTION afterinsert_facturas_linea();

CREATE OR REPLACE FUNCTION afterinsert_facturas_linea()
  RETURNS trigger AS
$BODY$
BEGIN 
IF ((select x0.multlineas from paramdoc x0 where x0.tipodoc = NEW.tipodoc ) <> 'S' 
    AND NEW.versionpsig = '6'  ) 
THEN
        INSERT INTO lineas_facturas
 	(
	    fecha,tipodoc,numero,linea   ,codlinea,articulo,servicio,rubro,
            numerorbro,extension1,extension2,extension3,extension4,unidad,
            decimales,conver,cantidad,cantidadini,precio,preciocomp,dtolinea,
            dtolincomp1,dtolincomp2,dtolincomp3,des,tdatos,partida,vtopartida,
            refepartida,monefob,saldoimpor,saldomnimpor,saldotrimpor,
            enlacontvto,enlaconttipoc,enlacontsaldo,comamorfisc,comamorcont,
            comrevalcont,vidautilfisc,vidautilcont,fechaincorp,comrevalfisc,
            valororigmn,valororigme,enlafactfecha,familia,iva,bromatolog,
            impuesto3,aplicadtog,comilin,fechaentrega,
            masdatos,versionpsig
        )
        VALUES
        (
             NEW.fecha, NEW.tipodoc, NEW.numero,
             NEW.posicion , NEW.codlinea,
             NEW.articulo, NEW.servicio,
             NEW.rubro, NEW.numerorbro,
             NEW.extension1, NEW.extension2,
             NEW.extension3, NEW.extension4,
             NEW.unidad, NEW.decimales,
             NEW.conver, NEW.cantidad,
             NEW.cantidadini, NEW.precio,
             NEW.preciocomp, NEW.dtolinea,
             NEW.dtolincomp1, NEW.dtolincomp2,
             NEW.dtolincomp3, NEW.des, NEW.tdatos,
             NEW.partida, NEW.vtopartida,
             NEW.refepartida, NEW.monefob,
             NEW.saldoimpor, NEW.saldomnimpor,
             NEW.saldotrimpor, NEW.enlacontvto,
             NEW.enlaconttipoc, 
             NEW.enlacontsaldo, NEW.comamorfisc,
             NEW.comamorcont, NEW.comrevalcont,
             NEW.vidautilfisc, NEW.vidautilcont,
             NEW.fechaincorp, NEW.comrevalfisc,
             NEW.valororigmn, NEW.valororigme,
             NEW.enlafactfecha, NEW.familia,
             NEW.iva, NEW.bromatolog,
             NEW.impuesto3, NEW.aplicadtog,
             NEW.comilin, NEW.fechaentrega,
             NEW.masdatos , NEW.versionpsig
        ); 
	END IF;
RETURN NEW;	
END;
$BODY$
  LANGUAGE plpgsql VOLATILE
  COST 100;
ALTER FUNCTION afterinsert_facturas_linea()
  OWNER TO postgres;

-- Function: afterinsert_lineas_facturas()

-- DROP FUNCTION afterinsert_lineas_facturas();

CREATE OR REPLACE FUNCTION afterinsert_lineas_facturas()
  RETURNS trigger AS
$BODY$
BEGIN 


IF ((select x0.multlineas from paramdoc x0 where x0.tipodoc = NEW.tipodoc ) <> 'S' 
   AND   NEW.versionpsig = '7' )
THEN
	INSERT INTO facturas_linea
 	(
	    fecha,tipodoc,numero,posicion,codlinea,articulo,servicio,rubro,
            numerorbro,extension1,extension2,extension3,extension4,unidad,
            decimales,conver,cantidad,cantidadini,precio,preciocomp,dtolinea,
            dtolincomp1,dtolincomp2,dtolincomp3,des,tdatos,partida,vtopartida,
            refepartida,monefob,saldoimpor,saldomnimpor,saldotrimpor,
            enlacontvto,enlaconttipoc,enlacontsaldo,comamorfisc,comamorcont,
            comrevalcont,vidautilfisc,vidautilcont,fechaincorp,comrevalfisc,
            valororigmn,valororigme,enlafactfecha,familia,iva,bromatolog,
            impuesto3,aplicadtog,comilin,fechaentrega,
            masdatos,versionpsig
        ) 
 	VALUES (
             NEW.fecha, NEW.tipodoc, NEW.numero,
             NEW.linea , NEW.codlinea,
             NEW.articulo, NEW.servicio,
             NEW.rubro, NEW.numerorbro,
             NEW.extension1, NEW.extension2,
             NEW.extension3, NEW.extension4,
             NEW.unidad, NEW.decimales,
             NEW.conver, NEW.cantidad,
             NEW.cantidadini, NEW.precio,
             NEW.preciocomp, NEW.dtolinea,
             NEW.dtolincomp1, NEW.dtolincomp2,
             NEW.dtolincomp3, NEW.des, NEW.tdatos,
             NEW.partida, NEW.vtopartida,
             NEW.refepartida, NEW.monefob,
             NEW.saldoimpor, NEW.saldomnimpor,
             NEW.saldotrimpor, NEW.enlacontvto,
             NEW.enlaconttipoc, 
             NEW.enlacontsaldo, NEW.comamorfisc,
             NEW.comamorcont, NEW.comrevalcont,
             NEW.vidautilfisc, NEW.vidautilcont,
             NEW.fechaincorp, NEW.comrevalfisc,
             NEW.valororigmn, NEW.valororigme,
             NEW.enlafactfecha, NEW.familia,
             NEW.iva, NEW.bromatolog,
             NEW.impuesto3, NEW.aplicadtog,
             NEW.comilin, NEW.fechaentrega,
             NEW.masdatos , NEW.versionpsig
 	); 
	END IF;
RETURN NEW;
END;
$BODY$
  LANGUAGE plpgsql VOLATILE
  COST 100;
ALTER FUNCTION afterinsert_lineas_facturas()
  OWNER TO postgres;


-- Function: afterupdate_facturas_linea()

-- DROP FUNCTION afterupdate_facturas_linea();

CREATE OR REPLACE FUNCTION afterupdate_facturas_linea()
  RETURNS trigger AS
$BODY$
BEGIN 

IF ((select x0.multlineas from paramdoc x0 where x0.tipodoc = NEW.tipodoc ) <> 'S'
       AND NEW.versionpsig = '6'  ) 
THEN
UPDATE lineas_facturas 	set

             fecha = NEW.fecha, tipodoc = NEW.tipodoc, numero = NEW.numero,
             linea = NEW.posicion    , codlinea = NEW.codlinea,
             articulo = NEW.articulo, servicio = NEW.servicio,
             rubro = NEW.rubro, numerorbro = NEW.numerorbro,
             extension1 = NEW.extension1, extension2 = NEW.extension2,
             extension3 = NEW.extension3, extension4 = NEW.extension4,
             unidad = NEW.unidad, decimales = NEW.decimales,
             conver = NEW.conver, cantidad = NEW.cantidad,
             cantidadini = NEW.cantidadini, precio = NEW.precio,
             preciocomp = NEW.preciocomp, dtolinea = NEW.dtolinea,
             dtolincomp1 = NEW.dtolincomp1, dtolincomp2 = NEW.dtolincomp2,
             dtolincomp3 = NEW.dtolincomp3, des = NEW.des, tdatos = NEW.tdatos,
             partida = NEW.partida, vtopartida = NEW.vtopartida,
             refepartida = NEW.refepartida, monefob = NEW.monefob,
             saldoimpor = NEW.saldoimpor, saldomnimpor = NEW.saldomnimpor,
             saldotrimpor = NEW.saldotrimpor, enlacontvto = NEW.enlacontvto,
             enlaconttipoc = NEW.enlaconttipoc, 
             enlacontsaldo = NEW.enlacontsaldo, comamorfisc = NEW.comamorfisc,
             comamorcont = NEW.comamorcont, comrevalcont = NEW.comrevalcont,
             vidautilfisc = NEW.vidautilfisc, vidautilcont = NEW.vidautilcont,
             fechaincorp = NEW.fechaincorp, comrevalfisc = NEW.comrevalfisc,
             valororigmn = NEW.valororigmn, valororigme = NEW.valororigme,
             enlafactfecha = NEW.enlafactfecha, familia = NEW.familia,
             iva = NEW.iva, bromatolog = NEW.bromatolog,
             impuesto3 = NEW.impuesto3, aplicadtog = NEW.aplicadtog,
             comilin = NEW.comilin, fechaentrega = NEW.fechaentrega,
             masdatos = NEW.masdatos , versionpsig = NEW.versionpsig

	where   fecha = OLD.fecha 
		and 
		tipodoc = OLD.tipodoc
		and 
		numero  =  OLD.numero
		and 
		linea   =  OLD.posicion 
    ; 

	END IF;
RETURN NEW;
END;
$BODY$
  LANGUAGE plpgsql VOLATILE
  COST 100;
ALTER FUNCTION afterupdate_facturas_linea()
  OWNER TO postgres;


CREATE OR REPLACE FUNCTION afterupdate_lineas_facturas()
  RETURNS trigger AS
$BODY$
BEGIN 

IF ((select x0.multlineas from paramdoc x0 where x0.tipodoc = NEW.tipodoc ) <> 'S'
       AND NEW.versionpsig = '7'  ) 
THEN
UPDATE facturas_linea set 

             fecha = NEW.fecha, tipodoc = NEW.tipodoc, numero = NEW.numero,
             posicion = NEW.linea  , codlinea = NEW.codlinea,
             articulo = NEW.articulo, servicio = NEW.servicio,
             rubro = NEW.rubro, numerorbro = NEW.numerorbro,
             extension1 = NEW.extension1, extension2 = NEW.extension2,
             extension3 = NEW.extension3, extension4 = NEW.extension4,
             unidad = NEW.unidad, decimales = NEW.decimales,
             conver = NEW.conver, cantidad = NEW.cantidad,
             cantidadini = NEW.cantidadini, precio = NEW.precio,
             preciocomp = NEW.preciocomp, dtolinea = NEW.dtolinea,
             dtolincomp1 = NEW.dtolincomp1, dtolincomp2 = NEW.dtolincomp2,
             dtolincomp3 = NEW.dtolincomp3, des = NEW.des, tdatos = NEW.tdatos,
             partida = NEW.partida, vtopartida = NEW.vtopartida,
             refepartida = NEW.refepartida, monefob = NEW.monefob,
             saldoimpor = NEW.saldoimpor, saldomnimpor = NEW.saldomnimpor,
             saldotrimpor = NEW.saldotrimpor, enlacontvto = NEW.enlacontvto,
             enlaconttipoc = NEW.enlaconttipoc, 
             enlacontsaldo = NEW.enlacontsaldo, comamorfisc = NEW.comamorfisc,
             comamorcont = NEW.comamorcont, comrevalcont = NEW.comrevalcont,
             vidautilfisc = NEW.vidautilfisc, vidautilcont = NEW.vidautilcont,
             fechaincorp = NEW.fechaincorp, comrevalfisc = NEW.comrevalfisc,
             valororigmn = NEW.valororigmn, valororigme = NEW.valororigme,
             enlafactfecha = NEW.enlafactfecha, familia = NEW.familia,
             iva = NEW.iva, bromatolog = NEW.bromatolog,
             impuesto3 = NEW.impuesto3, aplicadtog = NEW.aplicadtog,
             comilin = NEW.comilin, fechaentrega = NEW.fechaentrega,
             masdatos = NEW.masdatos , versionpsig= NEW.versionpsig
	where   fecha = OLD.fecha 
		and 
		tipodoc = OLD.tipodoc
		and 
		numero  =  OLD.numero
                and 
		posicion = OLD.linea 
    ; 

	END IF;
RETURN NEW;
END;
$BODY$
  LANGUAGE plpgsql VOLATILE
  COST 100;
ALTER FUNCTION afterupdate_lineas_facturas()
  OWNER TO postgres;


 


CREATE TRIGGER afterdelete_facturas_linea
  AFTER DELETE
  ON facturas_linea
  FOR EACH ROW
  EXECUTE PROCEDURE afterdelete_facturas_linea();


CREATE TRIGGER afterinsert_facturas_linea
  AFTER INSERT
  ON  facturas_linea
  FOR EACH ROW
  EXECUTE PROCEDURE afterinsert_facturas_linea();


CREATE TRIGGER afterupdate_facturas_linea
  AFTER UPDATE
  ON facturas_linea
  FOR EACH ROW
  EXECUTE PROCEDURE afterupdate_facturas_linea();
 


CREATE TRIGGER afterdelete_lineas_facturas
  AFTER DELETE
  ON lineas_facturas
  FOR EACH ROW
  EXECUTE PROCEDURE afterdelete_lineas_facturas();


CREATE TRIGGER afterinsert_lineas_facturas
  AFTER INSERT
  ON lineas_facturas
  FOR EACH ROW
  EXECUTE PROCEDURE afterinsert_lineas_facturas();


CREATE TRIGGER afterupdate_lineas_facturas
  AFTER UPDATE
  ON lineas_facturas
  FOR EACH ROW
  EXECUTE PROCEDURE afterupdate_lineas_facturas();
 
";
            // The six triggers are dropped before the functions are replaced and created again at
            // the end, so rerunning the script gives a single set of triggers.
            mContextoEmpresa.Database.ExecuteSqlCommand(lcSentencia);
        }
    }
}
