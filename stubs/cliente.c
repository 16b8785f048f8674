/*
 * STAND-IN for cliente.dll, the middleware (dblink) client library, which can't be had. It exports
 * the functions UtilesBDEmpresa imports, with their signatures, and does their work for real:
 * conectar opens a TCP connection to the middleware's "server:port" (the KEY=VALUE pairs after the
 * first ';' are not used here), clisql 1 keeps the "ip:port:user:password" login, 2 opens that
 * database through libpq, 16 closes it and 17 forgets the login, desconectar closes the connection.
 * Each failure keeps its text for dar_error_desc and its codes for dar_error_tipo/_sql/_isam.
 * Under Mono it is libcliente.so, beside the assembly that imports cliente.dll.
 */
#include <errno.h>
#include <netdb.h>
#include <stdio.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>
#include <libpq-fe.h>

#define VERSION "cliente-stand-in 1.0"

static int conexion = -1;
static int hay_login = 0;
static char login_ip[256], login_puerto[32], login_usuario[128], login_clave[128];
static PGconn *base = NULL;

static char error_desc[240];
static char error_tipo = ' ';
static int error_sql = 0;
static int error_isam = 0;

/* Keeps the error of the last failed call; returns -1, the failure that the callers test. */
static int fallar(char tipo, int sql, int isam, const char *desc)
{
    error_tipo = tipo;
    error_sql = sql;
    error_isam = isam;
    snprintf(error_desc, sizeof error_desc, "%s", desc);
    return -1;
}

/* The text of s up to the first c (or its end) into destino; returns what follows c, or NULL. */
static const char *campo(const char *s, char c, char *destino, size_t largo)
{
    const char *fin = strchr(s, c);
    size_t n = fin ? (size_t)(fin - s) : strlen(s);
    if (n >= largo)
        n = largo - 1;
    memcpy(destino, s, n);
    destino[n] = '\0';
    return fin ? fin + 1 : NULL;
}

int dar_version(char *buffer)
{
    strcpy(buffer, VERSION);
    return 0;
}

int dar_error_desc(char *buffer)
{
    strcpy(buffer, error_desc);
    return 0;
}

char dar_error_tipo(void) { return error_tipo; }
int dar_error_sql(void) { return error_sql; }
int dar_error_isam(void) { return error_isam; }

int conectar(const char *ip_puerto)
{
    char direccion[256], servidor[256], puerto[32];
    struct addrinfo pista = {0}, *direcciones, *d;
    int resultado, s = -1;

    if (conexion >= 0)
        return fallar('C', -1, 0, "Ya hay una conexion abierta con el dblink");
    campo(ip_puerto ? ip_puerto : "", ';', direccion, sizeof direccion);
    const char *resto = campo(direccion, ':', servidor, sizeof servidor);
    if (resto == NULL || *servidor == '\0')
        return fallar('C', -1, 0, "La direccion del dblink no es servidor:puerto");
    campo(resto, ':', puerto, sizeof puerto);

    pista.ai_family = AF_UNSPEC;
    pista.ai_socktype = SOCK_STREAM;
    resultado = getaddrinfo(servidor, puerto, &pista, &direcciones);
    if (resultado != 0)
        return fallar('C', -1, resultado, gai_strerror(resultado));
    for (d = direcciones; d != NULL && s < 0; d = d->ai_next) {
        s = socket(d->ai_family, d->ai_socktype, d->ai_protocol);
        if (s < 0) {
            resultado = errno;
            continue;
        }
        if (connect(s, d->ai_addr, d->ai_addrlen) != 0) {
            resultado = errno;
            close(s);
            s = -1;
        }
    }
    freeaddrinfo(direcciones);
    if (s < 0) {
        char texto[240];
        snprintf(texto, sizeof texto, "No se pudo conectar con el dblink en %s: %s", direccion, strerror(resultado));
        return fallar('C', -1, resultado, texto);
    }
    conexion = s;
    return 0;
}

int desconectar(void)
{
    if (conexion < 0)
        return fallar('C', -1, 0, "No hay conexion con el dblink");
    close(conexion);
    conexion = -1;
    return 0;
}

int clisql(int operacion, const char *tabla, const char *clave, const char *modo, const char *parametros,
           char *buffer, int *largo, int *handle, int cant_lineas, unsigned int largo_param)
{
    (void)clave; (void)modo; (void)buffer; (void)largo; (void)handle; (void)cant_lineas;

    if (conexion < 0)
        return fallar('C', -1, 0, "No hay conexion con el dblink");
    switch (operacion) {
    case 1: {
        char login[512];
        const char *resto;
        snprintf(login, sizeof login, "%.*s", (int)largo_param, parametros ? parametros : "");
        resto = campo(login, ':', login_ip, sizeof login_ip);
        resto = resto ? campo(resto, ':', login_puerto, sizeof login_puerto) : NULL;
        resto = resto ? campo(resto, ':', login_usuario, sizeof login_usuario) : NULL;
        if (resto == NULL)
            return fallar('L', -1, 0, "El login no es ip:puerto:usuario:clave");
        campo(resto, '\0', login_clave, sizeof login_clave);
        hay_login = 1;
        return 0;
    }
    case 2: {
        const char *claves[] = {"host", "port", "user", "password", "dbname", NULL};
        const char *valores[] = {login_ip, login_puerto, login_usuario, login_clave, tabla ? tabla : "", NULL};
        if (!hay_login)
            return fallar('L', -1, 0, "No hay login");
        if (base != NULL)
            return fallar('B', -1, 0, "Ya hay una base de datos abierta");
        base = PQconnectdbParams(claves, valores, 0);
        if (PQstatus(base) != CONNECTION_OK) {
            fallar('B', -1, 0, PQerrorMessage(base));
            PQfinish(base);
            base = NULL;
            return -1;
        }
        return 0;
    }
    case 16:
        if (base == NULL)
            return fallar('B', -1, 0, "No hay base de datos abierta");
        PQfinish(base);
        base = NULL;
        return 0;
    case 17:
        if (!hay_login)
            return fallar('L', -1, 0, "No hay login");
        hay_login = 0;
        return 0;
    default:
        return fallar('C', -1, 0, "Operacion no soportada");
    }
}
