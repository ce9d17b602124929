namespace NordaFen.Contracts.Despesas;

/// <summary>
/// Projecção de leitura de um fornecedor, com o número de despesas e o total lançado.
/// </summary>
public sealed record FornecedorRegistado(
    Guid Id,
    string Nome,
    string Nif,
    string Email,
    string Telefone,
    bool Activo,
    int Despesas,
    decimal TotalLancado);
