/*
 * Changes the schema and data of a MySQL company database by sending raw SQL through the Entity
 * Framework context given to the constructor. ModificacionesBDEmpresa is the public entry point
 * and runs the steps in a fixed order: tstamp columns first, then the datoaux function and the
 * facturas_cabezal triggers, then column alignment, data copy and mirror triggers between
 * facturas_linea and lineas_facturas, and finally views through a helper class. Several steps
 * first read information_schema for the connected database and generate ALTER statements, then
 * execute each one, so they only add what is missing. Functions and triggers are dropped with IF
 * EXISTS before being created, so those steps can run again on a database that already has them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using PSIGDatos;
namespace UtilesPasaje6A7AltaEmpresa
{
    /// <summary>
    /// ModificacionesBDEmpresa is marked override, so IUtilesAltaEmpresa is a class that declares
    /// that method virtual or abstract, even though its name reads like an interface.
    /// </summary>
    public class UtilesAltaEmpresaMySQL:IUtilesAltaEmpresa
    {

        /// <summary>
        /// Every statement in this class runs through this context. The name of its connection's
        /// database also replaces the NOMBRE_BASE_DE_DATOS placeholder in the information_schema
        /// queries.
        /// </summary>
        PsigEntities mContextoEmpresa;
        /// <summary>
        /// Only stores the context and executes nothing; the database is first touched when
        /// ModificacionesBDEmpresa runs.
        /// </summary>
        public UtilesAltaEmpresaMySQL(PsigEntities pContextoEmpresa)
        {
            mContextoEmpresa = pContextoEmpresa;
        }

        /// <summary>
        /// Each step executes immediately, and nothing here catches exceptions. A failing statement
        /// propagates out of this method, and the steps after it do not run.
        /// </summary>
        public override void ModificacionesBDEmpresa()
        {
            // TimeStamp runs first and only adds tstamp to tables that already have a dbl_fila
            // column. It does not depend on the later steps.
            TimeStamp();
            // Creates datoaux before Triggers runs. The facturas_cabezal triggers call datoaux and
            // the facturas_cabezal_clave functions, which are not created in this class.
            DatoAux();
            // Aligns the two invoice-line tables, copies the missing lines and installs the
            // triggers that keep the tables mirrored.
            Triggers();
            // Runs last, so any views it creates can see the columns added by the steps above.
            UtilesModificacionesBDEmpresa.CrearVistas(mContextoEmpresa);
        }

        /// <summary>
        /// The function is created before the triggers because both facturas_cabezal triggers call
        /// datoaux for each of datoaux1 to datoaux10.
        /// </summary>
        private void DatoAux()
        {
            
            this.CrearFuncionDatoAux();
            CrearTriggerDatoAux();
        }

      

        /// <summary>
        /// datoaux packs one of two inputs into a binary(12) key. When tdatoaux is 'F', the date is
        /// turned into a number whose hex digits equal the decimal digits of yyyymmdd. For example,
        /// 2023-05-17 gives (2*16+0)*256 + (2*16+3) = 8227, times 65536, plus 256*5, plus 7+16,
        /// which is 539165975, or 0x20230517. hex() gives '20230517', and the fixed 16-hex-digit
        /// suffix adds eight more bytes, so unhex yields 12 bytes. For any other type, sdatoaux is
        /// right-trimmed, padded with spaces and converted to binary(12).
        /// </summary>
        private void CrearFuncionDatoAux()
        {
            // The DELIMITER lines are commented out because DELIMITER is a mysql client command
            // and the server does not accept it. The whole CREATE FUNCTION goes to the server as
            // one command. The @anio, @mes, @dia, @numero, @largo and @resto variables are session
            // user variables, so each call overwrites them and they stay set on the connection
            // afterwards.
            string query =
           @"drop function IF EXISTS datoaux;

-- DELIMITER $$ 
create       FUNCTION datoaux( tdatoaux char(1) , sdatoaux char(12) , fdatoaux date ) 
RETURNS binary(12) -- CHARSET latin1 COLLATE latin1_bin
    DETERMINISTIC
BEGIN
if ( tdatoaux = 'F'  )  then 
	set @anio = year(fdatoaux);
	set @mes =  month(fdatoaux );
	set @dia =  day(fdatoaux );
	set @numero = convert(unhex(concat(hex(convert (((((@anio div 1000) * 16  
                    +  ( year(fdatoaux ) div 100 )%10  ) *256  + ((( @anio % 100 ) div 10 ) * 16  
                    + (@anio % 10 ))  ) * (256 * 256)
					+ 256 * ( (@mes %10 )  + 16*(@mes div 10)   ) 
					+ (@dia %10 )  + 16*(@dia div 10 )
					)  , decimal(12,0))) , '2020202020202020' )),binary(12));
                    return  @numero;

ELSE 
	set @largo = length(sdatoaux);
    set @resto = 12 - @largo ;
    set @numero = convert( concat( rtrim(sdatoaux) ,space(@resto)),binary(12));
    return @numero;
END if;
end;
-- $$ 
-- delimiter ; 

";

            // Sends the drop and the create together in one ExecuteSqlCommand call; the
            // affected-row count it returns is not used.
            mContextoEmpresa.Database.ExecuteSqlCommand(query);
        }

        /// <summary>
        /// Installs a BEFORE UPDATE and a BEFORE INSERT trigger on facturas_cabezal. Because they
        /// are BEFORE triggers, they can rewrite NEW so that the derived clave and datoaux columns
        /// are stored with the row itself.
        /// </summary>
        private   void CrearTriggerDatoAux()
        {
            // The update trigger recomputes the seven clave columns and the ten datoaux keys. It
            // passes OLD.dbl_fila to the clave functions because an update keeps the row's id. The
            // datoaux keys are computed before the normalising sets that follow. An 'F' slot has
            // its sdatoaux cleared to 12 spaces, and any other slot has its fdatoaux set to NULL.
            // datoaux reads only the date for 'F' and only the text otherwise, so this clearing
            // does not change the computed key.
            String query =
@" drop trigger IF EXISTS facturas_cabezal_upd;

-- delimiter $$
create trigger facturas_cabezal_upd
BEFORE UPDATE ON facturas_cabezal 
for each row begin  
SET NEW.facturas_cabezal_clave1 = facturas_cabezal_clave1(NEW.fecha,NEW.tipodoc,NEW.numero);
SET NEW.facturas_cabezal_clave2 = facturas_cabezal_clave2(NEW.tipodoc,NEW.numero,OLD.dbl_fila);
SET NEW.facturas_cabezal_clave3 = facturas_cabezal_clave3(NEW.fechaasto,NEW.lote,NEW.asiento,OLD.dbl_fila);
SET NEW.facturas_cabezal_clave4 = facturas_cabezal_clave4(NEW.cliente,NEW.fecha,NEW.tipodoc,NEW.numero,OLD.dbl_fila);
SET NEW.facturas_cabezal_clave5 = facturas_cabezal_clave5(NEW.fechalv,NEW.tipodoclv,NEW.numerolv,OLD.dbl_fila);
SET NEW.facturas_cabezal_clave6 = facturas_cabezal_clave6(NEW.clientelv,NEW.fechalv,NEW.tipodoclv,NEW.numerolv,OLD.dbl_fila);
SET NEW.facturas_cabezal_clave7 = facturas_cabezal_clave7(NEW.tipodoclv,NEW.fechalv,NEW.numerolv,OLD.dbl_fila);
set NEW.datoaux1 = datoaux(new.tdatoaux1,new.sdatoaux1,new.fdatoaux1) ;
set NEW.datoaux2 = datoaux(new.tdatoaux2,new.sdatoaux2,new.fdatoaux2) ;
set NEW.datoaux3 = datoaux(new.tdatoaux3,new.sdatoaux3,new.fdatoaux3) ;
set NEW.datoaux4 = datoaux(new.tdatoaux4,new.sdatoaux4,new.fdatoaux4) ;
set NEW.datoaux5 = datoaux(new.tdatoaux5,new.sdatoaux5,new.fdatoaux5) ;
set NEW.datoaux6 = datoaux(new.tdatoaux6,new.sdatoaux6,new.fdatoaux6) ;
set NEW.datoaux7 = datoaux(new.tdatoaux7,new.sdatoaux7,new.fdatoaux7) ;
set NEW.datoaux8 = datoaux(new.tdatoaux8,new.sdatoaux8,new.fdatoaux8) ;
set NEW.datoaux9 = datoaux(new.tdatoaux9,new.sdatoaux9,new.fdatoaux9) ;
set NEW.datoaux10 = datoaux(new.tdatoaux10,new.sdatoaux10,new.fdatoaux10);
set NEW.fdatoaux1 = case when new.tdatoaux1 <>  'F' then  NULL else new.fdatoaux1 end;
set NEW.fdatoaux2 = case when new.tdatoaux2 <>  'F' then  NULL else new.fdatoaux2 end;
set NEW.fdatoaux3 = case when new.tdatoaux3 <>  'F' then  NULL else new.fdatoaux3 end;
set NEW.fdatoaux4 = case when new.tdatoaux4 <>  'F' then  NULL else new.fdatoaux4 end;
set NEW.fdatoaux5 = case when new.tdatoaux5 <>  'F' then  NULL else new.fdatoaux5 end;
set NEW.fdatoaux6 = case when new.tdatoaux6 <>  'F' then  NULL else new.fdatoaux6 end;
set NEW.fdatoaux7 = case when new.tdatoaux7 <>  'F' then  NULL else new.fdatoaux7 end;
set NEW.fdatoaux8 = case when new.tdatoaux8 <>  'F' then  NULL else new.fdatoaux8 end;
set NEW.fdatoaux9 = case when new.tdatoaux9 <>  'F' then  NULL else new.fdatoaux9 end;
set NEW.fdatoaux10 = case when new.tdatoaux10 <>  'F' then  NULL else new.fdatoaux10 end;
set NEW.sdatoaux1 = case when new.tdatoaux1 =  'F' then  SPACE(12) else new.sdatoaux1 end;
set NEW.sdatoaux2 = case when new.tdatoaux2 =  'F' then  SPACE(12) else new.sdatoaux2 end;
set NEW.sdatoaux3 = case when new.tdatoaux3 =  'F' then  SPACE(12) else new.sdatoaux3 end;
set NEW.sdatoaux4 = case when new.tdatoaux4 =  'F' then  SPACE(12) else new.sdatoaux4 end;
set NEW.sdatoaux5 = case when new.tdatoaux5 =  'F' then  SPACE(12) else new.sdatoaux5 end;
set NEW.sdatoaux6 = case when new.tdatoaux6 =  'F' then  SPACE(12) else new.sdatoaux6 end;
set NEW.sdatoaux7 = case when new.tdatoaux7 =  'F' then  SPACE(12) else new.sdatoaux7 end;
set NEW.sdatoaux8 = case when new.tdatoaux8 =  'F' then  SPACE(12) else new.sdatoaux8 end;
set NEW.sdatoaux9 = case when new.tdatoaux9 =  'F' then  SPACE(12) else new.sdatoaux9 end;
set NEW.sdatoaux10 = case when new.tdatoaux10 =  'F' then  SPACE(12) else new.sdatoaux10 end;
end
-- $$
-- delimiter ;
";
            // In a BEFORE INSERT trigger the new row's dbl_fila has not been assigned yet, and
            // information_schema's AUTO_INCREMENT runs ahead of it in a multi-row insert. So a row
            // that brings no dbl_fila gets the higher of MAX(dbl_fila) + 1 and that AUTO_INCREMENT
            // here, and the clave functions get the id the row really receives.
            String query2 =
            @"drop trigger IF EXISTS facturas_cabezal_ins;
 
-- delimiter $$
create trigger facturas_cabezal_ins
BEFORE INSERT ON facturas_cabezal 
for each row begin  
SELECT COALESCE(NULLIF(NEW.dbl_fila, 0), GREATEST(COALESCE(MAX(dbl_fila), 0) + 1, (SELECT auto_increment from information_schema.TABLES where  TABLE_NAME = 'facturas_cabezal' and TABLE_SCHEMA in(select database())))) into @dbl_fila from facturas_cabezal;
SET NEW.dbl_fila = @dbl_fila;
SET NEW.facturas_cabezal_clave1 = facturas_cabezal_clave1(NEW.fecha,NEW.tipodoc,NEW.numero);
SET NEW.facturas_cabezal_clave2 = facturas_cabezal_clave2(NEW.tipodoc,NEW.numero,@dbl_fila);
SET NEW.facturas_cabezal_clave3 = facturas_cabezal_clave3(NEW.fechaasto,NEW.lote,NEW.asiento,@dbl_fila);
SET NEW.facturas_cabezal_clave4 = facturas_cabezal_clave4(NEW.cliente,NEW.fecha,NEW.tipodoc,NEW.numero,@dbl_fila);
SET NEW.facturas_cabezal_clave5 = facturas_cabezal_clave5(NEW.fechalv,NEW.tipodoclv,NEW.numerolv,@dbl_fila);
SET NEW.facturas_cabezal_clave6 = facturas_cabezal_clave6(NEW.clientelv,NEW.fechalv,NEW.tipodoclv,NEW.numerolv,@dbl_fila);
SET NEW.facturas_cabezal_clave7 = facturas_cabezal_clave7(NEW.tipodoclv,NEW.fechalv,NEW.numerolv,@dbl_fila);
set NEW.datoaux1 = datoaux(new.tdatoaux1,new.sdatoaux1,new.fdatoaux1) ;
set NEW.datoaux2 = datoaux(new.tdatoaux2,new.sdatoaux2,new.fdatoaux2) ;
set NEW.datoaux3 = datoaux(new.tdatoaux3,new.sdatoaux3,new.fdatoaux3) ;
set NEW.datoaux4 = datoaux(new.tdatoaux4,new.sdatoaux4,new.fdatoaux4) ;
set NEW.datoaux5 = datoaux(new.tdatoaux5,new.sdatoaux5,new.fdatoaux5) ;
set NEW.datoaux6 = datoaux(new.tdatoaux6,new.sdatoaux6,new.fdatoaux6) ;
set NEW.datoaux7 = datoaux(new.tdatoaux7,new.sdatoaux7,new.fdatoaux7) ;
set NEW.datoaux8 = datoaux(new.tdatoaux8,new.sdatoaux8,new.fdatoaux8) ;
set NEW.datoaux9 = datoaux(new.tdatoaux9,new.sdatoaux9,new.fdatoaux9) ;
set NEW.datoaux10 = datoaux(new.tdatoaux10,new.sdatoaux10,new.fdatoaux10);
set NEW.fdatoaux1 = case when new.tdatoaux1 <>  'F' then  NULL else new.fdatoaux1 end;
set NEW.fdatoaux2 = case when new.tdatoaux2 <>  'F' then  NULL else new.fdatoaux2 end;
set NEW.fdatoaux3 = case when new.tdatoaux3 <>  'F' then  NULL else new.fdatoaux3 end;
set NEW.fdatoaux4 = case when new.tdatoaux4 <>  'F' then  NULL else new.fdatoaux4 end;
set NEW.fdatoaux5 = case when new.tdatoaux5 <>  'F' then  NULL else new.fdatoaux5 end;
set NEW.fdatoaux6 = case when new.tdatoaux6 <>  'F' then  NULL else new.fdatoaux6 end;
set NEW.fdatoaux7 = case when new.tdatoaux7 <>  'F' then  NULL else new.fdatoaux7 end;
set NEW.fdatoaux8 = case when new.tdatoaux8 <>  'F' then  NULL else new.fdatoaux8 end;
set NEW.fdatoaux9 = case when new.tdatoaux9 <>  'F' then  NULL else new.fdatoaux9 end;
set NEW.fdatoaux10 = case when new.tdatoaux10 <>  'F' then  NULL else new.fdatoaux10 end;
set NEW.sdatoaux1 = case when new.tdatoaux1 =  'F' then  SPACE(12) else new.sdatoaux1 end;
set NEW.sdatoaux2 = case when new.tdatoaux2 =  'F' then  SPACE(12) else new.sdatoaux2 end;
set NEW.sdatoaux3 = case when new.tdatoaux3 =  'F' then  SPACE(12) else new.sdatoaux3 end;
set NEW.sdatoaux4 = case when new.tdatoaux4 =  'F' then  SPACE(12) else new.sdatoaux4 end;
set NEW.sdatoaux5 = case when new.tdatoaux5 =  'F' then  SPACE(12) else new.sdatoaux5 end;
set NEW.sdatoaux6 = case when new.tdatoaux6 =  'F' then  SPACE(12) else new.sdatoaux6 end;
set NEW.sdatoaux7 = case when new.tdatoaux7 =  'F' then  SPACE(12) else new.sdatoaux7 end;
set NEW.sdatoaux8 = case when new.tdatoaux8 =  'F' then  SPACE(12) else new.sdatoaux8 end;
set NEW.sdatoaux9 = case when new.tdatoaux9 =  'F' then  SPACE(12) else new.sdatoaux9 end;
set NEW.sdatoaux10 = case when new.tdatoaux10 =  'F' then  SPACE(12) else new.sdatoaux10 end;
end
-- $$
-- delimiter ;

";

            // The update trigger is created first, then the insert trigger; each drops its
            // previous copy beforehand.
            mContextoEmpresa.Database.ExecuteSqlCommand(query);

            // NULLIF makes a dbl_fila of 0 count as not supplied, so the generated value is used.
            // For example, with MAX(dbl_fila) 41 and AUTO_INCREMENT 45, a new row gets 45. The
            // same @dbl_fila is written into NEW.dbl_fila and passed to the clave functions, so
            // the stored id and the keys agree.
            mContextoEmpresa.Database.ExecuteSqlCommand(query2);

        }

        /// <summary>
        /// Adds a tstamp column to every table of the connected database that has a dbl_fila column
        /// and no tstamp yet. Tables whose names match 'dblink_%' are skipped.
        /// </summary>
        private void TimeStamp()
        {
            // The query returns ALTER statements as text rather than changing anything itself.
            // Filtering on COLUMN_NAME = 'dbl_fila' yields one row per table, so each table gets
            // exactly one statement. The NOT IN subquery leaves out tables that already have
            // tstamp, so a second run returns nothing. timestamp(5) keeps five fractional-second
            // digits. ON UPDATE refreshes the column whenever its row changes.
            String query =
@"select  CONCAT('ALTER TABLE ',TABLE_NAME,' ADD tstamp timestamp(5) NOT NULL DEFAULT CURRENT_TIMESTAMP(5) ON UPDATE CURRENT_TIMESTAMP(5);') 
 from information_schema.columns where table_schema = 'NOMBRE_BASE_DE_DATOS' and  
 COLUMN_NAME ='dbl_fila' and   TABLE_NAME not like 'dblink_%' 
and TABLE_NAME NOT IN (SELECT TABLE_NAME from INFORMATION_SCHEMA.COLUMNS where TABLE_SCHEMA = 'NOMBRE_BASE_DE_DATOS' and COLUMN_NAME = 'tstamp')
order by table_name,ordinal_position";
            #region BASE_DE_DATOS
            // The database name is inserted into a quoted SQL literal, so it is escaped first.
            // Both occurrences of the placeholder are replaced.
            query = query.Replace("NOMBRE_BASE_DE_DATOS", EscaparLiteral(mContextoEmpresa.Database.Connection.Database));
            #endregion
            // The statement list is fully materialised with ToList before any ALTER runs, so the
            // reader is closed before the table changes begin.
            List<string> lista = mContextoEmpresa.Database.SqlQuery<string>(query).ToList<string>();
            // Each ALTER is its own command. If one fails, the tables that come after it in
            // table_name order keep no tstamp until the next run.
            foreach (string sentenciaSql in lista)
                mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaSql);
        }

        /// <summary>
        /// Makes a value usable inside a single-quoted MySQL string literal. Backslashes are
        /// doubled and single quotes are doubled, so a'b\c becomes a''b\\c. The two replacements
        /// cannot feed each other because neither one introduces the other's character.
        /// </summary>
        private static string EscaparLiteral(string valor)
        {
            // A null name is returned as null rather than raising an exception here.
            if (valor == null)
                return null;
            return valor.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// The order matters for later statements. Missing columns go into lineas_facturas first,
        /// because the copy INSERT lists them. versionpsig is added before the triggers whose
        /// bodies read NEW.versionpsig. The copy runs before the new triggers are created, and its
        /// INSERT lists no versionpsig, so copied rows take that column's default.
        /// </summary>
        private void Triggers()
        {
            // Makes lineas_facturas carry every facturas_linea column it does not yet have, so
            // row-by-row mirroring has a target for each value.
            this.AgregarColumnasLineasFacturas();
            
            // Both line tables need versionpsig, because the mirror triggers use it to decide
            // which direction to copy.
            this.AgregarColumnaVersionPsig();
            // Fills lineas_facturas from facturas_linea once, before the triggers begin keeping
            // the tables in sync.
            this.CopiarLineasMySQL();
            // Creates the delete, update and insert triggers in both directions.
            this.CrearTriggersFacturasLineasYLineasFacturas();
            
         
        }

        /// <summary>
        /// Generates one ALTER TABLE lineas_facturas ADD statement for each facturas_linea column
        /// that is missing from lineas_facturas, then executes them in turn.
        /// </summary>
        private void AgregarColumnasLineasFacturas()
        {
            // The type text depends on DATA_TYPE. int, blob and date use the bare type name. char
            // takes its maximum length, and decimal takes its precision and scale. Any other type
            // copies whatever follows the type name in COLUMN_TYPE, such as the length of a
            // varchar. With no COLUMN_DEFAULT, CONCAT returns NULL, so COALESCE writes 'NULL' and
            // the column becomes nullable. For example, a decimal column with precision 15, scale
            // 2 and default 0.00 yields 'decimal(15,2) DEFAULT 0.00'. posicion and
            // facturas_linea_clave are never added; the copy stores posicion in
            // lineas_facturas.linea instead.
            String query =
@"SELECT  CONCAT('ALTER TABLE lineas_facturas ADD ' , ic.COLUMN_NAME , ' ' , ic.DATA_TYPE,
CASE 
when ic.DATA_TYPE = 'int' then CONCAT(' ' , COALESCE(CONCAT('DEFAULT ', ic.COLUMN_DEFAULT), 'NULL'))
when ic.DATA_TYPE = 'blob' then CONCAT(' ', COALESCE(CONCAT('DEFAULT ', ic.COLUMN_DEFAULT), 'NULL'))
when ic.DATA_TYPE = 'char' then CONCAT('(' , ic.CHARACTER_MAXIMUM_LENGTH , ') ' , COALESCE(CONCAT('DEFAULT ', ic.COLUMN_DEFAULT), 'NULL'))
when ic.DATA_TYPE = 'decimal' then CONCAT('(' , ic.NUMERIC_PRECISION , ',' , ic.NUMERIC_SCALE , ') ' , COALESCE(CONCAT('DEFAULT ', ic.COLUMN_DEFAULT), 'NULL'))
when ic.DATA_TYPE = 'date' then CONCAT(' ' , COALESCE(CONCAT('DEFAULT ', ic.COLUMN_DEFAULT), 'NULL'))
else CONCAT(SUBSTRING(ic.COLUMN_TYPE, LENGTH(ic.DATA_TYPE) + 1), ' ', COALESCE(CONCAT('DEFAULT ', ic.COLUMN_DEFAULT), 'NULL'))
END
)
from INFORMATION_SCHEMA.COLUMNS ic where ic.TABLE_SCHEMA = 'NOMBRE_BASE_DE_DATOS' and ic.TABLE_NAME='facturas_linea'
and ic.COLUMN_NAME not in ('posicion', 'facturas_linea_clave')
and ic.COLUMN_NAME NOT IN (SELECT ic2.COLUMN_NAME from INFORMATION_SCHEMA.COLUMNS ic2 where ic2.TABLE_SCHEMA = 'NOMBRE_BASE_DE_DATOS' and ic2.TABLE_NAME = 'lineas_facturas')

";

            #region BASE_DE_DATOS
            // The REPLACE covers all three placeholder occurrences, including the one inside the
            // NOT IN subquery.
            query = query.Replace("NOMBRE_BASE_DE_DATOS", EscaparLiteral(mContextoEmpresa.Database.Connection.Database));
            #endregion

            // An empty list means the two tables already match, and nothing is executed.
            List<string> lista = mContextoEmpresa.Database.SqlQuery<string>(query).ToList<string>();

            // Each column is added by its own ALTER, one after another.
            foreach (string sentenciaSql in lista)
                mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaSql);
        }

        /// <summary>
        /// Adds a nullable char(1) versionpsig column to facturas_linea and lineas_facturas when it
        /// is missing. A table that does not exist produces no row and is left alone.
        /// </summary>
        private void AgregarColumnaVersionPsig()
        {           
            // information_schema returns one row per column of each table. Without DISTINCT, the
            // same ALTER would come back once for every column, and the second copy would fail on
            // a duplicate column.
            String query2 =
@"SELECT  DISTINCT(CONCAT('ALTER TABLE ' , ic.TABLE_NAME , ' ADD versionpsig char(1) NULL'))
from INFORMATION_SCHEMA.COLUMNS ic 
where ic.TABLE_SCHEMA = 'NOMBRE_BASE_DE_DATOS'  and ic.TABLE_NAME in ('facturas_linea', 'lineas_facturas')
and NOT EXISTS (SELECT 1 from INFORMATION_SCHEMA.COLUMNS ic2 where ic2.TABLE_SCHEMA = 'NOMBRE_BASE_DE_DATOS' 
and ic.TABLE_NAME = ic2.TABLE_NAME and ic2.COLUMN_NAME = 'versionpsig')";
            #region BASE_DE_DATOS
            
            query2 = query2.Replace("NOMBRE_BASE_DE_DATOS", EscaparLiteral(mContextoEmpresa.Database.Connection.Database));
            #endregion
          
            // At most two statements come back, one for each table that lacks versionpsig.
            List<string> lista2 = mContextoEmpresa.Database.SqlQuery<string>(query2).ToList<string>();

      
          
            // Adding the column leaves existing rows NULL there, because the ALTER gives no
            // default.
            foreach (string sentenciaSql in lista2)
                mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaSql);
          
        }

        /// <summary>
        /// Copies facturas_linea rows into lineas_facturas for document types whose
        /// paramdoc.multlineas is not 'S', and skips rows that already have a counterpart.
        /// </summary>
        private void CopiarLineasMySQL()
        {
            // Step 1 records the dbl_fila of each facturas_linea row that already matches a
            // lineas_facturas row on fecha, tipodoc, numero and posicion = linea. DISTINCT is
            // needed because of the unique index: several matching lineas_facturas rows would
            // otherwise insert the same id twice. Step 2 copies every other qualifying row, with
            // posicion going into linea. The inner join with paramdoc drops rows whose tipodoc has
            // no paramdoc entry. A NULL multlineas also fails the <> 'S' test. On a second run
            // every row already matches, so nothing new is inserted.
            String query =
@"-- PASO 1: Ejecutar el create de lineas_repetidas, su índice y el insert correspondiente. 

        DROP TABLE IF EXISTS lineas_repetidas;

		create table lineas_repetidas ( dbl_fila int ); 
		create unique index lineas_repetidas_ix on lineas_repetidas(dbl_fila) ;
		
		insert into lineas_repetidas 

		select  distinct f.dbl_fila
		 from facturas_linea f inner join lineas_facturas l on 
		 l.fecha = f.fecha and f.numero = l.numero and f.tipodoc = l.tipodoc and f.posicion = l.linea
		 inner join paramdoc c on  
		 f.tipodoc = c.tipodoc 
		 where c.multlineas <> 'S'  ;
         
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
		inner join paramdoc c 		
		on  
		f.tipodoc = c.tipodoc 
		where 
		f.dbl_fila not in ( select dbl_fila from lineas_repetidas ) and 
		c.multlineas <> 'S'  ;
             
-- Paso 3 Borrar la tabla lineas_repetidas

DROP TABLE IF EXISTS lineas_repetidas ;

";
// The create, the inserts and both drops of lineas_repetidas go out in a single command.
mContextoEmpresa.Database.ExecuteSqlCommand(query);
        }

        /// <summary>
        /// Keeps facturas_linea and lineas_facturas mirrored for document types whose multlineas is
        /// not 'S'. posicion in one table corresponds to linea in the other.
        /// </summary>
        private void CrearTriggersFacturasLineasYLineasFacturas() 
        {
            // The delete triggers only act while a partner row still exists. When the cascaded
            // delete fires the other table's trigger, the original row is already gone, so its
            // count is 0 and the chain stops after one hop. The update and insert triggers use
            // versionpsig to pick a direction: '7' copies from lineas_facturas to facturas_linea,
            // and '6' copies the other way. The copied row keeps its versionpsig, so the receiving
            // table's trigger does not fire back. Updates find the partner through OLD key values,
            // so changes to fecha, tipodoc, numero or line number also carry over.
            String query =
@"
 
-- ALTER TABLE `facturas_linea`  ADD COLUMN `versionpsig` CHAR(1) NOT NULL AFTER `posicion`;


-- ALTER TABLE `lineas_facturas` ADD COLUMN `versionpsig` CHAR(1) NOT NULL AFTER `marca`;

begin work ;
     drop TRIGGER IF EXISTS afterdelete_lineas_facturas ;
     drop TRIGGER IF EXISTS afterdelete_facturas_linea;
     drop TRIGGER IF EXISTS afterupdate_facturas_linea;
     drop TRIGGER IF EXISTS afterupdate_lineas_facturas;
     drop TRIGGER IF EXISTS afterinsert_lineas_facturas;
     drop TRIGGER IF EXISTS afterinsert_facturas_linea;
 commit ;
 

-- DELIMITER //
  CREATE TRIGGER afterdelete_lineas_facturas AFTER DELETE  ON lineas_facturas
  FOR EACH ROW
     IF (( select p.multlineas from paramdoc p  where  p.tipodoc = OLD.tipodoc ) <> 'S' and 
          (select count(*) from facturas_linea where 
                 fecha = OLD.fecha and tipodoc = OLD.tipodoc and 
                 numero = OLD.numero and posicion = OLD.linea ) <> 0 )
     THEN
 
          	DELETE FROM    facturas_linea
          		where   
                 	fecha = OLD.fecha and 
          		tipodoc = OLD.tipodoc     and 
          		numero  =  OLD.numero     and 
          		posicion   =  OLD.linea and dbl_fila > 0 ;
 
  
      END IF;
--  //
-- delimiter ; 


 -- DELIMITER //
 CREATE TRIGGER afterdelete_facturas_linea AFTER DELETE  ON facturas_linea
  FOR EACH ROW
     IF (( select p.multlineas from paramdoc p  where  p.tipodoc = OLD.tipodoc ) <> 'S' and 
          (select count(*) from lineas_facturas where 
                 fecha = OLD.fecha and tipodoc = OLD.tipodoc and 
                 numero = OLD.numero and linea = OLD.posicion ) <> 0 )
     THEN
          	DELETE FROM  lineas_facturas
          		where   fecha = OLD.fecha and 
          		tipodoc = OLD.tipodoc     and 
          		numero  =  OLD.numero     and 
          		linea   =  OLD.posicion and dbl_fila > 0 ;
 
      END IF;
--  //
-- delimiter ; 




-- DELIMITER //
CREATE TRIGGER afterupdate_lineas_facturas after UPDATE  ON lineas_facturas
FOR EACH ROW
   IF (( select p.multlineas from paramdoc p  where  p.tipodoc = NEW.tipodoc ) <> 'S' 
           and NEW.versionpsig = '7'
   )
   THEN 
   UPDATE facturas_linea set 
                fecha = NEW.fecha, tipodoc = NEW.tipodoc, numero = NEW.numero,
                posicion = NEW.linea , codlinea = NEW.codlinea,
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
                enlaconttipoc = NEW.enlaconttipoc, enlacontsaldo = 
                NEW.enlacontsaldo, comamorfisc = NEW.comamorfisc,
                comamorcont = NEW.comamorcont, comrevalcont = NEW.comrevalcont,
                vidautilfisc = NEW.vidautilfisc, vidautilcont = NEW.vidautilcont,
                fechaincorp = NEW.fechaincorp, comrevalfisc = NEW.comrevalfisc,
                valororigmn = NEW.valororigmn, valororigme = NEW.valororigme,
                enlafactfecha = NEW.enlafactfecha, familia = NEW.familia,
                iva = NEW.iva, bromatolog = NEW.bromatolog,
                impuesto3 = NEW.impuesto3, aplicadtog = NEW.aplicadtog,
                comilin = NEW.comilin, fechaentrega = NEW.fechaentrega,
                masdatos = NEW.masdatos,versionpsig = NEW.versionpsig
        where  
                fecha = OLD.fecha 
                and 
                tipodoc = OLD.tipodoc
                and 
                numero  =  OLD.numero
                and 
                posicion   =  OLD.linea;
        END IF;
-- //
-- delimiter ;


 
 
-- DELIMITER //
CREATE TRIGGER afterupdate_facturas_linea after UPDATE  ON facturas_linea
FOR EACH ROW
   IF ( ( select p.multlineas from paramdoc p  where  p.tipodoc = NEW.tipodoc ) <> 'S' 
            and NEW.versionpsig = '6'
    )
    THEN 
    UPDATE lineas_facturas set 
                fecha = NEW.fecha, tipodoc = NEW.tipodoc, numero = NEW.numero,
                linea = NEW.posicion , codlinea = NEW.codlinea,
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
                enlaconttipoc = NEW.enlaconttipoc, enlacontsaldo = 
                NEW.enlacontsaldo, comamorfisc = NEW.comamorfisc,
                comamorcont = NEW.comamorcont, comrevalcont = NEW.comrevalcont,
                vidautilfisc = NEW.vidautilfisc, vidautilcont = NEW.vidautilcont,
                fechaincorp = NEW.fechaincorp, comrevalfisc = NEW.comrevalfisc,
                valororigmn = NEW.valororigmn, valororigme = NEW.valororigme,
                enlafactfecha = NEW.enlafactfecha, familia = NEW.familia,
                iva = NEW.iva, bromatolog = NEW.bromatolog,
                impuesto3 = NEW.impuesto3, aplicadtog = NEW.aplicadtog,
                comilin = NEW.comilin, fechaentrega = NEW.fechaentrega,
                masdatos = NEW.masdatos,versionpsig = NEW.versionpsig
    where      
                fecha = OLD.fecha 
                and 
                tipodoc = OLD.tipodoc
                and 
                numero  =  OLD.numero
                and 
                linea   =  OLD.posicion;
   END IF;
-- //
-- delimiter ;


 

 -- DELIMITER //
 CREATE TRIGGER afterinsert_lineas_facturas after INSERT ON lineas_facturas
 FOR EACH ROW
     IF (( select p.multlineas from paramdoc p where  p.tipodoc = NEW.tipodoc ) <> 'S' 
      AND  NEW.versionpsig = '7' )
     THEN
     BEGIN
 
         INSERT INTO facturas_linea
          (
                 fecha, tipodoc, numero, posicion, codlinea, articulo, servicio,
                 rubro, numerorbro, extension1, extension2, extension3, extension4,
                 unidad, decimales, conver, cantidad, cantidadini, precio,
                 preciocomp, dtolinea, dtolincomp1, dtolincomp2, dtolincomp3, des,
                 tdatos, partida, vtopartida, refepartida, monefob, saldoimpor,
                 saldomnimpor, saldotrimpor, enlacontvto, enlaconttipoc,
                 enlacontsaldo, comamorfisc, comamorcont, comrevalcont,
                 vidautilfisc, vidautilcont, fechaincorp, comrevalfisc,
                 valororigmn, valororigme, enlafactfecha, familia, iva, bromatolog,
                 impuesto3, aplicadtog, comilin, fechaentrega, masdatos, versionpsig
         )
         VALUES (
                 NEW.fecha, NEW.tipodoc, NEW.numero, NEW.linea , NEW.codlinea,
                 NEW.articulo, NEW.servicio, NEW.rubro, NEW.numerorbro,
                 NEW.extension1, NEW.extension2, NEW.extension3, NEW.extension4,
                 NEW.unidad, NEW.decimales, NEW.conver, NEW.cantidad,
                 NEW.cantidadini, NEW.precio, NEW.preciocomp, NEW.dtolinea,
                 NEW.dtolincomp1, NEW.dtolincomp2, NEW.dtolincomp3, NEW.des,
                 NEW.tdatos, NEW.partida, NEW.vtopartida, NEW.refepartida,
                 NEW.monefob, NEW.saldoimpor, NEW.saldomnimpor, NEW.saldotrimpor,
                 NEW.enlacontvto, NEW.enlaconttipoc, NEW.enlacontsaldo,
                 NEW.comamorfisc, NEW.comamorcont, NEW.comrevalcont,
                 NEW.vidautilfisc, NEW.vidautilcont, NEW.fechaincorp,
                 NEW.comrevalfisc, NEW.valororigmn, NEW.valororigme,
                 NEW.enlafactfecha, NEW.familia, NEW.iva, NEW.bromatolog,
                 NEW.impuesto3, NEW.aplicadtog, NEW.comilin, NEW.fechaentrega,
                 NEW.masdatos, NEW.versionpsig )
         ;
         END;
     END IF ;
 -- //
 -- delimiter ;  
 
 
 
 -- DELIMITER //
 CREATE TRIGGER afterinsert_facturas_linea after INSERT ON facturas_linea
 FOR EACH ROW
     IF (( select p.multlineas from paramdoc p where  p.tipodoc = NEW.tipodoc ) <> 'S' 
      AND  NEW.versionpsig = '6' )
     THEN
     BEGIN
         INSERT INTO lineas_facturas 
          (
                 fecha, tipodoc, numero, linea, codlinea, articulo, servicio,
                 rubro, numerorbro, extension1, extension2, extension3, extension4,
                 unidad, decimales, conver, cantidad, cantidadini, precio,
                 preciocomp, dtolinea, dtolincomp1, dtolincomp2, dtolincomp3, des,
                 tdatos, partida, vtopartida, refepartida, monefob, saldoimpor,
                 saldomnimpor, saldotrimpor, enlacontvto, enlaconttipoc,
                 enlacontsaldo, comamorfisc, comamorcont, comrevalcont,
                 vidautilfisc, vidautilcont, fechaincorp, comrevalfisc,
                 valororigmn, valororigme, enlafactfecha, familia, iva, bromatolog,
                 impuesto3, aplicadtog, comilin, fechaentrega, masdatos, versionpsig
         )
         VALUES (
                 NEW.fecha, NEW.tipodoc, NEW.numero, NEW.posicion, NEW.codlinea,
                 NEW.articulo, NEW.servicio, NEW.rubro, NEW.numerorbro,
                 NEW.extension1, NEW.extension2, NEW.extension3, NEW.extension4,
                 NEW.unidad, NEW.decimales, NEW.conver, NEW.cantidad,
                 NEW.cantidadini, NEW.precio, NEW.preciocomp, NEW.dtolinea,
                 NEW.dtolincomp1, NEW.dtolincomp2, NEW.dtolincomp3, NEW.des,
                 NEW.tdatos, NEW.partida, NEW.vtopartida, NEW.refepartida,
                 NEW.monefob, NEW.saldoimpor, NEW.saldomnimpor, NEW.saldotrimpor,
                 NEW.enlacontvto, NEW.enlaconttipoc, NEW.enlacontsaldo,
                 NEW.comamorfisc, NEW.comamorcont, NEW.comrevalcont,
                 NEW.vidautilfisc, NEW.vidautilcont, NEW.fechaincorp,
                 NEW.comrevalfisc, NEW.valororigmn, NEW.valororigme,
                 NEW.enlafactfecha, NEW.familia, NEW.iva, NEW.bromatolog,
                 NEW.impuesto3, NEW.aplicadtog, NEW.comilin, NEW.fechaentrega,
                 NEW.masdatos, NEW.versionpsig )
         ;
         END;
     END IF ;
-- //
 -- delimiter ;  
";
// All six drops and the six CREATE TRIGGER statements are sent in a single command.
mContextoEmpresa.Database.ExecuteSqlCommand(query);

        }
    }
}
