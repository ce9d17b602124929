namespace NordaFen.Contracts.Condominios;

// Leitura completa de um condomínio — vai como resposta ao `GET /condominios/{id}`.
public sealed record CondominioDetalhado(
    Guid Id,
    string Nome,
    string Morada,
    string? Nif,
    string? Iban,
    DateOnly? DataDeConstituicao,
    DateOnly? DataDeArranque,
    string Regime,
    decimal PercentagemFundoReserva,
    IReadOnlyList<VigenciaDeQuota> ValoresDeQuota,
    IReadOnlyList<ContaDoCondominio> Contas,
    int Fracoes,
    bool ArranqueAlteravel);
