/*
 * Builds the real AddInfrastructure services over a SQLite file of its own in the temporary
 * folder, runs the migrations once in the constructor, and opens scopes that each stand for one
 * API request in one condominium. CenarioAsync creates a new condominium on each call, so tests
 * sharing one instance do not see each other's data, and ReciboAsync issues receipts the way the
 * receipt page does. Dispose releases the provider and SQLite's pooled connections before deleting
 * the file.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NordaFen.Application.Comum;
using NordaFen.Application.Condominios;
using NordaFen.Application.Condominos;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Application.Recibos;
using NordaFen.Contracts.Condominios;
using NordaFen.Contracts.Condominos;
using NordaFen.Contracts.ContasCorrentes;
using NordaFen.Contracts.Fracoes;
using NordaFen.Contracts.Recibos;
using NordaFen.Infrastructure;
using NordaFen.Infrastructure.Autenticacao;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Tests.Infraestrutura;

/// <summary>
/// Os serviços de AddInfrastructure sobre um ficheiro SQLite temporário criado pelas migrações
/// reais, com o correio num carteiro de teste.
/// </summary>
public sealed class BaseDeTeste : IDisposable
{
    /// <summary>
    /// A new GUID per instance gives each fixture its own database file.
    /// </summary>
    private readonly string _ficheiro = Path.Combine(Path.GetTempPath(), $"nordafen-{Guid.NewGuid():N}.db");

    public BaseDeTeste()
    {
        var configuracao = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionStrings:NordaFen"] = $"Data Source={_ficheiro}" })
            .Build();
        var servicos = new ServiceCollection().AddInfrastructure(configuracao);
        servicos.AddScoped<CondominioDeTeste>();
        // ICondominioAtual resolves to the scope's CondominioDeTeste, so the Id set in Escopo is
        // what every service in that scope sees.
        servicos.AddScoped<ICondominioAtual>(s => s.GetRequiredService<CondominioDeTeste>());
        Servicos = servicos.BuildServiceProvider();

        using var escopo = Servicos.CreateScope();
        escopo.ServiceProvider.GetRequiredService<NordaFenDbContext>().Database.Migrate();
    }

    public ServiceProvider Servicos { get; }

    /// <summary>Um pedido da API: um escopo no condomínio dado.</summary>
    public AsyncServiceScope Escopo(Guid condominioId)
    {
        var escopo = Servicos.CreateAsyncScope();
        escopo.ServiceProvider.GetRequiredService<CondominioDeTeste>().Id = condominioId;
        return escopo;
    }

    /// <summary>
    /// Um condomínio de valor fixo (quota 40 €, fundo 4 €) desde Janeiro de 2025, com as fracções
    /// A (da Ana, com email) e B (do Bruno, sem email), e as quotas de Janeiro e Fevereiro emitidas.
    /// </summary>
    public async Task<Cenario> CenarioAsync()
    {
        Guid condominioId;
        // No condominium exists yet, so the first scope uses Guid.Empty; the user is saved first
        // because CriarAsync needs its Id.
        await using (var escopo = Escopo(Guid.Empty))
        {
            var db = escopo.ServiceProvider.GetRequiredService<NordaFenDbContext>();
            // A random user name keeps each scenario's user distinct in the shared file.
            var utilizador = new Utilizador { UserName = $"{Guid.NewGuid():N}@example.org", Nome = "Gestor" };
            db.Users.Add(utilizador);
            await db.SaveChangesAsync();
            var arranque = new DateOnly(2025, 1, 1);
            condominioId = (await escopo.ServiceProvider.GetRequiredService<ICondominios>().CriarAsync(
                new PedidoDeCondominio("Edifício Sol", "Rua do Sol, 1", NifNovo(), "PT50000201231234567890154", arranque, arranque,
                    "ValorFixo", 40m, 4m, null, 0m, 0m, 0m), utilizador.Id)).Id;
        }

        await using (var escopo = Escopo(condominioId))
        {
            var s = escopo.ServiceProvider;
            var condominios = s.GetRequiredService<ICondominios>();
            // The two fractions hold 600 and 400 per mil, which add up to the 1000 the split
            // requires.
            var a = await condominios.AdicionarFracaoAsync(new PedidoDeFracao("A", "1.º", 600m, "Habitacao", null));
            var b = await condominios.AdicionarFracaoAsync(new PedidoDeFracao("B", "2.º", 400m, "Habitacao", null));
            var condominos = s.GetRequiredService<ICondominos>();
            await condominos.RegistarAsync(new PedidoDeRegistoDeCondomino(
                new PedidoDeCondomino("Ana", "", "ana@example.org", "", ""), a.Id, null));
            await condominos.RegistarAsync(new PedidoDeRegistoDeCondomino(
                new PedidoDeCondomino("Bruno", "", "", "", ""), b.Id, null));
            var emissor = s.GetRequiredService<IEmissorDeQuotas>();
            await emissor.EmitirAsync(new PedidoDeEmissaoDeQuotas(2025, 1, new DateOnly(2025, 1, 8)));
            // Two emissions are made, and only the second one's id is returned, for the notice
            // tests.
            var fevereiro = await emissor.EmitirAsync(new PedidoDeEmissaoDeQuotas(2025, 2, new DateOnly(2025, 2, 8)));
            return new Cenario(condominioId, a.Id, b.Id, fevereiro.EmissaoId);
        }
    }

    /// <summary>Emite um recibo como a página: pede a proposta do valor e emite as linhas dela.</summary>
    public async Task<ReciboEmitido> ReciboAsync(Guid condominioId, Guid fracaoId, decimal proposto, decimal recebido)
    {
        await using var escopo = Escopo(condominioId);
        var recibos = escopo.ServiceProvider.GetRequiredService<IRecibos>();
        // The proposal is asked for the proposed amount, while the receipt records the received
        // amount, which can be larger than the total of the proposal's lines.
        var proposta = await recibos.ProporAsync(new PedidoDePropostaDeRecibo(fracaoId, proposto));
        return await recibos.EmitirAsync(new PedidoDeRecibo(fracaoId, recebido, new DateOnly(2025, 1, 5),
            "Transferencia", "DepositosAOrdem", "",
            [.. proposta.Linhas.Select(l => new LinhaPedida(l.EncargoId, l.Tipo, l.Ano, l.Mes, l.Valor))]));
    }

    /// <summary>Um NIF válido e ainda por usar: cada condomínio tem o seu.</summary>
    private static string NifNovo()
    {
        // Builds "5" plus seven random digits, weights them from 9 down to 2, and takes the sum
        // modulo 11. The check digit is 11 minus that remainder, or 0 when the remainder is 0 or
        // 1. For 50000000 the sum is 45, the remainder is 1, and the NIF is 500000000.
        var digitos = $"5{Random.Shared.Next(10_000_000):0000000}";
        var resto = digitos.Select((c, i) => (c - '0') * (9 - i)).Sum() % 11;
        return digitos + (resto >= 2 ? 11 - resto : 0);
    }

    public void Dispose()
    {
        Servicos.Dispose();
        // Clearing the pools closes idle connections that would otherwise keep the file open, so
        // the delete that follows can succeed.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(_ficheiro);
    }

    public sealed record Cenario(Guid CondominioId, Guid FracaoA, Guid FracaoB, Guid EmissaoDeFevereiro);

    private sealed class CondominioDeTeste : ICondominioAtual
    {
        public Guid Id { get; set; }
    }
}
