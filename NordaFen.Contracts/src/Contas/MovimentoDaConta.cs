/*
 * Immutable positional record for one dated row with Entrada, Saida and Saldo amounts;
 * TransferenciaId can be null.
 */
using System;

namespace NordaFen.Contracts.Contas;

public sealed record MovimentoDaConta(
    DateOnly Data,
    string Tipo,
    string Descricao,
    decimal Entrada,
    decimal Saida,
    decimal Saldo,
    Guid? TransferenciaId);
