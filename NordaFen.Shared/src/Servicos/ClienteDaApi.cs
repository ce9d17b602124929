using System.Net;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using NordaFen.Contracts.Abertura;
using NordaFen.Contracts.Recibos;
using NordaFen.Contracts.Condominos;
using NordaFen.Contracts.Condominios;
using NordaFen.Contracts.Seguros;
using NordaFen.Contracts.ContasCorrentes;
using NordaFen.Contracts.Portal;
using NordaFen.Contracts.Contas;
using NordaFen.Contracts.Autenticacao;
using NordaFen.Contracts.Despesas;
using NordaFen.Contracts.Documentos;
using NordaFen.Contracts.Fracoes;
using NordaFen.Contracts.Orcamentos;
using NordaFen.Contracts.Assembleias;

namespace NordaFen.Shared.Servicos;

/// <summary>
/// O <i>único</i> sítio onde a consola fala com a API.
///
/// Clientes desenhados à mão por página multiplicam o código e as falhas. Aqui fica:
///   - o envio do <b>token</b> em todos os pedidos;
///   - a <b>renovação automática</b> — se o token de acesso já expirou (ou falha com 401) e há
///     um token de renovação, pede um novo e repete-se o pedido uma vez, sem o utilizador dar
///     por nada;
///   - a tradução dos erros da API numa linguagem normal ("credenciais inválidas", "a sessão
///     expirou"), para as páginas não terem de conhecer os códigos HTTP.
/// </summary>
public sealed class ClienteDaApi
{
    private readonly HttpClient _http;
    private readonly EstadoDeSessao _sessao;
    /// <summary>
    /// The semaphore (initial 1, maximum 1) is what stops two requests that got a 401 at the same
    /// moment from spending the same renewal token twice. It belongs to this instance, so it only
    /// coordinates requests made through the same ClienteDaApi.
    /// </summary>
    private readonly SemaphoreSlim _trincoDaRenovacao = new(1, 1);

    public ClienteDaApi(HttpClient http, EstadoDeSessao sessao)
    {
        _http = http;
        _sessao = sessao;
    }

    // -------------------------------------------------------------------------------- autenticação

    public async Task EntrarAsync(string email, string senha, CancellationToken ct = default)
    {
        // Login uses _http directly, without EnviarAsync. There is no token to send yet, and a 401
        // here means wrong credentials, not an expired session, so it must not trigger renewal.
        var resposta = await _http.PostAsJsonAsync(
            "auth/entrar", new PedidoDeEntrada(email, senha), ct);

        // The 401 is translated before GarantirSucessoAsync, which would otherwise only show the
        // numeric code.
        if (resposta.StatusCode == HttpStatusCode.Unauthorized)
            throw new ErroDaApi("Credenciais inválidas, ou a conta está bloqueada por tentativas falhadas.");

        await GarantirSucessoAsync(resposta);
        var corpo = await resposta.Content.ReadFromJsonAsync<RespostaDeEntrada>(ct)
                    ?? throw new ErroDaApi("A API devolveu uma resposta vazia à entrada.");

        // The email is saved with the session along with the response body.
        _sessao.GuardarEntrada(corpo, email);
    }

    /// <summary>
    /// Troca de condomínio, sem passar pela senha outra vez — a API valida o token de
    /// renovação. É o que um utilizador com acesso a mais do que um condomínio faz para
    /// mudar de casa.
    /// </summary>
    public async Task EscolherCondominioAsync(Guid condominioId, CancellationToken ct = default)
    {
        // This goes through EnviarAsync, so it sends the current token and may renew it first. The
        // body is built on each send, so it carries the renewal token as it stands after that renewal.
        var resposta = await EnviarAsync(HttpMethod.Post, "auth/condominio", new Func<HttpContent>(() =>
            JsonContent.Create(new PedidoDeEscolhaDeCondominio(condominioId, _sessao.TokenDeRenovacao ?? ""))), ct);

        // A 403 here means the user no longer has access to the requested condominium. It is not
        // the generic "sessão expirou" message.
        if (resposta.StatusCode == HttpStatusCode.Forbidden)
            throw new ErroDaApi("Já não tem acesso a esse condomínio.");

        await GarantirSucessoAsync(resposta);
        var corpo = await resposta.Content.ReadFromJsonAsync<RespostaDeCondominioEscolhido>(ct)
                    ?? throw new ErroDaApi("A API devolveu uma resposta vazia à escolha de condomínio.");

        // The session only moves to the new condominium once the API confirms it. If anything
        // fails, the previous choice stays in place.
        _sessao.GuardarCondominio(corpo);
    }

    /// <summary>
    /// Sai <i>neste dispositivo</i>: envia o token de renovação para o servidor o anular.
    /// Sem token de renovação não há nada a pedir.
    /// </summary>
    public async Task SairAsync(CancellationToken ct = default)
    {
        // The token is read once into a local. The value sent is the one that was tested, even if
        // the session changes meanwhile.
        var tokenDeRenovacao = _sessao.TokenDeRenovacao;
        if (tokenDeRenovacao is null) return;

        // This posts directly, without a bearer token and without renewal. The server only needs
        // the renewal token in the body to cancel it.
        await GarantirSucessoAsync(await _http.PostAsJsonAsync(
            "auth/sair", new PedidoDeSaida(tokenDeRenovacao), ct));
    }

    // -------------------------------------------------------------------------------- frações

    /// <summary>As frações do condomínio <i>a que o utilizador tem acesso</i>.</summary>
    public async Task<ListaDeFracoes> ListarFracoesAsync(CancellationToken ct = default)
    {
        // Here 401 and 403 are handled explicitly because 404 has its own meaning: the chosen
        // condominium no longer exists.
        var resposta = await EnviarAsync(HttpMethod.Get, "fracoes", null, ct);

        // 401 ou 403: para as páginas, é a mesma coisa que estar de fora: pede-se para entrar.
        if (resposta.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
            throw new ErroDaApi("A sessão expirou. Volte a entrar.");

        if (resposta.StatusCode == HttpStatusCode.NotFound)
            throw new ErroDaApi("O condomínio escolhido já não existe.");

        await GarantirSucessoAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<ListaDeFracoes>(ct)
               ?? throw new ErroDaApi("A API devolveu uma lista vazia.");
    }

    /// <summary>
    /// Acrescenta uma fracção ao condomínio escolhido. Lança <see cref="ErroDaApi"/> com a
    /// mensagem da API se esta a recusar.
    /// </summary>
    public Task<FracaoResumo> AdicionarFracaoAsync(PedidoDeFracao pedido, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<FracaoResumo>(HttpMethod.Post, "fracoes", pedido, ct);

    /// <summary>Altera uma fracção do condomínio escolhido.</summary>
    public Task<FracaoResumo> AlterarFracaoAsync(Guid fracaoId, PedidoDeFracao pedido,
        CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<FracaoResumo>(HttpMethod.Put, $"fracoes/{fracaoId}", pedido, ct);

    /// <summary>
    /// Remove uma fracção. Se a API a recusar, a página mostra a mensagem dela.
    /// </summary>
    public async Task RemoverFracaoAsync(Guid fracaoId, CancellationToken ct = default) =>
        await GarantirEscritaAsync(
            await EnviarAsync(HttpMethod.Delete, $"fracoes/{fracaoId}", null, ct), ct);

    /// <summary>
    /// Cria um condomínio, acrescenta-o aos condomínios da sessão e escolhe-o logo, para o
    /// utilizador ficar com um acesso a ele sem voltar a entrar.
    /// </summary>
    public async Task CriarCondominioAsync(PedidoDeCondominio pedido,
        CancellationToken ct = default)
    {
        // This order matters. The new condominium is added to the session first, then chosen, so
        // EscolherCondominioAsync finds it among the accessible condominiums. If the choice fails,
        // the condominium exists on the server and is already in the session list, but the session
        // stays on the previous choice.
        var criado = await EnviarDeAdministracaoAsync<CondominioCriado>(
            HttpMethod.Post, "condominios", pedido, ct);
        _sessao.AcrescentarCondominio(
            new CondominioAcessivel(criado.Id, criado.Nome, criado.Papel));
        await EscolherCondominioAsync(criado.Id, ct);
    }

    // -------------------------------------------------------------------------------- condomínio

    /// <summary>A identificação do condomínio escolhido.</summary>
    public async Task<CondominioDetalhado> CondominioAtualAsync(
        CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, "condominios/atual", null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<CondominioDetalhado>(ct)
               ?? throw new ErroDaApi("A API não devolveu o condomínio.");
    }

    /// <summary>Altera a identificação do condomínio escolhido.</summary>
    public Task<CondominioDetalhado> AlterarCondominioAsync(
        PedidoDeCondominio pedido, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<CondominioDetalhado>(
            HttpMethod.Put, "condominios/atual", pedido, ct);

    // -------------------------------------------------------------------------------- condóminos

    /// <summary>Os condóminos (<i>pessoas</i>) registados deste condomínio.</summary>
    public async Task<IReadOnlyList<CondominoRegistado>> ListarCondominosAsync(
        CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, "condominos", null, ct);
        await GarantirLeituraAsync(resposta);
        // An empty or null JSON body becomes an empty list, so pages can iterate without checking
        // for null.
        return await resposta.Content.ReadFromJsonAsync<IReadOnlyList<CondominoRegistado>>(ct) ?? [];
    }

    /// <summary>Regista um condómino.</summary>
    public Task<CondominoRegistado> RegistarCondominoAsync(
        PedidoDeRegistoDeCondomino pedido, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<CondominoRegistado>(
            HttpMethod.Post, "condominos", pedido, ct);

    /// <summary>Altera um condómino registado.</summary>
    public Task<CondominoRegistado> AlterarCondominoAsync(
        Guid condominoId, PedidoDeCondomino pedido, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<CondominoRegistado>(
            HttpMethod.Put, $"condominos/{condominoId}", pedido, ct);

    /// <summary>
    /// Remove um condómino. Se a API o recusar, a página mostra a mensagem dela.
    /// </summary>
    public async Task RemoverCondominoAsync(Guid condominoId, CancellationToken ct = default) =>
        await GarantirEscritaAsync(
            await EnviarAsync(HttpMethod.Delete, $"condominos/{condominoId}", null, ct), ct);

    // ---------------------------------------------------------------- titularidade (por fração)

    /// <summary>Os titulares que uma fração teve e tem.</summary>
    public async Task<IReadOnlyList<TitularidadeDaFracao>> TitularidadesAsync(
        Guid fracaoId, CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, $"fracoes/{fracaoId}/titulares", null, ct);
        // A 400 is checked before GarantirLeituraAsync so the API's message reaches the page
        // instead of the generic "A API respondeu 400".
        if (resposta.StatusCode == HttpStatusCode.BadRequest)
            throw new ErroDaApi(await ExtrairMensagemAsync(resposta, ct));
        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<IReadOnlyList<TitularidadeDaFracao>>(ct) ?? [];
    }

    /// <summary>Muda os titulares de uma fração.</summary>
    public Task<IReadOnlyList<TitularidadeDaFracao>> MudarDeTitularAsync(
        Guid fracaoId, PedidoDeTitular pedido, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<IReadOnlyList<TitularidadeDaFracao>>(
            HttpMethod.Post, $"fracoes/{fracaoId}/titulares", pedido, ct);

    /// <summary>Corrige a data de entrada de uma titularidade.</summary>
    public Task<IReadOnlyList<TitularidadeDaFracao>> CorrigirEntradaDeTitularAsync(
        Guid fracaoId, Guid titularidadeId, DateOnly desde, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<IReadOnlyList<TitularidadeDaFracao>>(
            HttpMethod.Put,
            $"fracoes/{fracaoId}/titulares/{titularidadeId}",
            new PedidoDeCorrecaoDeEntrada(desde), ct);

    /// <summary>Desfaz a última mudança de titulares de uma fração.</summary>
    public Task<IReadOnlyList<TitularidadeDaFracao>> DesfazerMudancaDeTitularAsync(
        Guid fracaoId, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<IReadOnlyList<TitularidadeDaFracao>>(
            HttpMethod.Delete, $"fracoes/{fracaoId}/titulares/ultimo", null, ct);

    // -------------------------------------------------------------------------------- abertura

    /// <summary>A abertura do condomínio: as dívidas e os meses pagos anteriores ao arranque.</summary>
    public async Task<AberturaDoCondominio> AberturaAsync(CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, "abertura", null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<AberturaDoCondominio>(ct)
               ?? throw new ErroDaApi("A API não devolveu a abertura.");
    }

    /// <summary>Acrescenta meses em dívida anteriores ao arranque.</summary>
    public Task<IReadOnlyList<DividaDeAbertura>> AcrescentarMesesEmDividaAsync(
        PedidoDeMesesEmDivida pedido, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<IReadOnlyList<DividaDeAbertura>>(
            HttpMethod.Post, "abertura/meses", pedido, ct);

    /// <summary>Acrescenta outra dívida de abertura a uma fração.</summary>
    public Task<DividaDeAbertura> AcrescentarOutraDividaAsync(
        PedidoDeOutraDivida pedido, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<DividaDeAbertura>(
            HttpMethod.Post, "abertura/outras", pedido, ct);

    /// <summary>Alterar o valor de uma dívida de abertura.</summary>
    public Task<DividaDeAbertura> CorrigirValorDeDividaAsync(
        Guid encargoId, decimal valor, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<DividaDeAbertura>(
            HttpMethod.Put, $"abertura/{encargoId}", new PedidoDeValorDeDivida(valor), ct);

    /// <summary>
    /// Meses da quota que <b>já foram pagos antes</b> do condomínio começar a ser gerido aqui.
    /// </summary>
    public Task<MesesPagosAntesDoArranque> AcrescentarMesesPagosAsync(
        PedidoDeMesesPagos pedido, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<MesesPagosAntesDoArranque>(
            HttpMethod.Post, "abertura/meses-pagos", pedido, ct);

    /// <summary>Apaga um lançamento de <i>meses já pagos</i>.</summary>
    public async Task RemoverMesesPagosAsync(Guid pagamentoId, CancellationToken ct = default) =>
        await GarantirEscritaAsync(
            await EnviarAsync(HttpMethod.Delete, $"abertura/meses-pagos/{pagamentoId}", null, ct), ct);

    /// <summary>
    /// Apaga uma dívida de abertura. Se a API a recusar, a página mostra a mensagem dela.
    /// </summary>
    public async Task RemoverDividaDeAberturaAsync(Guid encargoId, CancellationToken ct = default) =>
        await GarantirEscritaAsync(
            await EnviarAsync(HttpMethod.Delete, $"abertura/{encargoId}", null, ct), ct);

    // -------------------------------------------------------------------------------- seguros

    /// <summary>Os seguros que este condomínio já emitiu.</summary>
    public async Task<IReadOnlyList<SeguroEmitido>> ListarSegurosAsync(
        CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, "seguros", null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<IReadOnlyList<SeguroEmitido>>(ct) ?? [];
    }

    /// <summary>A previsão do rateio de um seguro, antes de o emitir.</summary>
    public Task<PrevisaoDoSeguro> PreverSeguroAsync(
        decimal valorTotal, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<PrevisaoDoSeguro>(
            HttpMethod.Post, "seguros/previsao", new PedidoDePrevisaoDoSeguro(valorTotal), ct);

    /// <summary>Regista um seguro.</summary>
    public Task<SeguroEmitido> EmitirSeguroAsync(
        PedidoDeSeguro pedido, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<SeguroEmitido>(HttpMethod.Post, "seguros", pedido, ct);

    /// <summary>
    /// Anula um seguro. Se a API o recusar, a página mostra a mensagem dela.
    /// </summary>
    public Task<SeguroEmitido> AnularSeguroAsync(Guid seguroId, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<SeguroEmitido>(
            HttpMethod.Post, $"seguros/{seguroId}/anulacao", null, ct);

    // -------------------------------------------------------------------------------- recibos

    /// <summary>A proposta de recibo — o que se pode emitir e os avisos.</summary>
    public Task<PropostaDeRecibo> ProporReciboAsync(
        PedidoDePropostaDeRecibo pedido, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<PropostaDeRecibo>(HttpMethod.Post, "recibos/proposta",
            pedido, ct);

    /// <summary>Emitir o recibo.</summary>
    public Task<ReciboEmitido> EmitirReciboAsync(
        PedidoDeRecibo pedido, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<ReciboEmitido>(HttpMethod.Post, "recibos", pedido, ct);

    /// <summary>Os recibos arquivados de um ano.</summary>
    public async Task<IReadOnlyList<ReciboEmitido>> RecibosDoAnoAsync(int ano,
        CancellationToken ct = default)
    {
        // The year goes in the query string as an integer, for example recibos?ano=2024.
        var resposta = await EnviarAsync(HttpMethod.Get, $"recibos?ano={ano}", null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<IReadOnlyList<ReciboEmitido>>(ct) ?? [];
    }

    /// <summary>Anular um recibo com o motivo.</summary>
    public Task<ReciboEmitido> AnularReciboAsync(
        Guid reciboId, string motivo, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<ReciboEmitido>(
            HttpMethod.Post, $"recibos/{reciboId}/anulacao",
            new PedidoDeAnulacaoDeRecibo(motivo), ct);

    /// <summary>Corrigir a <b>data</b> de um recibo arquivado.</summary>
    public Task<ReciboEmitido> CorrigirDataDoReciboAsync(
        Guid reciboId, DateOnly data, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<ReciboEmitido>(
            HttpMethod.Put, $"recibos/{reciboId}/data",
            new PedidoDeCorrecaoDeData(data), ct);

    /// <summary>Perdoar uma dívida, com o <paramref name="motivo"/>.</summary>
    public async Task PerdoarDividaAsync(
        Guid encargoId, string motivo, CancellationToken ct = default) =>
        await GarantirEscritaAsync(
            await EnviarAsync(HttpMethod.Post, $"recibos/dividas/{encargoId}/perdao",
                new PedidoDePerdao(motivo), ct), ct);

    /// <summary>Desfazer o perdão de uma dívida.</summary>
    public async Task DesfazerPerdaoAsync(Guid encargoId, CancellationToken ct = default) =>
        await GarantirEscritaAsync(
            await EnviarAsync(HttpMethod.Delete, $"recibos/dividas/{encargoId}/perdao", null, ct), ct);

    /// <summary>O recibo em PDF.</summary>
    public Task<byte[]> ReciboEmPdfAsync(Guid reciboId, CancellationToken ct = default) =>
        DescarregarAsync($"recibos/{reciboId}/pdf", ct);

    // -------------------------------------------------------------------------------- portal

    /// <summary>
    /// O próprio condómino a ver a <b>sua</b> conta numa só chamada. Um 400 da API chega à
    /// página com a mensagem dela.
    /// </summary>
    public async Task<OMeuPortal> OMeuPortalAsync(CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, "eu", null, ct);

        // A 400 from "eu" carries an explanation, such as this account having no unit, so it is
        // read with ExtrairMensagemAsync before the generic mapping.
        if (resposta.StatusCode == HttpStatusCode.BadRequest)
            throw new ErroDaApi(await ExtrairMensagemAsync(resposta, ct));

        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<OMeuPortal>(ct)
               ?? throw new ErroDaApi("A API devolveu uma resposta vazia.");
    }

    /// <summary>O extrato de <b>uma das minhas</b> frações.</summary>
    public async Task<ExtratoDaFracao> ExtratoDaMinhaFracaoAsync(
        Guid fracaoId, CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, $"eu/fracoes/{fracaoId}/extrato", null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<ExtratoDaFracao>(ct)
               ?? throw new ErroDaApi("A API devolveu uma resposta vazia.");
    }

    /// <summary>O recibo em PDF — só se for <i>meu</i>; um 403 chega à página como
    /// "não tem permissão".</summary>
    public Task<byte[]> PdfDoMeuReciboAsync(Guid reciboId, CancellationToken ct = default) =>
        DescarregarAsync($"eu/recibos/{reciboId}/pdf", ct);

    // -------------------------------------------------------------------------------- convite

    /// <summary>Convidar um condómino para o portal.</summary>
    public Task<ConviteEnviado> ConvidarParaOPortalAsync(
        Guid condominoId, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<ConviteEnviado>(
            HttpMethod.Post, $"condominos/{condominoId}/convite", null, ct);

    /// <summary>Repor a senha do portal a um condómino que a esqueceu.</summary>
    public Task<ConviteEnviado> ReporSenhaDoPortalAsync(
        Guid condominoId, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<ConviteEnviado>(
            HttpMethod.Post, $"condominos/{condominoId}/repor-senha", null, ct);

    /// <summary>Retirar a um condómino o acesso ao portal.</summary>
    public async Task RetirarAcessoAoPortalAsync(Guid condominoId, CancellationToken ct = default) =>
        await GarantirEscritaAsync(
            await EnviarAsync(HttpMethod.Delete, $"condominos/{condominoId}/acesso", null, ct), ct);

    // -------------------------------------------------- primeira utilização

    /// <summary>
    /// Se a instalação está <b>por abrir</b> — sem conta nenhuma. Uma resposta sem sucesso ou
    /// uma falha de ligação à API dão falso.
    /// </summary>
    public async Task<bool> PrimeiraContaDisponivelAsync(CancellationToken ct = default)
    {
        // Only network failures (HttpRequestException) are caught. Cancellation and invalid JSON
        // still propagate.
        try
        {
            var resposta = await _http.GetAsync("auth/primeira-conta", ct);
            // Any non-success status means "not available". This method never throws for an HTTP
            // status.
            if (!resposta.IsSuccessStatusCode) return false;
            var corpo = await resposta.Content.ReadFromJsonAsync<PrimeiraConta>(ct);
            // A null body or Disponivel false both give false.
            return corpo?.Disponivel == true;
        }
        catch (HttpRequestException)
        {
            return false;
        }
    }

    /// <summary>
    /// Criar a <b>primeira conta</b> da instalação, e entrar logo com ela.
    /// </summary>
    public async Task CriarPrimeiraContaAsync(
        string nome, string email, string senha, CancellationToken ct = default)
    {
        // This uses _http directly because there is no session before the first account exists.
        // 400 and 409 bring the API's message, for example when an account already exists.
        await GarantirEscritaAsync(
            await _http.PostAsJsonAsync(
                "auth/primeira-conta", new PedidoDePrimeiraConta(nome, email, senha), ct),
            ct);

        // Acabaram de a escolher — entram logo, em vez de lhes pedir a mesma coisa a seguir.
        await EntrarAsync(email, senha, ct);
    }

    // -------------------------------------------------- a primeira senha

    /// <summary>Definir a senha a partir de um convite.</summary>
    public async Task<SenhaDefinida> DefinirSenhaAsync(
        string convite, string senha, CancellationToken ct = default)
    {
        // Setting a password from an invite has no session either, so it goes straight to _http
        // without a token.
        var resposta = await _http.PostAsJsonAsync(
            "auth/definir-senha", new PedidoDeDefinicaoDeSenha(convite, senha), ct);

        await GarantirEscritaAsync(resposta, ct);
        return await resposta.Content.ReadFromJsonAsync<SenhaDefinida>(ct)
               ?? throw new ErroDaApi("A API devolveu uma resposta vazia.");
    }

    // ---------------------------------------------------------------- resumo das contas

    /// <summary>O resumo financeiro das contas do condomínio.</summary>
    public async Task<ResumoDasContas> ResumoDasContasAsync(CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, "contas", null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<ResumoDasContas>(ct)
               ?? throw new ErroDaApi("A API devolveu uma resposta vazia.");
    }

    /// <summary>O extrato de uma conta entre duas datas.</summary>
    public async Task<ExtratoDaConta> ExtratoDaContaAsync(
        string conta, DateOnly de, DateOnly ate, CancellationToken ct = default)
    {
        // The dates are formatted as yyyy-MM-dd regardless of culture. For example, 5 March 2024
        // becomes de=2024-03-05. The conta value goes into the path without escaping.
        var resposta = await EnviarAsync(
            HttpMethod.Get, $"contas/{conta}/extrato?de={de:yyyy-MM-dd}&ate={ate:yyyy-MM-dd}", null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<ExtratoDaConta>(ct)
               ?? throw new ErroDaApi("A API devolveu uma resposta vazia.");
    }

    /// <summary>Transferência entre contas.</summary>
    public Task<ResumoDasContas> TransferirEntreContasAsync(
        PedidoDeTransferencia pedido, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<ResumoDasContas>(
            HttpMethod.Post, "contas/transferencias", pedido, ct);

    /// <summary>Anular uma transferência.</summary>
    public Task<ResumoDasContas> AnularTransferenciaAsync(
        Guid transferenciaId, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<ResumoDasContas>(
            HttpMethod.Post, $"contas/transferencias/{transferenciaId}/anulacao", null, ct);

    /// <summary>Definir o fundo de reserva <b>na conta DO</b>.</summary>
    public Task<ResumoDasContas> DefinirFundoDeReservaNaDoAsync(
        decimal valor, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<ResumoDasContas>(
            HttpMethod.Put, "contas/fundo-de-reserva-na-do",
            new PedidoDeFundoDeReservaNaDo(valor), ct);

    // -------------------------------------------------------- envio do recibo por e-mail

    public async Task<EstadoDoEmail> EstadoDoEmailAsync(CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, "recibos/email", null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<EstadoDoEmail>(ct)
               ?? throw new ErroDaApi("A API devolveu uma resposta vazia.");
    }

    /// <summary>
    /// The setting applies to the chosen condominium. The response returns the resulting state so
    /// the page can show what the API saved.
    /// </summary>
    public Task<EstadoDoEmail> DefinirEnvioAoEmitirAsync(bool ligado, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<EstadoDoEmail>(
            HttpMethod.Put, "recibos/email", new PedidoDeEnvioAoEmitir(ligado), ct);

    /// <summary>
    /// Reenviar o recibo já emitido — para quem não tinha a opção ligada ao emitir, ou quer
    /// mandar outra vez.
    /// </summary>
    public Task<EnvioPorEmail> EnviarReciboPorEmailAsync(
        Guid reciboId, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<EnvioPorEmail>(
            HttpMethod.Post, $"recibos/{reciboId}/envio", null, ct);

    // ------------------------------------------------- os dados do emitente no recibo PDF

    public async Task<ConfiguracaoDosRecibos> ConfiguracaoDosRecibosAsync(
        CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, "recibos/configuracao", null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<ConfiguracaoDosRecibos>(ct)
               ?? throw new ErroDaApi("A API devolveu uma resposta vazia.");
    }

    /// <summary>
    /// This replaces the issuer details shown on the receipt PDF and returns the configuration as
    /// saved.
    /// </summary>
    public Task<ConfiguracaoDosRecibos> ConfigurarRecibosAsync(
        PedidoDeConfiguracaoDosRecibos pedido, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<ConfiguracaoDosRecibos>(
            HttpMethod.Put, "recibos/configuracao", pedido, ct);

    /// <summary>
    /// Guardar a assinatura/carimbo do condomínio. A imagem vai em <b>base64</b> dentro do
    /// pedido.
    /// </summary>
    public Task<ConfiguracaoDosRecibos> GuardarAssinaturaAsync(
        byte[] imagem, string tipo, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<ConfiguracaoDosRecibos>(
            HttpMethod.Put, "recibos/configuracao/assinatura",
            new PedidoDeAssinatura(tipo, Convert.ToBase64String(imagem)), ct);

    /// <summary>
    /// After removal the API returns the configuration without a signature.
    /// </summary>
    public Task<ConfiguracaoDosRecibos> RemoverAssinaturaAsync(
        CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<ConfiguracaoDosRecibos>(
            HttpMethod.Delete, "recibos/configuracao/assinatura", null, ct);

    /// <summary>
    /// The image comes back as raw bytes. A 403 gives "Não tem permissão para este documento"
    /// through DescarregarAsync.
    /// </summary>
    public Task<byte[]> AssinaturaAsync(CancellationToken ct = default) =>
        DescarregarAsync("recibos/configuracao/assinatura", ct);

    /// <summary>
    /// This is the shared path for operations that change data. A JSON body that reads as null
    /// becomes an ErroDaApi, so callers never receive null.
    /// </summary>
    private async Task<T> EnviarDeAdministracaoAsync<T>(
        HttpMethod metodo, string rota, object? corpo, CancellationToken ct)
    {
        var resposta = await EnviarAsync(metodo, rota, corpo, ct);
        await GarantirEscritaAsync(resposta, ct);
        return await resposta.Content.ReadFromJsonAsync<T>(ct)
               ?? throw new ErroDaApi("A API devolveu uma resposta vazia.");
    }

    /// <summary>403 tem leitura própria aqui: só quem administra o condomínio pode alterar;
    /// 400 e 409 levam a mensagem da API.</summary>
    private static async Task GarantirEscritaAsync(
        HttpResponseMessage resposta, CancellationToken ct)
    {
        // The order is 403 first, then 400/409 with the API's text, and only then the generic
        // case. Moving the generic check earlier would hide the specific messages.
        if (resposta.StatusCode == HttpStatusCode.Forbidden)
            throw new ErroDaApi("Só quem administra o condomínio pode fazer esta alteração.");

        // For 401, nothing is done here. It reaches GarantirSucessoAsync after EnviarAsync has
        // already tried to renew.
        if (resposta.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Conflict)
            throw new ErroDaApi(await ExtrairMensagemAsync(resposta, ct));

        await GarantirSucessoAsync(resposta);
    }

    /// <summary>O resumo das contas correntes do condomínio escolhido.</summary>
    public async Task<ResumoDeContasCorrentes> ResumoDeContasAsync(
        CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, "conta-corrente", null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<ResumoDeContasCorrentes>(ct)
               ?? throw new ErroDaApi("A API devolveu um resumo vazio.");
    }

    /// <summary>O extracto de <b>uma</b> fração do condomínio escolhido.</summary>
    public async Task<ExtratoDaFracao> ExtratoAsync(Guid fracaoId,
        CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, $"conta-corrente/fracoes/{fracaoId}",
            null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<ExtratoDaFracao>(ct)
               ?? throw new ErroDaApi("A API devolveu um extracto vazio.");
    }

    /// <summary>Registar o pagamento de uma quota.</summary>
    public async Task<RespostaDePagamento> RegistarPagamentoAsync(
        PedidoDePagamento pedido, CancellationToken ct = default)
    {
        // Payments use their own messages instead of GarantirEscritaAsync. A 409 falls through to
        // the generic "A API respondeu 409" message.
        var resposta = await EnviarAsync(HttpMethod.Post, "conta-corrente/pagamentos", pedido, ct);

        if (resposta.StatusCode == HttpStatusCode.Forbidden)
            throw new ErroDaApi("Só quem administra o condomínio pode registar pagamentos.");

        if (resposta.StatusCode == HttpStatusCode.BadRequest)
        {
            // Unlike elsewhere, the body is attached raw, without ExtrairMensagemAsync, so a JSON
            // error shows up as JSON.
            var detalhe = await resposta.Content.ReadAsStringAsync(ct);
            throw new ErroDaApi("O pagamento foi recusado. " + detalhe);
        }

        await GarantirSucessoAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<RespostaDePagamento>(ct)
               ?? throw new ErroDaApi("A API não confirmou o pagamento.");
    }

    /// <summary>As emissões de quotas já registadas.</summary>
    public async Task<IReadOnlyList<EmissaoRegistada>> ListarEmissoesAsync(
        CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, "conta-corrente/emissoes", null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<IReadOnlyList<EmissaoRegistada>>(ct) ?? [];
    }

    /// <summary>
    /// Emitir um mês de quotas. Se a API o recusar (400 ou 409), a página mostra a mensagem dela.
    /// </summary>
    public async Task<RespostaDaEmissao> EmitirQuotasAsync(PedidoDeEmissaoDeQuotas pedido,
        CancellationToken ct = default)
    {
        // This is the same order as GarantirEscritaAsync, but with a 403 message specific to
        // quotas.
        var resposta = await EnviarAsync(HttpMethod.Post, "conta-corrente/emissoes", pedido, ct);

        if (resposta.StatusCode == HttpStatusCode.Forbidden)
            throw new ErroDaApi("Só quem administra o condomínio pode emitir quotas.");

        if (resposta.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Conflict)
            throw new ErroDaApi(await ExtrairMensagemAsync(resposta, ct));

        await GarantirSucessoAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<RespostaDaEmissao>(ct)
               ?? throw new ErroDaApi("A API não confirmou a emissão.");
    }

    // -------------------------------------------------------------------------------- orçamentos

    /// <summary>Os orçamentos do condomínio escolhido.</summary>
    public async Task<IReadOnlyList<OrcamentoResumido>> ListarOrcamentosAsync(
        CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, "orcamentos", null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<IReadOnlyList<OrcamentoResumido>>(ct) ?? [];
    }

    /// <summary>
    /// O orçamento de um ano com todas as suas rubricas, ou <b>null</b> se a casa ainda não o
    /// criou.
    /// </summary>
    public async Task<OrcamentoDetalhado?> OrcamentoDoAnoAsync(int ano, CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, $"orcamentos/{ano}", null, ct);

        // The 404 is tested before GarantirLeituraAsync, which would turn it into "Não encontrado
        // neste condomínio". Here a missing budget is a normal state and is returned as null.
        if (resposta.StatusCode == HttpStatusCode.NotFound)
            return null;

        await GarantirLeituraAsync(resposta);
        // This can also be null if the body is an empty JSON value. Callers already handle null.
        return await resposta.Content.ReadFromJsonAsync<OrcamentoDetalhado>(ct);
    }

    /// <summary>Criar o orçamento de um ano.</summary>
    public Task<OrcamentoDetalhado> CriarOrcamentoAsync(int ano, CancellationToken ct = default) =>
        EnviarOrcamentoAsync(HttpMethod.Post, $"orcamentos/{ano}", null, ct);

    /// <summary>Acrescenta uma rubrica ao orçamento de um ano.</summary>
    public Task<OrcamentoDetalhado> AcrescentarRubricaAsync(
        int ano, PedidoDeRubrica pedido, CancellationToken ct = default) =>
        EnviarOrcamentoAsync(HttpMethod.Post, $"orcamentos/{ano}/rubricas", pedido, ct);

    /// <summary>
    /// Retira uma rubrica. Se a API o recusar, a página mostra a mensagem dela.
    /// </summary>
    public Task<OrcamentoDetalhado> RemoverRubricaAsync(
        int ano, Guid rubricaId, CancellationToken ct = default) =>
        EnviarOrcamentoAsync(HttpMethod.Delete, $"orcamentos/{ano}/rubricas/{rubricaId}", null, ct);

    /// <summary>Aprova o orçamento de um ano.</summary>
    public Task<OrcamentoDetalhado> AprovarOrcamentoAsync(
        int ano, PedidoDeAprovacao pedido, CancellationToken ct = default) =>
        EnviarOrcamentoAsync(HttpMethod.Post, $"orcamentos/{ano}/aprovacao", pedido, ct);

    /// <summary>
    /// This handles every write on budgets: create, add rubric, remove rubric, approve. They all
    /// return the full budget, so the page can replace its state with the response.
    /// </summary>
    private async Task<OrcamentoDetalhado> EnviarOrcamentoAsync(
        HttpMethod metodo, string rota, object? corpo, CancellationToken ct)
    {
        var resposta = await EnviarAsync(metodo, rota, corpo, ct);

        if (resposta.StatusCode == HttpStatusCode.Forbidden)
            throw new ErroDaApi("Só quem administra o condomínio pode alterar orçamentos.");

        if (resposta.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Conflict)
            throw new ErroDaApi(await ExtrairMensagemAsync(resposta, ct));

        await GarantirSucessoAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<OrcamentoDetalhado>(ct)
               ?? throw new ErroDaApi("A API não devolveu o orçamento.");
    }

    /// <summary>O aviso de <b>uma</b> fração de uma emissão, em PDF.</summary>
    public Task<byte[]> AvisoDaFracaoAsync(Guid emissaoId, Guid fracaoId,
        CancellationToken ct = default) =>
        DescarregarAsync($"conta-corrente/emissoes/{emissaoId}/avisos/{fracaoId}", ct);

    /// <summary><b>Todos</b> os avisos da emissão num único PDF.</summary>
    public Task<byte[]> AvisosDaEmissaoAsync(Guid emissaoId, CancellationToken ct = default) =>
        DescarregarAsync($"conta-corrente/emissoes/{emissaoId}/avisos", ct);

    /// <summary>
    /// The 403 is translated before GarantirLeituraAsync, which would read it as an expired
    /// session. For a document, 403 means lack of permission over that specific item.
    /// </summary>
    private async Task<byte[]> DescarregarAsync(string rota, CancellationToken ct)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, rota, null, ct);

        if (resposta.StatusCode == HttpStatusCode.Forbidden)
            throw new ErroDaApi("Não tem permissão para este documento.");

        await GarantirLeituraAsync(resposta);
        // The body is returned whole, without checking the content type.
        return await resposta.Content.ReadAsByteArrayAsync(ct);
    }

    /// <summary>
    /// A <b>mensagem</b> da resposta de erro: uma string JSON, ou o primeiro de
    /// <c>errors.pedido</c>; em tudo o resto, o corpo tal como veio. Um corpo que não é JSON
    /// não lança — devolve-se o texto.
    /// </summary>
    private static async Task<string> ExtrairMensagemAsync(
        HttpResponseMessage resposta, CancellationToken ct)
    {
        // The body is read as text once, and that text is the fallback for every branch.
        var corpo = await resposta.Content.ReadAsStringAsync(ct);
        try
        {
            // The JsonDocument is not disposed, and the extracted string does not depend on it. An
            // empty or non-JSON body throws JsonException, which is caught below, and the text is
            // returned as it came.
            var raiz = System.Text.Json.JsonDocument.Parse(corpo).RootElement;
            if (raiz.ValueKind == System.Text.Json.JsonValueKind.String)
                return raiz.GetString() ?? corpo;

            // This matches validation bodies shaped like {"errors":{"pedido":["…"]}}. Only the
            // first message is used, for example ["Data inválida","Valor negativo"] gives "Data
            // inválida". An empty array falls back to the raw body.
            if (raiz.ValueKind == System.Text.Json.JsonValueKind.Object
                && raiz.TryGetProperty("errors", out var erros)
                && erros.ValueKind == System.Text.Json.JsonValueKind.Object
                && erros.TryGetProperty("pedido", out var pedido)
                && pedido.ValueKind == System.Text.Json.JsonValueKind.Array
                && pedido.GetArrayLength() > 0)
                return pedido[0].GetString() ?? corpo;
        }
        catch (System.Text.Json.JsonException) { }
        return corpo;
    }

    /// <summary>O que quase toda a API partilha: tem de se ter acesso a este condomínio.</summary>
    private static async Task GarantirLeituraAsync(HttpResponseMessage resposta)
    {
        // 403 counts as "sessão expirou" here because, for reads, losing access to the condominium
        // means the session needs to be restarted.
        if (resposta.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
            throw new ErroDaApi("A sessão expirou. Volte a entrar.");

        // 404 on reads becomes a generic message. Methods where absence is normal test for 404
        // before calling this.
        if (resposta.StatusCode == HttpStatusCode.NotFound)
            throw new ErroDaApi("Não encontrado neste condomínio.");

        await GarantirSucessoAsync(resposta);
    }

    // -------------------------------------------------------------------------------- despesas

    /// <summary>As despesas de um ano.</summary>
    public async Task<IReadOnlyList<DespesaRegistada>> ListarDespesasAsync(
        int ano, CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, $"despesas/{ano}", null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<IReadOnlyList<DespesaRegistada>>(ct) ?? [];
    }

    /// <summary>
    /// A execução do orçamento de um ano; <b>null</b> se a API não a encontrar.
    /// </summary>
    public async Task<ExecucaoDoOrcamento?> ExecucaoDoAnoAsync(int ano, CancellationToken ct = default)
    {
        // Same as OrcamentoDoAnoAsync: 404 is treated as absence and checked before the generic
        // read mapping.
        var resposta = await EnviarAsync(HttpMethod.Get, $"despesas/{ano}/execucao", null, ct);

        if (resposta.StatusCode == HttpStatusCode.NotFound)
            return null;                                    // sem orçamento aprovado — não é um erro

        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<ExecucaoDoOrcamento>(ct);
    }

    /// <summary>
    /// This creates a new expense and returns it as saved by the API, going through
    /// EnviarDespesaAsync and its permission message.
    /// </summary>
    public Task<DespesaRegistada> LancarDespesaAsync(
        PedidoDeDespesa pedido, CancellationToken ct = default) =>
        EnviarDespesaAsync(HttpMethod.Post, "despesas", pedido, ct);

    /// <summary>Corrigir uma despesa.</summary>
    public Task<DespesaRegistada> CorrigirDespesaAsync(
        Guid despesaId, PedidoDeDespesa pedido, CancellationToken ct = default) =>
        EnviarDespesaAsync(HttpMethod.Put, $"despesas/{despesaId}", pedido, ct);

    /// <summary>
    /// Registar o pagamento de uma despesa lançada, na data e, se indicada, na conta dada.
    /// </summary>
    public Task<DespesaRegistada> PagarDespesaAsync(
        Guid despesaId, DateOnly data, string? conta = null, CancellationToken ct = default) =>
        EnviarDespesaAsync(HttpMethod.Post, $"despesas/{despesaId}/pagamento",
            new PedidoDePagamentoDeDespesa(data, conta), ct);

    /// <summary>
    /// Desfazer o pagamento — a despesa volta a <i>por pagar</i>.
    /// </summary>
    public Task<DespesaRegistada> DesfazerPagamentoDeDespesaAsync(
        Guid despesaId, CancellationToken ct = default) =>
        EnviarDespesaAsync(HttpMethod.Delete, $"despesas/{despesaId}/pagamento", null, ct);

    /// <summary>Anular uma despesa.</summary>
    public Task<DespesaRegistada> AnularDespesaAsync(
        Guid despesaId, CancellationToken ct = default) =>
        EnviarDespesaAsync(HttpMethod.Post, $"despesas/{despesaId}/anulacao", null, ct);

    /// <summary>
    /// This handles every write on expenses. Pay and undo-payment also come through here, so the
    /// 403 says "lançar despesas" for all of them.
    /// </summary>
    private async Task<DespesaRegistada> EnviarDespesaAsync(
        HttpMethod metodo, string rota, object? corpo, CancellationToken ct)
    {
        var resposta = await EnviarAsync(metodo, rota, corpo, ct);

        if (resposta.StatusCode == HttpStatusCode.Forbidden)
            throw new ErroDaApi("Só quem administra o condomínio pode lançar despesas.");

        if (resposta.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Conflict)
            throw new ErroDaApi(await ExtrairMensagemAsync(resposta, ct));

        await GarantirSucessoAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<DespesaRegistada>(ct)
               ?? throw new ErroDaApi("A API não devolveu a despesa.");
    }

    // -------------------------------------------------------------------------------- documentos

    /// <summary>
    /// Os documentos do condomínio escolhido. O conteúdo não vem — é o ficheiro, à parte
    /// (<see cref="FicheiroDoDocumentoAsync"/>).
    /// </summary>
    public async Task<IReadOnlyList<DocumentoArquivado>> ListarDocumentosAsync(
        CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, "documentos", null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<IReadOnlyList<DocumentoArquivado>>(ct) ?? [];
    }

    /// <summary>Os tipos de documento do condomínio.</summary>
    public async Task<IReadOnlyList<TipoDeDocumentoRegistado>> TiposDeDocumentoAsync(
        CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, "documentos/tipos", null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content
            .ReadFromJsonAsync<IReadOnlyList<TipoDeDocumentoRegistado>>(ct) ?? [];
    }

    /// <summary>
    /// Carrega um documento: os metadados do registo (<see cref="PedidoDeDocumento"/>, na parte
    /// <c>"dados"</c> em JSON) e o <b>ficheiro</b> na parte <c>"ficheiro"</c> com o nome e o tipo
    /// MIME de origem. Lança <see cref="ErroDaApi"/> com a mensagem da API se esta o recusar.
    /// </summary>
    public Task<DocumentoArquivado> CarregarDocumentoAsync(
        PedidoDeDocumento pedido, string nomeDoFicheiro, string tipoDeConteudo,
        byte[] conteudo, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<DocumentoArquivado>(
            HttpMethod.Post, "documentos",
            new Func<HttpContent>(() => new MultipartFormDataContent
            {
                { JsonContent.Create(pedido), "dados" },
                { new ByteArrayContent(conteudo)
                    {
                        // An empty or whitespace type becomes application/octet-stream, because
                        // MediaTypeHeaderValue throws on an invalid value.
                        Headers =
                        {
                            ContentType = new MediaTypeHeaderValue(
                                string.IsNullOrWhiteSpace(tipoDeConteudo)
                                    ? "application/octet-stream" : tipoDeConteudo),
                        },
                    },
                    "ficheiro", nomeDoFicheiro
                },
            }), ct);

    /// <summary>Alterar os dados de um documento (o ficheiro não muda).</summary>
    public Task<DocumentoArquivado> AlterarDocumentoAsync(
        Guid documentoId, PedidoDeDocumento pedido, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<DocumentoArquivado>(
            HttpMethod.Put, $"documentos/{documentoId}", pedido, ct);

    /// <summary>Remover um documento.</summary>
    public async Task RemoverDocumentoAsync(Guid documentoId, CancellationToken ct = default) =>
        await GarantirEscritaAsync(
            await EnviarAsync(HttpMethod.Delete, $"documentos/{documentoId}", null, ct), ct);

    /// <summary>O ficheiro original de um documento, em bytes.</summary>
    public Task<byte[]> FicheiroDoDocumentoAsync(Guid documentoId, CancellationToken ct = default) =>
        DescarregarAsync($"documentos/{documentoId}/ficheiro", ct);

    /// <summary>Acrescentar um tipo de documento.</summary>
    public Task<TipoDeDocumentoRegistado> CriarTipoDeDocumentoAsync(
        string nome, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<TipoDeDocumentoRegistado>(
            HttpMethod.Post, "documentos/tipos", new PedidoDeTipoDeDocumento(nome), ct);

    /// <summary>Renomear um tipo de documento.</summary>
    public Task<TipoDeDocumentoRegistado> RenomearTipoDeDocumentoAsync(
        Guid tipoId, string nome, CancellationToken ct = default) =>
        EnviarDeAdministracaoAsync<TipoDeDocumentoRegistado>(
            HttpMethod.Put, $"documentos/tipos/{tipoId}", new PedidoDeTipoDeDocumento(nome), ct);

    /// <summary>
    /// Remover um tipo de documento. Se a API o recusar, a página mostra a mensagem dela.
    /// </summary>
    public async Task RemoverTipoDeDocumentoAsync(Guid tipoId, CancellationToken ct = default) =>
        await GarantirEscritaAsync(
            await EnviarAsync(HttpMethod.Delete, $"documentos/tipos/{tipoId}", null, ct), ct);

    // -------------------------------------------------------------------------------- fornecedores

    /// <summary>Os fornecedores do condomínio.</summary>
    public async Task<IReadOnlyList<FornecedorRegistado>> ListarFornecedoresAsync(
        CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, "fornecedores", null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content
            .ReadFromJsonAsync<IReadOnlyList<FornecedorRegistado>>(ct) ?? [];
    }

    /// <summary>
    /// Registar um fornecedor. Se a API o recusar, a página mostra a mensagem dela.
    /// </summary>
    public Task<FornecedorRegistado> RegistarFornecedorAsync(
        PedidoDeFornecedor pedido, CancellationToken ct = default) =>
        EnviarFornecedorAsync(HttpMethod.Post, "fornecedores", pedido, ct);

    /// <summary>Alterar um fornecedor.</summary>
    public Task<FornecedorRegistado> AlterarFornecedorAsync(
        Guid fornecedorId, PedidoDeFornecedor pedido, CancellationToken ct = default) =>
        EnviarFornecedorAsync(HttpMethod.Put, $"fornecedores/{fornecedorId}", pedido, ct);

    /// <summary><b>Desactivar</b> um fornecedor.</summary>
    public Task<FornecedorRegistado> DesactivarFornecedorAsync(
        Guid fornecedorId, CancellationToken ct = default) =>
        EnviarFornecedorAsync(HttpMethod.Post,
            $"fornecedores/{fornecedorId}/desactivacao", null, ct);

    /// <summary>
    /// This undoes the deactivation by deleting the same resource DesactivarFornecedorAsync creates
    /// with POST.
    /// </summary>
    public Task<FornecedorRegistado> ReactivarFornecedorAsync(
        Guid fornecedorId, CancellationToken ct = default) =>
        EnviarFornecedorAsync(HttpMethod.Delete,
            $"fornecedores/{fornecedorId}/desactivacao", null, ct);

    /// <summary>
    /// The same error order as the other Enviar* helpers: 403, then 400/409 with the API's text,
    /// then the generic case.
    /// </summary>
    private async Task<FornecedorRegistado> EnviarFornecedorAsync(HttpMethod metodo,
        string rota, object? corpo, CancellationToken ct)
    {
        var resposta = await EnviarAsync(metodo, rota, corpo, ct);

        if (resposta.StatusCode == HttpStatusCode.Forbidden)
            throw new ErroDaApi("Só quem administra o condomínio pode mexer nos fornecedores.");

        if (resposta.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Conflict)
            throw new ErroDaApi(await ExtrairMensagemAsync(resposta, ct));

        await GarantirSucessoAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<FornecedorRegistado>(ct)
               ?? throw new ErroDaApi("A API não devolveu o fornecedor.");
    }

    // -------------------------------------------------------------------------------- assembleias

    /// <summary>As assembleias do condomínio.</summary>
    public async Task<IReadOnlyList<AssembleiaResumida>> ListarAssembleiasAsync(
        CancellationToken ct = default)
    {
        var resposta = await EnviarAsync(HttpMethod.Get, "assembleias", null, ct);
        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<IReadOnlyList<AssembleiaResumida>>(ct) ?? [];
    }

    /// <summary>Uma assembleia com tudo o que nela foi tratado; <b>null</b> se não existe.</summary>
    public async Task<AssembleiaDetalhada?> AssembleiaAsync(
        Guid id, CancellationToken ct = default)
    {
        // A missing assembly returns null before the generic read mapping would raise "Não
        // encontrado".
        var resposta = await EnviarAsync(HttpMethod.Get, $"assembleias/{id}", null, ct);

        if (resposta.StatusCode == HttpStatusCode.NotFound)
            return null;

        await GarantirLeituraAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<AssembleiaDetalhada>(ct);
    }

    /// <summary>Convocar uma assembleia.</summary>
    public Task<AssembleiaDetalhada> ConvocarAssembleiaAsync(
        PedidoDeConvocatoria pedido, CancellationToken ct = default) =>
        EnviarAssembleiaAsync(HttpMethod.Post, "assembleias", pedido, ct);

    /// <summary>Acrescentar um ponto à ordem de trabalhos.</summary>
    public Task<AssembleiaDetalhada> AcrescentarPontoAsync(
        Guid id, PedidoDePonto pedido, CancellationToken ct = default) =>
        EnviarAssembleiaAsync(HttpMethod.Post, $"assembleias/{id}/pontos", pedido, ct);

    /// <summary>
    /// This records the attendance of a unit. The response brings the whole assembly, recalculated
    /// by the API.
    /// </summary>
    public Task<AssembleiaDetalhada> RegistarPresencaAsync(
        Guid id, PedidoDePresenca pedido, CancellationToken ct = default) =>
        EnviarAssembleiaAsync(HttpMethod.Post, $"assembleias/{id}/presencas", pedido, ct);

    /// <summary>
    /// Attendance is removed by unit. The fracaoId identifies the row inside the assembly.
    /// </summary>
    public Task<AssembleiaDetalhada> RetirarPresencaAsync(
        Guid id, Guid fracaoId, CancellationToken ct = default) =>
        EnviarAssembleiaAsync(HttpMethod.Delete, $"assembleias/{id}/presencas/{fracaoId}", null, ct);

    /// <summary>Se a API recusar, a página mostra a mensagem dela.</summary>
    public Task<AssembleiaDetalhada> RealizarAssembleiaAsync(
        Guid id, string convocacao, CancellationToken ct = default) =>
        EnviarAssembleiaAsync(HttpMethod.Post, $"assembleias/{id}/realizacao",
            new PedidoDeRealizacao(convocacao), ct);

    /// <summary>
    /// This adds a resolution to the assembly and returns the updated assembly.
    /// </summary>
    public Task<AssembleiaDetalhada> DeliberarAsync(
        Guid id, PedidoDeDeliberacao pedido, CancellationToken ct = default) =>
        EnviarAssembleiaAsync(HttpMethod.Post, $"assembleias/{id}/deliberacoes", pedido, ct);

    /// <summary>
    /// The vote belongs to a specific resolution inside the assembly. Both ids go in the path.
    /// </summary>
    public Task<AssembleiaDetalhada> VotarAsync(Guid id, Guid deliberacaoId,
        PedidoDeVoto pedido, CancellationToken ct = default) =>
        EnviarAssembleiaAsync(HttpMethod.Post, $"assembleias/{id}/deliberacoes/{deliberacaoId}/votos",
            pedido, ct);

    /// <summary>
    /// The cancellation is a POST to a sub-resource, not a DELETE, and it returns the cancelled
    /// assembly.
    /// </summary>
    public Task<AssembleiaDetalhada> AnularAssembleiaAsync(
        Guid id, CancellationToken ct = default) =>
        EnviarAssembleiaAsync(HttpMethod.Post, $"assembleias/{id}/anulacao", null, ct);

    /// <summary>A ata da assembleia, em PDF.</summary>
    public Task<byte[]> ActaAsync(Guid id, CancellationToken ct = default) =>
        DescarregarAsync($"assembleias/{id}/acta", ct);

    /// <summary>
    /// This handles every write on assemblies. Because it returns the full assembly, the page
    /// always shows the state as the API calculated it.
    /// </summary>
    private async Task<AssembleiaDetalhada> EnviarAssembleiaAsync(
        HttpMethod metodo, string rota, object? corpo, CancellationToken ct)
    {
        var resposta = await EnviarAsync(metodo, rota, corpo, ct);

        if (resposta.StatusCode == HttpStatusCode.Forbidden)
            throw new ErroDaApi("Só quem administra o condomínio pode gerir assembleias.");

        if (resposta.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Conflict)
            throw new ErroDaApi(await ExtrairMensagemAsync(resposta, ct));

        await GarantirSucessoAsync(resposta);
        return await resposta.Content.ReadFromJsonAsync<AssembleiaDetalhada>(ct)
               ?? throw new ErroDaApi("A API não devolveu a assembleia.");
    }

    // -------------------------------------------------------------------- envio com renovação

    private async Task<HttpResponseMessage> EnviarAsync(
        HttpMethod metodo, string rota, object? corpo, CancellationToken ct)
    {
        // O acesso já conhecido como expirado não chega a ir à API: renova-se antes.
        if (_sessao.AcessoPorExpirar(DateTimeOffset.UtcNow))
            await RenovarAsync(ct);

        // The first attempt. Any status other than 401, including 403 and failures, goes back to
        // the caller unchanged. Translating them is left to the Garantir* helpers.
        var resposta = await UmaVezAsync(metodo, rota, corpo, ct);

        // 401: o acesso caiu (fronteira entre minutos, relógio descasado, token revogado).
        // Se há token de renovação, renova-se e repete-se o pedido UMA vez — o utilizador nada nota.
        if (resposta.StatusCode != HttpStatusCode.Unauthorized)
            return resposta;

        // If renewal fails, the caller gets the original 401, which GarantirLeituraAsync turns
        // into "a sessão expirou". When RenovarAsync fails at the API it has already cleared the
        // session, so the page sends the user back to log in.
        if (!await RenovarAsync(ct))
            return resposta;

        // The 401 response is disposed before the retry because only the second response is
        // returned, and nobody else would release this one.
        resposta.Dispose();
        // This is the only retry. If the renewed token is also refused, the second 401 goes to the
        // caller and there is no third attempt, so a revoked session cannot cause a loop.
        return await UmaVezAsync(metodo, rota, corpo, ct);
    }

    private async Task<HttpResponseMessage> UmaVezAsync(
        HttpMethod metodo, string rota, object? corpo, CancellationToken ct)
    {
        // The request is disposed when this method returns, together with its content. The
        // returned response is not tied to it and stays readable by the caller.
        using var pedido = new HttpRequestMessage(metodo, rota);

        // The token is read on every attempt, not captured by EnviarAsync. On the retry after a
        // renewal this picks up the new token saved by GuardarRenovacao.
        var token = _sessao.Token;
        // Without a token the request goes out anonymous. Routes that need a session then answer
        // 401, and EnviarAsync tries to renew.
        if (token is not null)
            pedido.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        // Uma FUNÇÃO cria um corpo novo a cada envio — é assim que o pedido se pode repetir
        // sem que o conteúdo anterior fique "consumido" (HttpContent não se pode reutilizar
        // depois de enviado).
        if (corpo is Func<HttpContent> montarCorpo)
            pedido.Content = montarCorpo();
        else if (corpo is not null)
            pedido.Content = JsonContent.Create(corpo, corpo.GetType());

        // The response is returned without checking its status. Each caller decides what 400, 403,
        // 404 and 409 mean for its own operation.
        return await _http.SendAsync(pedido, ct);
    }

    /// <summary>
    /// Uma renovação de cada vez — e reparando se alguma passou à frente enquanto esta
    /// esperava. Vários pedidos podem chegar aqui com o MESMO token de renovação; só o
    /// primeiro o gasta, os outros aproveitam o resultado.
    /// </summary>
    private async Task<bool> RenovarAsync(CancellationToken ct)
    {
        // Se não há nada a renovar, devolve "falso" e o chamador fica com a resposta 401.
        var tentado = _sessao.TokenDeRenovacao;
        // With no renewal token there is nothing to try. The semaphore is not even taken, so
        // anonymous requests never queue behind a renewal.
        if (tentado is null)
            return false;

        // Only one renewal at a time. The cancellation token also cancels the wait, and in that
        // case the semaphore was not acquired, so the finally block is never reached.
        await _trincoDaRenovacao.WaitAsync(ct);
        try
        {
            // Outro pedido renovou enquanto este esperava a vez: não se gasta o token novo.
            if (_sessao.TokenDeRenovacao != tentado)
                return _sessao.Autenticado;

            // This uses _http directly and not EnviarAsync. The renewal call must not go through
            // the expiry and retry logic itself, or a 401 here would try to renew again inside the
            // semaphore.
            var resposta = await _http.PostAsJsonAsync(
                "auth/renovar", new PedidoDeRenovacao(tentado), ct);

            // Any non-success response, not only 401, ends the session. A renewal token the API
            // rejects cannot be reused.
            if (!resposta.IsSuccessStatusCode)
            {
                // After this, TokenDeRenovacao and Autenticado are expected to reflect a session
                // that has ended, so requests still waiting on the semaphore see the token change
                // and return Autenticado instead of trying again.
                _sessao.Sair();               // token de renovação inválido/expirado → volta a entrar
                return false;
            }

            var corpo = await resposta.Content.ReadFromJsonAsync<RespostaDeRenovacao>(ct);
            // A 2xx response with an empty body gives the client no new token to use, so it is
            // treated the same as a refusal.
            if (corpo is null)
            {
                _sessao.Sair();
                return false;
            }

            // The new tokens must be saved before the semaphore is released. Waiting requests
            // compare TokenDeRenovacao against what they tried and rely on seeing this change.
            _sessao.GuardarRenovacao(corpo);
            return true;
        }
        finally
        {
            // The release sits in finally so that an exception or cancellation during the POST
            // cannot leave the semaphore held, which would block every later renewal.
            _trincoDaRenovacao.Release();
        }
    }

    private static async Task GarantirSucessoAsync(HttpResponseMessage resposta)
    {
        if (resposta.IsSuccessStatusCode) return;

        // The body is included so the error carries the API's detail.
        var detalhe = await resposta.Content.ReadAsStringAsync();
        // Trim removes the trailing space when the body is empty. For example, a 500 with no body
        // gives "A API respondeu 500." and a 502 with body "x" gives "A API respondeu 502. x".
        throw new ErroDaApi($"A API respondeu {(int)resposta.StatusCode}. {detalhe}".Trim());
    }
}
