/*
 * Immutable record compared by value; its last five parameters default to false or null, so
 * callers may omit them.
 */
namespace NordaFen.Contracts.Despesas;

public sealed record PedidoDeDespesa(
    DateOnly Data,
    Guid FornecedorId,
    string Descricao,
    decimal Valor,
    Guid? RubricaId,
    string Documento,
    bool Obra = false,
    string? NumeroDaActa = null,
    DateOnly? DataDaActa = null,
    DateOnly? PagaEm = null,
    string? Conta = null);
