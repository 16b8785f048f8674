/*
 * Sets up a company database for a chosen engine. A factory turns an engine name into an object
 * whose single method applies the database changes, using an entity context the caller hands in.
 * For Informix, that method runs a fixed sequence of steps on the one context and builds views
 * last through a shared helper. The trigger step sends one long SQL batch that drops and recreates
 * the triggers and procedures keeping lineas_facturas and facturas_linea in step, so running it
 * again replaces those objects instead of duplicating them.
 */
using PSIGDatos;
using System.Data.Common;
using System.Data.Entity;
using System.Linq;
using System.Windows.Forms;

namespace UtilesPasaje6A7AltaEmpresa
{
    /// <summary>
    /// Base type for the per-engine objects. Callers hold this type and only invoke
    /// ModificacionesBDEmpresa, so each engine implementation decides what that call runs.
    /// </summary>
    public abstract class IUtilesAltaEmpresa
    {
        /// <summary>
        /// Applies every database change for the engine in one call. It takes no arguments, so an
        /// implementation works on whatever context it was given at construction.
        /// </summary>
        public abstract void ModificacionesBDEmpresa();
    }

    /// <summary>
    /// Stateless: each call builds a new engine object, and nothing is cached between calls.
    /// </summary>
    public static class UtilesAltaEmpresaFactory
    {
        #region  "Funciones publicas"
        /// <summary>
        /// Matching is exact and case-sensitive on the engine name: "SQL Server" matches but
        /// "sqlserver" does not. A null or unknown name falls to default and returns null, so
        /// callers must check the result before calling ModificacionesBDEmpresa. Whichever object
        /// is built receives the same context passed in here.
        /// </summary>
        public static IUtilesAltaEmpresa GetUtilesAltaEmpresa(string pMotor, PsigEntities pContextoEmpresa)
        {
            IUtilesAltaEmpresa objMotor;

            switch (pMotor)
            {
                case "IBM Informix":
                    objMotor = new UtilesAltaEmpresaInformix(pContextoEmpresa);
                    break;

                case "MySQL":
                    objMotor = new UtilesAltaEmpresaMySQL(pContextoEmpresa);
                    break;

                case "Oracle":
                    objMotor = new UtilesAltaEmpresaOracle(pContextoEmpresa);
                    break;

                case "PostgreSQL":
                    objMotor = new UtilesAltaEmpresaPostgres(pContextoEmpresa);
                    break;

                case "SQL Server":
                    objMotor = new UtilesAltaEmpresaSQLServer(pContextoEmpresa);
                    break;

                // An unknown engine raises no error here; the null result is the only signal the
                // caller gets.
                default:
                    objMotor = null;
                    break;
            }

            return objMotor;
        }

        #endregion "Funciones publicas"
    }

    public partial class UtilesAltaEmpresaInformix : IUtilesAltaEmpresa
    {
        /// <summary>
        /// Context supplied through the factory. This class stores the reference and runs SQL
        /// through it but never disposes it, so its lifetime stays with whoever created it.
        /// </summary>
        private PsigEntities mContextoEmpresa;

        public UtilesAltaEmpresaInformix(PsigEntities pContextoEmpresa)
        {
            this.mContextoEmpresa = pContextoEmpresa;
        }

        /// <summary>
        /// Runs the steps in a fixed order on the same context. Nothing here catches exceptions, so
        /// if one step throws, the steps after it do not run.
        /// </summary>
        public override void ModificacionesBDEmpresa()
        {
            // Anything these first two steps write to the two line tables happens before Triggers
            // recreates the mirroring, so it is not copied by the triggers built below.
            TimeStamp();
            DatoAux();
            Triggers();
            // Views are built by a static helper that receives this context, not by a member of
            // this class.
            UtilesPasaje6A7AltaEmpresa.UtilesModificacionesBDEmpresa.CrearVistas(mContextoEmpresa);
        }

        /// <summary>
        /// Rebuilds the mirroring triggers and the two delete procedures. Each object is dropped
        /// with IF EXISTS before it is created, so the batch works both on a database that lacks
        /// them and on one that already has them. Every copied column keeps its name on both sides
        /// except linea, which maps to posicion. A new column must therefore go into both insert
        /// triggers and both update triggers, in matching order, or the two tables drift apart.
        /// </summary>
        void Triggers()
        {
            // The SQL keeps lineas_facturas (column linea) and facturas_linea (column posicion)
            // mirrored; each direction fires only for rows whose versionpsig marks the side that
            // wrote them ('7' on lineas_facturas, '6' on facturas_linea), so a mirrored row
            // carrying the other value does not fire back and loop.
            string cadenaComandos = @"drop trigger  IF EXISTS   afterupdate_lineas_facturas ;
drop trigger  IF EXISTS   afterinsert_lineas_facturas ;
drop trigger  IF EXISTS   afterinsert_facturas_linea;
drop trigger  IF EXISTS   afterupdate_facturas_linea;
drop trigger  IF EXISTS   afterdelete_lineas_facturas;
drop trigger  IF EXISTS   afterdelete_facturas_linea;
drop procedure  IF EXISTS lineasfpsig; 
drop procedure  IF EXISTS facturaslpsig ;
-- delete from dblink_version where dbl_fila > 3;


create trigger afterinsert_lineas_facturas insert 
    on lineas_facturas referencing new as i 
    for each row
    when (   (select x0.multlineas from paramdoc x0 where x0.tipodoc = i.tipodoc ) != 'S' and
               i.versionpsig =  '7' ) 
            (
            insert into facturas_linea (
                 fecha,tipodoc,numero,posicion,codlinea,articulo,servicio,rubro,numerorbro,
                 extension1,extension2,extension3,extension4,unidad,decimales,conver,cantidad,
                 cantidadini,precio,preciocomp,dtolinea,dtolincomp1,dtolincomp2,dtolincomp3,des,
                 tdatos,partida,vtopartida,refepartida,monefob,saldoimpor,saldomnimpor,saldotrimpor,
                 enlacontvto,enlaconttipoc,enlacontsaldo,comamorfisc,comamorcont,comrevalcont,
                 vidautilfisc,vidautilcont,fechaincorp,comrevalfisc,valororigmn,valororigme,
                 enlafactfecha,familia,iva,bromatolog,impuesto3,aplicadtog,comilin,fechaentrega,
                 masdatos,versionpsig
		)  values
            (
                 i.fecha,i.tipodoc,i.numero,i.linea,i.codlinea,i.articulo,i.servicio,i.rubro,i.numerorbro,
                 i.extension1,i.extension2,i.extension3,i.extension4,i.unidad,i.decimales,i.conver,i.cantidad,
                 i.cantidadini,i.precio,i.preciocomp,i.dtolinea,i.dtolincomp1,i.dtolincomp2,i.dtolincomp3,i.des,
                 i.tdatos,i.partida,i.vtopartida,i.refepartida,i.monefob,i.saldoimpor,i.saldomnimpor,i.saldotrimpor,
                 i.enlacontvto,i.enlaconttipoc,i.enlacontsaldo,i.comamorfisc,i.comamorcont,i.comrevalcont,
                 i.vidautilfisc,i.vidautilcont,i.fechaincorp,i.comrevalfisc,i.valororigmn,i.valororigme,
                 i.enlafactfecha,i.familia,i.iva,i.bromatolog,i.impuesto3,i.aplicadtog,i.comilin,i.fechaentrega,
                 i.masdatos,i.versionpsig

	    ) 
    )
;

create trigger afterinsert_facturas_linea  insert 
    on facturas_linea referencing new as i 
    for each row
    when ((select x0.multlineas from paramdoc x0 where x0.tipodoc = i.tipodoc ) != 'S' and i.versionpsig = '6' ) 
            (
            insert into lineas_facturas (
                 fecha,tipodoc,numero,linea,codlinea,articulo,servicio,rubro,numerorbro,
                 extension1,extension2,extension3,extension4,unidad,decimales,conver,cantidad,
                 cantidadini,precio,preciocomp,dtolinea,dtolincomp1,dtolincomp2,dtolincomp3,des,
                 tdatos,partida,vtopartida,refepartida,monefob,saldoimpor,saldomnimpor,saldotrimpor,
                 enlacontvto,enlaconttipoc,enlacontsaldo,comamorfisc,comamorcont,comrevalcont,
                 vidautilfisc,vidautilcont,fechaincorp,comrevalfisc,valororigmn,valororigme,
                 enlafactfecha,familia,iva,bromatolog,impuesto3,aplicadtog,comilin,fechaentrega,
                 masdatos,versionpsig

       	    )  values
            (
                 i.fecha,i.tipodoc,i.numero,i.posicion,i.codlinea,i.articulo,i.servicio,i.rubro,i.numerorbro,
                 i.extension1,i.extension2,i.extension3,i.extension4,i.unidad,i.decimales,i.conver,i.cantidad,
                 i.cantidadini,i.precio,i.preciocomp,i.dtolinea,i.dtolincomp1,i.dtolincomp2,i.dtolincomp3,i.des,
                 i.tdatos,i.partida,i.vtopartida,i.refepartida,i.monefob,i.saldoimpor,i.saldomnimpor,i.saldotrimpor,
                 i.enlacontvto,i.enlaconttipoc,i.enlacontsaldo,i.comamorfisc,i.comamorcont,i.comrevalcont,
                 i.vidautilfisc,i.vidautilcont,i.fechaincorp,i.comrevalfisc,i.valororigmn,i.valororigme,
                 i.enlafactfecha,i.familia,i.iva,i.bromatolog,i.impuesto3,i.aplicadtog,i.comilin,i.fechaentrega,
                 i.masdatos,i.versionpsig
            ) 
    )
;

create trigger afterupdate_lineas_facturas update 
    on lineas_facturas referencing new as i old as d
    for each row
    when ((select x0.multlineas from paramdoc x0 where x0.tipodoc = i.tipodoc ) != 'S' and
               i.versionpsig =  '7' ) 
            (
            update 
            facturas_linea set           
             fecha = i.fecha, tipodoc = i.tipodoc, numero = i.numero,
             posicion = i.linea   , codlinea = i.codlinea,
             articulo = i.articulo, servicio = i.servicio, rubro = i.rubro,
             numerorbro = i.numerorbro, extension1 = i.extension1,
             extension2 = i.extension2, extension3 = i.extension3,
             extension4 = i.extension4, unidad = i.unidad,
             decimales = i.decimales, conver = i.conver, cantidad = i.cantidad,
             cantidadini = i.cantidadini, precio = i.precio,
             preciocomp = i.preciocomp, dtolinea = i.dtolinea,
             dtolincomp1 = i.dtolincomp1, dtolincomp2 = i.dtolincomp2,
             dtolincomp3 = i.dtolincomp3, des = i.des, tdatos = i.tdatos,
             partida = i.partida, vtopartida = i.vtopartida,
             refepartida = i.refepartida, monefob = i.monefob,
             saldoimpor = i.saldoimpor, saldomnimpor = i.saldomnimpor,
             saldotrimpor = i.saldotrimpor, enlacontvto = i.enlacontvto,
             enlaconttipoc = i.enlaconttipoc, enlacontsaldo = i.enlacontsaldo,
             comamorfisc = i.comamorfisc, comamorcont = i.comamorcont,
             comrevalcont = i.comrevalcont, vidautilfisc = i.vidautilfisc,
             vidautilcont = i.vidautilcont, fechaincorp = i.fechaincorp,
             comrevalfisc = i.comrevalfisc, valororigmn = i.valororigmn,
             valororigme = i.valororigme, enlafactfecha = i.enlafactfecha,
             familia = i.familia, iva = i.iva, bromatolog = i.bromatolog,
             impuesto3 = i.impuesto3, aplicadtog = i.aplicadtog,
             comilin = i.comilin, fechaentrega = i.fechaentrega,
             masdatos = i.masdatos, versionpsig = i.versionpsig

	where 
            fecha    = d.fecha and 
            tipodoc  = d.tipodoc and 
            numero   = d.numero and 
            posicion = d.linea  
    )
;

create trigger afterupdate_facturas_linea  update  
    on facturas_linea referencing new as i old as d
    for each row
    when ((select x0.multlineas from paramdoc x0 where x0.tipodoc = i.tipodoc ) != 'S' and i.versionpsig = '6' ) 
            (
            update 
            lineas_facturas set 

             fecha = i.fecha, tipodoc = i.tipodoc, numero = i.numero,
             linea  = i.posicion   , codlinea = i.codlinea,
             articulo = i.articulo, servicio = i.servicio, rubro = i.rubro,
             numerorbro = i.numerorbro, extension1 = i.extension1,
             extension2 = i.extension2, extension3 = i.extension3,
             extension4 = i.extension4, unidad = i.unidad,
             decimales = i.decimales, conver = i.conver, cantidad = i.cantidad,
             cantidadini = i.cantidadini, precio = i.precio,
             preciocomp = i.preciocomp, dtolinea = i.dtolinea,
             dtolincomp1 = i.dtolincomp1, dtolincomp2 = i.dtolincomp2,
             dtolincomp3 = i.dtolincomp3, des = i.des, tdatos = i.tdatos,
             partida = i.partida, vtopartida = i.vtopartida,
             refepartida = i.refepartida, monefob = i.monefob,
             saldoimpor = i.saldoimpor, saldomnimpor = i.saldomnimpor,
             saldotrimpor = i.saldotrimpor, enlacontvto = i.enlacontvto,
             enlaconttipoc = i.enlaconttipoc, enlacontsaldo = i.enlacontsaldo,
             comamorfisc = i.comamorfisc, comamorcont = i.comamorcont,
             comrevalcont = i.comrevalcont, vidautilfisc = i.vidautilfisc,
             vidautilcont = i.vidautilcont, fechaincorp = i.fechaincorp,
             comrevalfisc = i.comrevalfisc, valororigmn = i.valororigmn,
             valororigme = i.valororigme, enlafactfecha = i.enlafactfecha,
             familia = i.familia, iva = i.iva, bromatolog = i.bromatolog,
             impuesto3 = i.impuesto3, aplicadtog = i.aplicadtog,
             comilin = i.comilin, fechaentrega = i.fechaentrega,
             masdatos = i.masdatos, versionpsig = i.versionpsig

            where 
            fecha    = d.fecha and 
            tipodoc  = d.tipodoc and 
            numero   = d.numero and 
            linea    = d.posicion     
    )
;

drop   procedure if exists deleting_lineas_facturas;

create procedure deleting_lineas_facturas
				 ( pFecha  date
				, pTipoDoc char(6)
				, pNumero  decimal 
				, pLinea  integer ); 
define borrar  integer;
       let borrar = 
        ( select count (*) from 
       facturas_linea 
       t where Fecha = pFecha and tipodoc = pTipoDoc 
               and numero = pNumero and posicion = pLinea) ;
       if  borrar <>  0  then 

		delete from facturas_linea 
	            where 
        	    fecha    = pFecha         and 
	            tipodoc  = pTipodoc       and 
	            numero   = pNumero        and 
	            posicion = pLinea and
	       	    tipodoc  in (select tipodoc from paramdoc where multlineas <> 'S' )	;

	end if;
end procedure;

drop   procedure if exists deleting_facturas_linea;

create procedure deleting_facturas_linea
				 ( pFecha  date
				, pTipoDoc char(6)
				, pNumero  decimal 
				, pPosicion integer ); 
define borrar integer ;
       let borrar = ( select count (*) from 
       lineas_facturas  
       t where Fecha = pFecha and tipodoc = pTipoDoc 
               and numero = pNumero and linea = pPosicion) ;
       if ( borrar <> 0 ) then 
		delete from lineas_facturas 
	            where 
        	    fecha    = pFecha         and 
	            tipodoc  = pTipodoc       and 
	            numero   = pNumero and 
	            linea    = pPosicion and
	       	    tipodoc  in (select tipodoc from paramdoc where multlineas <> 'S' ) ;
	end if;
end procedure ;


create trigger afterdelete_lineas_facturas delete 
    on lineas_facturas referencing old as d
    for each row 
       ( 
   	EXECUTE PROCEDURE deleting_lineas_facturas( d.fecha ,
		d.tipodoc, d.numero,
 		d.linea ) 
       ) 

;
   


create trigger afterdelete_facturas_linea  delete  
    on facturas_linea referencing  old as d
    for each row
       (
   	EXECUTE PROCEDURE deleting_facturas_linea( d.fecha ,
		d.tipodoc, d.numero,
 		d.posicion)
       )
;
";
            // The whole script goes to the server as a single command. Mirroring applies only to
            // tipodoc values whose paramdoc row has multlineas other than 'S'. If a tipodoc has no
            // paramdoc row, the subquery yields null, the WHEN condition is not true, and nothing
            // is copied. Update triggers find the mirror row by the old key. For example, changing
            // linea from 3 to 4 on lineas_facturas moves the facturas_linea row at posicion 3 to
            // posicion 4. The delete triggers have no versionpsig filter, so deletes propagate in
            // both directions. Each procedure counts the matching rows first and does nothing when
            // the mirror row is already gone.
            mContextoEmpresa.Database.ExecuteSqlCommand(cadenaComandos);
         }
    }
}
