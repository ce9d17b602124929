/*
 * Runs each scenario against a real API that ApiDeEnsaio starts on its own temporary SQLite
 * database. The scenarios drive that API through the same ClienteDaApi and EstadoDeSessao the
 * pages use. Each test checks that a refusal from the API reaches the client as an ErroDaApi,
 * carrying the API's message where the test compares it. It also checks what state the session is
 * left in: which documents a condomino sees and what it may change, how an expired access is
 * renewed, and how repeated wrong passwords lock an account.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using NordaFen.Contracts.Documentos;
using NordaFen.Contracts.Fracoes;
using NordaFen.Infrastructure.Autenticacao;
using NordaFen.Infrastructure.Data;
using NordaFen.Shared.Servicos;

namespace NordaFen.Tests.Api;

/// <summary>Os caminhos de erro de que as páginas dependem.</summary>
public class ErrosDaApiTests
{
    [Fact]
    public async Task Pedido_invalido_chega_a_pagina_com_a_mensagem_da_api()
    {
        // Every test starts its own API and database; await using stops the app and deletes the
        // temporary folder when the test ends.
        await using var ensaio = await ApiDeEnsaio.ArrancarAsync();
        var (api, _) = await ensaio.AdministradorAsync();

        var erro = await Assert.ThrowsAsync<ErroDaApi>(() => api.CriarCondominioAsync(ApiDeEnsaio.Condominio(nif: "123")));
        Assert.Equal("'123' não é um NIF válido.", erro.Message);
    }

    [Fact]
    public async Task Condomino_so_le_o_que_lhe_e_visivel_e_nao_escreve()
    {
        await using var ensaio = await ApiDeEnsaio.ArrancarAsync();
        var (api, sessao) = await ensaio.AdministradorAsync();
        var tipo = await api.CriarTipoDeDocumentoAsync("Actas");
        // The file content is the UTF-8 bytes of a short string spread into a byte array. The two
        // documents differ in the fourth argument: true for the one the condomino must see, false
        // for the hidden one.
        var visivel = await api.CarregarDocumentoAsync(new PedidoDeDocumento(tipo.Id, "Acta 1", new DateOnly(2025, 3, 10), true), "acta1.pdf", "application/pdf", [.. "%PDF-1.4 acta"u8]);
        var oculto = await api.CarregarDocumentoAsync(new PedidoDeDocumento(tipo.Id, "Parecer", new DateOnly(2025, 3, 10), false), "parecer.pdf", "application/pdf", [.. "%PDF-1.4 parecer"u8]);
        // The second account and its Condomino access are written straight through the API's own
        // services, in a scope that is disposed once the changes are saved.
        using (var ambito = ensaio.App.Services.CreateScope())
        {
            var ze = new Utilizador { UserName = "ze@flores.test", Email = "ze@flores.test", Nome = "Zé" };
            await ambito.ServiceProvider.GetRequiredService<UserManager<Utilizador>>().CreateAsync(ze, ApiDeEnsaio.Senha);
            var db = ambito.ServiceProvider.GetRequiredService<NordaFenDbContext>();
            db.Acessos.Add(new AcessoACondominio { UtilizadorId = ze.Id, CondominioId = sessao.CondominioId!.Value, Papel = PapelNoCondominio.Condomino });
            await db.SaveChangesAsync();
        }

        var (condomino, sessaoDoCondomino) = ensaio.NovaSessao();
        await condomino.EntrarAsync("ze@flores.test", ApiDeEnsaio.Senha);
        await condomino.EscolherCondominioAsync(sessao.CondominioId!.Value);
        Assert.Equal("Condomino", sessaoDoCondomino.Papel);
        Assert.Equal(visivel.Id, Assert.Single(await condomino.ListarDocumentosAsync()).Id);
        await Assert.ThrowsAsync<ErroDaApi>(() => condomino.FicheiroDoDocumentoAsync(oculto.Id));
        var erro = await Assert.ThrowsAsync<ErroDaApi>(() => condomino.AdicionarFracaoAsync(new PedidoDeFracao("Z", null, 10m, "Habitacao", null)));
        Assert.Equal("Só quem administra o condomínio pode fazer esta alteração.", erro.Message);
    }

    [Fact]
    public async Task Acesso_expirado_renova_se_uma_vez_e_a_escolha_de_condominio_mantem_a_sessao()
    {
        await using var ensaio = await ApiDeEnsaio.ArrancarAsync();
        var (_, sessao) = await ensaio.AdministradorAsync();
        // Moving Expira five minutes into the past means the access must be renewed before the
        // next request; the changed renewal token checked below shows that it was.
        var expirada = sessao.Exportar()! with { Expira = DateTimeOffset.UtcNow.AddMinutes(-5) };

        // A secretaria reaberta uma hora depois: o acesso guardado já expirou.
        var (api, reaberta) = ensaio.NovaSessao();
        Assert.True(reaberta.Importar(expirada, DateTimeOffset.UtcNow));
        await api.EscolherCondominioAsync(expirada.CondominioId!.Value);
        Assert.NotEqual(expirada.TokenDeRenovacao, reaberta.TokenDeRenovacao);
        Assert.Empty((await api.ListarFracoesAsync()).Fracoes);

        // Depois de sair, o token de renovação já não vale: a renovação falha e a sessão acaba.
        await api.SairAsync();
        var (velha, sessaoVelha) = ensaio.NovaSessao();
        sessaoVelha.Importar(reaberta.Exportar()! with { Expira = DateTimeOffset.UtcNow.AddMinutes(-5) }, DateTimeOffset.UtcNow);
        await Assert.ThrowsAsync<ErroDaApi>(() => velha.ListarFracoesAsync());
        // A failed renewal leaves the session unauthenticated instead of keeping the expired
        // access.
        Assert.False(sessaoVelha.Autenticado);
    }

    [Fact]
    public async Task Senha_errada_e_recusada_e_as_tentativas_falhadas_bloqueiam_a_conta()
    {
        await using var ensaio = await ApiDeEnsaio.ArrancarAsync();
        await ensaio.AdministradorAsync();
        var (api, sessao) = ensaio.NovaSessao();

        var erro = await Assert.ThrowsAsync<ErroDaApi>(() => api.EntrarAsync(ApiDeEnsaio.Email, "Senha-Errada-1"));
        Assert.StartsWith("Credenciais inválidas", erro.Message);
        // One wrong attempt above plus four here makes five failures. After them even the right
        // password is refused, which shows the account is locked.
        for (var i = 0; i < 4; i++)
            await Assert.ThrowsAsync<ErroDaApi>(() => api.EntrarAsync(ApiDeEnsaio.Email, "Senha-Errada-1"));
        await Assert.ThrowsAsync<ErroDaApi>(() => api.EntrarAsync(ApiDeEnsaio.Email, ApiDeEnsaio.Senha));
        Assert.False(sessao.Autenticado);
    }
}
