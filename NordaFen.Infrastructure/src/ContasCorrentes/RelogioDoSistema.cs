using NordaFen.Application.Comum;

namespace NordaFen.Infrastructure.ContasCorrentes;

/// <summary>
/// O <see cref="IRelogio"/> real — o único sítio da <c>Infrastructure</c> que pode tocar
/// no relógio do sistema.
///
/// <para>
/// Mora na <c>Infrastructure</c> e não em <c>Web</c> porque chegou primeiro o teste da
/// <c>API</c> sem <c>Web</c>: nenhum teste pode pôr um
/// <c>Projeto de Host</c> nos projetos-âncora, e sem host não há <c>Program.cs</c> onde o cablar
/// no contentor. É a porta de saída do <c>Hoje</c> fixo.
/// </para>
/// </summary>
public sealed class RelogioDoSistema : IRelogio
{
    /// <inheritdoc />
    public DateOnly Hoje => DateOnly.FromDateTime(DateTime.Now);

    /// <inheritdoc />
    public DateTimeOffset Agora => DateTimeOffset.UtcNow;
}
