using Microsoft.EntityFrameworkCore;
using NordaFen.Application.Comum;
using NordaFen.Application.Condominios;
using NordaFen.Application.ContasCorrentes;
using NordaFen.Contracts.Condominios;
using NordaFen.Contracts.Fracoes;
using NordaFen.Domain.Assembleias;
using NordaFen.Domain.Comum;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.ContasCorrentes;
using NordaFen.Infrastructure.Comum;
using NordaFen.Infrastructure.Data;
using NordaFen.Infrastructure.Fracoes;

namespace NordaFen.Infrastructure.Condominios;

/// <summary>
/// Dados do condomínio. Os invariantes vivem no <see cref="Domain.Condominios.Condominio"/>; aqui
/// só hidratamos, coordenamos as gravações e traduzimos as violações em pedidos inválidos.
/// </summary>
public sealed class Condominios : ICondominios
{
    private readonly NordaFenDbContext _db;
    private readonly ICondominioAtual _condominioAtual;

    public Condominios(NordaFenDbContext db, ICondominioAtual condominioAtual)
    {
        _db = db;
        _condominioAtual = condominioAtual;
    }

    // -------------------------------------------------- o condomínio

    public async Task<CondominioCriado> CriarAsync(
        PedidoDeCondominio pedido, Guid utilizadorId, CancellationToken ct = default)
    {
        // Format is checked first. An empty or malformed NIF then gets its own message instead of
        // failing inside Nif.Criar or reaching the database.
        GarantirNifEIban(pedido);
        await GarantirQueONifEstaLivreAsync(pedido.Nif, ct);

        // Traduzir turns domain invariant violations into PedidoInvalido, so the caller gets an
        // invalid-request error rather than a domain exception.
        var condominio = Traducao.Traduzir(() =>
            new Domain.Condominios.Condominio(pedido.Nome, pedido.Morada, pedido.Nif));

        Traducao.Traduzir(() =>
        {
            condominio.DefinirIban(pedido.Iban);
            condominio.DefinirDatas(pedido.DataDeConstituicao, pedido.DataDeArranque);
            AplicarRegime(condominio, pedido);
            AplicarValoresAnteriores(condominio, pedido);
            AplicarSaldos(condominio, pedido);
        });

        // The condominium and the creator's administrator access are saved in one SaveChanges.
        // Either both exist or neither does.
        _db.Condominios.Add(condominio);
        _db.Acessos.Add(new Autenticacao.AcessoACondominio
        {
            UtilizadorId = utilizadorId,
            CondominioId = condominio.Id,
            Papel = Autenticacao.PapelNoCondominio.Administrador,
        });

        await _db.SaveChangesAsync(ct);

        // The role is returned by its enum name, so renaming the enum member changes what callers
        // receive.
        return new CondominioCriado(condominio.Id, condominio.Nome, nameof(Autenticacao.PapelNoCondominio.Administrador));
    }

    public async Task<CondominioDetalhado?> AtualAsync(CancellationToken ct = default)
    {
        // An empty id means no condominium is selected. The result is null, not an error.
        if (_condominioAtual.Id == Guid.Empty) return null;

        var condominio = await CarregarAsync(ct);
        return condominio is null ? null : await DescreverAsync(condominio, ct);
    }

    public async Task<CondominioDetalhado> AlterarAsync(PedidoDeCondominio pedido, CancellationToken ct = default)
    {
        // Tracking is required here; without it the changes below would not be saved.
        var condominio = await CarregarAsync(ct, rastrear: true)
            ?? throw new PedidoInvalido("Não há condomínio escolhido.");

        GarantirNifEIban(pedido);
        await GarantirQueONifEstaLivreAsync(pedido.Nif, ct, excepto: condominio.Id);

        // Computed before DefinirDatas runs below. Afterwards the entity already holds the
        // requested start date, and a changed date would no longer be detected.
        var mudaOArranque = MudaOArranque(condominio, pedido);
        // The lock is consulted only when the start date or fee scheme actually changes. Editing
        // the name, NIF, IBAN or balances is still allowed after fees or payments exist.
        if (mudaOArranque && !await ArranqueAlteravelAsync(ct))
            throw new PedidoInvalido("Já há quotas ou pagamentos registados: a data de arranque e o regime de quotas não se podem alterar.");

        Traducao.Traduzir(() =>
        {
            condominio.AlterarIdentificacao(pedido.Nome, pedido.Morada);
            condominio.DefinirNif(pedido.Nif);
            condominio.DefinirIban(pedido.Iban);
            condominio.DefinirDatas(pedido.DataDeConstituicao, pedido.DataDeArranque);
            // The scheme is re-applied only on a change. Running AdoptarQuotaFixa on every edit
            // would hand the domain the same fee again for the same month.
            if (mudaOArranque) AplicarRegime(condominio, pedido);
            AplicarValoresAnteriores(condominio, pedido);
            AplicarSaldos(condominio, pedido);
        });

        // As renovações de quota entram já no pedido de gravação.
        foreach (var valor in condominio.ValoresDeQuota)
        {
            // Quota entries created by the domain during this request are not yet known to the
            // context. Adding them explicitly makes SaveChanges insert them. Entries already
            // tracked are left alone, so existing rows are never added twice.
            if (_db.Entry(valor).State == EntityState.Detached)
                _db.Add(valor);
        }

        await _db.SaveChangesAsync(ct);
        return await DescreverAsync(condominio, ct);
    }

    // -------------------------------------------------- as fracções

    public async Task<FracaoResumo> AdicionarFracaoAsync(PedidoDeFracao pedido, CancellationToken ct = default)
    {
        var condominio = await ComFracoesAsync(ct);
        var tipo = TipoOuLevanta(pedido.Tipo);

        var fracao = Traducao.Traduzir(() => condominio.AdicionarFracao(
            pedido.Designacao, PermilagemOuLevanta(pedido.Permilagem), tipo,
            pedido.Andar, pedido.CapitalSeguro));

        // A new unit must be added to the context explicitly. An altered unit is already tracked
        // through the loaded condominium and needs no Add.
        _db.Add(fracao);
        await _db.SaveChangesAsync(ct);
        return ConsultaDeFracoes.Resumir(fracao);
    }

    public async Task<FracaoResumo> AlterarFracaoAsync(
        Guid fracaoId, PedidoDeFracao pedido, CancellationToken ct = default)
    {
        var condominio = await ComFracoesAsync(ct);
        var tipo = TipoOuLevanta(pedido.Tipo);

        var fracao = Traducao.Traduzir(() => condominio.AlterarFracao(
            fracaoId, pedido.Designacao, PermilagemOuLevanta(pedido.Permilagem), tipo,
            pedido.Andar, pedido.CapitalSeguro));

        await _db.SaveChangesAsync(ct);
        return ConsultaDeFracoes.Resumir(fracao);
    }

    public async Task RemoverFracaoAsync(Guid fracaoId, CancellationToken ct = default)
    {
        var condominio = await ComFracoesAsync(ct);

        // Any charge, payment, assembly attendance or vote blocks removal. The checks run in
        // sequence and stop at the first one found.
        var comMovimentos =
            await _db.Encargos.AnyAsync(e => e.FracaoId == fracaoId, ct)
            || await _db.Pagamentos.AnyAsync(p => p.FracaoId == fracaoId, ct)
            || await _db.Set<Presenca>().AnyAsync(p => p.FracaoId == fracaoId, ct)
            || await _db.Set<Voto>().AnyAsync(v => v.FracaoId == fracaoId, ct);

        // Uma fracção que entrou num movimento não sai da contabilidade: corrigem-se os dados da
        // fracção, ou a permilagem e os encargos que lhe seguem deixam de bater certo.
        if (comMovimentos)
            throw new PedidoInvalido(
                "A fracção já tem movimentos ou presenças em assembleia e não pode ser removida. Corrija-lhe os dados.");

        Traducao.Traduzir(() => condominio.RemoverFracao(fracaoId));
        await _db.SaveChangesAsync(ct);
    }

    // ------------------------------------------- o regime de quotas

    /// <summary>
    /// Grava o regime escolhido: uma quota fica como o valor a partir da data de arranque; a
    /// repartução por permilagem fica em percentagem de fundo de reserva. Devolve a quota do
    /// arranque, se a houver.
    /// </summary>
    private static ValorDeQuota? AplicarRegime(Domain.Condominios.Condominio condominio, PedidoDeCondominio pedido)
    {
        switch (pedido.Regime)
        {
            case "ValorFixo":
                if (pedido.Quota is null || pedido.FundoDeReserva is null)
                    throw new PedidoInvalido("No regime de valor fixo, a quota e o fundo de reserva são obrigatórios.");
                // A fixed fee always takes effect from the first day of the start month. For
                // example, a start on 2024-03-15 records the fee from 2024-03-01.
                return condominio.AdoptarQuotaFixa(
                    new DateOnly(pedido.DataDeArranque.Year, pedido.DataDeArranque.Month, 1),
                    pedido.Quota.Value, pedido.FundoDeReserva.Value);

            case "PorPermilagem":
                // When no percentage is sent, 0.10 is used. MudaOArranque compares against the
                // same default, so both must stay equal or an unchanged request will look like a
                // change.
                condominio.AdoptarRateioPorPermilagem(pedido.PercentagemFundoReserva ?? 0.10m);
                return null;

            default:
                throw new PedidoInvalido($"Regime de quotas desconhecido: '{pedido.Regime}'.");
        }
    }

    /// <summary>
    /// Os valores anteriores de cada ano: substituem numa só passagem, para
    /// gravar dois valores para o mesmo ano sem que o segundo apague o
    /// primeiro. Cada ano que entre é um exercício a abrir no arranque.
    /// </summary>
    private static void AplicarValoresAnteriores(Domain.Condominios.Condominio condominio, PedidoDeCondominio pedido) =>
        condominio.DefinirValoresAnteriores((pedido.ValoresAnteriores ?? [])
            .Select(v => (v.Ano, v.Quota, v.FundoDeReserva)).ToList());

    /// <summary>
    /// Os saldos de arranque, a valor na data de arranque. Ficam por
    /// registar os que não vêm no pedido — o seguimento mostra-os como «a registar».
    /// </summary>
    private static void AplicarSaldos(Domain.Condominios.Condominio condominio, PedidoDeCondominio pedido)
    {
        condominio.DefinirSaldoInicial(TipoDeConta.DepositosAOrdem, pedido.SaldoDepositosAOrdem);
        condominio.DefinirSaldoInicial(TipoDeConta.FundoComumDeReserva, pedido.SaldoFundoDeReserva);
        condominio.DefinirSaldoInicial(TipoDeConta.Caixa, pedido.SaldoCaixa);
    }

    /// <summary>O arranque muda quando comeca noutra data, ou o regime nao fica igual.</summary>
    private static bool MudaOArranque(Domain.Condominios.Condominio condominio, PedidoDeCondominio pedido)
    {
        if (condominio.DataDeArranque != pedido.DataDeArranque) return true;

        if (pedido.Regime == "PorPermilagem")
            return condominio.Regime != RegimeDeQuotas.PorPermilagem
                || condominio.PercentagemFundoReserva != (pedido.PercentagemFundoReserva ?? 0.10m);

        // This looks up the fee in force on the requested start date. If none exists, the request
        // counts as a change.
        var quota = condominio.QuotaFixaEm(pedido.DataDeArranque);
        return condominio.Regime != RegimeDeQuotas.ValorFixo
            || quota is null
            || quota.Quota != pedido.Quota
            || quota.FundoDeReserva != pedido.FundoDeReserva;
    }

    /// <summary>
    /// O arranque e o regime de quotas so se mexem enquanto o condominio nao tem quotas emitidas
    /// nem pagamentos: depois, a cobranca ja se fez a partir deles.
    /// </summary>
    private async Task<bool> ArranqueAlteravelAsync(CancellationToken ct) =>
        !await _db.Encargos.AnyAsync(ct)
        && !await _db.Pagamentos.AnyAsync(ct)
        && !await _db.EmissoesDeQuotas.AnyAsync(ct);

    // ------------------------------------- uma leitura à parte

    /// <summary>
    /// A contagem e o controlo das fracções ficam fora da carga do condomínio: este lê-se em todos
    /// os últimos passos do assistente, e uma lista de fracções não tem de seguir com
    /// ele.
    /// </summary>
    private async Task<CondominioDetalhado> DescreverAsync(
        Domain.Condominios.Condominio c, CancellationToken ct)
    {
        // The unit total is a separate count query, so the unit list is never loaded just to
        // describe the condominium. ArranqueAlteravel is recomputed here, so the returned flag
        // reflects the state after saving.
        var totalDeFracoes = await _db.Fracoes.CountAsync(ct);

        return new CondominioDetalhado(
            c.Id, c.Nome, c.Morada, c.Nif?.Valor, c.Iban?.Valor,
            c.DataDeConstituicao, c.DataDeArranque,
            c.Regime == RegimeDeQuotas.ValorFixo ? "ValorFixo" : "PorPermilagem",
            c.PercentagemFundoReserva,
            c.ValoresDeQuota
                .Select(v => new VigenciaDeQuota(v.Desde, v.Quota, v.FundoDeReserva, v.TotalMensal))
                .ToList(),
            c.Contas
                .OrderBy(conta => conta.Tipo)
                .Select(conta => new ContaDoCondominio(
                    conta.Id, conta.Tipo.ToString(), conta.Designacao, conta.SaldoInicial))
                .ToList(),
            totalDeFracoes,
            ArranqueAlteravel: await ArranqueAlteravelAsync(ct));
    }

    private async Task<Domain.Condominios.Condominio?> CarregarAsync(CancellationToken ct, bool rastrear = false)
    {
        // Without a selected condominium there is nothing to load. Callers decide whether that
        // means null or an error.
        if (_condominioAtual.Id == Guid.Empty) return null;

        IQueryable<Domain.Condominios.Condominio> consulta = _db.Condominios
            .Include(c => c.Contas)
            .Include(c => c.ValoresDeQuota)
            .Where(c => c.Id == _condominioAtual.Id);

        // Reads are untracked by default. Only callers that will save ask for tracking.
        return await (rastrear ? consulta : consulta.AsNoTracking()).SingleOrDefaultAsync(ct);
    }

    /// <summary>O condomínio escolhido, com as fracções já carregadas para validar e gravar.</summary>
    private async Task<Domain.Condominios.Condominio> ComFracoesAsync(CancellationToken ct)
    {
        if (_condominioAtual.Id == Guid.Empty)
            throw new PedidoInvalido("Não há condomínio escolhido.");

        // Units are loaded with the condominium because the domain validates designations and
        // permilages against the existing units.
        return await _db.Condominios
            .Include(c => c.Fracoes)
            .Where(c => c.Id == _condominioAtual.Id)
            .SingleOrDefaultAsync(ct)
            ?? throw new PedidoInvalido("O condomínio escolhido já não existe.");
    }

    /// <summary>O NIF é único, salvo no condomínio a alterar.</summary>
    private async Task GarantirQueONifEstaLivreAsync(string nif, CancellationToken ct, Guid? excepto = null)
    {
        // The request text goes through the Nif value type, so the comparison uses the same form
        // that is stored, not the raw input.
        var valor = Domain.Comum.Nif.Criar(nif);

        var existe = await _db.Condominios.AsNoTracking()
            .AnyAsync(c => c.Nif == valor && (excepto == null || c.Id != excepto), ct);

        if (existe) throw new PedidoInvalido($"Já existe um condomínio com o NIF {valor}.");
    }

    /// <summary>O NIF e o IBAN são obrigatórios, e com formato certo.</summary>
    private static void GarantirNifEIban(PedidoDeCondominio pedido)
    {
        if (!Domain.Comum.Nif.TentarCriar(pedido.Nif, out _))
            throw new PedidoInvalido(string.IsNullOrWhiteSpace(pedido.Nif)
                ? "O NIF do condomínio é obrigatório."
                : $"'{pedido.Nif}' não é um NIF válido.");

        if (!Iban.TentarCriar(pedido.Iban, out _))
            throw new PedidoInvalido(string.IsNullOrWhiteSpace(pedido.Iban)
                ? "O IBAN do condomínio é obrigatório."
                : $"'{pedido.Iban}' não é um IBAN válido.");
    }

    /// <summary>
    /// An out-of-range permilage becomes PedidoInvalido, like the other domain violations.
    /// </summary>
    private static Permilagem PermilagemOuLevanta(decimal valor) =>
        Traducao.Traduzir(() => new Permilagem(valor));

    /// <summary>
    /// O tipo vem pelo nome, sem distinguir maiúsculas; um número não serve -- senão
    /// <c>"0"</c> viraria um tipo.
    /// </summary>
    private static TipoFracao TipoOuLevanta(string tipo)
    {
        // Enum.TryParse also accepts numbers and comma-separated lists. IsDefined rejects
        // combinations and undefined values. The int check rejects plain numbers such as "0" even
        // when they match a defined member.
        if (!Enum.TryParse<TipoFracao>(tipo, ignoreCase: true, out var resultado)
            || !Enum.IsDefined(resultado) || int.TryParse(tipo, out _))
            throw new PedidoInvalido($"Tipo de fracção desconhecido: '{tipo}'.");

        return resultado;
    }
}
