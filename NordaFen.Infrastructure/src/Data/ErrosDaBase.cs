/*
 * Tells whether a failed save broke a unique index, by checking the inner exception for
 * PostgreSQL's unique-violation state or this SQLite extended error code.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Npgsql;

namespace NordaFen.Infrastructure.Data;

internal static class ErrosDaBase
{
    private const int SqliteUnicidade = 2067;

    public static bool ChocaComOIndiceUnico(DbUpdateException erro) => erro.InnerException switch
    {
        PostgresException { SqlState: PostgresErrorCodes.UniqueViolation } => true,
        SqliteException { SqliteExtendedErrorCode: SqliteUnicidade } => true,
        _ => false,
    };
}
