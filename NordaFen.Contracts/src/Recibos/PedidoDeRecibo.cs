/*
 * Immutable positional records for a receipt request and an issued receipt; the issued form uses
 * one line record for both its own lines and its overdue debts.
 */
namespace NordaFen.Contracts.Recibos;

public sealed record PedidoDeRecibo(
    Guid FracaoId,
    decimal Valor,
    DateOnly Data,
    string Modo,
    string Conta,
    string Referencia,
    IReadOnlyList<LinhaPedida> Linhas);

public sealed record LinhaDoReciboEmitido(string Descricao, decimal Valor);

/// <summary>
/// Record equality compares the list properties by reference, so two receipts whose lines match but
/// sit in different list objects are not equal; callers may omit the trailing parameters to use
/// their defaults.
/// </summary>
public sealed record ReciboEmitido(
    Guid Id,
    string Numero,
    DateOnly Data,
    Guid FracaoId,
    string Fracao,
    string Pagador,
    string NifDoPagador,
    decimal Valor,
    string Modo,
    string Conta,
    string Referencia,
    IReadOnlyList<LinhaDoReciboEmitido> Linhas,
    decimal Credito,
    bool Anulado,
    string MotivoDaAnulacao,
    IReadOnlyList<LinhaDoReciboEmitido> DividasEmAtraso,
    DateOnly? DataOriginal = null,
    DateOnly? DataCorrigidaEm = null,
    string? Andar = null,
    string NomeDoFicheiro = "",
    EnvioPorEmail? UltimoEnvio = null);
