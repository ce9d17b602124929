namespace NordaFen.Contracts.Despesas;

/// <summary>
/// Pedido para registar um fornecedor.
/// "Nif" guarda o número fiscal (NIF/NIPC).
/// </summary>
public sealed record PedidoDeFornecedor(
    string Nome,
    string Nif,
    string Email,
    string Telefone);
