-- A PostgreSQL company database in its plainest form: the tables and columns that the upgrade
-- (UtilesAltaEmpresaPostgres, CrearVistas) and GetCodigoEmpresa name, and the roles that the
-- upgrade's SQL makes owners. Run it as a superuser on an empty database.
DO $$ BEGIN CREATE ROLE psig; EXCEPTION WHEN duplicate_object THEN NULL; END $$;

CREATE TABLE dblink_version (dbl_fila serial PRIMARY KEY, codigo varchar(20));
INSERT INTO dblink_version (codigo) VALUES ('psig6std');

CREATE TABLE paramdoc (dbl_fila serial PRIMARY KEY, tipodoc character(6), multlineas character(1));

CREATE TABLE facturas_cabezal (
    dbl_fila serial PRIMARY KEY, fecha date, tipodoc character(6), numero numeric(10,0),
    tdatoaux1 character(1), sdatoaux1 character(12), fdatoaux1 date, datoaux1 bytea,
    tdatoaux2 character(1), sdatoaux2 character(12), fdatoaux2 date, datoaux2 bytea,
    tdatoaux3 character(1), sdatoaux3 character(12), fdatoaux3 date, datoaux3 bytea,
    tdatoaux4 character(1), sdatoaux4 character(12), fdatoaux4 date, datoaux4 bytea,
    tdatoaux5 character(1), sdatoaux5 character(12), fdatoaux5 date, datoaux5 bytea,
    tdatoaux6 character(1), sdatoaux6 character(12), fdatoaux6 date, datoaux6 bytea,
    tdatoaux7 character(1), sdatoaux7 character(12), fdatoaux7 date, datoaux7 bytea,
    tdatoaux8 character(1), sdatoaux8 character(12), fdatoaux8 date, datoaux8 bytea,
    tdatoaux9 character(1), sdatoaux9 character(12), fdatoaux9 date, datoaux9 bytea,
    tdatoaux10 character(1), sdatoaux10 character(12), fdatoaux10 date, datoaux10 bytea);

CREATE TABLE facturas_linea (
    dbl_fila serial PRIMARY KEY, fecha date, tipodoc character(6), numero numeric(10,0), posicion integer,
    codlinea character(2), articulo character(20), servicio character(20), rubro character(10),
    numerorbro numeric(10,0), extension1 character(10), extension2 character(10), extension3 character(10),
    extension4 character(10), unidad character(6), decimales integer, conver numeric(15,5),
    cantidad numeric(15,5), cantidadini numeric(15,5), precio numeric(15,5), preciocomp numeric(15,5),
    dtolinea numeric(7,3), dtolincomp1 numeric(7,3), dtolincomp2 numeric(7,3), dtolincomp3 numeric(7,3),
    des character(60), tdatos character(1), partida character(20), vtopartida date, refepartida character(20),
    monefob numeric(15,2), saldoimpor numeric(15,2), saldomnimpor numeric(15,2), saldotrimpor numeric(15,2),
    enlacontvto date, enlaconttipoc character(6), enlacontsaldo numeric(15,2), comamorfisc numeric(7,3),
    comamorcont numeric(7,3), comrevalcont numeric(7,3), vidautilfisc integer, vidautilcont integer,
    fechaincorp date, comrevalfisc numeric(7,3), valororigmn numeric(15,2), valororigme numeric(15,2),
    enlafactfecha date, familia character(10), iva character(2), bromatolog character(20),
    impuesto3 numeric(15,2), aplicadtog character(1), comilin numeric(7,3), fechaentrega date, masdatos bytea);

CREATE TABLE lineas_facturas (
    dbl_fila serial PRIMARY KEY, fecha date, tipodoc character(6), numero numeric(10,0), linea integer);

CREATE TABLE tabcab (dbl_fila serial PRIMARY KEY, puntero integer);
CREATE TABLE tabmestk_tabcab (dbl_fila serial PRIMARY KEY, puntero integer);
CREATE TABLE stock_por_mes (dbl_fila serial PRIMARY KEY, puntero integer);
