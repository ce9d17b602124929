using NordaFen.Application.Comum;

namespace NordaFen.Api.Autenticacao;

/// <summary>
/// Quem chama, lido das reivindicações do token; <see cref="Guid.Empty"/> fora de um pedido ou
/// sem token.
/// </summary>
public sealed class UtilizadorAtual(IHttpContextAccessor acesso) : IUtilizadorAtual
{
    public Guid Id => PedidoAtual.Ler(acesso, Reivindicacoes.Utilizador);
}

/// <summary>
/// O condomínio escolhido, lido do token; <see cref="Guid.Empty"/> antes da escolha e fora de um
/// pedido (as migrações no arranque também criam o DbContext).
/// </summary>
public sealed class CondominioAtual(IHttpContextAccessor acesso) : ICondominioAtual
{
    public Guid Id => PedidoAtual.Ler(acesso, Reivindicacoes.Condominio);
}

internal static class PedidoAtual
{
    public static Guid Ler(IHttpContextAccessor acesso, string reivindicacao) =>
        Guid.TryParse(acesso.HttpContext?.User.FindFirst(reivindicacao)?.Value, out var id) ? id : Guid.Empty;
}
