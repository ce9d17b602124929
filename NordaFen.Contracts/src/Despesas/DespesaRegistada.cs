/*
 * Immutable record of one registered expense: supplier, document, Valor, optional
 * RubricaId/Rubrica, payment and cancellation flags; the last four parameters have defaults.
 */
using System;
namespace NordaFen.Contracts.Despesas;
public sealed record DespesaRegistada(Guid Id, DateOnly Data, Guid FornecedorId, string Fornecedor, string Descricao, string Documento, decimal Valor, Guid? RubricaId, string? Rubrica, bool Paga, DateOnly? DataDePagamento, bool Anulada, string? Conta = null, bool Obra = false, string? NumeroDaActa = null, DateOnly? DataDaActa = null);
