/*
 * Runs against one shared BaseDeTeste. The first test checks the schema made by the migrations,
 * and the others each build a fresh scenario and read the current accounts and payment notices for
 * fraction A.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Application.Recibos;
using NordaFen.Contracts.ContasCorrentes;
using NordaFen.Infrastructure.Data;

namespace NordaFen.Tests.Infraestrutura;

public sealed class ServicosDaInfraestruturaTests(BaseDeTeste baseDeTeste) : IClassFixture<BaseDeTeste>
{
    [Fact]
    public async Task As_migracoes_criam_as_33_tabelas_do_modelo()
    {
        await using var escopo = baseDeTeste.Escopo(Guid.Empty);
        var db = escopo.ServiceProvider.GetRequiredService<NordaFenDbContext>();

        // Lists tables from sqlite_master, leaving out SQLite's own tables and EF's history table;
        // the alias Value is the column that SqlQueryRaw<string> reads.
        var tabelas = await db.Database.SqlQueryRaw<string>(
            "SELECT name AS Value FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' AND name NOT LIKE '__EF%'")
            .ToListAsync();
        var doModelo = db.Model.GetEntityTypes().Select(e => e.GetTableName()).Distinct().Order();

        Assert.Equal(33, tabelas.Count);
        Assert.Equal(doModelo, tabelas.Order());
        // No pending model changes means the migrations match the model.
        Assert.False(db.Database.HasPendingModelChanges());
    }

    [Fact]
    public async Task O_extracto_acumula_o_saldo_e_diz_o_que_esta_em_atraso()
    {
        var cenario = await baseDeTeste.CenarioAsync();
        // 60 € recebidos, 50 € imputados a Janeiro e a parte da quota de Fevereiro: 10 € ficam por imputar.
        await baseDeTeste.ReciboAsync(cenario.CondominioId, cenario.FracaoA, 50m, 60m);
        // A second condominium, used only to show that a fraction from another condominium gives a
        // null extract in this scope.
        var outro = await baseDeTeste.CenarioAsync();

        await using var escopo = baseDeTeste.Escopo(cenario.CondominioId);
        var consulta = escopo.ServiceProvider.GetRequiredService<IConsultaDeContasCorrentes>();
        var extrato = await consulta.ExtratoAsync(cenario.FracaoA);
        var resumo = await consulta.ResumoAsync();

        // Fraction A is debited 40 and 4 for January, credited 60, then debited 40 and 4 for
        // February, giving balances of 40, 44, -16, 24 and 28. Of the 60, 44 pays January and 6
        // goes to February's quota, which leaves 38 of February late and 10 unimputed.
        Assert.Equal([40m, 44m, -16m, 24m, 28m], extrato.Linhas.Select(l => l.Saldo));
        Assert.Equal([false, false, false, true, true], extrato.Linhas.Select(l => l.EmAtraso));
        Assert.Equal((88m, 60m, 28m, 38m, 10m),
            (extrato.TotalDebitado, extrato.TotalCreditado, extrato.Saldo, extrato.EmAtraso, extrato.CreditoPorImputar));
        Assert.Equal([28m, 88m], resumo.Fracoes.Select(f => f.Saldo));
        // Fraction B paid nothing and owes 88, all of it late: 28 + 88 = 116 and 38 + 88 = 126.
        Assert.Equal((116m, 126m), (resumo.TotalEmDivida, resumo.TotalEmAtraso));
        Assert.Null(await consulta.ExtratoAsync(outro.FracaoA));
    }

    [Fact]
    public async Task O_aviso_desconta_o_ja_pago_e_soma_a_divida_anterior()
    {
        var cenario = await baseDeTeste.CenarioAsync();
        await baseDeTeste.ReciboAsync(cenario.CondominioId, cenario.FracaoA, 50m, 50m);

        await using var escopo = baseDeTeste.Escopo(cenario.CondominioId);
        var avisos = escopo.ServiceProvider.GetRequiredService<IConsultaDeAvisos>();
        var lote = await avisos.DaEmissaoAsync(cenario.EmissaoDeFevereiro);
        var doA = await avisos.DoFracaoAsync(cenario.EmissaoDeFevereiro, cenario.FracaoA);

        Assert.Equal(["Quota 02/2025", "Fundo de reserva 02/2025"], doA.Linhas.Select(l => l.Descricao));
        // The 50 received covers January's 44, so 6 counts as already paid against February's 44,
        // which leaves 38 to pay.
        Assert.Equal((44m, 6m, 0m, 38m), (doA.TotalDoPeriodo, doA.JaPagoDoPeriodo, doA.DividaAnterior, doA.TotalAPagar));
        Assert.Equal(["A", "B"], lote.Avisos.Select(a => a.Fracao));
        // B carries January's unpaid 44 as previous debt, which makes 88 to pay.
        Assert.Equal((44m, 88m), (lote.Avisos[1].DividaAnterior, lote.Avisos[1].TotalAPagar));
    }
}
