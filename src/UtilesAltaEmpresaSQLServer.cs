/*
 * Applies schema and trigger changes to a SQL Server database by sending fixed T-SQL batches
 * through the given data context's Database API. ModificacionesBDEmpresa is the only public method
 * and fixes the order: first tstamp columns and per-table update triggers, then the datoaux
 * function and the facturas_cabezal triggers, then the columns, the row copy and the two-way sync
 * triggers between facturas_linea and lineas_facturas, then the insert triggers that return
 * dbl_fila, and last CrearVistas. Every step shares one context, whose command timeout is raised
 * to an hour partway through and stays there. Standalone DROP statements discard their errors so
 * that a missing object does not stop the run. CREATE and ALTER failures propagate and end the
 * sequence.
 */
using System;
using System.Linq;
using System.Windows.Forms;


namespace UtilesPasaje6A7AltaEmpresa
{
    /// <summary>
    /// Holds one data context and runs the SQL Server schema changes against it. The methods share
    /// no state other than mContextoEmpresa. Each builds its T-SQL as literal text with no
    /// parameters, so the statements act on whatever database the context is connected to. Because
    /// ModificacionesBDEmpresa is declared override, the language requires IUtilesAltaEmpresa to be
    /// a base class with a virtual or abstract member of that name.
    /// </summary>
    public class UtilesAltaEmpresaSQLServer: IUtilesAltaEmpresa
    {
        /// <summary>
        /// Every statement runs through this context. CopiarLineasSQLServer and
        /// CrearTriggersInsertDbl_fila set its Database.CommandTimeout to 3600 seconds and never
        /// restore it. The caller's context therefore keeps that timeout for every later command,
        /// including those in CrearVistas, which receives this same context.
        /// </summary>
        private PSIGDatos.PsigEntities mContextoEmpresa;

        /// <summary>
        /// Stores the context without checking it. A null context fails with a
        /// NullReferenceException only when ModificacionesBDEmpresa sends its first statement.
        /// Nothing in this class disposes the context, so the caller keeps ownership.
        /// </summary>
        public UtilesAltaEmpresaSQLServer(PSIGDatos.PsigEntities pContextoEmpresa)
        {
            this.mContextoEmpresa = pContextoEmpresa;
        }


        /// <summary>
        /// The steps run in a fixed order that later steps rely on. Nothing here wraps the sequence
        /// in one transaction. An exception from any step skips the remaining steps, and the
        /// changes made by statements that already ran stay in the database.
        /// </summary>
        public override void ModificacionesBDEmpresa()
        {
            // Runs first so that tstamp exists on each table with dbl_fila before DatoAux and
            // Triggers create the triggers that write it. It also creates the generic modify_
            // triggers and skips the three invoice tables, which get their own triggers.
            TimeStamp();
            // Creates dbo.datoaux and then the facturas_cabezal triggers that call it. Along the
            // way it drops any modify_ trigger on facturas_cabezal, facturas_linea and
            // lineas_facturas.
            DatoAux();
            // Prepares lineas_facturas, copies lines into it, and installs the sync triggers and
            // the dbl_fila insert triggers. Triggers holds the order these follow.
            Triggers();
            // Runs last, once the columns, the function and the triggers created above are in
            // place.
            UtilesModificacionesBDEmpresa.CrearVistas(mContextoEmpresa);
        }

        /// <summary>
        /// The function is created before the triggers, so dbo.datoaux already exists when
        /// after_insert_facturas_cabezal or after_update_facturas_cabezal fires for the first time.
        /// </summary>
        private void DatoAux()
        {
            CrearFuncionDatoAux();
            CrearTriggerDatoAux();
        }

        /// <summary>
        /// Replaces dbo.datoaux by dropping it and creating it again, because CREATE FUNCTION fails
        /// when a function of that name already exists. Both branches of the body assign to a
        /// binary(12) variable. A non-null result is therefore always 12 bytes long, returned as
        /// varbinary(12).
        /// </summary>
        private void CrearFuncionDatoAux()
        {
            String sentenciaDrop = "DROP FUNCTION datoaux;";
            // For type 'F' the date is packed as four BCD bytes, two digits per byte, followed by
            // eight space bytes. For example, 2023-07-15 gives the int 0x20230715, which casts to
            // binary(4) as the bytes 20 23 07 15. From year 8000 on, the first byte passes 0x7F,
            // the value leaves int range, and the arithmetic raises an overflow error. Any other
            // type, NULL included, encodes sdatoaux as text under the BIN2 collation, so the bytes
            // come from that collation's code page and not from the database default. LEN ignores
            // trailing spaces, and the padding brings the text back to 12 characters: 'ABC' gives
            // LEN 3, @resto 9 and 12 bytes. A NULL sdatoaux, or a NULL fdatoaux on the 'F' path,
            // returns NULL.
            String sentenciaCreate =
            @"
create function[dbo].[datoaux] (@tdatoaux char (1) , @sdatoaux char (12) , @fdatoaux date ) 
returns varbinary(12) as
begin
declare @resultado as binary(12);
declare @resto integer;
declare @Anio as integer;
declare @Mes  as integer;
declare @dia as  integer;
		
	if(@tdatoaux = 'F' ) 
		begin
        set @Anio = YEAR(@fdatoaux);
        set @Mes = MONTH(@fdatoaux);
        set @dia = DAY(@fdatoaux);
        set @resultado = cast(cast(
                (((@Anio / 1000) * 16 + (@Anio / 100) % 10) * 256 + (((@Anio % 100) / 10) * 16 + (@Anio % 10))) * (256 * 256)
                + 256 * ((@Mes % 10) + 16 * (@Mes / 10))
                + (@dia % 10) + 16 * (@dia / 10)
                as binary(4))
                + CAST('        ' collate Latin1_General_100_BIN2  AS binary(8)) as binary(12))

    end 
	else 
		begin
        set @resto = 12 - LEN(@sdatoaux);
        set @resultado = cast(((rtrim(@sdatoaux) + case when @resto > 0 then  space(@resto)  else '' end) collate Latin1_General_100_BIN2) as varbinary(12) );
	end 
	return(@resultado);
end;";
            // DROP FUNCTION raises an error when the function does not exist, as on a first run,
            // and the empty catch lets the CREATE run anyway. If the drop fails for any other
            // reason, the CREATE below fails as well, because the old function is still there.
            try
            {
                mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaDrop);
            }
            catch (Exception e)
            {

            }

            // This call has no guard. A failure here propagates and stops ModificacionesBDEmpresa
            // before any trigger is created.
            mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaCreate);
        }

        /// <summary>
        /// Removes older triggers on the three invoice tables. It then installs the two
        /// facturas_cabezal triggers that keep datoaux1 to datoaux10 computed from their tdatoaux,
        /// sdatoaux and fdatoaux inputs. Every drop runs before either create, and each create is
        /// followed at once by its enable.
        /// </summary>
        private void CrearTriggerDatoAux()
        {
            // TimeStamp's generator skips facturas_cabezal, facturas_linea and lineas_facturas, so
            // any modify_ trigger found on them was not created by this run. Dropping it leaves
            // only the dedicated triggers to set tstamp on these tables.
            String sentenciaDropTriggerFacturasCabezal = "DROP TRIGGER modify_facturas_cabezal;";
            String sentenciaDropTriggerFacturasLinea = "DROP TRIGGER modify_facturas_linea;";
            String sentenciaDropTriggerLineasFacturas = "DROP TRIGGER modify_lineas_facturas;";
            // Each DROP has its own try, so a trigger that does not exist does not skip the drops
            // after it.
            try
            {
                mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaDropTriggerFacturasCabezal);
            }
            catch (Exception e)
            {

            }
            try
            {
                mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaDropTriggerFacturasLinea);

            }
            catch (Exception e)
            { }

            try
            {
                mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaDropTriggerLineasFacturas);
            }
            catch (Exception e)
            { }

            // These two drops clear the triggers this method recreates, so a second run does not
            // fail on CREATE TRIGGER for a name that already exists.
            String sentenciaDropAfterUpdateFacturasCabezal = "DROP TRIGGER after_update_facturas_cabezal;";
            String sentenciaDropAfterInsertFacturasCabezal = "DROP TRIGGER after_insert_facturas_cabezal;";

            // For an update from any application whose name does not begin with dblink, the
            // trigger rewrites every header row whose facturas_cabezal_clave1 appears in inserted.
            // Each datoauxN gets dbo.datoaux of its three inputs. sdatoauxN becomes twelve spaces
            // when tdatoauxN is 'F', and fdatoauxN becomes NULL otherwise, with a NULL tdatoauxN
            // counted as not 'F'. Every right-hand side in one UPDATE reads the values from before
            // that UPDATE. So datoaux sees the original sdatoaux even though the same statement
            // blanks it.
            String sentenciaCreateAfterUpdateFacturasCabezal =
            @"
CREATE TRIGGER [dbo].[after_update_facturas_cabezal]
          ON  [dbo].[facturas_cabezal]
   after UPDATE
   as 
   begin
   declare @ts datetime2(7) = SYSDATETIME();
   if left(APP_NAME(),6)  <> 'dblink' 
   BEGIN       
      update facturas_cabezal 
      set datoaux1 = dbo.datoaux(tdatoaux1,sdatoaux1,fdatoaux1),
      sdatoaux1 = case when tdatoaux1 = 'F' then space(12) else [sdatoaux1] end,
      fdatoaux1 = case when tdatoaux1 = 'F' then [fdatoaux1]  else NULL end,
      datoaux2 =  dbo.datoaux(tdatoaux2,sdatoaux2,fdatoaux2),
      sdatoaux2 = case when tdatoaux2 = 'F' then space(12) else [sdatoaux2] end,
      fdatoaux2 = case when tdatoaux2 = 'F' then [fdatoaux2]  else NULL end,
      datoaux3 = dbo.datoaux(tdatoaux3,sdatoaux3,fdatoaux3),
      sdatoaux3 = case when tdatoaux3 = 'F' then space(12) else [sdatoaux3] end,
      fdatoaux3 = case when tdatoaux3 = 'F' then [fdatoaux3]  else NULL end,
      datoaux4 = dbo.datoaux(tdatoaux4,sdatoaux4,fdatoaux4),
      sdatoaux4 = case when tdatoaux4 = 'F' then space(12) else [sdatoaux4] end,
      fdatoaux4 = case when tdatoaux4 = 'F' then [fdatoaux4]  else NULL end,
      datoaux5 = dbo.datoaux(tdatoaux5,sdatoaux5,fdatoaux5),
      sdatoaux5 = case when tdatoaux5 = 'F' then space(12) else [sdatoaux5] end,
      fdatoaux5 = case when tdatoaux5 = 'F' then [fdatoaux5]  else NULL end,
      datoaux6 = dbo.datoaux(tdatoaux6,sdatoaux6,fdatoaux6),
      sdatoaux6 =case when tdatoaux6 = 'F' then space(12) else [sdatoaux6] end,
      fdatoaux6 =case when tdatoaux6 = 'F' then [fdatoaux6]  else NULL end,
      datoaux7 =dbo.datoaux(tdatoaux7,sdatoaux7,fdatoaux7),
      sdatoaux7 =case when tdatoaux7 = 'F' then space(12) else [sdatoaux7] end,
      fdatoaux7 =case when tdatoaux7 = 'F' then [fdatoaux7]  else NULL end,
      datoaux8 =dbo.datoaux(tdatoaux8,sdatoaux8,fdatoaux8),
      sdatoaux8 =case when tdatoaux8 = 'F' then space(12) else [sdatoaux8] end,
      fdatoaux8 =case when tdatoaux8 = 'F' then [fdatoaux8]  else NULL end,
      datoaux9 =dbo.datoaux(tdatoaux9,sdatoaux9,fdatoaux9),
      sdatoaux9 =case when tdatoaux9 = 'F' then space(12) else [sdatoaux9] end,
      fdatoaux9 =case when tdatoaux9 = 'F' then [fdatoaux9]  else NULL end,
      datoaux10 = dbo.datoaux(tdatoaux10,sdatoaux10,fdatoaux10),
      sdatoaux10 = case when tdatoaux10 = 'F' then space(12) else [sdatoaux10] end,
      fdatoaux10 = case when tdatoaux10 = 'F' then [fdatoaux10]  else NULL end,
      tstamp=@ts
      where
      facturas_cabezal_clave1 in ( select facturas_cabezal_clave1 from inserted );		 
      END 
      ELSE BEGIN
	  update facturas_cabezal set tstamp = @ts 
	  where  dbl_fila in (select dbl_fila from deleted ); 
      END
   end";

            // ENABLE TRIGGER needs the trigger to exist, so this statement is sent only after the
            // matching CREATE.
            String sentenciaAlterEnableTriggerAfterUpdateFacturasCabezal =
            @"ALTER TABLE [dbo].[facturas_cabezal] ENABLE TRIGGER [after_update_facturas_cabezal]";

            // After an insert, the trigger first returns the new rows' dbl_fila values as a result
            // set to the inserting client; dblink connections get it too. For every other
            // application, it then applies the same datoaux rewrite as the update trigger to the
            // inserted headers. It does not set tstamp. New rows take tstamp from the column
            // default, which is SYSDATETIME() when TimeStamp added the column.
            String sentenciaCreateAfterInsertFacturasCabezal =
            @"
CREATE TRIGGER [dbo].[after_insert_facturas_cabezal]
    ON  [dbo].[facturas_cabezal]
    AFTER  INSERT
    AS
    BEGIN
	select dbl_fila from inserted ;
	if left(APP_NAME(),6)  <> 'dblink' 
	BEGIN
		 update facturas_cabezal 
		  set datoaux1 = dbo.datoaux(tdatoaux1,sdatoaux1,fdatoaux1),
		  sdatoaux1 = case when tdatoaux1 = 'F' then space(12) else [sdatoaux1] end,
		  fdatoaux1 = case when tdatoaux1 = 'F' then [fdatoaux1]  else NULL end,
		  datoaux2 =  dbo.datoaux(tdatoaux2,sdatoaux2,fdatoaux2),
		  sdatoaux2 = case when tdatoaux2 = 'F' then space(12) else [sdatoaux2] end,
		  fdatoaux2 = case when tdatoaux2 = 'F' then [fdatoaux2]  else NULL end,
		  datoaux3 = dbo.datoaux(tdatoaux3,sdatoaux3,fdatoaux3),
		  sdatoaux3 = case when tdatoaux3 = 'F' then space(12) else [sdatoaux3] end,
		  fdatoaux3 = case when tdatoaux3 = 'F' then [fdatoaux3]  else NULL end,
		  datoaux4 = dbo.datoaux(tdatoaux4,sdatoaux4,fdatoaux4),
		  sdatoaux4 = case when tdatoaux4 = 'F' then space(12) else [sdatoaux4] end,
		  fdatoaux4 = case when tdatoaux4 = 'F' then [fdatoaux4]  else NULL end,
		  datoaux5 = dbo.datoaux(tdatoaux5,sdatoaux5,fdatoaux5),
		  sdatoaux5 = case when tdatoaux5 = 'F' then space(12) else [sdatoaux5] end,
		  fdatoaux5 = case when tdatoaux5 = 'F' then [fdatoaux5]  else NULL end,
		  datoaux6 = dbo.datoaux(tdatoaux6,sdatoaux6,fdatoaux6),
		  sdatoaux6 =case when tdatoaux6 = 'F' then space(12) else [sdatoaux6] end,
		  fdatoaux6 =case when tdatoaux6 = 'F' then [fdatoaux6]  else NULL end,
		  datoaux7 =dbo.datoaux(tdatoaux7,sdatoaux7,fdatoaux7),
		  sdatoaux7 =case when tdatoaux7 = 'F' then space(12) else [sdatoaux7] end,
		  fdatoaux7 =case when tdatoaux7 = 'F' then [fdatoaux7]  else NULL end,
		  datoaux8 =dbo.datoaux(tdatoaux8,sdatoaux8,fdatoaux8),
		  sdatoaux8 =case when tdatoaux8 = 'F' then space(12) else [sdatoaux8] end,
		  fdatoaux8 =case when tdatoaux8 = 'F' then [fdatoaux8]  else NULL end,
		  datoaux9 =dbo.datoaux(tdatoaux9,sdatoaux9,fdatoaux9),
		  sdatoaux9 =case when tdatoaux9 = 'F' then space(12) else [sdatoaux9] end,
		  fdatoaux9 =case when tdatoaux9 = 'F' then [fdatoaux9]  else NULL end,
		  datoaux10 = dbo.datoaux(tdatoaux10,sdatoaux10,fdatoaux10),
		  sdatoaux10 = case when tdatoaux10 = 'F' then space(12) else [sdatoaux10] end,
		  fdatoaux10 = case when tdatoaux10 = 'F' then [fdatoaux10]  else NULL end
		  where
		  facturas_cabezal_clave1 in ( select facturas_cabezal_clave1 from inserted );	
         END 
    end";

            String sentenciaAlterEnableTriggerAfterInsertFacturasCabezal =
            @"ALTER TABLE [dbo].[facturas_cabezal] ENABLE TRIGGER [after_insert_facturas_cabezal]";


            try
            {
                mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaDropAfterUpdateFacturasCabezal);
            }
            catch (Exception e)
            {

            }

            try
            {
                mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaDropAfterInsertFacturasCabezal);
            }
            catch (Exception e)
            {

            }
            // For updates from an application whose name starts with dblink, the update trigger
            // skips the datoaux rewrite and only sets tstamp. It matches those rows by dbl_fila
            // from deleted rather than by facturas_cabezal_clave1, so the values these connections
            // write are kept as written. @ts is read once per firing, so every row of a multi-row
            // update gets the same stamp. @ts is datetime2(7) and the added column is
            // datetime2(5), so the stored value is rounded to five fractional digits.
            mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaCreateAfterUpdateFacturasCabezal);
            // The trigger's own UPDATE of facturas_cabezal fires it again only when the database's
            // RECURSIVE_TRIGGERS option is on. With the SQL Server default of off, each outside
            // update runs the rewrite once.
            mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaAlterEnableTriggerAfterUpdateFacturasCabezal);
            // The UPDATE inside after_insert_facturas_cabezal is itself an update of
            // facturas_cabezal. With the server's nested triggers option on, which is the default,
            // it fires after_update_facturas_cabezal, which sets tstamp and repeats the rewrite.
            // The repeat gives the same values: an 'F' slot keeps its date and its blank text, and
            // any other slot keeps its text and its NULL date.
            mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaCreateAfterInsertFacturasCabezal);
            mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaAlterEnableTriggerAfterInsertFacturasCabezal);

        }


        /// <summary>
        /// Adds a tstamp column to every base table that has dbl_fila and lacks tstamp. It then
        /// gives each table with dbl_fila, except the three invoice tables, an AFTER UPDATE trigger
        /// named modify_ plus the table name, which stamps the updated rows. Both halves take their
        /// targets from INFORMATION_SCHEMA inside one batch, so a second run adds only what is
        /// missing. Names matching seven_% or dblink_% are skipped in both halves.
        /// </summary>
        private void TimeStamp()
        {
            // Each generated statement runs through sp_executesql, one per table. For a table T
            // the first cursor yields "ALTER TABLE dbo.T ADD tstamp datetime2(5) NOT NULL DEFAULT
            // SYSDATETIME()". Because the new column is NOT NULL with a default, existing rows are
            // filled with the time of the ALTER. In LIKE the underscore matches any single
            // character, so 'seven_%' excludes every name made of seven followed by at least one
            // more character. A table that already has a tstamp column is left alone, whatever
            // that column's type.
            String query =
            @"
DECLARE @sentencia nvarchar(1024);
DECLARE sentenciasAddColumn CURSOR FOR   
select 
 'ALTER TABLE dbo.' + TABLE_NAME + ' ADD tstamp datetime2(5) NOT NULL DEFAULT  SYSDATETIME()'
 from INFORMATION_SCHEMA.COLUMNS ic where ic.COLUMN_NAME = 'dbl_fila' and ic.TABLE_NAME  not like 'seven_%' and ic.TABLE_NAME not like 'dblink_%'
 and exists (SELECT 1 from INFORMATION_SCHEMA.TABLES it where it.TABLE_NAME = ic.TABLE_NAME and it.TABLE_TYPE = 'BASE TABLE')
  and TABLE_NAME NOT IN (SELECT TABLE_NAME from INFORMATION_SCHEMA.COLUMNS where COLUMN_NAME = 'tstamp');
OPEN sentenciasAddColumn  
  
FETCH NEXT FROM sentenciasAddColumn   
INTO @sentencia
  
WHILE @@FETCH_STATUS = 0  
BEGIN
--print @sentencia
EXECUTE sp_executesql @sentencia
FETCH NEXT FROM sentenciasAddColumn   
INTO @sentencia       
END 
CLOSE sentenciasAddColumn
DEALLOCATE sentenciasAddColumn


DECLARE @sentencia2 nvarchar(1024);
 declare @antes char(100)
 declare @medio char (300 )
 declare @despues char(1000);
 set @antes = 'CREATE TRIGGER modify_';
 set @medio =  CHAR(13)+CHAR(10) +'AFTER  UPDATE '+ CHAR(13)+CHAR(10)+
'AS' + CHAR(13)+CHAR(10)+
'BEGIN' + CHAR(13)+CHAR(10)+ 
'declare @ts datetime2(7) = SYSDATETIME();'+ CHAR(13)+CHAR(10)+
'UPDATE'
 set @despues =' SET tstamp=@ts where dbl_fila in ( select dbl_fila from inserted )' + CHAR(13)+CHAR(10)+
'END'+ CHAR(13)+CHAR(10) 

DECLARE cursor_crear_trigger CURSOR FOR   
select
 rtrim(@antes) + TABLE_NAME + ' on '+ TABLE_NAME + rtrim(@medio) + ' ' + TABLE_NAME + rtrim(@despues) 
 from INFORMATION_SCHEMA.COLUMNS where COLUMN_NAME = 'dbl_fila' and TABLE_NAME  not like 'seven_%' and TABLE_NAME not like 'dblink_%'  and 
 TABLE_NAME not in ( 'facturas_cabezal' , 'facturas_linea','lineas_facturas'  ) 
 and OBJECT_ID('dbo.modify_' + TABLE_NAME, 'TR') IS NULL

 OPEN cursor_crear_trigger  
  
FETCH NEXT FROM cursor_crear_trigger   
INTO @sentencia2
  
WHILE @@FETCH_STATUS = 0  
BEGIN
--print @sentencia
EXECUTE sp_executesql @sentencia2
FETCH NEXT FROM cursor_crear_trigger   
INTO @sentencia2       
END 
CLOSE cursor_crear_trigger
DEALLOCATE cursor_crear_trigger";

            // The second cursor builds each trigger from three padded char variables, and rtrim
            // strips their padding. Without rtrim, @antes alone would put 78 spaces before the
            // table name, and the three padded pieces together would exceed the nvarchar(1024)
            // variable. For T the text reads: CREATE TRIGGER modify_T on T, AFTER UPDATE AS BEGIN,
            // declare @ts, UPDATE T SET tstamp=@ts where dbl_fila in inserted, END, with CR LF
            // between lines. OBJECT_ID with type 'TR' skips tables whose trigger already exists.
            mContextoEmpresa.Database.ExecuteSqlCommand(query);
        }


        /// <summary>
        /// The two column steps run first, so that every column named by the copy and by the
        /// triggers exists in lineas_facturas, and versionpsig exists on both tables. The copy runs
        /// before the sync triggers are recreated, so on a first run it inserts into
        /// lineas_facturas with no sync trigger in place. A failure in any step stops the ones
        /// after it.
        /// </summary>
        private void Triggers()
        {
            // Adds to lineas_facturas each facturas_linea column it lacks, so the copy and the
            // triggers find matching columns on both sides.
            AgregarColumnasLineasFacturas();
            // Must run before the triggers, which filter and copy on versionpsig. The column is
            // added only to whichever of the two tables lacks it.
            AgregarColumnaVersionPsig();
            // Copies the existing facturas_linea rows into lineas_facturas, skipping lines that
            // are already present there.
            CopiarLineasSQLServer();
            // Drops and recreates the six insert, update and delete triggers that mirror changes
            // between the two line tables.
            CrearTriggersFacturasLineasYLineasFacturas();
            // Adds an insert trigger to every table with dbl_fila, the invoice tables included.
            CrearTriggersInsertDbl_fila();

        }


        /// <summary>
        /// Reads the missing column definitions from INFORMATION_SCHEMA and runs them one at a
        /// time. lineas_facturas must already exist, because the statements only ALTER it.
        /// </summary>
        private void AgregarColumnasLineasFacturas()
        {

            // This emits one ALTER for each facturas_linea column missing from lineas_facturas.
            // posicion and facturas_linea_clave are left out; posicion is carried in
            // lineas_facturas as linea. For example, cantidad decimal(20,5) with no default gives
            // "ALTER TABLE lineas_facturas ADD cantidad decimal(20,5) NULL", and with default 0
            // "... decimal(20,5) DEFAULT ((0))". A data type not listed in the CASE keeps its
            // length, if it has one. Once every column exists, the query returns no rows and
            // nothing runs.
            String query = @"SELECT  'ALTER TABLE lineas_facturas ADD ' + ic.COLUMN_NAME + ' ' + ic.DATA_TYPE  
+ CASE ic.DATA_TYPE
when 'int' then ' ' + COALESCE('DEFAULT ' + ic.COLUMN_DEFAULT, 'NULL')
when 'binary' then '(' + CAST(ic.CHARACTER_MAXIMUM_LENGTH as varchar)  + ') ' + COALESCE('DEFAULT ' + ic.COLUMN_DEFAULT, 'NULL')
when 'char' then '(' + CAST(ic.CHARACTER_MAXIMUM_LENGTH as varchar)  + ') ' + COALESCE('DEFAULT ' + ic.COLUMN_DEFAULT, 'NULL')
when 'decimal' then '(' + CAST(ic.NUMERIC_PRECISION as varchar) + ',' + CAST(ic.NUMERIC_SCALE as varchar)  + ') ' + COALESCE('DEFAULT ' + ic.COLUMN_DEFAULT, 'NULL')
when 'date' then ' ' + COALESCE('DEFAULT ' + ic.COLUMN_DEFAULT, 'NULL')
when 'datetime2' then ' ' + COALESCE('DEFAULT ' + ic.COLUMN_DEFAULT, 'NULL')
when 'smallint' then ' ' + COALESCE('DEFAULT ' + ic.COLUMN_DEFAULT, 'NULL')
when 'varchar' then '(' + CAST(ic.CHARACTER_MAXIMUM_LENGTH as varchar)  + ') ' + COALESCE('DEFAULT ' + ic.COLUMN_DEFAULT, 'NULL')
else COALESCE('(' + REPLACE(CAST(ic.CHARACTER_MAXIMUM_LENGTH as varchar), '-1', 'max') + ')', '') + ' ' + COALESCE('DEFAULT ' + ic.COLUMN_DEFAULT, 'NULL')
END
from INFORMATION_SCHEMA.COLUMNS ic where ic.TABLE_NAME='facturas_linea'
and ic.COLUMN_NAME not in ('posicion', 'facturas_linea_clave')
and ic.COLUMN_NAME NOT IN (SELECT ic2.COLUMN_NAME from INFORMATION_SCHEMA.COLUMNS ic2 where ic2.TABLE_NAME = 'lineas_facturas')";

            // ToList runs the query and buffers every statement before the first ALTER executes.
            // As a result, no data reader is open on the connection while the commands run, and
            // the added columns cannot change the rows being read.
            foreach (String query2 in mContextoEmpresa.Database.SqlQuery<String>(query).ToList())
            {
                // Each ALTER is its own command. An error stops the loop, the columns added before
                // it stay, and a second run adds only the ones still missing.
                mContextoEmpresa.Database.ExecuteSqlCommand(query2);
            }

        }


        /// <summary>
        /// Adds versionpsig char(1) NULL to facturas_linea and to lineas_facturas where it is
        /// missing. Existing rows get NULL, which matches neither '6' nor '7', so the sync triggers
        /// leave those rows alone until the column is set.
        /// </summary>
        private void AgregarColumnaVersionPsig()
        {
            // INFORMATION_SCHEMA.COLUMNS has one row per column. Without DISTINCT, a table with 40
            // columns and no versionpsig would yield 40 identical ALTERs, and the second of them
            // would fail. A table absent from the database yields no row, so nothing is attempted
            // for it.
            String query = @"SELECT  DISTINCT('ALTER TABLE ' + ic.TABLE_NAME + ' ADD versionpsig char(1) NULL')
from INFORMATION_SCHEMA.COLUMNS ic 
where ic.TABLE_NAME in ('facturas_linea', 'lineas_facturas')
and NOT EXISTS (SELECT 1 from INFORMATION_SCHEMA.COLUMNS ic2 where ic.TABLE_NAME = ic2.TABLE_NAME and ic2.COLUMN_NAME = 'versionpsig')";

            // The statements are buffered with ToList here too, so no reader is open while the
            // ALTERs run.
            foreach (String query2 in mContextoEmpresa.Database.SqlQuery<String>(query).ToList())
            {
                mContextoEmpresa.Database.ExecuteSqlCommand(query2);
            }
        }


        /// <summary>
        /// Copies into lineas_facturas every facturas_linea row whose tipodoc has a paramdoc row
        /// with multlineas other than 'S'. A row is skipped when a line with the same fecha,
        /// numero, tipodoc and position is already there. Because of that check, a second run
        /// inserts only the lines not yet present.
        /// </summary>
        private void CopiarLineasSQLServer()
        {

            String query = @"-- PASO 1: Ejecutar el create de lineas_repetidas, su índice y el insert correspondiente. 

-- DROP TABLE lineas_repetidas
-- go

		create table lineas_repetidas ( dbl_fila int ); 
		create unique index lineas_repetidas_ix on lineas_repetidas( dbl_fila) ;
		
		insert into lineas_repetidas 
        select  distinct f.dbl_fila
		 from facturas_linea f inner join lineas_facturas l on 
		 l.fecha = f.fecha and f.numero = l.numero and f.tipodoc = l.tipodoc and f.posicion = l.linea
		 inner join paramdoc c on  
		 f.tipodoc = c.tipodoc 
		 where c.multlineas <> 'S'  
         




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
		c.multlineas <> 'S' 
        
      
-- Paso 3 Borrar la tabla lineas_repetidas

DROP TABLE lineas_repetidas

";

            // A run that failed after CREATE TABLE lineas_repetidas but before the batch's final
            // DROP leaves the table behind, and the batch's CREATE TABLE would then fail. Dropping
            // the table first, and ignoring the error when it is absent, avoids that.
            String queryDrop = @"DROP TABLE lineas_repetidas";
            try
            {
                mContextoEmpresa.Database.ExecuteSqlCommand(queryDrop);
            }
            catch (Exception e)
            {

            }

            // The copy can read and write every line in the database, so the timeout is raised to
            // 3600 seconds, one hour. The setting stays on the shared context for every later
            // statement, including those of CrearTriggersFacturasLineasYLineasFacturas.
            mContextoEmpresa.Database.CommandTimeout = 3600;
            // versionpsig, dbl_fila and tstamp are not in the INSERT list, so copied rows get
            // whatever the table supplies for them. versionpsig stays NULL when
            // AgregarColumnaVersionPsig added it. If the batch fails partway, lineas_repetidas can
            // remain, and the next run's drop above removes it.
            mContextoEmpresa.Database.ExecuteSqlCommand(query);

        }


        /// <summary>
        /// Replaces the six triggers that keep facturas_linea and lineas_facturas in step for
        /// document types whose paramdoc.multlineas is not 'S'. Rows are matched on fecha, tipodoc,
        /// numero and position, comparing facturas_linea.posicion with lineas_facturas.linea.
        /// versionpsig sets the direction: inserts and updates flow out of facturas_linea only for
        /// '6' rows and out of lineas_facturas only for '7' rows. That is what keeps a copied row
        /// from being copied back.
        /// </summary>
        private void CrearTriggersFacturasLineasYLineasFacturas()
        {
            String sentenciaQueryDropAfterDeleteFacturasLinea = @"Drop trigger afterdelete_facturas_linea ";
            String sentenciaQueryDropAfterDeleteLineasFacturas = @"drop trigger afterdelete_lineas_facturas";
            String sentenciaQueryDropAfterInsertFacturasLinea = @"drop trigger afterinsert_facturas_linea";
            String sentenciaQueryDropAfterInsertLineasFacturas = @"drop trigger afterinsert_lineas_facturas";
            String sentenciaQueryDropAfterUpdateFacturasLinea = @"drop trigger afterupdate_facturas_linea";
            String sentenciaQueryDropAfterUpdateLineasFacturas = @"drop trigger afterupdate_lineas_facturas ";


            String sentenciaQueryCreateAfterDeleteFacturasLinea =
            @"
CREATE TRIGGER [dbo].[afterdelete_facturas_linea]
ON  [dbo].[facturas_linea]
AFTER  DELETE
AS
BEGIN

		SET NOCOUNT ON
              DECLARE @cuantos integer
 
        IF (  exists ( select t.dbl_fila from lineas_facturas  t inner join deleted d
		on d.fecha = t.fecha and d.numero= t.numero and d.tipodoc = t.tipodoc and d.posicion = t.linea ))
		BEGIN

			DELETE FROM lineas_facturas where 
			EXISTS ( select * from deleted d where
			lineas_facturas.fecha = d.fecha  and 
			lineas_facturas.tipodoc = d.tipodoc and
			lineas_facturas.numero  = d.numero and 
			lineas_facturas.linea   = d.posicion and 
			lineas_facturas.tipodoc in (select tipodoc from paramdoc where multlineas <> 'S' ))

		END  

END";

            // Copies to lineas_facturas the inserted rows whose tipodoc has multlineas other than
            // 'S' and whose versionpsig is '6'. It writes posicion into linea and keeps
            // versionpsig. The count only decides whether the INSERT runs. The copy fires
            // afterinsert_lineas_facturas, which takes only '7' rows, so a '6' row is never sent
            // back. Other inserted rows, including those with a NULL versionpsig, stay in
            // facturas_linea only.
            String sentenciaQueryCreateAfterInsertFacturasLinea =
            @"
CREATE TRIGGER [dbo].[afterinsert_facturas_linea]
   ON  [dbo].[facturas_linea]
   AFTER  INSERT
                AS
                BEGIN
 
              declare @insertar integer ;
		SET NOCOUNT ON;
			
		select @insertar =  count(*) 
		from inserted where tipodoc in ( select tipodoc from paramdoc where multlineas <> 'S' ) AND versionpsig = '6';

		IF ( @insertar > 0 )
		begin

			insert into lineas_facturas ( 
                fecha,bromatolog,impuesto3,aplicadtog,comilin,fechaentrega,masdatos,tipodoc,
                numero,linea ,codlinea,articulo,servicio,rubro,numerorbro,extension1,extension2,
                extension3,extension4,unidad, decimales,conver,cantidad,cantidadini,precio,
                preciocomp,dtolinea,dtolincomp1,dtolincomp2,dtolincomp3,des,tdatos,partida,
                vtopartida,refepartida,monefob,saldoimpor,saldomnimpor,saldotrimpor,enlacontvto,
                enlaconttipoc,enlacontsaldo,comamorfisc,comamorcont,comrevalcont,vidautilfisc,
                vidautilcont,fechaincorp,comrevalfisc,valororigmn,valororigme,enlafactfecha,
                familia,iva,versionpsig
			 ) 
			select 
                fecha,bromatolog,impuesto3,aplicadtog,comilin,fechaentrega,masdatos,tipodoc,
                numero,posicion,codlinea,articulo,servicio,rubro,numerorbro,extension1,
                extension2,extension3,extension4,unidad, decimales,conver,cantidad,cantidadini,
                precio,preciocomp,dtolinea,dtolincomp1,dtolincomp2,dtolincomp3,des,tdatos,
                partida,vtopartida,refepartida,monefob,saldoimpor,saldomnimpor,saldotrimpor,
                enlacontvto,enlaconttipoc,enlacontsaldo,comamorfisc,comamorcont,comrevalcont,
                vidautilfisc,vidautilcont,fechaincorp,comrevalfisc,valororigmn,valororigme,
                enlafactfecha,familia,iva,versionpsig

			  from inserted where tipodoc in
			( select tipodoc from paramdoc where multlineas <> 'S' )
			and 
			versionpsig = '6';
		end
	end";


            // Counts the updated non-multlineas rows whose versionpsig is '6' and those whose
            // versionpsig is '7'. Only when at least one is '6' and none is '7' does it push the
            // new values to lineas_facturas, and in that branch facturas_linea's own tstamp is
            // left unchanged. Otherwise, multlineas types included, it only sets tstamp on the
            // updated facturas_linea rows found by dbl_fila. Cursor G reads inserted, the values
            // after the update, and H reads deleted, the values before it.
            String sentenciaQueryCreateAfterUpdateFacturasLinea =
            @" 
CREATE TRIGGER [dbo].[afterupdate_facturas_linea]
   ON  [dbo].[facturas_linea]
   AFTER  update
                AS
                BEGIN
	

              declare @fecha_1                                   date;
              declare @bromatolog_1                              smallint;
              declare @impuesto3_1                               smallint;
              declare @aplicadtog_1                              char ( 1);
              declare @comilin_1 decimal ( 17,2);
              declare @fechaentrega_1                            date;
              declare @masdatos_1                                binary ( 60);
              declare @tipodoc_1                                 char ( 6);
              declare @numero_1 decimal ( 12,0);
              declare @posicion_1                                int;
              declare @codlinea_1                                char ( 1);
              declare @articulo_1                                char ( 12);
              declare @servicio_1                                char ( 6);
              declare @rubro_1                                   char ( 12);
              declare @numerorbro_1 decimal ( 12,0);
              declare @extension1_1                              char ( 12);
              declare @extension2_1                              char ( 12);
              declare @extension3_1                              char ( 12);
              declare @extension4_1                              char ( 12);
              declare @unidad_1                                  char ( 4);
              declare @decimales_1                               smallint;
              declare @conver_1 decimal ( 18,9);
              declare @cantidad_1 decimal ( 20,5);
              declare @cantidadini_1 decimal ( 20,5);
              declare @precio_1 decimal ( 20,5);
              declare @preciocomp_1 decimal ( 20,5);
              declare @dtolinea_1 decimal ( 5,2);
              declare @dtolincomp1_1 decimal ( 5,2);
              declare @dtolincomp2_1 decimal ( 5,2);
              declare @dtolincomp3_1 decimal ( 5,2);
              declare @des_1                                     char ( 40);
              declare @tdatos_1                                  binary ( 40);
              declare @partida_1                                 char ( 12);
              declare @vtopartida_1                              date;
              declare @refepartida_1                             char ( 20);
              declare @monefob_1                                 char ( 3);
              declare @saldoimpor_1 decimal ( 13,2);
              declare @saldomnimpor_1 decimal ( 13,2);
              declare @saldotrimpor_1 decimal ( 13,2);
              declare @enlacontvto_1                             date;
              declare @enlaconttipoc_1 decimal ( 15,6);
              declare @enlacontsaldo_1 decimal ( 17,2);
              declare @comamorfisc_1                             date;
              declare @comamorcont_1                             date;
              declare @comrevalcont_1                            date;
              declare @vidautilfisc_1                            int;
              declare @vidautilcont_1                            int;
              declare @fechaincorp_1                             date;
              declare @comrevalfisc_1                            date;
              declare @valororigmn_1 decimal ( 12,2);
              declare @valororigme_1 decimal ( 12,2);
              declare @enlafactfecha_1                           date;
              declare @familia_1                                 char ( 12);
              declare @iva_1                                     smallint;
              declare @versionpsig_1                             char(1 );


              declare @fecha_2                                   date;
              declare @bromatolog_2                              smallint;
              declare @impuesto3_2                               smallint;
              declare @aplicadtog_2                              char ( 1);
              declare @comilin_2 decimal ( 17,2);
              declare @fechaentrega_2                            date;
              declare @masdatos_2                                binary ( 60);
              declare @tipodoc_2                                 char ( 6);
              declare @numero_2 decimal ( 12,0);
              declare @posicion_2                                   int;
              declare @codlinea_2                                char ( 1);
              declare @articulo_2                                char ( 12);
              declare @servicio_2                                char ( 6);
              declare @rubro_2                                   char ( 12);
              declare @numerorbro_2 decimal ( 12,0);
              declare @extension1_2                              char ( 12);
              declare @extension2_2                              char ( 12);
              declare @extension3_2                              char ( 12);
              declare @extension4_2                              char ( 12);
              declare @unidad_2                                  char ( 4);
              declare @decimales_2                               smallint;
              declare @conver_2 decimal ( 18,9);
              declare @cantidad_2 decimal ( 20,5);
              declare @cantidadini_2 decimal ( 20,5);
              declare @precio_2 decimal ( 20,5);
              declare @preciocomp_2 decimal ( 20,5);
              declare @dtolinea_2 decimal ( 5,2);
              declare @dtolincomp1_2 decimal ( 5,2);
              declare @dtolincomp2_2 decimal ( 5,2);
              declare @dtolincomp3_2 decimal ( 5,2);
              declare @des_2                                     char ( 40);
              declare @tdatos_2                                  binary ( 40);
              declare @partida_2                                 char ( 12);
              declare @vtopartida_2                              date;
              declare @refepartida_2                             char ( 20);
              declare @monefob_2                                 char ( 3);
              declare @saldoimpor_2 decimal ( 13,2);
              declare @saldomnimpor_2 decimal ( 13,2);
              declare @saldotrimpor_2 decimal ( 13,2);
              declare @enlacontvto_2                             date;
              declare @enlaconttipoc_2 decimal ( 15,6);
              declare @enlacontsaldo_2 decimal ( 17,2);
              declare @comamorfisc_2                             date;
              declare @comamorcont_2                             date;
              declare @comrevalcont_2                            date;
              declare @vidautilfisc_2                            int;
              declare @vidautilcont_2                            int;
              declare @fechaincorp_2                             date;
              declare @comrevalfisc_2                            date;
              declare @valororigmn_2 decimal ( 12,2);
              declare @valororigme_2 decimal ( 12,2);
              declare @enlafactfecha_2                           date;
              declare @familia_2                                 char ( 12);
              declare @iva_2                                     smallint;
              declare @versionpsig_2                            char(1 );


              declare @psig6  char(6);
              declare @psig7  char(6);
              declare @cuantosinsert integer;
              declare @cuantosdelete  integer;


		SET NOCOUNT ON;

		select @psig6 = (select  count(*) 
		from inserted where tipodoc in ( select tipodoc from paramdoc where multlineas <> 'S' )
		AND versionpsig = '6')

		select @psig7 = (select  count(*) 
		from inserted where tipodoc in ( select tipodoc from paramdoc where multlineas <> 'S' )
		AND versionpsig = '7')

		IF ( @psig6 > 0  AND @psig7 = 0 ) BEGIN


			select   @cuantosinsert = (select count(*)  from inserted )
			select   @cuantosdelete = (select count(*)   from deleted )

              declare G cursor for
			-- CURSOR SOBRE LOS VALORES VIEJOS
			 select 
			
                fecha,bromatolog,impuesto3,aplicadtog,comilin,fechaentrega,masdatos,tipodoc,
                numero,posicion,codlinea,articulo,servicio,rubro,numerorbro,extension1,
                extension2,extension3,extension4,unidad, decimales,conver,cantidad,cantidadini,
                precio,preciocomp,dtolinea,dtolincomp1,dtolincomp2,dtolincomp3,des,tdatos,
                partida,vtopartida,refepartida,monefob,saldoimpor,saldomnimpor,saldotrimpor,
                enlacontvto,enlaconttipoc,enlacontsaldo,comamorfisc,comamorcont,comrevalcont,
                vidautilfisc,vidautilcont,fechaincorp,comrevalfisc,valororigmn,valororigme,
                enlafactfecha,familia,iva,versionpsig

               from  inserted where 
			   tipodoc in ( select tipodoc from paramdoc where multlineas <> 'S' )
                ORDER BY fecha,tipodoc,numero,posicion 
			;

              declare H cursor for 
			-- CURSOR SOBRE LOS VALORES NUEVOS 
			 select 
			   
                fecha,bromatolog,impuesto3,aplicadtog,comilin,fechaentrega,masdatos,tipodoc,
                numero,posicion,codlinea,articulo,servicio,rubro,numerorbro,extension1,
                extension2,extension3,extension4,unidad, decimales,conver,cantidad,cantidadini,
                precio,preciocomp,dtolinea,dtolincomp1,dtolincomp2,dtolincomp3,des,tdatos,
                partida,vtopartida,refepartida,monefob,saldoimpor,saldomnimpor,saldotrimpor,
                enlacontvto,enlaconttipoc,enlacontsaldo,comamorfisc,comamorcont,comrevalcont,
                vidautilfisc,vidautilcont,fechaincorp,comrevalfisc,valororigmn,valororigme,
                enlafactfecha,familia,iva,versionpsig

				from deleted  where 
			   tipodoc in ( select tipodoc from paramdoc where multlineas <> 'S' )
                ORDER BY fecha,tipodoc,numero,posicion 
			;
			
			OPEN G
			OPEN H
			fetch next from G into 

                @fecha_1,@bromatolog_1,@impuesto3_1,@aplicadtog_1,@comilin_1,@fechaentrega_1,
                @masdatos_1,@tipodoc_1,@numero_1,@posicion_1,@codlinea_1,@articulo_1,
                @servicio_1,@rubro_1,@numerorbro_1,@extension1_1,@extension2_1,@extension3_1,
                @extension4_1,@unidad_1,@decimales_1,@conver_1,@cantidad_1,@cantidadini_1,
                @precio_1,@preciocomp_1,@dtolinea_1,@dtolincomp1_1,@dtolincomp2_1,
                @dtolincomp3_1,@des_1,@tdatos_1,@partida_1,@vtopartida_1,@refepartida_1,
                @monefob_1,@saldoimpor_1,@saldomnimpor_1,@saldotrimpor_1,@enlacontvto_1,
                @enlaconttipoc_1,@enlacontsaldo_1,@comamorfisc_1,@comamorcont_1,@comrevalcont_1,
                @vidautilfisc_1,@vidautilcont_1,@fechaincorp_1,@comrevalfisc_1,@valororigmn_1,
                @valororigme_1,@enlafactfecha_1,@familia_1,@iva_1,@versionpsig_1


			fetch next from H into 

                @fecha_2,@bromatolog_2,@impuesto3_2,@aplicadtog_2,@comilin_2,@fechaentrega_2,
                @masdatos_2,@tipodoc_2,@numero_2,@posicion_2,@codlinea_2,@articulo_2,
                @servicio_2,@rubro_2,@numerorbro_2,@extension1_2,@extension2_2,@extension3_2,
                @extension4_2,@unidad_2,@decimales_2,@conver_2,@cantidad_2,@cantidadini_2,
                @precio_2,@preciocomp_2,@dtolinea_2,@dtolincomp1_2,@dtolincomp2_2,
                @dtolincomp3_2,@des_2,@tdatos_2,@partida_2,@vtopartida_2,@refepartida_2,
                @monefob_2,@saldoimpor_2,@saldomnimpor_2,@saldotrimpor_2,@enlacontvto_2,
                @enlaconttipoc_2,@enlacontsaldo_2,@comamorfisc_2,@comamorcont_2,@comrevalcont_2,
                @vidautilfisc_2,@vidautilcont_2,@fechaincorp_2,@comrevalfisc_2,@valororigmn_2,
                @valororigme_2,@enlafactfecha_2,@familia_2,@iva_2,@versionpsig_2

			while @@FETCH_STATUS = 0
			begin						
			update lineas_facturas  set 

                fecha = @fecha_1,bromatolog = @bromatolog_1,impuesto3 = @impuesto3_1,
                aplicadtog = @aplicadtog_1,comilin = @comilin_1,fechaentrega = @fechaentrega_1,
                masdatos = @masdatos_1,tipodoc = @tipodoc_1,numero = @numero_1,
                linea = @posicion_1,codlinea = @codlinea_1,articulo = @articulo_1,
                servicio = @servicio_1,rubro = @rubro_1,numerorbro = @numerorbro_1,
                extension1 = @extension1_1,extension2 = @extension2_1,extension3 = @extension3_1,
                extension4 = @extension4_1,unidad = @unidad_1, decimales = @decimales_1,
                conver = @conver_1,cantidad = @cantidad_1,cantidadini = @cantidadini_1,
                precio = @precio_1,preciocomp = @preciocomp_1,dtolinea = @dtolinea_1,
                dtolincomp1 = @dtolincomp1_1,dtolincomp2 = @dtolincomp2_1,
                dtolincomp3 = @dtolincomp3_1,des = @des_1,tdatos = @tdatos_1,partida = @partida_1,
                vtopartida = @vtopartida_1,refepartida = @refepartida_1,monefob = @monefob_1,
                saldoimpor = @saldoimpor_1,saldomnimpor = @saldomnimpor_1,
                saldotrimpor = @saldotrimpor_1,enlacontvto = @enlacontvto_1,
                enlaconttipoc = @enlaconttipoc_1,enlacontsaldo = @enlacontsaldo_1,
                comamorfisc = @comamorfisc_1,comamorcont = @comamorcont_1,
                comrevalcont = @comrevalcont_1,vidautilfisc = @vidautilfisc_1,
                vidautilcont = @vidautilcont_1,fechaincorp = @fechaincorp_1,
                comrevalfisc = @comrevalfisc_1,valororigmn = @valororigmn_1,
                valororigme = @valororigme_1,enlafactfecha = @enlafactfecha_1,
                familia = @familia_1,iva = @iva_1,versionpsig=@versionpsig_1,tstamp = SYSDATETIME()

			where 
				  fecha = @fecha_2 and 
				  tipodoc = @tipodoc_2 and 
				  numero = @numero_2 and 
				  linea = @posicion_2 

			fetch next from G into 
                @fecha_1,@bromatolog_1,@impuesto3_1,@aplicadtog_1,@comilin_1,@fechaentrega_1,
                @masdatos_1,@tipodoc_1,@numero_1,@posicion_1,@codlinea_1,@articulo_1,
                @servicio_1,@rubro_1,@numerorbro_1,@extension1_1,@extension2_1,@extension3_1,
                @extension4_1,@unidad_1,@decimales_1,@conver_1,@cantidad_1,@cantidadini_1,
                @precio_1,@preciocomp_1,@dtolinea_1,@dtolincomp1_1,@dtolincomp2_1,
                @dtolincomp3_1,@des_1,@tdatos_1,@partida_1,@vtopartida_1,@refepartida_1,
                @monefob_1,@saldoimpor_1,@saldomnimpor_1,@saldotrimpor_1,@enlacontvto_1,
                @enlaconttipoc_1,@enlacontsaldo_1,@comamorfisc_1,@comamorcont_1,@comrevalcont_1,
                @vidautilfisc_1,@vidautilcont_1,@fechaincorp_1,@comrevalfisc_1,@valororigmn_1,
                @valororigme_1,@enlafactfecha_1,@familia_1,@iva_1,@versionpsig_1

			fetch next from H into 
                @fecha_2,@bromatolog_2,@impuesto3_2,@aplicadtog_2,@comilin_2,@fechaentrega_2,
                @masdatos_2,@tipodoc_2,@numero_2,@posicion_2,@codlinea_2,@articulo_2,
                @servicio_2,@rubro_2,@numerorbro_2,@extension1_2,@extension2_2,@extension3_2,
                @extension4_2,@unidad_2,@decimales_2,@conver_2,@cantidad_2,@cantidadini_2,
                @precio_2,@preciocomp_2,@dtolinea_2,@dtolincomp1_2,@dtolincomp2_2,
                @dtolincomp3_2,@des_2,@tdatos_2,@partida_2,@vtopartida_2,@refepartida_2,
                @monefob_2,@saldoimpor_2,@saldomnimpor_2,@saldotrimpor_2,@enlacontvto_2,
                @enlaconttipoc_2,@enlacontsaldo_2,@comamorfisc_2,@comamorcont_2,@comrevalcont_2,
                @vidautilfisc_2,@vidautilcont_2,@fechaincorp_2,@comrevalfisc_2,@valororigmn_2,
                @valororigme_2,@enlafactfecha_2,@familia_2,@iva_2,@versionpsig_2

			end 
			CLOSE G
			DEALLOCATE G
			CLOSE H
			DEALLOCATE H
			END 
			ELSE BEGIN
			   update facturas_linea set tstamp = SYSDATETIME()  Where  dbl_fila in (select dbl_fila from deleted );
			END

	end";

            // Mirror of afterdelete_facturas_linea: deleting lineas_facturas rows removes the
            // facturas_linea rows with the same fecha, tipodoc, numero and linea = posicion, for
            // non-multlineas types. Its EXISTS test is what ends the chain when the delete began
            // on facturas_linea.
            String sentenciaQueryCreateAfterDeleteLineasFacturas =
            @"
CREATE TRIGGER [dbo].[afterdelete_lineas_facturas]
ON  [dbo].[lineas_facturas]
AFTER  DELETE
AS
BEGIN

		SET NOCOUNT ON
		DECLARE @cuantos integer 

		IF ( exists ( select t.dbl_fila from facturas_linea t  inner join deleted d
			on d.fecha = t.fecha and d.numero= t.numero and d.tipodoc = t.tipodoc and d.linea = t.posicion ))
		BEGIN

			delete from facturas_linea where 
				exists ( select * from deleted d where
				facturas_linea.fecha = d.fecha  and 
				facturas_linea.tipodoc = d.tipodoc and
				facturas_linea.numero  = d.numero and 
				facturas_linea.posicion   = d.linea and 
				facturas_linea.tipodoc in (select tipodoc from paramdoc where multlineas <> 'S' ))

		END  

END
;";

            // Mirror of afterinsert_facturas_linea for rows whose versionpsig is '7', writing
            // linea into posicion. The copies are '7', and afterinsert_facturas_linea takes only
            // '6', so they are not returned. Rows with a NULL versionpsig are not copied, such as
            // those CopiarLineasSQLServer inserts when the column has no default.
            String sentenciaQueryCreateAfterInsertLineasFacturas =
            @"
CREATE TRIGGER [dbo].[afterinsert_lineas_facturas]
   ON  [dbo].[lineas_facturas]
   AFTER  INSERT
                AS
                BEGIN
 
              declare @insertar integer ;
		SET NOCOUNT ON;
			
		select @insertar =  count(*) 
			from inserted where tipodoc in ( select tipodoc from paramdoc where multlineas <> 'S' )
		AND versionpsig = '7';

		IF ( @insertar > 0 )
		begin

			insert into facturas_linea ( 
                fecha,bromatolog,impuesto3,aplicadtog,comilin,fechaentrega,masdatos,tipodoc,
                numero,posicion,codlinea,articulo,servicio,rubro,numerorbro,extension1,
                extension2,extension3,extension4,unidad, decimales,conver,cantidad,cantidadini,
                precio,preciocomp,dtolinea,dtolincomp1,dtolincomp2,dtolincomp3,des,tdatos,
                partida,vtopartida,refepartida,monefob,saldoimpor,saldomnimpor,saldotrimpor,
                enlacontvto,enlaconttipoc,enlacontsaldo,comamorfisc,comamorcont,comrevalcont,
                vidautilfisc,vidautilcont,fechaincorp,comrevalfisc,valororigmn,valororigme,
                enlafactfecha,familia,iva,versionpsig




			) 
			select 
                fecha,bromatolog,impuesto3,aplicadtog,comilin,fechaentrega,masdatos,tipodoc,
                numero,linea,codlinea,articulo,servicio,rubro,numerorbro,extension1,extension2,
                extension3,extension4,unidad, decimales,conver,cantidad,cantidadini,precio,
                preciocomp,dtolinea,dtolincomp1,dtolincomp2,dtolincomp3,des,tdatos,partida,
                vtopartida,refepartida,monefob,saldoimpor,saldomnimpor,saldotrimpor,enlacontvto,
                enlaconttipoc,enlacontsaldo,comamorfisc,comamorcont,comrevalcont,vidautilfisc,
                vidautilcont,fechaincorp,comrevalfisc,valororigmn,valororigme,enlafactfecha,
                familia,iva,versionpsig




			
			from inserted where tipodoc in
			( select tipodoc from paramdoc where multlineas <> 'S' )
			and 
			versionpsig = '7';
		end
	end";


            // Mirror of afterupdate_facturas_linea with the test reversed: it pushes new values to
            // facturas_linea only when at least one updated non-multlineas row is '7' and none is
            // '6'. Cursor D reads inserted and F reads deleted. The facturas_linea row with the
            // old key gets the new values, with linea written to posicion, and a fresh tstamp. Any
            // other case only stamps the updated lineas_facturas rows. An update mixing '6' and
            // '7' rows is mirrored by neither trigger.
            String sentenciaQueryCreateAfterUpdateLineasFacturas =
            @"
                CREATE  TRIGGER [dbo].[afterupdate_lineas_facturas]
   ON  [dbo].[lineas_facturas]
   AFTER  update
                AS
                BEGIN
 
		
              declare @fecha_2                                   date;
              declare @bromatolog_2                              smallint;
              declare @impuesto3_2                               smallint;
              declare @aplicadtog_2                              char ( 1);
              declare @comilin_2 decimal ( 17,2);
              declare @fechaentrega_2                            date;
              declare @masdatos_2                                binary ( 60);
              declare @tipodoc_2                                 char ( 6);
              declare @numero_2 decimal ( 12,0);
              declare @linea_2                                   int;
              declare @codlinea_2                                char ( 1);
              declare @articulo_2                                char ( 12);
              declare @servicio_2                                char ( 6);
              declare @rubro_2                                   char ( 12);
              declare @numerorbro_2 decimal ( 12,0);
              declare @extension1_2                              char ( 12);
              declare @extension2_2                              char ( 12);
              declare @extension3_2                              char ( 12);
              declare @extension4_2                              char ( 12);
              declare @unidad_2                                  char ( 4);
              declare @decimales_2                               smallint;
              declare @conver_2 decimal ( 18,9);
              declare @cantidad_2 decimal ( 20,5);
              declare @cantidadini_2 decimal ( 20,5);
              declare @precio_2 decimal ( 20,5);
              declare @preciocomp_2 decimal ( 20,5);
              declare @dtolinea_2 decimal ( 5,2);
              declare @dtolincomp1_2 decimal ( 5,2);
              declare @dtolincomp2_2 decimal ( 5,2);
              declare @dtolincomp3_2 decimal ( 5,2);
              declare @des_2                                     char ( 40);
              declare @tdatos_2                                  binary ( 40);
              declare @partida_2                                 char ( 12);
              declare @vtopartida_2                              date;
              declare @refepartida_2                             char ( 20);
              declare @monefob_2                                 char ( 3);
              declare @saldoimpor_2 decimal ( 13,2);
              declare @saldomnimpor_2 decimal ( 13,2);
              declare @saldotrimpor_2 decimal ( 13,2);
              declare @enlacontvto_2                             date;
              declare @enlaconttipoc_2 decimal ( 15,6);
              declare @enlacontsaldo_2 decimal ( 17,2);
              declare @comamorfisc_2                             date;
              declare @comamorcont_2                             date;
              declare @comrevalcont_2                            date;
              declare @vidautilfisc_2                            int;
              declare @vidautilcont_2                            int;
              declare @fechaincorp_2                             date;
              declare @comrevalfisc_2                            date;
              declare @valororigmn_2 decimal ( 12,2);
              declare @valororigme_2 decimal ( 12,2);
              declare @enlafactfecha_2                           date;
              declare @familia_2                                 char ( 12);
              declare @iva_2                                     smallint;
              declare @versionpsig_2                             char(1 );


              declare @fecha_1                                   date;
              declare @bromatolog_1                              smallint;
              declare @impuesto3_1                               smallint;
              declare @aplicadtog_1                              char ( 1);
              declare @comilin_1 decimal ( 17,2);
              declare @fechaentrega_1                            date;
              declare @masdatos_1                                binary ( 60);
              declare @tipodoc_1                                 char ( 6);
              declare @numero_1 decimal ( 12,0);
              declare @linea_1                                   int;
              declare @codlinea_1                                char ( 1);
              declare @articulo_1                                char ( 12);
              declare @servicio_1                                char ( 6);
              declare @rubro_1                                   char ( 12);
              declare @numerorbro_1 decimal ( 12,0);
              declare @extension1_1                              char ( 12);
              declare @extension2_1                              char ( 12);
              declare @extension3_1                              char ( 12);
              declare @extension4_1                              char ( 12);
              declare @unidad_1                                  char ( 4);
              declare @decimales_1                               smallint;
              declare @conver_1 decimal ( 18,9);
              declare @cantidad_1 decimal ( 20,5);
              declare @cantidadini_1 decimal ( 20,5);
              declare @precio_1 decimal ( 20,5);
              declare @preciocomp_1 decimal ( 20,5);
              declare @dtolinea_1 decimal ( 5,2);
              declare @dtolincomp1_1 decimal ( 5,2);
              declare @dtolincomp2_1 decimal ( 5,2);
              declare @dtolincomp3_1 decimal ( 5,2);
              declare @des_1                                     char ( 40);
              declare @tdatos_1                                  binary ( 40);
              declare @partida_1                                 char ( 12);
              declare @vtopartida_1                              date;
              declare @refepartida_1                             char ( 20);
              declare @monefob_1                                 char ( 3);
              declare @saldoimpor_1 decimal ( 13,2);
              declare @saldomnimpor_1 decimal ( 13,2);
              declare @saldotrimpor_1 decimal ( 13,2);
              declare @enlacontvto_1                             date;
              declare @enlaconttipoc_1 decimal ( 15,6);
              declare @enlacontsaldo_1 decimal ( 17,2);
              declare @comamorfisc_1                             date;
              declare @comamorcont_1                             date;
              declare @comrevalcont_1                            date;
              declare @vidautilfisc_1                            int;
              declare @vidautilcont_1                            int;
              declare @fechaincorp_1                             date;
              declare @comrevalfisc_1                            date;
              declare @valororigmn_1 decimal ( 12,2);
              declare @valororigme_1 decimal ( 12,2);
              declare @enlafactfecha_1                           date;
              declare @familia_1                                 char ( 12);
              declare @iva_1                                     smallint;
              declare @versionpsig_1                             char(1 );



              declare @cuantosinsert integer ;
              declare @cuantosdelete integer;

              declare @psig6  char(6);
              declare @psig7  char(6);

			SET NOCOUNT ON;


--		print 'trigger lineas_facturas_update '
		select @psig6 = (select  count(*) 
		from inserted where tipodoc in ( select tipodoc from paramdoc where multlineas <> 'S' )
		AND versionpsig = '6')

		select @psig7 = (select  count(*) 
		from inserted where tipodoc in ( select tipodoc from paramdoc where multlineas <> 'S' )
		AND versionpsig  = '7')


			--print 'Psig7 = '+convert(char(10),@psig7)
			--print 'Psig6 = '+convert(char(10),@psig6)

			select   @cuantosinsert = (select count(*)  from inserted )
			select   @cuantosdelete = (select count(*)   from deleted )

			--print 'cuantos insert = ' + convert(char(10),@cuantosinsert)
			--print 'cuantos delete = ' + convert(char(10),@cuantosdelete)

		IF ( @psig7 > 0  AND @psig6 = 0 ) BEGIN

              declare D cursor for
			 
		 select 
			 
                fecha,bromatolog,impuesto3,aplicadtog,comilin,fechaentrega,masdatos,tipodoc,
                numero,linea,codlinea,articulo,servicio,rubro,numerorbro,extension1,extension2,
                extension3,extension4,unidad, decimales,conver,cantidad,cantidadini,precio,
                preciocomp,dtolinea,dtolincomp1,dtolincomp2,dtolincomp3,des,tdatos,partida,
                vtopartida,refepartida,monefob,saldoimpor,saldomnimpor,saldotrimpor,enlacontvto,
                enlaconttipoc,enlacontsaldo,comamorfisc,comamorcont,comrevalcont,vidautilfisc,
                vidautilcont,fechaincorp,comrevalfisc,valororigmn,valororigme,enlafactfecha,
                familia,iva,versionpsig




			 from inserted where 
			   tipodoc in ( select tipodoc from paramdoc where multlineas <> 'S' )
			   ORDER BY fecha,tipodoc,numero,linea 
			;

              declare F cursor for 
			 
			 select 

                fecha,bromatolog,impuesto3,aplicadtog,comilin,fechaentrega,masdatos,tipodoc,
                numero,linea,codlinea,articulo,servicio,rubro,numerorbro,extension1,extension2,
                extension3,extension4,unidad, decimales,conver,cantidad,cantidadini,precio,
                preciocomp,dtolinea,dtolincomp1,dtolincomp2,dtolincomp3,des,tdatos,partida,
                vtopartida,refepartida,monefob,saldoimpor,saldomnimpor,saldotrimpor,enlacontvto,
                enlaconttipoc,enlacontsaldo,comamorfisc,comamorcont,comrevalcont,vidautilfisc,
                vidautilcont,fechaincorp,comrevalfisc,valororigmn,valororigme,enlafactfecha,
                familia,iva,versionpsig




			 from deleted where 
			   tipodoc in ( select tipodoc from paramdoc where multlineas <> 'S' )
                ORDER BY fecha,tipodoc,numero,linea 
			;
			
			OPEN D
			OPEN F
			
			fetch next from D into 
			
                @fecha_1,@bromatolog_1,@impuesto3_1,@aplicadtog_1,@comilin_1,@fechaentrega_1,
                @masdatos_1,@tipodoc_1,@numero_1,@linea_1,@codlinea_1,@articulo_1,@servicio_1,
                @rubro_1,@numerorbro_1,@extension1_1,@extension2_1,@extension3_1,@extension4_1,
                @unidad_1,@decimales_1,@conver_1,@cantidad_1,@cantidadini_1,@precio_1,
                @preciocomp_1,@dtolinea_1,@dtolincomp1_1,@dtolincomp2_1,@dtolincomp3_1,@des_1,
                @tdatos_1,@partida_1,@vtopartida_1,@refepartida_1,@monefob_1,@saldoimpor_1,
                @saldomnimpor_1,@saldotrimpor_1,@enlacontvto_1,@enlaconttipoc_1,
                @enlacontsaldo_1,@comamorfisc_1,@comamorcont_1,@comrevalcont_1,@vidautilfisc_1,
                @vidautilcont_1,@fechaincorp_1,@comrevalfisc_1,@valororigmn_1,@valororigme_1,
                @enlafactfecha_1,@familia_1,@iva_1,@versionpsig_1




			
	fetch next from F into 
			
                @fecha_2,@bromatolog_2,@impuesto3_2,@aplicadtog_2,@comilin_2,@fechaentrega_2,
                @masdatos_2,@tipodoc_2,@numero_2,@linea_2,@codlinea_2,@articulo_2,@servicio_2,
                @rubro_2,@numerorbro_2,@extension1_2,@extension2_2,@extension3_2,@extension4_2,
                @unidad_2,@decimales_2,@conver_2,@cantidad_2,@cantidadini_2,@precio_2,
                @preciocomp_2,@dtolinea_2,@dtolincomp1_2,@dtolincomp2_2,@dtolincomp3_2,@des_2,
                @tdatos_2,@partida_2,@vtopartida_2,@refepartida_2,@monefob_2,@saldoimpor_2,
                @saldomnimpor_2,@saldotrimpor_2,@enlacontvto_2,@enlaconttipoc_2,
                @enlacontsaldo_2,@comamorfisc_2,@comamorcont_2,@comrevalcont_2,@vidautilfisc_2,
                @vidautilcont_2,@fechaincorp_2,@comrevalfisc_2,@valororigmn_2,@valororigme_2,
                @enlafactfecha_2,@familia_2,@iva_2,@versionpsig_2

			
	while @@FETCH_STATUS = 0
	begin						
	update facturas_linea  set 

                fecha=@fecha_1,bromatolog=@bromatolog_1,impuesto3=@impuesto3_1,
                aplicadtog=@aplicadtog_1,comilin=@comilin_1,fechaentrega=@fechaentrega_1,
                masdatos=@masdatos_1,tipodoc=@tipodoc_1,numero=@numero_1,posicion=@linea_1,
                codlinea=@codlinea_1,articulo=@articulo_1,servicio=@servicio_1,rubro=@rubro_1,
                numerorbro=@numerorbro_1,extension1=@extension1_1,extension2=@extension2_1,
                extension3=@extension3_1,extension4=@extension4_1,unidad=@unidad_1,
                 decimales=@decimales_1,conver=@conver_1,cantidad=@cantidad_1,
                cantidadini=@cantidadini_1,precio=@precio_1,preciocomp=@preciocomp_1,
                dtolinea=@dtolinea_1,dtolincomp1=@dtolincomp1_1,dtolincomp2=@dtolincomp2_1,
                dtolincomp3=@dtolincomp3_1,des=@des_1,tdatos=@tdatos_1,partida=@partida_1,
                vtopartida=@vtopartida_1,refepartida=@refepartida_1,monefob=@monefob_1,
                saldoimpor=@saldoimpor_1,saldomnimpor=@saldomnimpor_1,
                saldotrimpor=@saldotrimpor_1,enlacontvto=@enlacontvto_1,
                enlaconttipoc=@enlaconttipoc_1,enlacontsaldo=@enlacontsaldo_1,
                comamorfisc=@comamorfisc_1,comamorcont=@comamorcont_1,
                comrevalcont=@comrevalcont_1,vidautilfisc=@vidautilfisc_1,
                vidautilcont=@vidautilcont_1,fechaincorp=@fechaincorp_1,
                comrevalfisc=@comrevalfisc_1,valororigmn=@valororigmn_1,
                valororigme=@valororigme_1,enlafactfecha=@enlafactfecha_1,familia=@familia_1,
		iva=@iva_1,versionpsig=@versionpsig_1,tstamp=SYSDATETIME()

	where 
				  fecha = @fecha_2 and 
				  tipodoc = @tipodoc_2 and 
				  numero = @numero_2 and 
				  posicion = @linea_2

	fetch next from D into 
			
			
                @fecha_1,@bromatolog_1,@impuesto3_1,@aplicadtog_1,@comilin_1,@fechaentrega_1,
                @masdatos_1,@tipodoc_1,@numero_1,@linea_1,@codlinea_1,@articulo_1,@servicio_1,
                @rubro_1,@numerorbro_1,@extension1_1,@extension2_1,@extension3_1,@extension4_1,
                @unidad_1,@decimales_1,@conver_1,@cantidad_1,@cantidadini_1,@precio_1,
                @preciocomp_1,@dtolinea_1,@dtolincomp1_1,@dtolincomp2_1,@dtolincomp3_1,@des_1,
                @tdatos_1,@partida_1,@vtopartida_1,@refepartida_1,@monefob_1,@saldoimpor_1,
                @saldomnimpor_1,@saldotrimpor_1,@enlacontvto_1,@enlaconttipoc_1,
                @enlacontsaldo_1,@comamorfisc_1,@comamorcont_1,@comrevalcont_1,@vidautilfisc_1,
                @vidautilcont_1,@fechaincorp_1,@comrevalfisc_1,@valororigmn_1,@valororigme_1,
                @enlafactfecha_1,@familia_1,@iva_1,@versionpsig_1
			
		fetch next from F into 
                @fecha_2,@bromatolog_2,@impuesto3_2,@aplicadtog_2,@comilin_2,@fechaentrega_2,
                @masdatos_2,@tipodoc_2,@numero_2,@linea_2,@codlinea_2,@articulo_2,@servicio_2,
                @rubro_2,@numerorbro_2,@extension1_2,@extension2_2,@extension3_2,@extension4_2,
                @unidad_2,@decimales_2,@conver_2,@cantidad_2,@cantidadini_2,@precio_2,
                @preciocomp_2,@dtolinea_2,@dtolincomp1_2,@dtolincomp2_2,@dtolincomp3_2,@des_2,
                @tdatos_2,@partida_2,@vtopartida_2,@refepartida_2,@monefob_2,@saldoimpor_2,
                @saldomnimpor_2,@saldotrimpor_2,@enlacontvto_2,@enlaconttipoc_2,
                @enlacontsaldo_2,@comamorfisc_2,@comamorcont_2,@comrevalcont_2,@vidautilfisc_2,
                @vidautilcont_2,@fechaincorp_2,@comrevalfisc_2,@valororigmn_2,@valororigme_2,
                @enlafactfecha_2,@familia_2,@iva_2,@versionpsig_2

	end 
		CLOSE D
		DEALLOCATE D
		CLOSE F
		DEALLOCATE F
		END 
		ELSE BEGIN
		 update lineas_facturas set tstamp = SYSDATETIME()  Where  dbl_fila in (select dbl_fila from deleted );
		END 
		
	end";




            // ENABLE TRIGGER raises an error for a name that does not exist, so all six enables
            // run after all six creates.
            String sentenciaAlterEnableTriggerAfterUpdateLineasFacturas =
            @"
ALTER TABLE [dbo].[lineas_facturas] ENABLE TRIGGER [afterupdate_lineas_facturas]";

            String sentenciaAlterEnableTriggerAfterInsertLineasFacturas =
            @"
ALTER TABLE [dbo].[lineas_facturas] ENABLE TRIGGER [afterinsert_lineas_facturas]";

            String sentenciaAlterEnableTriggerAfterDeleteLineasFacturas =
            @"
ALTER TABLE [dbo].[lineas_facturas] ENABLE TRIGGER [afterdelete_lineas_facturas]";

            String sentenciaAlterEnableTriggerAfterInsertFacturasLinea =
            @"
ALTER TABLE [dbo].[facturas_linea] ENABLE TRIGGER [afterinsert_facturas_linea]";

            String sentenciaAlterEnableTriggerAfterDeleteFacturasLinea =
            @"
ALTER TABLE [dbo].[facturas_linea] ENABLE TRIGGER [afterdelete_facturas_linea]";

            // Only the first line takes effect. The DISABLE lines after -- are SQL comments: they
            // are sent as part of the command text and do nothing.
            String sentenciaAlterEnableTriggerAfterUpdateFacturasLinea =
            @"
ALTER TABLE [dbo].[facturas_linea ] ENABLE TRIGGER [afterupdate_facturas_linea]

-- ALTER TABLE [dbo].[lineas_facturas] DISABLE TRIGGER [afterupdate_lineas_facturas]

-- ALTER TABLE [dbo].[lineas_facturas] DISABLE TRIGGER [afterinsert_lineas_facturas]

-- ALTER TABLE [dbo].[lineas_facturas] DISABLE TRIGGER [afterdelete_lineas_facturas]

-- ALTER TABLE [dbo].[facturas_linea] DISABLE TRIGGER [afterinsert_facturas_linea]

-- ALTER TABLE [dbo].[facturas_linea] DISABLE TRIGGER [afterdelete_facturas_linea]

-- ALTER TABLE [dbo].[facturas_linea ] DISABLE TRIGGER [afterupdate_facturas_linea]

";


            // Each of the six drops is tried on its own. A trigger that does not exist, as on a
            // first run, raises an error that is discarded, and the remaining drops still run.
            try
            { mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaQueryDropAfterDeleteFacturasLinea); }
            catch (Exception e) { }
            try
            { mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaQueryDropAfterDeleteLineasFacturas); }
            catch (Exception e) { }
            try
            { mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaQueryDropAfterInsertFacturasLinea); }
            catch (Exception e) { }
            try
            { mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaQueryDropAfterInsertLineasFacturas); }
            catch (Exception e) { }
            try
            { mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaQueryDropAfterUpdateFacturasLinea); }
            catch (Exception e) { }
            try
            { mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaQueryDropAfterUpdateLineasFacturas); }
            catch (Exception e) { }


            // The creates run only after every drop, so no trigger name is still taken. From the
            // drops until each matching CREATE, changes to either table are not mirrored. A CREATE
            // error propagates: triggers created before it stay, and the enables below are
            // skipped.
            mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaQueryCreateAfterDeleteFacturasLinea);
            mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaQueryCreateAfterInsertFacturasLinea);
            // The loop pairs the two cursors by their rank in fecha, tipodoc, numero, posicion
            // order. For each pair, the lineas_facturas row with the old key gets all the new
            // values, tstamp included. Example: updating cantidad on positions 1 and 2 of one
            // document gives the pairs (1,1) and (2,2). @@FETCH_STATUS reflects the latest FETCH,
            // which is always the one from H, so the loop ends when the old-values cursor runs
            // out.
            mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaQueryCreateAfterUpdateFacturasLinea);
            mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaQueryCreateAfterDeleteLineasFacturas);
            mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaQueryCreateAfterInsertLineasFacturas);
            // Trace of an edit to a '6' row of facturas_linea. afterupdate_facturas_linea updates
            // the matching lineas_facturas row and sets it to '6'. afterupdate_lineas_facturas
            // then sees @psig6 = 1 and @psig7 = 0, takes its ELSE branch and only stamps tstamp.
            // That stamping update fires the trigger again only when RECURSIVE_TRIGGERS is on. A
            // '7' edit on lineas_facturas runs the same way in reverse. Either way, the server's
            // nested triggers option must be on for one trigger's update to fire the other.
            mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaQueryCreateAfterUpdateLineasFacturas);

            mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaAlterEnableTriggerAfterUpdateLineasFacturas);
            mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaAlterEnableTriggerAfterInsertLineasFacturas);
            mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaAlterEnableTriggerAfterDeleteLineasFacturas);
            mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaAlterEnableTriggerAfterInsertFacturasLinea);
            mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaAlterEnableTriggerAfterDeleteFacturasLinea);
            mContextoEmpresa.Database.ExecuteSqlCommand(sentenciaAlterEnableTriggerAfterUpdateFacturasLinea);

        }


        /// <summary>
        /// Gives every table that INFORMATION_SCHEMA.COLUMNS lists with a dbl_fila column an AFTER
        /// INSERT trigger named fila_insert_ plus the table name. The trigger's body returns the
        /// inserted rows' dbl_fila values as a result set to the inserting statement. Unlike
        /// TimeStamp, it applies no name filter, so the invoice tables and the seven_ and dblink_
        /// tables are included. Old triggers are dropped first, with one statement per table.
        /// </summary>
        private void CrearTriggersInsertDbl_fila()
        {

            // The cursor builds the first row's trigger before the WHILE and each later row's
            // inside it. Inside the loop, @@FETCH_STATUS is checked again after every FETCH, so
            // nothing is built once the last row is past. For a table T the text is CREATE TRIGGER
            // [dbo].[fila_insert_T] ON [dbo].[T] AFTER INSERT AS BEGIN select dbl_fila from
            // inserted end. Each CREATE runs through EXEC as its own batch, because CREATE TRIGGER
            // must be the only statement in a batch.
            String query =
@"declare @consulta varchar(255)
declare @tabla    varchar(255)
declare PEPE cursor  for 
SELECT  TABLE_NAME from INFORMATION_SCHEMA.COLUMNS  where COLUMN_NAME='dbl_fila' 
OPEN PEPE
FETCH NEXT FROM PEPE INTO @tabla;  

SET @consulta = 'CREATE TRIGGER [dbo].[fila_insert_' + 
    rtrim(@tabla)  + '] ' +
      '    ON  [dbo].[' + 
    rtrim(@tabla)  +'] '+
	'    AFTER  INSERT ' +
	'    AS ' +
	'    BEGIN ' +
	'    select  dbl_fila from inserted  ' +
	'    end ' ;

EXEC ( @consulta ) ;
-- SELECT @consulta
WHILE @@FETCH_STATUS = 0  
   BEGIN  
      FETCH NEXT FROM PEPE INTO @tabla;
	  IF @@FETCH_STATUS = 0 
	  BEGIN
		SET @consulta = 'CREATE TRIGGER [dbo].[fila_insert_' + 
	    rtrim(@tabla)  + '] ' +
	      '    ON  [dbo].[' + 
	    rtrim(@tabla)  +'] '+
		'    AFTER  INSERT ' +
		'    AS ' +
		'    BEGIN ' +
		'    select  dbl_fila from inserted  ' +
		'    end ' ;

EXEC ( @consulta ) ; 
--	  SELECT @consulta 
	  END ;
   END;  
CLOSE PEPE;  
DEALLOCATE PEPE;

";
            // Yields one "DROP TRIGGER fila_insert_T" for each table with dbl_fila. ToList buffers
            // every statement before any drop runs.
            String queryDrop = "SELECT 'DROP TRIGGER fila_insert_' + rtrim(TABLE_NAME) from INFORMATION_SCHEMA.COLUMNS  where COLUMN_NAME='dbl_fila'";
            foreach (String query2 in mContextoEmpresa.Database.SqlQuery<String>(queryDrop).ToList())
            {
                // Each drop has its own try, so a table without the trigger, as on a first run,
                // does not stop the loop. A drop that fails for another reason leaves the trigger
                // in place, and the CREATE for that table below then fails.
                try
                {
                    mContextoEmpresa.Database.ExecuteSqlCommand(query2);
                }
                catch (Exception e) { }
            }
            // The timeout is already 3600 if CopiarLineasSQLServer ran on this context. It is set
            // again so that this batch, which loops over every table with dbl_fila, also gets the
            // one-hour limit.
            mContextoEmpresa.Database.CommandTimeout = 3600;
            // The whole cursor loop is sent as one command. A CREATE error makes this call throw,
            // and the triggers created before the error stay in place.
            mContextoEmpresa.Database.ExecuteSqlCommand(query);
        }
    }
}
