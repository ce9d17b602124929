/*
 * Tests the client-side session state through its whole life: login (GuardarEntrada), choosing a
 * condominium (GuardarCondominio), export and import of a saved copy, logout, and the Mudou change
 * event. The helpers Entrada and Escolher build sessions around the fixed instant Agora. Every
 * expiry check receives Agora explicitly, so results do not depend on the real clock.
 */
using NordaFen.Contracts.Autenticacao;
using NordaFen.Shared.Servicos;

namespace NordaFen.Tests.Sessao;

public class EstadoDeSessaoTests
{
    private static readonly DateTimeOffset Agora = new(2026, 3, 1, 10, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// Sol's Id is random on each run, so tests compare against Sol.Id rather than a literal.
    /// </summary>
    private static readonly CondominioAcessivel Sol = new(Guid.NewGuid(), "Edifício Sol", "Administrador");

    /// <summary>
    /// Logs in with token "t1", renewal "r1", user "Ana" and Sol as the only accessible
    /// condominium, leaving no condominium chosen.
    /// </summary>
    private static EstadoDeSessao Entrada(DateTimeOffset expira, DateTimeOffset renovacaoExpira)
    {
        var sessao = new EstadoDeSessao();
        sessao.GuardarEntrada(new RespostaDeEntrada("t1", expira, "r1", renovacaoExpira, [Sol]), "Ana");
        return sessao;
    }

    /// <summary>
    /// The choice carries its own tokens, "t2" and "r2". Tests can therefore tell whether the
    /// choice replaced the login tokens.
    /// </summary>
    private static void Escolher(EstadoDeSessao sessao, string papel)
        => sessao.GuardarCondominio(new RespostaDeCondominioEscolhido(
            "t2", Agora.AddHours(1), "r2", Agora.AddDays(7), Sol.Id, Sol.Nome, papel));

    [Fact]
    public void Escolher_condominio_da_o_papel_e_nova_entrada_desfaz_a_escolha()
    {
        var sessao = Entrada(Agora.AddHours(1), Agora.AddDays(7));
        Assert.False(sessao.CondominioEscolhido);

        Escolher(sessao, "Administrador");
        Assert.True(sessao.CondominioEscolhido);
        Assert.True(sessao.EAdministrador);
        Assert.Equal("t2", sessao.Token);

        // A second login clears the choice, even though Sol is still in the list.
        sessao.GuardarEntrada(new RespostaDeEntrada("t3", Agora.AddHours(1), "r3", Agora.AddDays(7), [Sol]), "Ana");
        Assert.False(sessao.CondominioEscolhido);
        Assert.False(sessao.EAdministrador);
    }

    [Fact]
    public void Acrescentar_condominio_substitui_o_do_mesmo_id_e_ordena_pelo_nome()
    {
        var sessao = Entrada(Agora.AddHours(1), Agora.AddDays(7));
        sessao.AcrescentarCondominio(new CondominioAcessivel(Guid.NewGuid(), "Bloco A", "Condómino"));
        // Because `with` keeps Sol's Id, this replaces Sol instead of adding a third entry. The
        // list ends with two names in order: "Bloco A" first, then "Edifício Sol Nascente".
        sessao.AcrescentarCondominio(Sol with { Nome = "Edifício Sol Nascente" });

        Assert.Equal(["Bloco A", "Edifício Sol Nascente"], sessao.Condominios.Select(c => c.Nome));
        Assert.False(sessao.CondominioEscolhido);
    }

    /// <summary>
    /// Access expiring 60 s after Agora counts as about to expire, but 61 s does not. The
    /// one-minute margin is therefore inclusive.
    /// </summary>
    [Theory]
    [InlineData(60, true)]
    [InlineData(61, false)]
    public void Acesso_por_expirar_com_um_minuto_de_margem(int segundos, bool porExpirar)
        => Assert.Equal(porExpirar, Entrada(Agora.AddSeconds(segundos), Agora.AddDays(7)).AcessoPorExpirar(Agora));

    [Fact]
    public void Sem_sessao_o_acesso_nao_esta_por_expirar()
        => Assert.False(new EstadoDeSessao().AcessoPorExpirar(Agora));

    [Fact]
    public void Sessao_exportada_volta_inteira_mesmo_com_o_acesso_expirado()
    {
        var origem = Entrada(Agora.AddHours(1), Agora.AddDays(7));
        Escolher(origem, "Condómino");
        // O acesso já expirou; só a renovação conta para aceitar a cópia.
        var guardada = origem.Exportar()! with { Expira = Agora.AddMinutes(-10) };

        var restaurada = new EstadoDeSessao();
        var avisos = 0;
        restaurada.Mudou += () => avisos++;

        // A single successful import raises Mudou exactly once and restores the tokens, the user,
        // the chosen condominium and the list.
        Assert.True(restaurada.Importar(guardada, Agora));
        Assert.Equal(1, avisos);
        Assert.Equal(("t2", "r2", "Ana"), (restaurada.Token, restaurada.TokenDeRenovacao, restaurada.Nome));
        Assert.Equal((Sol.Id, "Edifício Sol", "Condómino"), (restaurada.CondominioId, restaurada.Condominio, restaurada.Papel));
        Assert.Equal([Sol], restaurada.Condominios);
    }

    [Fact]
    public void Copia_com_renovacao_expirada_ou_vazia_e_recusada_sem_mexer_na_sessao()
    {
        var guardada = Entrada(Agora.AddHours(1), Agora.AddDays(7)).Exportar()!;
        var sessao = Entrada(Agora.AddHours(2), Agora.AddDays(8));
        sessao.Mudou += () => Assert.Fail("Uma cópia recusada não muda a sessão.");

        // A renewal that expires exactly at Agora is already refused, as is an empty renewal
        // token. The session keeps its own Expira of Agora plus two hours.
        Assert.False(sessao.Importar(guardada with { RenovacaoExpira = Agora }, Agora));
        Assert.False(sessao.Importar(guardada with { TokenDeRenovacao = "" }, Agora));
        Assert.Equal(Agora.AddHours(2), sessao.Expira);
    }

    [Fact]
    public void Sair_limpa_a_sessao_e_nada_fica_para_exportar()
    {
        var sessao = Entrada(Agora.AddHours(1), Agora.AddDays(7));
        Escolher(sessao, "Administrador");
        var avisos = 0;
        sessao.Mudou += () => avisos++;

        sessao.Sair();

        Assert.Equal(1, avisos);
        Assert.False(sessao.Autenticado);
        Assert.False(sessao.CondominioEscolhido);
        Assert.False(sessao.EAdministrador);
        Assert.Empty(sessao.Condominios);
        Assert.Null(sessao.TokenDeRenovacao);
        Assert.Null(sessao.Exportar());
    }

    [Fact]
    public void Restaurada_so_avisa_da_primeira_vez()
    {
        var sessao = new EstadoDeSessao();
        var avisos = 0;
        sessao.Mudou += () => avisos++;

        // Marking the session as restored a second time raises no further Mudou.
        sessao.MarcarRestaurada();
        sessao.MarcarRestaurada();

        Assert.True(sessao.Restaurada);
        Assert.Equal(1, avisos);
    }
}
