namespace NordaFen.Contracts.ContasCorrentes;

/// <summary>O aviso de cobrança de uma fração numa emissão de quotas.</summary>
public sealed record AvisoDeCobranca(
    string Condominio,
    string Morada,
    string? Nif,
    string? Iban,
    string Fracao,
    decimal Permilagem,
    string Periodo,
    DateOnly DataDeEmissao,
    DateOnly DataDeVencimento,
    IReadOnlyList<LinhaDoAviso> Linhas,
    decimal TotalDoPeriodo,
    decimal JaPagoDoPeriodo,
    decimal DividaAnterior,
    decimal TotalAPagar);

/// <summary>Os avisos de uma emissão, impressos de uma vez.</summary>
public sealed record LoteDeAvisos(IReadOnlyList<AvisoDeCobranca> Avisos);
