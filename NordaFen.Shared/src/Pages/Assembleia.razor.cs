/*
 * Renders one condominium assembly page from a hand-built render tree. OnParametersSetAsync loads
 * the assembly detail and, for administrators, the list of fractions. BuildRenderTree then draws
 * the header, the capital panel, the agenda, the attendance and the deliberations, showing or
 * hiding edit controls by the assembly's state ("Convocada", "Realizada" or other) and by whether
 * the session is an administrator. Every change goes through Executar, which marks the page busy,
 * calls the API and reloads the whole assembly so server-computed totals appear. The minutes
 * download has its own busy/error handling and does not reload.
 */
using System.Linq.Expressions;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NordaFen.Contracts.Assembleias;
using NordaFen.Contracts.Fracoes;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

/// <summary>A assembleia vista por dentro: os pontos a tratar, as presenças, a
/// realização em primeira ou segunda convocação, as deliberações com os votos de
/// cada fracção e a acta.</summary>
[Route("/assembleias/{AssembleiaId:guid}")]
public class Assembleia : ComponentBase
{
    /// <summary>
    /// Value sent to the API, button label and button class for each voting sense.
    /// ResultadoDaDeliberacao makes one button per entry. The values are the same strings that
    /// Sentido and CorDoVoto switch on.
    /// </summary>
    private static readonly (string Valor, string Etiqueta, string Cor)[] Sentidos =
    [
        ("AFavor", "A favor", "btn-outline-success"),
        ("Contra", "Contra", "btn-outline-danger"),
        ("Abstencao", "Abstém", "btn-outline-secondary"),
    ];

    /// <summary>
    /// Model of the add-item form. It is one instance for the page's whole life, and it is not
    /// replaced after a submit: only Assunto is cleared, so the chosen majority carries over to the
    /// next item.
    /// </summary>
    private readonly Ponto _novoPonto = new();
    /// <summary>
    /// Draft proposal text per agenda item id, kept outside _assembleia so reloads do not wipe it.
    /// Entries are only ever added or overwritten, never removed.
    /// </summary>
    private readonly Dictionary<Guid, string> _textos = [];

    /// <summary>
    /// Null while loading, after a failed or empty load, or when no condominium is chosen.
    /// BuildRenderTree uses null to show the loading/error view instead of the page.
    /// </summary>
    private AssembleiaDetalhada? _assembleia;
    /// <summary>
    /// Loaded only for administrators. While null, Presencas shows the read-only list even when the
    /// meeting is open.
    /// </summary>
    private ListaDeFracoes? _fracoes;
    private string? _erro;
    /// <summary>
    /// True while an API call is in flight. Every action button reads it as its disabled state, so
    /// a second click cannot start a parallel call.
    /// </summary>
    private bool _ocupado;

    [Parameter] public Guid AssembleiaId { get; set; }
    /// <summary>
    /// Set by dependency injection before any lifecycle method runs, hence the null-forgiving
    /// initializer.
    /// </summary>
    [Inject] private ClienteDaApi Api { get; set; } = null!;
    [Inject] private EstadoDeSessao Sessao { get; set; } = null!;
    [Inject] private IDescarregador Descarregador { get; set; } = null!;

    /// <summary>
    /// Editable form state for a new agenda item. The default "Simples" matches the first option of
    /// the select, so an untouched select sends that value.
    /// </summary>
    private sealed class Ponto
    {
        public string Assunto { get; set; } = string.Empty;
        public string Maioria { get; set; } = "Simples";
    }

    /// <summary>
    /// Each helper uses its own fixed range of sequence numbers, so the diff can match elements
    /// between renders. The checks run in order: no condominium, then assembly not yet loaded, then
    /// the full page.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo => titulo.AddContent(2, "Assembleia")));
        builder.CloseComponent();

        // Returns before touching _assembleia. OnParametersSetAsync also skips loading in this
        // case, so nothing else could be shown.
        if (!Sessao.CondominioEscolhido)
        {
            builder.AddMarkupContent(3, "<h1>Assembleia</h1>\n");
            builder.AddMarkupContent(4, "<p>Precisa de escolher um condomínio. <a href=\"/entrar\">Entrar</a></p>");
            return;
        }

        // With no assembly, _erro tells apart a failed or not-found load from a load still in
        // progress.
        if (_assembleia is null)
        {
            builder.AddMarkupContent(5, "<h1>Assembleia</h1>");
            if (_erro is not null)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "alert alert-danger");
                builder.AddAttribute(8, "role", "alert");
                builder.AddContent(9, _erro);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(10, "<p><em>A carregar…</em></p>");
            }

            builder.AddMarkupContent(11, "<a class=\"btn btn-secondary\" href=\"/assembleias\">Voltar</a>");
            return;
        }

        var assembleia = _assembleia;
        // The "mesa" is open only to an administrator while the assembly is still "Convocada".
        // That condition alone gates the item form, the attendance editing and the realize and
        // cancel buttons.
        var convocada = assembleia.Estado == "Convocada";
        var administrador = Sessao.EAdministrador;
        var mesaAberta = convocada && administrador;

        Cabecalho(builder, assembleia);

        // Here the alert reports a failed action on a loaded page. Executar leaves the previous
        // _assembleia in place when the call or the reload throws, so the page stays usable.
        if (_erro is not null)
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "alert alert-danger");
            builder.AddAttribute(36, "role", "alert");
            builder.AddContent(37, _erro);
            builder.CloseElement();
        }

        QuadroDoCapital(builder, assembleia, mesaAberta);
        OrdemDeTrabalhos(builder, assembleia);

        if (mesaAberta)
        {
            FormularioDePonto(builder);
        }

        Presencas(builder, assembleia, mesaAberta);

        // Deliberation cards appear only once the assembly has been realized. Each agenda item
        // gets one card, whether or not it has been voted.
        if (assembleia.Estado == "Realizada")
        {
            builder.AddMarkupContent(189, "<h2 class=\"h5\">Deliberações</h2>");
            foreach (var ponto in assembleia.Pontos)
            {
                CartaoDoPonto(builder, assembleia, ponto, administrador);
            }
        }

        // The back link is always shown. The cancel button appears only while the mesa is open.
        builder.AddMarkupContent(270, "<a class=\"btn btn-secondary\" href=\"/assembleias\">Voltar</a>");
        if (mesaAberta)
        {
            builder.OpenElement(271, "button");
            builder.AddAttribute(272, "class", "btn btn-outline-danger ms-2");
            builder.AddAttribute(273, "disabled", _ocupado);
            builder.AddAttribute(274, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AnularAsync));
            builder.AddContent(275, "Anular assembleia");
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Header line. Hora is formatted with an escaped literal h, so 21:30 shows as "21h30". The
    /// state badge is green for "Realizada", grey for "Anulada" and blue for any other value,
    /// including "Convocada".
    /// </summary>
    private static void Cabecalho(RenderTreeBuilder builder, AssembleiaDetalhada assembleia)
    {
        builder.OpenElement(12, "h1");
        builder.AddContent(13, "Assembleia ");
        builder.AddContent(14, Assembleias.Tipo(assembleia.Tipo).ToLowerInvariant());
        builder.CloseElement();

        builder.OpenElement(16, "p");
        builder.AddAttribute(17, "class", "text-muted");
        builder.AddContent(18, assembleia.Data.ToString("dd/MM/yyyy"));
        builder.AddMarkupContent(19, " às ");
        builder.AddContent(20, assembleia.Hora.ToString("HH\\hmm"));
        builder.AddMarkupContent(21, " · ");
        builder.AddContent(22, assembleia.Local);
        builder.AddMarkupContent(23, " · convocada em ");
        builder.AddContent(24, assembleia.DataDaConvocatoria.ToString("dd/MM/yyyy"));
        builder.AddMarkupContent(25, " ");

        var corDoEstado = assembleia.Estado switch
        {
            "Realizada" => "bg-success",
            "Anulada" => "bg-secondary",
            _ => "bg-primary",
        };
        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", $"badge {corDoEstado} ms-2");
        builder.AddContent(28, assembleia.Estado);
        builder.CloseElement();

        // Shown only when the server reports which call was used. For example, "Primeira" renders
        // as "em primeira convocação".
        if (assembleia.ConvocacaoUtilizada is { } convocacao)
        {
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "ms-1");
            builder.AddContent(31, "em ");
            builder.AddContent(32, convocacao.ToLowerInvariant());
            builder.AddMarkupContent(33, " convocação");
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Capital panel. Permilagem values use the "0.####" format: up to four decimals and no
    /// trailing zeros, so 512.5000 shows as 512.5 with the current culture's separator. The
    /// thresholds beside the badges are fixed text; the quorum flags come from the server. The
    /// right-hand column shows the realize buttons while the mesa is open, the minutes button once
    /// the assembly is realized, and nothing otherwise.
    /// </summary>
    private void QuadroDoCapital(RenderTreeBuilder builder, AssembleiaDetalhada assembleia, bool mesaAberta)
    {
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "card mb-4");
        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "card-body");
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "row align-items-center");

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "col-md-4");
        builder.AddMarkupContent(46, "<h2 class=\"h6 text-muted mb-1\">Capital presente</h2>\n");
        builder.OpenElement(47, "p");
        builder.AddAttribute(48, "class", "h3 mb-0");
        builder.AddContent(49, assembleia.PermilagemPresente.ToString("0.####"));
        builder.AddMarkupContent(50, " ‰");
        builder.CloseElement();
        builder.AddMarkupContent(52, "<p class=\"small text-muted mb-0\">de 1000 ‰</p>");
        builder.CloseElement();

        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "col-md-4");
        builder.OpenElement(56, "p");
        builder.AddAttribute(57, "class", "mb-1");
        builder.OpenElement(58, "span");
        // The badge turns green only when the server says quorum for first call is met.
        builder.AddAttribute(59, "class", "badge " + (assembleia.TemQuorumEmPrimeira ? "bg-success" : "bg-light text-dark border"));
        builder.AddContent(60, "1.ª convocação");
        builder.CloseElement();
        builder.AddMarkupContent(61, " ");
        builder.AddMarkupContent(62, "<span class=\"small text-muted ms-1\">mais de 500 ‰</span>");
        builder.CloseElement();
        builder.OpenElement(64, "p");
        builder.AddAttribute(65, "class", "mb-0");
        builder.OpenElement(66, "span");
        builder.AddAttribute(67, "class", "badge " + (assembleia.TemQuorumEmSegunda ? "bg-success" : "bg-light text-dark border"));
        builder.AddContent(68, "2.ª convocação");
        builder.CloseElement();
        builder.AddMarkupContent(69, " ");
        builder.AddMarkupContent(70, "<span class=\"small text-muted ms-1\">pelo menos 250 ‰</span>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "col-md-4 text-md-end");
        if (mesaAberta)
        {
            builder.OpenElement(74, "button");
            builder.AddAttribute(75, "class", "btn btn-primary btn-sm me-1");
            // Realizing in first call needs both an idle page and the first-call quorum flag. The
            // second-call button below applies the same rule with its own flag.
            builder.AddAttribute(76, "disabled", _ocupado || !assembleia.TemQuorumEmPrimeira);
            builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RealizarAsync("Primeira")));
            builder.AddContent(78, "Realizar em 1.ª");
            builder.CloseElement();
            builder.AddMarkupContent(79, " ");
            builder.OpenElement(80, "button");
            builder.AddAttribute(81, "class", "btn btn-outline-primary btn-sm");
            builder.AddAttribute(82, "disabled", _ocupado || !assembleia.TemQuorumEmSegunda);
            builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RealizarAsync("Segunda")));
            builder.AddContent(84, "Realizar em 2.ª");
            builder.CloseElement();
        }
        else if (assembleia.Estado == "Realizada")
        {
            builder.OpenElement(85, "button");
            builder.AddAttribute(86, "class", "btn btn-outline-secondary btn-sm");
            builder.AddAttribute(87, "disabled", _ocupado);
            builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DescarregarActaAsync));
            builder.AddContent(89, _ocupado ? "A gerar…" : "Acta (PDF)");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Numbered agenda list. Items with a majority other than "Simples" get a badge carrying the
    /// text from Maioria.
    /// </summary>
    private static void OrdemDeTrabalhos(RenderTreeBuilder builder, AssembleiaDetalhada assembleia)
    {
        builder.AddMarkupContent(90, "<h2 class=\"h5\">Ordem de trabalhos</h2>");
        // An empty agenda shows a notice instead of an empty list.
        if (assembleia.Pontos.Count == 0)
        {
            builder.AddMarkupContent(91, "<p class=\"text-muted\">Ainda não há pontos. Sem ordem de trabalhos a assembleia não se realiza.</p>");
            return;
        }

        builder.OpenElement(92, "ol");
        builder.AddAttribute(93, "class", "mb-3");
        foreach (var ponto in assembleia.Pontos)
        {
            builder.OpenElement(94, "li");
            builder.AddContent(95, ponto.Assunto);
            if (ponto.MaioriaExigida != "Simples")
            {
                builder.OpenElement(96, "span");
                builder.AddAttribute(97, "class", "badge bg-warning text-dark ms-1");
                builder.AddContent(98, Maioria(ponto.MaioriaExigida));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Add-item form bound to _novoPonto. OnValidSubmit runs AcrescentarPontoAsync. The
    /// ChildContent fragment ignores its EditContext argument and reads _novoPonto directly.
    /// </summary>
    private void FormularioDePonto(RenderTreeBuilder builder)
    {
        builder.OpenComponent<EditForm>(99);
        builder.AddAttribute(100, "Model", _novoPonto);
        builder.AddAttribute(101, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, AcrescentarPontoAsync));
        builder.AddAttribute(102, "class", "row g-2 align-items-end col-lg-9 mb-4");
        builder.AddAttribute(103, "ChildContent", (RenderFragment<EditContext>)(_ => formulario =>
        {
            formulario.OpenElement(104, "div");
            formulario.AddAttribute(105, "class", "col-12 col-md-7");
            formulario.AddMarkupContent(106, "<label class=\"form-label\" for=\"assunto\">Assunto</label>\n");
            formulario.OpenComponent<InputText>(107);
            formulario.AddAttribute(108, "id", "assunto");
            formulario.AddAttribute(109, "class", "form-control");
            formulario.AddAttribute(110, "Value", _novoPonto.Assunto);
            formulario.AddAttribute(111, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => { _novoPonto.Assunto = valor; }));
            // The input components need ValueExpression to identify the bound field and throw
            // without it. The select below needs it too.
            formulario.AddAttribute(112, "ValueExpression", (Expression<Func<string>>)(() => _novoPonto.Assunto));
            formulario.CloseComponent();
            formulario.CloseElement();

            formulario.OpenElement(114, "div");
            formulario.AddAttribute(115, "class", "col-8 col-md-3");
            formulario.AddMarkupContent(116, "<label class=\"form-label\" for=\"maioria\">Maioria exigida</label>\n");
            formulario.OpenComponent<InputSelect<string>>(117);
            formulario.AddAttribute(118, "id", "maioria");
            formulario.AddAttribute(119, "class", "form-select");
            formulario.AddAttribute(120, "Value", _novoPonto.Maioria);
            formulario.AddAttribute(121, "ValueChanged", EventCallback.Factory.Create<string>(this, valor => { _novoPonto.Maioria = valor; }));
            formulario.AddAttribute(122, "ValueExpression", (Expression<Func<string>>)(() => _novoPonto.Maioria));
            // Option values must be the same strings that Maioria switches on and that the API
            // receives.
            formulario.AddAttribute(123, "ChildContent", (RenderFragment)(opcoes =>
            {
                opcoes.AddMarkupContent(124, "<option value=\"Simples\">Simples</option>\n");
                opcoes.AddMarkupContent(125, "<option value=\"DoisTercos\">Dois terços</option>\n");
                opcoes.AddMarkupContent(126, "<option value=\"Unanimidade\">Unanimidade</option>");
            }));
            formulario.CloseComponent();
            formulario.CloseElement();

            formulario.OpenElement(128, "div");
            formulario.AddAttribute(129, "class", "col-4 col-md-2");
            formulario.OpenElement(130, "button");
            formulario.AddAttribute(131, "class", "btn btn-secondary w-100");
            formulario.AddAttribute(132, "type", "submit");
            formulario.AddAttribute(133, "disabled", _ocupado);
            formulario.AddContent(134, "Juntar");
            formulario.CloseElement();
            formulario.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Attendance. The heading count is the number of presences. Administrators with an open mesa
    /// and loaded fractions get a table of every fraction with mark/withdraw buttons; anyone else
    /// gets a one-line summary or a "nobody" notice.
    /// </summary>
    private void Presencas(RenderTreeBuilder builder, AssembleiaDetalhada assembleia, bool mesaAberta)
    {
        builder.OpenElement(135, "h2");
        builder.AddAttribute(136, "class", "h5");
        builder.AddMarkupContent(137, "Presenças (");
        builder.AddContent(138, assembleia.Presencas.Count);
        builder.AddContent(139, ")");
        builder.CloseElement();

        if (mesaAberta && _fracoes is not null)
        {
            builder.AddMarkupContent(140, "<p class=\"text-muted small\">Marque quem está na sala. O capital presente acima actualiza-se.</p>\n");
            builder.OpenElement(141, "div");
            builder.AddAttribute(142, "class", "table-responsive mb-4");
            builder.OpenElement(143, "table");
            builder.AddAttribute(144, "class", "table table-sm align-middle col-lg-8");
            builder.AddMarkupContent(145, "<thead><tr><th scope=\"col\">Fracção</th>\n<th scope=\"col\" class=\"text-end\">Permilagem</th>\n<th scope=\"col\">Presente</th>\n<th scope=\"col\"></th></tr></thead>\n");
            builder.OpenElement(146, "tbody");
            foreach (var fracao in _fracoes.Fracoes)
            {
                // Assumes at most one presence per fraction. SingleOrDefault throws if the server
                // returns two presences with the same FracaoId.
                var presenca = assembleia.Presencas.SingleOrDefault(p => p.FracaoId == fracao.Id);

                builder.OpenElement(147, "tr");
                // A null attribute value is left out of the markup, so absent rows get no class.
                builder.AddAttribute(148, "class", presenca is not null ? "table-success" : null);
                builder.OpenElement(149, "th");
                builder.AddAttribute(150, "scope", "row");
                builder.AddContent(151, fracao.Designacao);
                builder.CloseElement();

                builder.OpenElement(153, "td");
                builder.AddAttribute(154, "class", "text-end");
                builder.AddContent(155, fracao.Permilagem.ToString("0.####"));
                builder.CloseElement();

                builder.OpenElement(157, "td");
                if (presenca is null)
                {
                    builder.AddMarkupContent(158, "<span class=\"text-muted\">—</span>");
                }
                else
                {
                    builder.OpenElement(159, "span");
                    builder.AddContent(160, presenca.PorProcuracao ? "por procuração" : "própria");
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(162, "td");
                builder.AddAttribute(163, "class", "text-end");
                if (presenca is null)
                {
                    builder.OpenElement(164, "button");
                    builder.AddAttribute(165, "type", "button");
                    builder.AddAttribute(166, "class", "btn btn-sm btn-outline-success me-1");
                    builder.AddAttribute(167, "disabled", _ocupado);
                    // foreach gives a fresh fracao per iteration, so each lambda targets its own
                    // row's fraction. false records own attendance, and the next button passes
                    // true for attendance by proxy.
                    builder.AddAttribute(168, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MarcarAsync(fracao.Id, false)));
                    builder.AddContent(169, "Presente");
                    builder.CloseElement();
                    builder.AddMarkupContent(170, " ");
                    builder.OpenElement(171, "button");
                    builder.AddAttribute(172, "type", "button");
                    builder.AddAttribute(173, "class", "btn btn-sm btn-outline-secondary");
                    builder.AddAttribute(174, "disabled", _ocupado);
                    builder.AddAttribute(175, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MarcarAsync(fracao.Id, true)));
                    builder.AddMarkupContent(176, "Procuração");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(177, "button");
                    builder.AddAttribute(178, "type", "button");
                    builder.AddAttribute(179, "class", "btn btn-sm btn-outline-danger");
                    builder.AddAttribute(180, "disabled", _ocupado);
                    // Withdrawing removes the presence by fraction id. The reload in Executar then
                    // updates the capital panel and the row colour.
                    builder.AddAttribute(181, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RetirarAsync(fracao.Id)));
                    builder.AddContent(182, "Retirar");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (assembleia.Presencas.Count > 0)
        {
            builder.OpenElement(183, "p");
            builder.AddAttribute(184, "class", "mb-4");
            builder.AddContent(185, string.Join(" · ", assembleia.Presencas.Select(p =>
                $"{p.Fracao} ({p.Permilagem:0.####} ‰){(p.PorProcuracao ? " *" : "")}")));
            if (assembleia.Presencas.Any(p => p.PorProcuracao))
            {
                builder.AddMarkupContent(186, "<br>\n");
                builder.AddMarkupContent(187, "<span class=\"small text-muted\">* representada por procuração.</span>");
            }
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(188, "<p class=\"text-muted mb-4\">Ninguém registado.</p>");
        }
    }

    /// <summary>
    /// One card per agenda item. It looks up that item's deliberation, assuming at most one per
    /// item, since SingleOrDefault throws on duplicates. The border is absent before a vote, green
    /// when approved and red when rejected. With no deliberation, only administrators get the
    /// proposal input; otherwise everyone sees the totals.
    /// </summary>
    private void CartaoDoPonto(RenderTreeBuilder builder, AssembleiaDetalhada assembleia, PontoDaAssembleia ponto, bool administrador)
    {
        var deliberacao = assembleia.Deliberacoes.SingleOrDefault(d => d.PontoId == ponto.Id);
        var contorno = deliberacao is null ? null : deliberacao.Aprovada ? "border-success" : "border-danger";

        builder.OpenElement(190, "div");
        builder.AddAttribute(191, "class", "card mb-3 " + contorno);
        builder.OpenElement(192, "div");
        builder.AddAttribute(193, "class", "card-body");

        builder.OpenElement(194, "div");
        builder.AddAttribute(195, "class", "d-flex justify-content-between align-items-start");
        builder.OpenElement(196, "h3");
        builder.AddAttribute(197, "class", "h6 mb-1");
        builder.AddContent(198, "Ponto ");
        builder.AddContent(199, ponto.Numero);
        builder.AddMarkupContent(200, " — ");
        builder.AddContent(201, ponto.Assunto);
        builder.CloseElement();
        if (deliberacao is not null)
        {
            builder.OpenElement(202, "span");
            builder.AddAttribute(203, "class", "badge " + (deliberacao.Aprovada ? "bg-success" : "bg-danger"));
            builder.AddContent(204, deliberacao.Aprovada ? "Aprovada" : "Rejeitada");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(206, "p");
        builder.AddAttribute(207, "class", "small text-muted");
        builder.AddContent(208, "Maioria exigida: ");
        builder.AddContent(209, Maioria(ponto.MaioriaExigida));
        builder.CloseElement();

        if (deliberacao is null)
        {
            if (administrador)
            {
                PropostaAVotacao(builder, ponto);
            }
        }
        else
        {
            ResultadoDaDeliberacao(builder, assembleia, deliberacao, administrador);
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Proposal input and vote button for an item not yet voted. The input is not two-way bound: it
    /// renders the draft from _textos, and onchange stores the text when the field commits, so
    /// DeliberarAsync reads it from _textos rather than from the DOM.
    /// </summary>
    private void PropostaAVotacao(RenderTreeBuilder builder, PontoDaAssembleia ponto)
    {
        builder.OpenElement(210, "div");
        builder.AddAttribute(211, "class", "row g-2 align-items-end");
        builder.OpenElement(212, "div");
        builder.AddAttribute(213, "class", "col-md-9");
        builder.OpenElement(214, "label");
        builder.AddAttribute(215, "class", "form-label");
        // The id includes the item id so each label points at its own input when several cards are
        // on screen.
        builder.AddAttribute(216, "for", $"texto-{ponto.Id}");
        builder.AddMarkupContent(217, "Proposta a votação");
        builder.CloseElement();
        builder.OpenElement(219, "input");
        builder.AddAttribute(220, "id", $"texto-{ponto.Id}");
        builder.AddAttribute(221, "class", "form-control");
        builder.AddAttribute(222, "value", ObterTexto(ponto.Id));
        builder.AddAttribute(223, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => GuardarTexto(ponto.Id, e.Value?.ToString())));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(225, "div");
        builder.AddAttribute(226, "class", "col-md-3");
        builder.OpenElement(227, "button");
        builder.AddAttribute(228, "class", "btn btn-primary w-100");
        builder.AddAttribute(229, "disabled", _ocupado);
        builder.AddAttribute(230, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeliberarAsync(ponto.Id)));
        builder.AddMarkupContent(231, "Pôr a votação");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Shows the proposal text and the three totals in permilagem. Administrators also get one box
    /// per present fraction. A fraction that has voted shows a coloured badge for its sense; one
    /// that has not shows three vote buttons built from Sentidos. Absent fractions get no box, so
    /// only present fractions can vote from here.
    /// </summary>
    private void ResultadoDaDeliberacao(RenderTreeBuilder builder, AssembleiaDetalhada assembleia, DeliberacaoDaAssembleia deliberacao, bool administrador)
    {
        builder.OpenElement(232, "p");
        builder.AddAttribute(233, "class", "mb-2");
        builder.AddContent(234, deliberacao.Texto);
        builder.CloseElement();

        builder.OpenElement(235, "p");
        builder.AddAttribute(236, "class", "small mb-2");
        builder.OpenElement(237, "span");
        builder.AddAttribute(238, "class", "text-success");
        builder.AddContent(239, "A favor ");
        builder.AddContent(240, deliberacao.AFavor.ToString("0.####"));
        builder.AddMarkupContent(241, " ‰");
        builder.CloseElement();
        builder.AddMarkupContent(242, " · ");
        builder.OpenElement(243, "span");
        builder.AddAttribute(244, "class", "text-danger");
        builder.AddContent(245, "Contra ");
        builder.AddContent(246, deliberacao.Contra.ToString("0.####"));
        builder.AddMarkupContent(247, " ‰");
        builder.CloseElement();
        builder.AddMarkupContent(248, " · ");
        builder.OpenElement(249, "span");
        builder.AddAttribute(250, "class", "text-muted");
        builder.AddMarkupContent(251, "Abstenções ");
        builder.AddContent(252, deliberacao.Abstencao.ToString("0.####"));
        builder.AddMarkupContent(253, " ‰");
        builder.CloseElement();
        builder.CloseElement();

        if (!administrador)
        {
            return;
        }

        builder.OpenElement(254, "div");
        builder.AddAttribute(255, "class", "d-flex flex-wrap gap-2");
        foreach (var presenca in assembleia.Presencas)
        {
            // A vote is matched to a presence by fraction id. More than one vote for the same
            // fraction would make SingleOrDefault throw.
            var voto = deliberacao.Votos.SingleOrDefault(v => v.FracaoId == presenca.FracaoId);

            builder.OpenElement(256, "div");
            builder.AddAttribute(257, "class", "border rounded px-2 py-1");
            builder.OpenElement(258, "span");
            builder.AddAttribute(259, "class", "small fw-semibold");
            builder.AddContent(260, presenca.Fracao);
            builder.CloseElement();
            if (voto is not null)
            {
                builder.OpenElement(261, "span");
                builder.AddAttribute(262, "class", "badge " + CorDoVoto(voto.Sentido) + " ms-1");
                builder.AddContent(263, Sentido(voto.Sentido));
                builder.CloseElement();
            }
            else
            {
                foreach (var (valor, etiqueta, cor) in Sentidos)
                {
                    builder.OpenElement(264, "button");
                    builder.AddAttribute(265, "type", "button");
                    builder.AddAttribute(266, "class", "btn btn-sm " + cor + " ms-1");
                    builder.AddAttribute(267, "disabled", _ocupado);
                    // The lambda captures this iteration's presenca and valor. Each button sends
                    // its own fraction and sense to the current deliberation.
                    builder.AddAttribute(268, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VotarAsync(deliberacao.Id, presenca.FracaoId, valor)));
                    builder.AddContent(269, etiqueta);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Runs on first load and again whenever AssembleiaId changes. It clears the old data first so
    /// the loading view shows instead of the previous assembly. A null result is treated as not
    /// found in the chosen condominium. Only ErroDaApi is turned into a message; other exceptions
    /// propagate. _fracoes is fetched only for administrators and is not reloaded by later actions.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (!Sessao.CondominioEscolhido)
        {
            return;
        }

        _assembleia = null;
        _erro = null;
        try
        {
            _assembleia = await Api.AssembleiaAsync(AssembleiaId);
            if (_assembleia is null)
            {
                _erro = "Essa assembleia não existe neste condomínio.";
                return;
            }

            if (Sessao.EAdministrador)
            {
                _fracoes = await Api.ListarFracoesAsync();
            }
        }
        catch (ErroDaApi exc)
        {
            _erro = exc.Message;
        }
    }

    /// <summary>
    /// Returns an empty string for an item with no draft, so the input and the vote request never
    /// get null.
    /// </summary>
    private string ObterTexto(Guid pontoId) =>
        _textos.GetValueOrDefault(pontoId, string.Empty);

    /// <summary>
    /// A null event value is stored as an empty string.
    /// </summary>
    private void GuardarTexto(Guid pontoId, string? texto) =>
        _textos[pontoId] = texto ?? string.Empty;

    /// <summary>
    /// Assunto is cleared only after the API call succeeds, because an exception skips that line. A
    /// rejected item keeps its typed text for correction.
    /// </summary>
    private Task AcrescentarPontoAsync() => Executar(async () =>
    {
        await Api.AcrescentarPontoAsync(AssembleiaId, new PedidoDePonto(_novoPonto.Assunto, _novoPonto.Maioria));
        _novoPonto.Assunto = string.Empty;
    });

    private Task MarcarAsync(Guid fracaoId, bool porProcuracao) =>
        Executar(() => Api.RegistarPresencaAsync(AssembleiaId, new PedidoDePresenca(fracaoId, porProcuracao)));

    private Task RetirarAsync(Guid fracaoId) =>
        Executar(() => Api.RetirarPresencaAsync(AssembleiaId, fracaoId));

    private Task RealizarAsync(string convocacao) =>
        Executar(() => Api.RealizarAssembleiaAsync(AssembleiaId, convocacao));

    /// <summary>
    /// Sends whatever draft is stored for the item, which may be empty when nothing was typed.
    /// </summary>
    private Task DeliberarAsync(Guid pontoId) =>
        Executar(() => Api.DeliberarAsync(AssembleiaId, new PedidoDeDeliberacao(pontoId, ObterTexto(pontoId))));

    private Task VotarAsync(Guid deliberacaoId, Guid fracaoId, string sentido) =>
        Executar(() => Api.VotarAsync(AssembleiaId, deliberacaoId, new PedidoDeVoto(fracaoId, sentido)));

    private Task AnularAsync() => Executar(() => Api.AnularAssembleiaAsync(AssembleiaId));

    /// <summary>
    /// Downloads the minutes without reloading the assembly. The file name comes from the assembly
    /// date in year-month-day form, as in acta-YYYY-MM-DD.pdf. The button only exists once
    /// _assembleia is loaded and realized, which is why the null-forgiving operator is used. Busy
    /// is cleared in finally even if saving fails.
    /// </summary>
    private async Task DescarregarActaAsync()
    {
        _erro = null;
        _ocupado = true;
        try
        {
            var pdf = await Api.ActaAsync(AssembleiaId);
            var nome = $"acta-{_assembleia!.Data:yyyy-MM-dd}.pdf";
            await Descarregador.GuardarAsync(nome, "application/pdf", pdf);
        }
        catch (ErroDaApi exc)
        {
            _erro = exc.Message;
        }
        finally
        {
            _ocupado = false;
        }
    }

    /// <summary>
    /// Shared path for every state-changing action. It clears the previous error, sets _ocupado so
    /// buttons disable on the render that happens at the first await, runs the action, then
    /// refetches the assembly. If the action throws, the reload is skipped and the API message is
    /// shown; if the reload throws, the old data stays. Busy is always cleared in finally.
    /// </summary>
    private async Task Executar(Func<Task> accao)
    {
        _erro = null;
        _ocupado = true;
        try
        {
            await accao();
            // The reload is needed because capital present, quorum flags, presences and vote
            // totals are all computed on the server after each change.
            _assembleia = await Api.AssembleiaAsync(AssembleiaId);
        }
        catch (ErroDaApi exc)
        {
            _erro = exc.Message;
        }
        finally
        {
            _ocupado = false;
        }
    }

    /// <summary>
    /// Any value other than the two named ones, including unknown ones, reads as simple majority.
    /// </summary>
    private static string Maioria(string maioria) => maioria switch
    {
        "DoisTercos" => "dois terços do capital total",
        "Unanimidade" => "unanimidade",
        _ => "maioria simples",
    };

    /// <summary>
    /// Any value other than "AFavor" or "Contra" is shown as an abstention.
    /// </summary>
    private static string Sentido(string sentido) => sentido switch
    {
        "AFavor" => "A favor",
        "Contra" => "Contra",
        _ => "Abstém",
    };

    /// <summary>
    /// Badge colour per sense, using the same fallback as Sentido: any unknown value is treated
    /// like an abstention.
    /// </summary>
    private static string CorDoVoto(string sentido) => sentido switch
    {
        "AFavor" => "bg-success",
        "Contra" => "bg-danger",
        _ => "bg-secondary",
    };
}
