using System.Text.Json;
using NordaFen.Application.Comum;
using NordaFen.Infrastructure.Comum;
using NordaFen.Shared.Servicos;

namespace NordaFen.Desktop.Email;

/// <summary>
/// A conta de email da página /email, guardada na pasta de dados com a senha protegida. Muda
/// as próprias <see cref="OpcoesDeEmail"/> que o CarteiroSmtp da API lê: ao arrancar
/// (<see cref="Aplicar"/>, antes de a API começar) e a cada gravação.
/// </summary>
public sealed class ConfiguracaoDoEmailLocal : IConfiguracaoDoEmail
{
    /// <summary>O ficheiro: a senha vai protegida.</summary>
    private sealed record Guardada(string Servidor, int Porta, string Conta, string? SenhaProtegida, bool EnviarAosCondominos);

    private readonly PastaDeDados _dados;
    private readonly Protecao _protecao;
    private readonly OpcoesDeEmail _opcoes;

    public ConfiguracaoDoEmailLocal(PastaDeDados dados, Protecao protecao, OpcoesDeEmail opcoes)
    {
        _dados = dados;
        _protecao = protecao;
        _opcoes = opcoes;
    }

    /// <summary>Passa a conta guardada para as opções da API; sem conta, fica tudo como está.</summary>
    public void Aplicar()
    {
        if (Ler() is { } guardada)
        {
            Aplicar(guardada);
        }
    }

    public Task<ConfiguracaoDoEmail> LerAsync()
    {
        var omissao = new OpcoesDeEmail();
        var configuracao = Ler() is { } guardada
            ? new ConfiguracaoDoEmail(guardada.Servidor, guardada.Porta, guardada.Conta, guardada.SenhaProtegida is not null, guardada.EnviarAosCondominos)
            : new ConfiguracaoDoEmail(omissao.Servidor, omissao.Porta, "", false, omissao.EnviarAosCondominos);
        return Task.FromResult(configuracao);
    }

    /// <summary>
    /// Envia uma mensagem de ensaio à própria conta com o que está no pedido, sem o gravar. Uma
    /// falha chega à página com a razão que o servidor deu.
    /// </summary>
    public async Task EnsaiarAsync(PedidoDeConfiguracaoDoEmail pedido)
    {
        var carteiro = new CarteiroSmtp(new OpcoesDeEmail
        {
            Servidor = pedido.Servidor,
            Porta = pedido.Porta,
            Utilizador = pedido.Conta,
            Senha = pedido.Senha ?? SenhaGuardada(),
            DestinoDeEnsaio = pedido.Conta,
            EnviarAosCondominos = pedido.EnviarAosCondominos,
        });
        try
        {
            await carteiro.EnviarAsync(new MensagemDeEmail(
                pedido.Conta, null, null, null,
                "Email de ensaio",
                "Este é o email de ensaio da configuração do envio. Se o recebeu, a conta está pronta a enviar os recibos.",
                null, "Até breve.", null));
        }
        catch (Exception erro) when (erro is not InvalidOperationException and not OperationCanceledException)
        {
            throw new InvalidOperationException("O email de ensaio não seguiu: " + erro.Message, erro);
        }
    }

    /// <summary>Grava a conta; uma senha <c>null</c> no pedido guarda a que já lá estava.</summary>
    public async Task GravarAsync(PedidoDeConfiguracaoDoEmail pedido)
    {
        var senha = pedido.Senha is null ? Ler()?.SenhaProtegida : _protecao.Proteger(pedido.Senha);
        var guardada = new Guardada(pedido.Servidor, pedido.Porta, pedido.Conta, senha, pedido.EnviarAosCondominos);
        await File.WriteAllTextAsync(_dados.Email, JsonSerializer.Serialize(guardada));
        Aplicar(guardada);
    }

    public Task ApagarAsync()
    {
        File.Delete(_dados.Email);
        var omissao = new OpcoesDeEmail();
        _opcoes.Servidor = omissao.Servidor;
        _opcoes.Porta = omissao.Porta;
        _opcoes.Utilizador = null;
        _opcoes.Senha = null;
        _opcoes.DestinoDeEnsaio = null;
        _opcoes.EnviarAosCondominos = omissao.EnviarAosCondominos;
        return Task.CompletedTask;
    }

    /// <summary>A conta é o remetente e, enquanto não se envia aos condóminos, o destino de ensaio.</summary>
    private void Aplicar(Guardada guardada)
    {
        _opcoes.Servidor = guardada.Servidor;
        _opcoes.Porta = guardada.Porta;
        _opcoes.Utilizador = guardada.Conta;
        _opcoes.Senha = guardada.SenhaProtegida is null ? null : _protecao.Desproteger(guardada.SenhaProtegida);
        _opcoes.DestinoDeEnsaio = guardada.Conta;
        _opcoes.EnviarAosCondominos = guardada.EnviarAosCondominos;
    }

    private string? SenhaGuardada() =>
        Ler()?.SenhaProtegida is { } protegida ? _protecao.Desproteger(protegida) : null;

    private Guardada? Ler() =>
        File.Exists(_dados.Email) ? JsonSerializer.Deserialize<Guardada>(File.ReadAllText(_dados.Email)) : null;
}
