/*
 * Applies schema changes to an Oracle company database through the supplied Entity Framework
 * context. ModificacionesBDEmpresa runs its steps in a fixed order and ends by creating views
 * through a shared helper. TimeStamp gives each table with a DBL_FILA-prefixed column a TSTAMP
 * column plus insert and update triggers.
 */
using System;
using System.Linq;
using PSIGDatos;
using System.Data.Entity.Core;
using System.Data.Entity;

namespace UtilesPasaje6A7AltaEmpresa
{
    public partial class UtilesAltaEmpresaOracle : IUtilesAltaEmpresa
    {
        private PsigEntities mContextoEmpresa;

        public UtilesAltaEmpresaOracle(PsigEntities pContextoEmpresa)
        {
            this.mContextoEmpresa = pContextoEmpresa;
        }

        public override void ModificacionesBDEmpresa()
        {
            TimeStamp();
            DatoAux();
            Triggers();
            UtilesModificacionesBDEmpresa.CrearVistas(mContextoEmpresa);
        }

        private void TimeStamp()
        {
            string sqlComm = "SELECT TNAME FROM COL WHERE CNAME LIKE 'DBL_FILA%%' AND TNAME NOT LIKE 'DBLINK_%'";
            // ToList reads every table name before any DDL is issued.
            foreach (var nom in mContextoEmpresa.Database.SqlQuery<String>(sqlComm).ToList())
            {
                mContextoEmpresa.Database.ExecuteSqlCommand("ALTER TABLE "+ nom+" ADD TSTAMP TIMESTAMP(5) DEFAULT LOCALTIMESTAMP NOT NULL");
                // For table CLIENTES the insert trigger draws DBL_FILA from sequence SCLIENTES,
                // which must already exist.
                mContextoEmpresa.Database.ExecuteSqlCommand("CREATE or REPLACE TRIGGER BI_" + nom + " before insert on " + nom + " for each row begin :NEW.DBL_FILA:=S" + nom + ".NEXTVAL; :NEW.TSTAMP:=LOCALTIMESTAMP; END;");
                mContextoEmpresa.Database.ExecuteSqlCommand("create or replace TRIGGER BU_" + nom + " before update on " + nom + " for each row begin :NEW.TSTAMP:=LOCALTIMESTAMP; END;");
            }
        }

    }
}
