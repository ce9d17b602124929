using System;

namespace NordaFen.Contracts.Orcamentos
{
    /// <summary>
    /// Uma rubrica orçamental no contrato. A <c>RubricaDoOrcamento</c> é um detalhe interno do domínio e nunca
    /// atravessa a barreira do serviço: a rubrica é referida pelo seu <c>Id</c>, sem objetos de domínio.
    /// </summary>
    public sealed record RubricaDoOrcamentoDto(Guid Id, string Descricao, decimal ValorAnual);
}
