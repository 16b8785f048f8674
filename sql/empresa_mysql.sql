-- A MySQL (MariaDB) company database in its plainest form: the tables and columns that the
-- upgrade (UtilesAltaEmpresaMySQL, CrearVistas) and GetCodigoEmpresa name, and the
-- facturas_cabezal_clave1..7 functions that its facturas_cabezal triggers call, each joining its
-- arguments into one key. Run it on an empty database.
CREATE TABLE dblink_version (dbl_fila int AUTO_INCREMENT PRIMARY KEY, codigo varchar(20));
INSERT INTO dblink_version (codigo) VALUES ('psig6std');

CREATE TABLE paramdoc (dbl_fila int AUTO_INCREMENT PRIMARY KEY, tipodoc char(6), multlineas char(1));

CREATE TABLE facturas_cabezal (
    dbl_fila int AUTO_INCREMENT PRIMARY KEY, fecha date, tipodoc char(6), numero decimal(10,0),
    fechaasto date, lote decimal(10,0), asiento decimal(10,0), cliente char(20),
    fechalv date, tipodoclv char(6), numerolv decimal(10,0), clientelv char(20),
    facturas_cabezal_clave1 varchar(200), facturas_cabezal_clave2 varchar(200),
    facturas_cabezal_clave3 varchar(200), facturas_cabezal_clave4 varchar(200),
    facturas_cabezal_clave5 varchar(200), facturas_cabezal_clave6 varchar(200),
    facturas_cabezal_clave7 varchar(200),
    tdatoaux1 char(1), sdatoaux1 char(12), fdatoaux1 date, datoaux1 binary(12),
    tdatoaux2 char(1), sdatoaux2 char(12), fdatoaux2 date, datoaux2 binary(12),
    tdatoaux3 char(1), sdatoaux3 char(12), fdatoaux3 date, datoaux3 binary(12),
    tdatoaux4 char(1), sdatoaux4 char(12), fdatoaux4 date, datoaux4 binary(12),
    tdatoaux5 char(1), sdatoaux5 char(12), fdatoaux5 date, datoaux5 binary(12),
    tdatoaux6 char(1), sdatoaux6 char(12), fdatoaux6 date, datoaux6 binary(12),
    tdatoaux7 char(1), sdatoaux7 char(12), fdatoaux7 date, datoaux7 binary(12),
    tdatoaux8 char(1), sdatoaux8 char(12), fdatoaux8 date, datoaux8 binary(12),
    tdatoaux9 char(1), sdatoaux9 char(12), fdatoaux9 date, datoaux9 binary(12),
    tdatoaux10 char(1), sdatoaux10 char(12), fdatoaux10 date, datoaux10 binary(12));

CREATE FUNCTION facturas_cabezal_clave1(fecha date, tipodoc char(6), numero decimal(10,0))
    RETURNS varchar(200) DETERMINISTIC RETURN CONCAT_WS('|', fecha, tipodoc, numero);
CREATE FUNCTION facturas_cabezal_clave2(tipodoc char(6), numero decimal(10,0), dbl_fila int)
    RETURNS varchar(200) DETERMINISTIC RETURN CONCAT_WS('|', tipodoc, numero, dbl_fila);
CREATE FUNCTION facturas_cabezal_clave3(fechaasto date, lote decimal(10,0), asiento decimal(10,0), dbl_fila int)
    RETURNS varchar(200) DETERMINISTIC RETURN CONCAT_WS('|', fechaasto, lote, asiento, dbl_fila);
CREATE FUNCTION facturas_cabezal_clave4(cliente char(20), fecha date, tipodoc char(6), numero decimal(10,0), dbl_fila int)
    RETURNS varchar(200) DETERMINISTIC RETURN CONCAT_WS('|', cliente, fecha, tipodoc, numero, dbl_fila);
CREATE FUNCTION facturas_cabezal_clave5(fechalv date, tipodoclv char(6), numerolv decimal(10,0), dbl_fila int)
    RETURNS varchar(200) DETERMINISTIC RETURN CONCAT_WS('|', fechalv, tipodoclv, numerolv, dbl_fila);
CREATE FUNCTION facturas_cabezal_clave6(clientelv char(20), fechalv date, tipodoclv char(6), numerolv decimal(10,0), dbl_fila int)
    RETURNS varchar(200) DETERMINISTIC RETURN CONCAT_WS('|', clientelv, fechalv, tipodoclv, numerolv, dbl_fila);
CREATE FUNCTION facturas_cabezal_clave7(tipodoclv char(6), fechalv date, numerolv decimal(10,0), dbl_fila int)
    RETURNS varchar(200) DETERMINISTIC RETURN CONCAT_WS('|', tipodoclv, fechalv, numerolv, dbl_fila);

CREATE TABLE facturas_linea (
    dbl_fila int AUTO_INCREMENT PRIMARY KEY, fecha date, tipodoc char(6), numero decimal(10,0), posicion int,
    codlinea char(2), articulo char(20), servicio char(20), rubro char(10), numerorbro decimal(10,0),
    extension1 char(10), extension2 char(10), extension3 char(10), extension4 char(10), unidad char(6),
    decimales int, conver decimal(15,5), cantidad decimal(15,5), cantidadini decimal(15,5),
    precio decimal(15,5), preciocomp decimal(15,5), dtolinea decimal(7,3), dtolincomp1 decimal(7,3),
    dtolincomp2 decimal(7,3), dtolincomp3 decimal(7,3), des char(60), tdatos char(1), partida char(20),
    vtopartida date, refepartida char(20), monefob decimal(15,2), saldoimpor decimal(15,2),
    saldomnimpor decimal(15,2), saldotrimpor decimal(15,2), enlacontvto date, enlaconttipoc char(6),
    enlacontsaldo decimal(15,2), comamorfisc decimal(7,3), comamorcont decimal(7,3), comrevalcont decimal(7,3),
    vidautilfisc int, vidautilcont int, fechaincorp date, comrevalfisc decimal(7,3), valororigmn decimal(15,2),
    valororigme decimal(15,2), enlafactfecha date, familia char(10), iva char(2), bromatolog char(20),
    impuesto3 decimal(15,2), aplicadtog char(1), comilin decimal(7,3), fechaentrega date, masdatos blob);

CREATE TABLE lineas_facturas (
    dbl_fila int AUTO_INCREMENT PRIMARY KEY, fecha date, tipodoc char(6), numero decimal(10,0), linea int);

CREATE TABLE tabcab (dbl_fila int AUTO_INCREMENT PRIMARY KEY, puntero int);
CREATE TABLE tabmestk_tabcab (dbl_fila int AUTO_INCREMENT PRIMARY KEY, puntero int);
CREATE TABLE stock_por_mes (dbl_fila int AUTO_INCREMENT PRIMARY KEY, puntero int);
