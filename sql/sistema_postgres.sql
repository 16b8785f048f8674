-- The system database in its plainest form, as SevenDatos.SevenAuthEntities maps it: the
-- registered companies, the connection attributes and each company's values for them.
CREATE SCHEMA dbo;

CREATE TABLE dbo."AtributosConexion" (
    "IdAtributoConexion" integer PRIMARY KEY, "Descripcion" varchar(60), "Tipo" integer NOT NULL);

CREATE TABLE dbo."Empresa" (
    "IdEmpresa" serial PRIMARY KEY, "Proveedor" varchar(60), "Descripcion" varchar(120));

CREATE TABLE dbo."EmpresaAtributosConexion" (
    "IdEmpresa" integer REFERENCES dbo."Empresa",
    "IdAtributoConexion" integer REFERENCES dbo."AtributosConexion",
    "Valor" varchar(120),
    PRIMARY KEY ("IdEmpresa", "IdAtributoConexion"));

-- Tipo 1: the company database's connection; tipo 2: the dblink's.
INSERT INTO dbo."AtributosConexion" VALUES
    (1, 'Servidor', 1), (2, 'Puerto', 1), (3, 'Base de datos', 1),
    (4, 'Servidor dblink', 2), (5, 'Codigo empresa dblink', 2);
