using System;
using System.Collections.Generic;

namespace NordaFen.Contracts.Orcamentos
{
    /// <summary>
    /// Resposta de criar/obter orçamento, com os valores mensais e as rubricas do orçamento.
    /// </summary>
    public sealed record OrcamentoDetalhado(
        Guid Id,
        int Ano,
        string Estado,
        bool Aprovado,
        DateOnly? DataDeAprovacao,
        decimal TotalAnual,
        IReadOnlyList<decimal> ValoresMensais,
        IReadOnlyList<RubricaDoOrcamentoDto> Rubricas);

    /// <summary>
    /// Compact view for listings: the same state and annual total as the detailed response, but
    /// without monthly amounts or line items.
    /// </summary>
    public sealed record OrcamentoResumido(Guid Id, int Ano, string Estado, bool Aprovado, decimal TotalAnual);

    /// <summary>
    /// Rubrica a adicionar ao orçamento em rascunho.
    /// </summary>
    public sealed record PedidoDeRubrica(string Descricao, decimal ValorAnual);

    /// <summary>
    /// The owners' meeting date is a DateOnly, so no time of day or time zone travels with the
    /// approval.
    /// </summary>
    public sealed record PedidoDeAprovacao(DateOnly DataDaAssembleia);
}
