/*
 * Renders an administrator page that issues condominium receipts and manages the year's receipts,
 * with the whole interface built by hand in BuildRenderTree. The user fills in the form (fraction,
 * amount received, date, payment form, account and reference), and "Calcular" asks the API for a
 * proposal that spreads the amount over the fraction's debts. The proposal's lines are copied into
 * editable LinhaEditavel objects, and "Emitir" sends them back to issue the receipt, optionally
 * emailing it. Taking a line out, putting it back or forgiving a debt re-runs the proposal with
 * the list of excluded charge ids. API actions go through Executar, which shares the _ocupado flag
 * and the _erro message with rendering, and the year's list reloads after each change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NordaFen.Contracts.Fracoes;
using NordaFen.Contracts.Recibos;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

/// <summary>
/// Routed page component; every piece of state below lives in this instance and is re-read on each
/// render.
/// </summary>
[Route("/recibos")]
public class Recibos : ComponentBase
{
    [Inject] private ClienteDaApi Api { get; set; } = default!;
    [Inject] private EstadoDeSessao Sessao { get; set; } = default!;
    [Inject] private IDescarregador Descarregador { get; set; } = default!;
    /// <summary>
    /// Used here just to probe whether IConfiguracaoDoEmail is registered, which decides which "not
    /// configured" notice appears.
    /// </summary>
    [Inject] private IServiceProvider Servicos { get; set; } = default!;

    /// <summary>
    /// Each sequence number is a fixed literal tied to its call site so the renderer can match
    /// frames between renders. Loops reuse the same numbers on every iteration, and a new element
    /// needs a new literal of its own rather than one computed at run time. The method returns
    /// early with only a message when no condominium is chosen or the user does not administer it,
    /// and again before the receipts table while the list is loading or empty.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo => titulo.AddContent(2, "Recibos")));
        builder.CloseComponent();

        builder.AddMarkupContent(3, "<h1>Recibos</h1>");

        // These two checks match the ones in OnInitializedAsync, which loads nothing in either
        // case, so returning here keeps the rest of the page from rendering state that was never
        // loaded.
        if (!Sessao.CondominioEscolhido)
        {
            builder.AddMarkupContent(4, """<p>Precisa de escolher um condomínio. <a href="/entrar">Entrar</a></p>""");
            return;
        }

        if (!Sessao.EAdministrador)
        {
            builder.AddMarkupContent(5, "<p>A emissão de recibos só está disponível para quem administra o condomínio.</p>");
            return;
        }

        // _erro holds the message of the last ErroDaApi caught by Executar, OnInitializedAsync,
        // CarregarAsync or EmitirAsync; most actions clear it when they start.
        if (_erro is not null)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "alert alert-danger");
            builder.AddAttribute(8, "role", "alert");
            builder.AddContent(9, _erro);
            builder.CloseElement();
        }

        // Email state has three displays: configured with a test destination shows the test banner
        // naming where receipts go, not configured shows a hint, and while _email is null (not
        // loaded, or its load failed) nothing shows here.
        if (_email is { Configurado: true, DestinoDeEnsaio: { } destino })
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "alert alert-info py-2 small");
            builder.AddAttribute(12, "id", "modo-de-ensaio");
            builder.AddAttribute(13, "role", "status");
            builder.AddMarkupContent(14, "<strong>Email em ensaio:</strong> todos os recibos seguem para ");
            builder.OpenElement(15, "strong");
            builder.AddContent(16, destino);
            builder.CloseElement();
            builder.AddMarkupContent(17, ",\n        com o destinatário real indicado no texto. Nenhum condómino recebe nada.");
            builder.CloseElement();
        }
        else if (_email is { Configurado: false })
        {
            // GetService returns null when the service is not registered, so the link to the email
            // settings page only appears in hosts that register IConfiguracaoDoEmail; other hosts
            // get a plain server notice.
            if (Servicos.GetService(typeof(IConfiguracaoDoEmail)) is not null)
            {
                builder.AddMarkupContent(18, """
                    <p class="small text-muted" id="email-por-configurar">O envio de recibos por email ainda não está configurado: faça-o em <a href="/email">Email</a>.</p>
                    """);
            }
            else
            {
                builder.AddMarkupContent(19, """<p class="small text-muted">O envio de recibos por email ainda não está configurado no servidor.</p>""");
            }
        }

        // The switch changes the server-side default for sending on issue; its handler stores the
        // state the API returns and resets the per-receipt checkbox to match.
        if (_email is { Configurado: true })
        {
            builder.OpenElement(20, "div");
            builder.AddAttribute(21, "class", "form-check form-switch mb-3");
            builder.OpenElement(22, "input");
            builder.AddAttribute(23, "id", "envio-ao-emitir");
            builder.AddAttribute(24, "class", "form-check-input");
            builder.AddAttribute(25, "type", "checkbox");
            builder.AddAttribute(26, "role", "switch");
            // A true value renders the checked attribute and false omits it, so the switch follows
            // _email.EnviarAoEmitir after each render.
            builder.AddAttribute(27, "checked", _email.EnviarAoEmitir);
            // _ocupado is true while Executar awaits an API call, which disables this and the
            // other action buttons so a second request cannot start meanwhile.
            builder.AddAttribute(28, "disabled", _ocupado);
            builder.AddAttribute(29, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, MudarEnvioAoEmitirAsync));
            builder.CloseElement();
            builder.AddMarkupContent(30, " ");
            builder.OpenElement(31, "label");
            builder.AddAttribute(32, "class", "form-check-label");
            builder.AddAttribute(33, "for", "envio-ao-emitir");
            builder.AddContent(34, "Envio por email ao emitir: ");
            builder.OpenElement(35, "strong");
            builder.AddContent(36, _email.EnviarAoEmitir ? "ligado" : "desligado");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // _emitido holds the receipt just issued; the banner stays until the next Propor call
        // clears it.
        if (_emitido is not null)
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "alert alert-success d-flex justify-content-between align-items-center");
            builder.AddAttribute(39, "role", "status");
            builder.OpenElement(40, "span");
            builder.AddContent(41, "Emitido o recibo ");
            builder.OpenElement(42, "strong");
            builder.AddContent(43, _emitido.Numero);
            builder.CloseElement();
            builder.AddContent(44, ", de ");
            builder.AddContent(45, Euros(_emitido.Valor));
            builder.AddContent(46, ", em nome de ");
            builder.AddContent(47, _emitido.Pagador ?? "titular desconhecido");
            builder.AddContent(48, ". ");
            // DividasEmAtraso lists debts still open after this receipt; for example debts of
            // 45.00 and 30.00 show a total of 75.00 followed by both descriptions joined with
            // commas.
            if (_emitido.DividasEmAtraso.Count > 0)
            {
                builder.OpenElement(49, "span");
                builder.AddAttribute(50, "id", "em-atraso-depois");
                builder.AddContent(51, "Ficam em atraso ");
                builder.AddContent(52, Euros(_emitido.DividasEmAtraso.Sum(d => d.Valor)));
                builder.AddContent(53, ": ");
                builder.AddContent(54, string.Join(", ", _emitido.DividasEmAtraso.Select(d => d.Descricao)));
                builder.AddContent(55, ".");
                builder.CloseElement();
            }
            // _envioDoEmitido is set only by EmitirAsync and stays null when no email was
            // attempted or the send threw.
            if (_envioDoEmitido is { } envio)
            {
                builder.OpenElement(56, "span");
                builder.AddAttribute(57, "id", "envio-do-emitido");
                builder.AddAttribute(58, "class", "d-block");
                builder.AddContent(59, DescreverEnvio(envio));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(60, " ");
            builder.OpenElement(61, "button");
            builder.AddAttribute(62, "id", "pdf-do-emitido");
            builder.AddAttribute(63, "class", "btn btn-sm btn-outline-success");
            builder.AddAttribute(64, "disabled", _ocupado);
            // Downloads the receipt just issued through the same DescarregarAsync path as the PDF
            // buttons in the list.
            builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DescarregarAsync(_emitido!)));
            builder.AddContent(66, "PDF");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.AddMarkupContent(67, """<h2 class="h5">Novo recibo</h2>""");
        // EditForm validates _recebido on submit and then calls ProporAsync; its fields are built
        // with CampoLigado so each gets the Value, ValueChanged and ValueExpression parameters
        // that InputBase expects.
        builder.OpenComponent<EditForm>(68);
        builder.AddComponentParameter(69, "Model", _recebido);
        builder.AddComponentParameter(70, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, ProporAsync));
        builder.AddComponentParameter(71, "class", "row g-2 align-items-end mb-3");
        // The EditContext argument is ignored; the fields read and write _recebido directly.
        builder.AddComponentParameter(72, "ChildContent", (RenderFragment<EditContext>)(_ => form =>
        {
            form.OpenElement(73, "div");
            form.AddAttribute(74, "class", "col-md-3");
            form.AddMarkupContent(75, """<label class="form-label" for="fracao">Fracção</label>""");
            // Changing the fraction, like changing the amount below, discards the current
            // proposal, its editable lines and the excluded charges, since all of them were
            // computed for the old choice.
            CampoLigado<InputSelect<Guid?>, Guid?>(form, 76,
                new() { ["id"] = "fracao", ["class"] = "form-select" },
                _recebido.FracaoId,
                EventCallback.Factory.Create<Guid?>(this, valor =>
                {
                    _recebido.FracaoId = valor;
                    EsquecerProposta();
                }),
                () => _recebido.FracaoId,
                opcoes =>
                {
                    // The empty-valued first option, shown as a dash, is where the list stands
                    // before a fraction is picked; Propor refuses to run with no fraction.
                    opcoes.AddMarkupContent(77, "<option value>—</option>");
                    foreach (var fracao in _fracoes)
                    {
                        opcoes.OpenElement(78, "option");
                        opcoes.AddAttribute(79, "value", fracao.Id);
                        opcoes.AddContent(80, fracao.Designacao);
                        // The current holder follows the designation after a dash only when one is
                        // recorded.
                        opcoes.AddContent(81, fracao.Titular is null ? "" : " — " + fracao.Titular);
                        opcoes.CloseElement();
                    }
                });
            form.CloseElement();

            form.OpenElement(82, "div");
            form.AddAttribute(83, "class", "col-md-2");
            form.AddMarkupContent(84, """<label class="form-label" for="valor">Valor recebido (€)</label>""");
            CampoLigado<InputNumber<decimal>, decimal>(form, 85,
                new() { ["id"] = "valor", ["class"] = "form-control" },
                _recebido.Valor,
                EventCallback.Factory.Create<decimal>(this, valor =>
                {
                    _recebido.Valor = valor;
                    EsquecerProposta();
                }),
                () => _recebido.Valor);
            form.CloseElement();

            form.OpenElement(86, "div");
            form.AddAttribute(87, "class", "col-md-2");
            form.AddMarkupContent(88, """<label class="form-label" for="data">Data</label>""");
            // Date, payment form, account and reference are not part of the proposal request, so
            // changing them keeps the proposal; only EmitirAsync reads them.
            CampoLigado<InputDate<DateOnly?>, DateOnly?>(form, 89,
                new() { ["id"] = "data", ["class"] = "form-control" },
                _recebido.Data,
                EventCallback.Factory.Create<DateOnly?>(this, valor => { _recebido.Data = valor; }),
                () => _recebido.Data);
            form.CloseElement();

            form.OpenElement(90, "div");
            form.AddAttribute(91, "class", "col-md-2");
            form.AddMarkupContent(92, """<label class="form-label" for="modo">Forma de pagamento</label>""");
            CampoLigado<InputSelect<string>, string>(form, 93,
                new() { ["id"] = "modo", ["class"] = "form-select" },
                _recebido.Modo,
                EventCallback.Factory.Create<string>(this, valor =>
                {
                    _recebido.Modo = valor;
                    // AoMudarOModo sets the account after every payment form change, overriding
                    // any account picked by hand before.
                    AoMudarOModo();
                }),
                () => _recebido.Modo,
                opcoes => opcoes.AddMarkupContent(94, """
                    <option value="Transferencia">Transferência</option>
                    <option value="Numerario">Numerário</option>
                    <option value="Cheque">Cheque</option>
                    <option value="MbWay">MB WAY</option>
                    <option value="DebitoDireto">Débito directo</option>
                    <option value="Outro">Outro</option>
                    """));
            form.CloseElement();

            form.OpenElement(95, "div");
            form.AddAttribute(96, "class", "col-md-2");
            form.AddMarkupContent(97, """<label class="form-label" for="conta">Entra em</label>""");
            CampoLigado<InputSelect<string>, string>(form, 98,
                new() { ["id"] = "conta", ["class"] = "form-select" },
                _recebido.Conta,
                EventCallback.Factory.Create<string>(this, valor => { _recebido.Conta = valor; }),
                () => _recebido.Conta,
                opcoes =>
                {
                    opcoes.OpenElement(99, "option");
                    opcoes.AddAttribute(100, "value", "DepositosAOrdem");
                    opcoes.AddContent(101, "Depósitos à ordem");
                    opcoes.CloseElement();
                    opcoes.OpenElement(102, "option");
                    opcoes.AddAttribute(103, "value", "Caixa");
                    opcoes.AddContent(104, "Caixa");
                    opcoes.CloseElement();
                });
            form.CloseElement();

            form.OpenElement(105, "div");
            form.AddAttribute(106, "class", "col-md-4");
            form.AddMarkupContent(107, """<label class="form-label" for="referencia">Referência</label>""");
            CampoLigado<InputText, string?>(form, 108,
                new() { ["id"] = "referencia", ["class"] = "form-control", ["placeholder"] = "n.º da transferência, do cheque…" },
                _recebido.Referencia,
                EventCallback.Factory.Create<string?>(this, valor => { _recebido.Referencia = valor; }),
                () => _recebido.Referencia);
            form.CloseElement();

            form.OpenElement(109, "div");
            form.AddAttribute(110, "class", "col-md-2");
            form.OpenElement(111, "button");
            form.AddAttribute(112, "class", "btn btn-outline-primary");
            // Being a submit button inside the EditForm, it triggers validation and then
            // ProporAsync through OnValidSubmit.
            form.AddAttribute(113, "type", "submit");
            form.AddAttribute(114, "disabled", _ocupado);
            form.AddContent(115, "Calcular");
            form.CloseElement();
            form.CloseElement();
        }));
        builder.CloseComponent();

        // The proposal card shows from a successful Propor until EsquecerProposta clears it, which
        // also happens after each emission.
        if (_proposta is not null)
        {
            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "card mb-4");
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "card-body");

            builder.OpenElement(120, "p");
            builder.AddAttribute(121, "class", "mb-2");
            builder.AddContent(122, "Recibo da fracção ");
            builder.OpenElement(123, "strong");
            builder.AddContent(124, _proposta.Fracao);
            builder.CloseElement();
            builder.AddContent(125, " em nome de ");
            builder.OpenElement(126, "strong");
            builder.AddContent(127, _proposta.Pagador ?? "— sem titular registado —");
            builder.CloseElement();
            builder.AddContent(128, ". Em dívida: ");
            builder.AddContent(129, Euros(_proposta.DividaTotal));
            builder.AddContent(130, ".");
            builder.CloseElement();

            builder.OpenElement(131, "div");
            builder.AddAttribute(132, "class", "table-responsive");
            builder.OpenElement(133, "table");
            builder.AddAttribute(134, "class", "table table-sm align-middle");
            builder.AddMarkupContent(135, """
                <thead><tr><th scope="col">Referente a</th>
                <th scope="col" class="text-end">Em dívida</th>
                <th scope="col" class="text-end" style="width: 9rem">Valor</th>
                <th scope="col" style="width: 5.5rem"></th></tr></thead>
                """);
            builder.OpenElement(136, "tbody");
            // One row per LinhaEditavel; the value input edits the local copy, so the footer,
            // Credito and LinhaAcimaDaDivida reflect it on the next render without calling the
            // API.
            foreach (var linha in _linhas)
            {
                builder.OpenElement(137, "tr");
                builder.AddAttribute(138, "class", "linha-do-recibo");
                builder.OpenElement(139, "td");
                builder.AddContent(140, linha.Descricao);
                // Antecipada marks a line the server proposed ahead of its due time, shown with
                // the "adiantado" badge.
                if (linha.Antecipada)
                {
                    builder.AddMarkupContent(141, """<span class="badge bg-info text-dark ms-1">adiantado</span>""");
                }
                builder.CloseElement();
                builder.OpenElement(142, "td");
                builder.AddAttribute(143, "class", "text-end");
                builder.AddContent(144, Euros(linha.EmDivida));
                builder.CloseElement();
                builder.OpenElement(145, "td");
                builder.AddAttribute(146, "class", "text-end");
                // Each iteration's lambdas capture that iteration's linha, so editing one input
                // changes only its own line.
                CampoLigado<InputNumber<decimal>, decimal>(builder, 147,
                    new() { ["class"] = "form-control form-control-sm text-end valor-da-linha" },
                    linha.Valor,
                    EventCallback.Factory.Create<decimal>(this, valor => { linha.Valor = valor; }),
                    () => linha.Valor);
                builder.CloseElement();
                builder.OpenElement(148, "td");
                builder.AddAttribute(149, "class", "text-end text-nowrap");
                // Only lines tied to a charge id get the remove and forgive buttons; a line
                // without EncargoId can only have its value edited.
                if (linha.Original.EncargoId is { } encargoId)
                {
                    builder.OpenElement(150, "button");
                    builder.AddAttribute(151, "type", "button");
                    builder.AddAttribute(152, "class", "btn btn-sm btn-outline-danger tirar-linha");
                    builder.AddAttribute(153, "title", "Tirar deste recibo (fica em dívida)");
                    builder.AddAttribute(154, "disabled", _ocupado);
                    // TirarAsync adds the id to _excluidos and recomputes, so the debt moves from
                    // the lines to the excluded list below.
                    builder.AddAttribute(155, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TirarAsync(encargoId)));
                    builder.AddContent(156, "×");
                    builder.CloseElement();
                    builder.AddMarkupContent(157, " ");
                    builder.OpenElement(158, "button");
                    builder.AddAttribute(159, "type", "button");
                    builder.AddAttribute(160, "class", "btn btn-sm btn-outline-danger perdoar-linha");
                    builder.AddAttribute(161, "title", "Perdoar esta dívida, de vez");
                    builder.AddAttribute(162, "disabled", _ocupado);
                    // ComecarPerdao opens the forgiveness form under this line; only one form is
                    // open at a time because _aPerdoar holds a single id.
                    builder.AddAttribute(163, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ComecarPerdao(encargoId)));
                    builder.AddContent(164, Caixote);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                // The form gets its own row right after the line it concerns, spanning all four
                // columns.
                if (linha.Original.EncargoId is { } dividaId && _aPerdoar == dividaId)
                {
                    builder.OpenElement(165, "tr");
                    builder.OpenElement(166, "td");
                    builder.AddAttribute(167, "colspan", "4");
                    builder.AddContent(168, FormularioDoPerdao(linha.Descricao, linha.EmDivida));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.OpenElement(169, "tfoot");
            builder.OpenElement(170, "tr");
            builder.AddAttribute(171, "class", "fw-semibold");
            builder.AddMarkupContent(172, """<td colspan="2">Soma das linhas</td>""");
            builder.OpenElement(173, "td");
            builder.AddAttribute(174, "class", "text-end");
            builder.AddContent(175, Euros(SomaDasLinhas));
            builder.CloseElement();
            builder.AddMarkupContent(176, "<td></td>");
            builder.CloseElement();
            // Credito is the amount received minus the sum of the lines. With 100.00 received and
            // lines of 60.00 and 30.00 it is 10.00, shown as the fraction's credit; with lines of
            // 60.00 and 50.00 it is -10.00, shown in red, and Emitir is disabled.
            if (Credito != 0)
            {
                builder.OpenElement(177, "tr");
                builder.AddAttribute(178, "class", Credito < 0 ? "table-danger" : "table-warning");
                builder.OpenElement(179, "td");
                builder.AddAttribute(180, "colspan", "2");
                builder.AddContent(181, Credito < 0
                    ? "As linhas passam do valor recebido"
                    : "Fica como crédito da fracção");
                builder.CloseElement();
                builder.OpenElement(182, "td");
                builder.AddAttribute(183, "class", "text-end");
                builder.AddContent(184, Euros(Credito));
                builder.CloseElement();
                builder.AddMarkupContent(185, "<td></td>");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Excluidas are the debts the server left out because their ids were in _excluidos;
            // they remain owed.
            if (_proposta.Excluidas.Count > 0)
            {
                builder.OpenElement(186, "div");
                builder.AddAttribute(187, "class", "mb-3");
                builder.AddMarkupContent(188, """<span class="small text-muted">Fora deste recibo, continuam em dívida:</span>""");
                builder.OpenElement(189, "ul");
                builder.AddAttribute(190, "class", "list-unstyled small mb-0");
                foreach (var excluida in _proposta.Excluidas)
                {
                    builder.OpenElement(191, "li");
                    builder.AddAttribute(192, "class", "divida-excluida");
                    builder.AddContent(193, excluida.Descricao);
                    builder.AddContent(194, " — ");
                    builder.AddContent(195, Euros(excluida.EmDivida));
                    builder.AddMarkupContent(196, " ");
                    builder.OpenElement(197, "button");
                    builder.AddAttribute(198, "type", "button");
                    builder.AddAttribute(199, "class", "btn btn-sm btn-link py-0");
                    builder.AddAttribute(200, "disabled", _ocupado);
                    // "repor" removes the id from _excluidos and recomputes, bringing the debt
                    // back into the lines.
                    builder.AddAttribute(201, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ReporAsync(excluida.EncargoId!.Value)));
                    builder.AddContent(202, "repor");
                    builder.CloseElement();
                    builder.AddMarkupContent(203, " ");
                    builder.OpenElement(204, "button");
                    builder.AddAttribute(205, "type", "button");
                    builder.AddAttribute(206, "class", "btn btn-sm btn-link link-danger py-0 perdoar-excluida");
                    builder.AddAttribute(207, "disabled", _ocupado);
                    builder.AddAttribute(208, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ComecarPerdao(excluida.EncargoId!.Value)));
                    builder.AddContent(209, "perdoar");
                    builder.CloseElement();
                    // For an excluded debt the forgiveness form is rendered inline inside its list
                    // item instead of a table row.
                    if (_aPerdoar == excluida.EncargoId)
                    {
                        builder.AddContent(210, FormularioDoPerdao(excluida.Descricao, excluida.EmDivida));
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // Perdoadas may be null or empty; the pattern skips both.
            if (_proposta.Perdoadas is { Count: > 0 } perdoadas)
            {
                builder.OpenElement(211, "div");
                builder.AddAttribute(212, "class", "mb-3");
                builder.AddMarkupContent(213, """<span class="small text-muted">Dívidas perdoadas desta fracção:</span>""");
                builder.OpenElement(214, "ul");
                builder.AddAttribute(215, "class", "list-unstyled small mb-0");
                foreach (var perdoada in perdoadas)
                {
                    builder.OpenElement(216, "li");
                    builder.AddAttribute(217, "class", "divida-perdoada");
                    builder.AddContent(218, perdoada.Descricao);
                    builder.AddContent(219, " — ");
                    builder.AddContent(220, Euros(perdoada.Valor));
                    builder.AddContent(221, ", perdoada a ");
                    // Forgiveness dates use a fixed day/month/year pattern, the same one used for
                    // receipt dates in the list.
                    builder.AddContent(222, perdoada.Em.ToString("dd/MM/yyyy"));
                    builder.AddContent(223, ": ");
                    builder.OpenElement(224, "em");
                    builder.AddContent(225, perdoada.Motivo);
                    builder.CloseElement();
                    builder.AddMarkupContent(226, " ");
                    builder.OpenElement(227, "button");
                    builder.AddAttribute(228, "type", "button");
                    builder.AddAttribute(229, "class", "btn btn-sm btn-link py-0 desfazer-perdao");
                    builder.AddAttribute(230, "disabled", _ocupado);
                    // DesfazerPerdaoAsync recomputes the proposal only when the undo call
                    // succeeded.
                    builder.AddAttribute(231, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DesfazerPerdaoAsync(perdoada.EncargoId)));
                    builder.AddContent(232, "desfazer");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            // This checkbox applies to the next emission only; it starts from EnviarPorOmissao and
            // is reset after each emission and each change of the switch above.
            if (_email?.Configurado ?? false)
            {
                builder.OpenElement(233, "div");
                builder.AddAttribute(234, "class", "form-check form-check-inline me-3");
                builder.OpenElement(235, "input");
                builder.AddAttribute(236, "id", "enviar-por-email");
                builder.AddAttribute(237, "type", "checkbox");
                builder.AddAttribute(238, "class", "form-check-input");
                builder.AddAttribute(239, "checked", _enviarPorEmail);
                // Checkbox change events carry a boxed bool, which is unboxed straight into
                // _enviarPorEmail.
                builder.AddAttribute(240, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _enviarPorEmail = (bool)e.Value!));
                builder.CloseElement();
                builder.AddMarkupContent(241, """ <label class="form-check-label" for="enviar-por-email">Enviar por email ao condómino</label>""");
                builder.CloseElement();
            }

            builder.OpenElement(242, "button");
            builder.AddAttribute(243, "id", "emitir");
            builder.AddAttribute(244, "class", "btn btn-primary");
            // Emission is blocked while busy, when the lines add up to more than was received
            // (Credito below zero), or when any line exceeds its debt or is negative; a positive
            // Credito does not block it.
            builder.AddAttribute(245, "disabled", _ocupado || Credito < 0 || LinhaAcimaDaDivida);
            builder.AddAttribute(246, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EmitirAsync));
            builder.AddContent(247, "Emitir recibo de ");
            // The label shows _proposta.Valor, the amount the proposal was computed for, which is
            // also the amount EmitirAsync sends.
            builder.AddContent(248, Euros(_proposta.Valor));
            builder.CloseElement();
            if (LinhaAcimaDaDivida)
            {
                builder.AddMarkupContent(249, """<span class="text-danger small ms-2">Há uma linha com mais do que está em dívida.</span>""");
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(250, "div");
        builder.AddAttribute(251, "class", "d-flex align-items-end gap-2 mb-2");
        builder.AddMarkupContent(252, """<h2 class="h5 mb-0">Recibos de</h2>""");
        // Each change of the year stores it and reloads the list; if the reload fails the previous
        // list stays on screen with the error above.
        CampoLigado<InputNumber<int>, int>(builder, 253,
            new() { ["class"] = "form-control form-control-sm", ["style"] = "width: 6rem" },
            _ano,
            EventCallback.Factory.Create<int>(this, async valor =>
            {
                _ano = valor;
                await CarregarAsync();
            }),
            () => _ano);
        builder.CloseElement();

        // _recibos is null until the first successful load; if that load fails it stays null, so
        // the loading text remains under the error message.
        if (_recibos is null)
        {
            builder.AddMarkupContent(254, "<p><em>A carregar…</em></p>");
            return;
        }

        if (_recibos.Count == 0)
        {
            builder.AddMarkupContent(255, """<p class="text-muted">Nenhum recibo neste ano.</p>""");
            return;
        }

        builder.OpenElement(256, "div");
        builder.AddAttribute(257, "class", "table-responsive");
        builder.OpenElement(258, "table");
        builder.AddAttribute(259, "class", "table table-sm table-striped align-middle");
        builder.AddMarkupContent(260, """
            <thead><tr><th scope="col">N.º</th>
            <th scope="col">Data</th>
            <th scope="col">Fracção</th>
            <th scope="col">Em nome de</th>
            <th scope="col" class="text-end">Valor</th>
            <th scope="col">Email</th>
            <th scope="col"></th></tr></thead>
            """);
        builder.OpenElement(261, "tbody");
        foreach (var recibo in _recibos)
        {
            builder.OpenElement(262, "tr");
            // A null class value omits the attribute, so only annulled rows get the muted style.
            builder.AddAttribute(263, "class", recibo.Anulado ? "text-muted" : null);

            builder.OpenElement(264, "th");
            builder.AddAttribute(265, "scope", "row");
            builder.AddContent(266, recibo.Numero);
            if (recibo.Anulado)
            {
                builder.OpenElement(267, "span");
                builder.AddAttribute(268, "class", "badge bg-secondary ms-1");
                // The annulment reason is only visible as the badge's tooltip.
                builder.AddAttribute(269, "title", recibo.MotivoDaAnulacao);
                builder.AddContent(270, "anulado");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(271, "td");
            // The row being corrected swaps its date for a date input bound to _novaData.
            if (_aCorrigir == recibo.Id)
            {
                builder.OpenElement(272, "input");
                builder.AddAttribute(273, "type", "date");
                builder.AddAttribute(274, "class", "form-control form-control-sm d-inline-block nova-data");
                builder.AddAttribute(275, "style", "width: 10rem");
                // The value is formatted and parsed as yyyy-MM-dd with the invariant culture, the
                // form HTML date inputs use; SetUpdatesAttributeName tells the renderer the change
                // handler updates value, as @bind would.
                builder.AddAttribute(276, "value", BindConverter.FormatValue(_novaData, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                builder.AddAttribute(277, "onchange", EventCallback.Factory.CreateBinder(this, valor => _novaData = valor, _novaData, "yyyy-MM-dd", CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(278, recibo.Data.ToString("dd/MM/yyyy"));
                // A DataOriginal means the date was corrected; the "2.ª via" badge's tooltip shows
                // the original date and when it was corrected, and a null DataCorrigidaEm leaves
                // that part empty.
                if (recibo.DataOriginal is { } original)
                {
                    builder.OpenElement(279, "span");
                    builder.AddAttribute(280, "class", "badge bg-info text-dark ms-1");
                    builder.AddAttribute(281, "title", "Emitido com " + original.ToString("dd/MM/yyyy")
                        + "; corrigido em " + recibo.DataCorrigidaEm?.ToString("dd/MM/yyyy"));
                    builder.AddContent(282, "2.ª via");
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.OpenElement(283, "td");
            builder.AddContent(284, recibo.Fracao);
            builder.CloseElement();
            builder.OpenElement(285, "td");
            builder.AddContent(286, recibo.Pagador);
            builder.CloseElement();
            builder.OpenElement(287, "td");
            builder.AddAttribute(288, "class", "text-end");
            builder.AddContent(289, Euros(recibo.Valor));
            builder.CloseElement();

            builder.OpenElement(290, "td");
            builder.AddAttribute(291, "class", "envio");
            // UltimoEnvio is the latest send attempt; CorDoEnvio and RotuloDoEnvio pick the
            // badge's colour and label and DescreverEnvio gives the full text as tooltip.
            if (recibo.UltimoEnvio is { } envio)
            {
                builder.OpenElement(292, "span");
                builder.AddAttribute(293, "class", "badge " + CorDoEnvio(envio));
                builder.AddAttribute(294, "title", DescreverEnvio(envio));
                builder.AddContent(295, RotuloDoEnvio(envio));
                builder.CloseElement();
            }
            // The send button is hidden for annulled receipts and whenever email is not configured
            // or its state has not loaded.
            if ((_email?.Configurado ?? false) && !recibo.Anulado)
            {
                builder.OpenElement(296, "button");
                builder.AddAttribute(297, "class", "btn btn-sm btn-link py-0 enviar");
                builder.AddAttribute(298, "disabled", _ocupado);
                builder.AddAttribute(299, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EnviarAsync(recibo)));
                // The label becomes "reenviar" once there is any previous attempt, including a
                // failed one.
                builder.AddContent(300, recibo.UltimoEnvio is null ? "enviar" : "reenviar");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(301, "td");
            builder.AddAttribute(302, "class", "text-end text-nowrap");
            builder.OpenElement(303, "button");
            builder.AddAttribute(304, "class", "btn btn-sm btn-outline-secondary");
            builder.AddAttribute(305, "disabled", _ocupado);
            builder.AddAttribute(306, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DescarregarAsync(recibo)));
            builder.AddContent(307, "PDF");
            builder.CloseElement();
            // Annulled receipts keep only the PDF button.
            if (!recibo.Anulado)
            {
                if (_aCorrigir == recibo.Id)
                {
                    builder.OpenElement(308, "button");
                    builder.AddAttribute(309, "class", "btn btn-sm btn-primary");
                    // Gravar data stays disabled while the date is empty or unchanged, which is
                    // what guarantees _novaData holds a value in CorrigirDataAsync.
                    builder.AddAttribute(310, "disabled", _ocupado || _novaData is null || _novaData == recibo.Data);
                    builder.AddAttribute(311, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CorrigirDataAsync(recibo)));
                    builder.AddContent(312, "Gravar data");
                    builder.CloseElement();
                    builder.AddMarkupContent(313, " ");
                    builder.OpenElement(314, "button");
                    builder.AddAttribute(315, "class", "btn btn-sm btn-link");
                    // "não" closes the correction without saving; _novaData is left as it is and
                    // overwritten the next time ComecarACorrigir runs.
                    builder.AddAttribute(316, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _aCorrigir = null));
                    builder.AddContent(317, "não");
                    builder.CloseElement();
                }
                else if (_aAnular == recibo.Id)
                {
                    builder.OpenElement(318, "input");
                    builder.AddAttribute(319, "class", "form-control form-control-sm d-inline-block motivo-da-anulacao");
                    builder.AddAttribute(320, "style", "width: 14rem");
                    builder.AddAttribute(321, "placeholder", "Motivo");
                    builder.AddAttribute(322, "value", BindConverter.FormatValue(_motivo));
                    // The binder listens to onchange, so _motivo updates when the field's change
                    // event fires, for example on leaving it, not on each keystroke; Confirmar
                    // enables only then.
                    builder.AddAttribute(323, "onchange", EventCallback.Factory.CreateBinder(this, valor => _motivo = valor, _motivo));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.AddMarkupContent(324, " ");
                    builder.OpenElement(325, "button");
                    builder.AddAttribute(326, "class", "btn btn-sm btn-danger");
                    // A blank or whitespace reason keeps the confirmation disabled.
                    builder.AddAttribute(327, "disabled", _ocupado || string.IsNullOrWhiteSpace(_motivo));
                    builder.AddAttribute(328, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AnularAsync(recibo)));
                    builder.AddContent(329, "Confirmar anulação");
                    builder.CloseElement();
                    builder.AddMarkupContent(330, " ");
                    builder.OpenElement(331, "button");
                    builder.AddAttribute(332, "class", "btn btn-sm btn-link");
                    builder.AddAttribute(333, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _aAnular = null));
                    builder.AddContent(334, "não");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(335, "button");
                    builder.AddAttribute(336, "class", "btn btn-sm btn-outline-secondary");
                    builder.AddAttribute(337, "disabled", _ocupado);
                    // ComecarACorrigir and ComecarAAnular each clear the other's id, so at most
                    // one row on the page is in either mode.
                    builder.AddAttribute(338, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ComecarACorrigir(recibo)));
                    builder.AddContent(339, "Corrigir data");
                    builder.CloseElement();
                    builder.AddMarkupContent(340, " ");
                    builder.OpenElement(341, "button");
                    builder.AddAttribute(342, "class", "btn btn-sm btn-outline-danger");
                    builder.AddAttribute(343, "disabled", _ocupado);
                    builder.AddAttribute(344, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ComecarAAnular(recibo)));
                    builder.AddContent(345, "Anular");
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    // Um campo de formulário ligado a um valor: mostra-o, avisa quando muda e dá a expressão à validação.
    private static void CampoLigado<TCampo, TValor>(RenderTreeBuilder builder, int sequencia,
        Dictionary<string, object> atributos, TValor valor, EventCallback<TValor> aoMudar,
        Expression<Func<TValor>> expressao, RenderFragment? opcoes = null)
        where TCampo : InputBase<TValor>
    {
        // OpenRegion gives the helper a sequence space of its own, so the literals 0 to 5 inside
        // cannot clash with the caller's numbers; the caller's sequencia numbers the region.
        // ValueExpression tells InputBase which field validation messages belong to, and
        // ChildContent is passed only for selects that need options.
        builder.OpenRegion(sequencia);
        builder.OpenComponent<TCampo>(0);
        builder.AddMultipleAttributes(1, atributos);
        builder.AddComponentParameter(2, "Value", valor);
        builder.AddComponentParameter(3, "ValueChanged", aoMudar);
        builder.AddComponentParameter(4, "ValueExpression", expressao);
        if (opcoes is not null)
        {
            builder.AddComponentParameter(5, "ChildContent", opcoes);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Form model; EmitirAsync replaces it with a fresh instance after issuing a receipt, restoring
    /// every default.
    /// </summary>
    private Recebido _recebido = new();
    /// <summary>
    /// Empty until OnInitializedAsync loads the fractions, so the select shows only the dash option
    /// before then or after a failed load.
    /// </summary>
    private IReadOnlyList<FracaoResumo> _fracoes = [];
    /// <summary>
    /// The last proposal returned by the API; null when none is current.
    /// </summary>
    private PropostaDeRecibo? _proposta;
    /// <summary>
    /// Editable copies of the proposal's lines, rebuilt by each Propor, so hand-edited values are
    /// lost when a line is removed, restored or forgiven.
    /// </summary>
    private List<LinhaEditavel> _linhas = [];
    private ReciboEmitido? _emitido;
    /// <summary>
    /// Starts at the current year; EmitirAsync moves it to the year of the receipt just issued.
    /// </summary>
    private int _ano = DateTime.Today.Year;
    /// <summary>
    /// Null means not loaded yet; an empty list means the year has no receipts.
    /// </summary>
    private IReadOnlyList<ReciboEmitido>? _recibos;
    /// <summary>
    /// Id of the receipt whose annulment is being confirmed, with its reason in _motivo.
    /// </summary>
    private Guid? _aAnular;
    private string? _motivo;
    /// <summary>
    /// Id of the receipt whose date is being corrected, with the pending date in _novaData.
    /// </summary>
    private Guid? _aCorrigir;
    private DateOnly? _novaData;
    private bool _ocupado;
    private string? _erro;
    /// <summary>
    /// Charge ids the user took out of the proposal, sent with every proposal request and cleared
    /// by EsquecerProposta.
    /// </summary>
    private readonly List<Guid> _excluidos = [];

    /// <summary>
    /// Null until OnInitializedAsync loads it, or if that load fails.
    /// </summary>
    private EstadoDoEmail? _email;
    private bool _enviarPorEmail;
    /// <summary>
    /// Result of the send attempted right after the last emission.
    /// </summary>
    private EnvioPorEmail? _envioDoEmitido;

    /// <summary>
    /// True only when email is configured and the server's send-on-issue switch is on.
    /// </summary>
    private bool EnviarPorOmissao => _email is { Configurado: true, EnviarAoEmitir: true };

    private async Task MudarEnvioAoEmitirAsync(ChangeEventArgs e)
    {
        await Executar(async () =>
        {
            // e.Value is true is false for null or any non-bool value; the state returned by the
            // API replaces _email.
            _email = await Api.DefinirEnvioAoEmitirAsync(e.Value is true);
            _enviarPorEmail = EnviarPorOmissao;
        });
    }

    /// <summary>
    /// The list is reloaded so the row's badge shows the new attempt; the send result itself is not
    /// kept here.
    /// </summary>
    private Task EnviarAsync(ReciboEmitido recibo) => Executar(async () =>
    {
        await Api.EnviarReciboPorEmailAsync(recibo.Id);
        await CarregarAsync();
    });

    /// <summary>
    /// Any state other than "Enviado" or "Falhou" reads as "sem email", matching the defaults in
    /// CorDoEnvio and DescreverEnvio.
    /// </summary>
    private static string RotuloDoEnvio(EnvioPorEmail envio) => envio.Estado switch
    {
        "Enviado" => envio.Ensaio ? "enviado (ensaio)" : "enviado",
        "Falhou" => "falhou",
        _ => "sem email"
    };

    private static string CorDoEnvio(EnvioPorEmail envio) => envio.Estado switch
    {
        "Enviado" => "bg-success",
        "Falhou" => "bg-danger",
        _ => "bg-secondary"
    };

    /// <summary>
    /// Em is converted to the local time of the machine running this code; a test send names both
    /// the address used (Para) and the holder's address it would have gone to, if any.
    /// </summary>
    private static string DescreverEnvio(EnvioPorEmail envio)
    {
        var quando = envio.Em.ToLocalTime().ToString("dd/MM/yyyy HH:mm");
        return envio.Estado switch
        {
            "Enviado" when envio.Ensaio => $"Enviado por email em {quando} para {envio.Para}, em ensaio"
                                           + (envio.Destinatario is null
                                               ? " (o condómino não tem email)."
                                               : " (seria para " + envio.Destinatario + ")."),
            "Enviado" => $"Enviado por email em {quando} para {envio.Para}.",
            "Falhou" => "O email falhou em " + quando + ": " + envio.Erro,
            _ => "O condómino não tem email registado: o recibo fica para imprimir."
        };
    }

    /// <summary>
    /// Recomputed on every read, so the footer follows each edit of a line value.
    /// </summary>
    private decimal SomaDasLinhas => _linhas.Sum(l => l.Valor);
    private decimal Credito => (_proposta?.Valor ?? 0) - SomaDasLinhas;
    /// <summary>
    /// For example a line owing 50.00 set to 60.00, or any line set to -5.00, makes this true and
    /// blocks emission.
    /// </summary>
    private bool LinhaAcimaDaDivida => _linhas.Any(l => l.Valor > l.EmDivida || l.Valor < 0);

    protected override async Task OnInitializedAsync()
    {
        // Nothing loads for users the render gate turns away.
        if (!Sessao.CondominioEscolhido || !Sessao.EAdministrador) return;
        // Email state and fractions share one try, so if the email state fails the fractions are
        // not fetched either; the receipts list loads regardless.
        try
        {
            _email = await Api.EstadoDoEmailAsync();
            _enviarPorEmail = EnviarPorOmissao;
            var lista = await Api.ListarFracoesAsync();
            _fracoes = lista.Fracoes;
        }
        catch (ErroDaApi ex) { _erro = ex.Message; }
        await CarregarAsync();
    }

    private async Task CarregarAsync()
    {
        // Not wrapped in Executar, so it neither touches _ocupado nor clears _erro; on failure the
        // previous _recibos is kept.
        try { _recibos = await Api.RecibosDoAnoAsync(_ano); }
        catch (ErroDaApi ex) { _erro = ex.Message; }
    }

    /// <summary>
    /// Called when the fraction or amount changes and after each emission, since the proposal, its
    /// lines and exclusions only make sense for the inputs they were computed from.
    /// </summary>
    private void EsquecerProposta()
    {
        _proposta = null;
        _linhas = [];
        _excluidos.Clear();
    }

    /// <summary>
    /// For example "Numerario" selects "Caixa", and "Cheque" or any other payment form selects
    /// "DepositosAOrdem".
    /// </summary>
    private void AoMudarOModo() =>
        _recebido.Conta = _recebido.Modo == "Numerario" ? "Caixa" : "DepositosAOrdem";

    /// <summary>
    /// Adapter with the signature OnValidSubmit expects.
    /// </summary>
    private Task ProporAsync() => Propor();

    /// <summary>
    /// Recomputing after adding the id makes the server move that debt to Excluidas.
    /// </summary>
    private Task TirarAsync(Guid encargoId)
    {
        _excluidos.Add(encargoId);
        return Propor();
    }

    private Task ReporAsync(Guid encargoId)
    {
        // List.Remove drops the first matching id and does nothing if it is absent.
        _excluidos.Remove(encargoId);
        return Propor();
    }

    private Guid? _aPerdoar;
    private string? _motivoDoPerdao;

    private void ComecarPerdao(Guid encargoId)
    {
        // Clears any old error and any half-typed reason, so each forgiveness starts empty.
        _erro = null;
        _aPerdoar = encargoId;
        _motivoDoPerdao = null;
    }

    private void CancelarPerdao()
    {
        _aPerdoar = null;
        _motivoDoPerdao = null;
    }

    private async Task PerdoarAsync()
    {
        // Nothing happens when no form is open.
        if (_aPerdoar is not { } encargoId) return;
        await Executar(async () =>
        {
            // After a successful call the id is also dropped from the exclusions, since a forgiven
            // debt no longer needs excluding.
            await Api.PerdoarDividaAsync(encargoId, _motivoDoPerdao ?? string.Empty);
            _excluidos.Remove(encargoId);
            CancelarPerdao();
        });
        // O cálculo volta a correr para o recibo deixar de contar com o que foi perdoado.
        if (_aPerdoar is not null) return;
        await Propor();
    }

    private async Task DesfazerPerdaoAsync(Guid encargoId)
    {
        // Executar begins by clearing _erro, so a null _erro afterwards means the undo succeeded
        // and the proposal can be recomputed.
        await Executar(() => Api.DesfazerPerdaoAsync(encargoId));
        if (_erro is null) await Propor();
    }

    /// <summary>
    /// Built inline with its own sequence numbers from 0; it reads _motivoDoPerdao and _ocupado
    /// when rendered. The fixed input id is unique because only one form is open at a time.
    /// </summary>
    private RenderFragment FormularioDoPerdao(string descricao, decimal valor) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "formulario-do-perdao d-flex flex-wrap align-items-center gap-2 my-1");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "small");
        builder.AddAttribute(4, "for", "motivo-do-perdao");
        builder.AddContent(5, "Perdoar ");
        builder.AddContent(6, Euros(valor));
        builder.AddContent(7, " de «");
        builder.AddContent(8, descricao);
        builder.AddContent(9, "», de vez. Motivo:");
        builder.CloseElement();
        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "id", "motivo-do-perdao");
        builder.AddAttribute(12, "class", "form-control form-control-sm");
        builder.AddAttribute(13, "style", "max-width: 24rem");
        builder.AddAttribute(14, "value", _motivoDoPerdao);
        // oninput updates the reason on each keystroke, so Perdoar enables as soon as a non-blank
        // character is typed.
        builder.AddAttribute(15, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _motivoDoPerdao = e.Value?.ToString()));
        builder.CloseElement();
        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "id", "confirmar-perdao");
        builder.AddAttribute(18, "type", "button");
        builder.AddAttribute(19, "class", "btn btn-sm btn-danger");
        builder.AddAttribute(20, "disabled", _ocupado || string.IsNullOrWhiteSpace(_motivoDoPerdao));
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PerdoarAsync));
        builder.AddContent(22, "Perdoar");
        builder.CloseElement();
        builder.OpenElement(23, "button");
        builder.AddAttribute(24, "type", "button");
        builder.AddAttribute(25, "class", "btn btn-sm btn-link");
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelarPerdao));
        builder.AddContent(27, "não");
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// A missing fraction is raised as ErroDaApi so Executar shows it like any API error. Clearing
    /// _emitido hides the previous success banner, the exclusions are sent as a copy, and the lines
    /// are rebuilt from the new proposal.
    /// </summary>
    private Task Propor() => Executar(async () =>
    {
        if (_recebido.FracaoId is not { } fracaoId) throw new ErroDaApi("Escolha a fracção.");
        _emitido = null;
        _proposta = await Api.ProporReciboAsync(new PedidoDePropostaDeRecibo(
            fracaoId, _recebido.Valor, [.. _excluidos]));
        _linhas = [.. _proposta.Linhas.Select(l => new LinhaEditavel(l))];
    });

    private Task EmitirAsync() => Executar(async () =>
    {
        // The message names the date, but the same check also stops emission when there is no
        // proposal.
        if (_proposta is null || _recebido.Data is not { } data)
        {
            throw new ErroDaApi("Indique a data do recibo.");
        }

        // Fraction and amount come from the proposal; date, payment form, account and reference
        // come from the form. If this call throws, Executar shows the error and the proposal is
        // kept.
        _emitido = await Api.EmitirReciboAsync(new PedidoDeRecibo(
            _proposta.FracaoId,
            _proposta.Valor,
            data,
            _recebido.Modo,
            _recebido.Conta,
            _recebido.Referencia,
            [.. _linhas.Where(l => l.Valor > 0).Select(l => new LinhaPedida(
                l.Original.EncargoId, l.Original.Tipo, l.Original.Ano, l.Original.Mes, l.Valor))]));

        _envioDoEmitido = null;
        // A send failure is caught here rather than by Executar, so the issued receipt stays shown
        // and the reset below still runs; only its message goes to _erro.
        try
        {
            _envioDoEmitido = _email?.Configurado == true && _enviarPorEmail
                ? await Api.EnviarReciboPorEmailAsync(_emitido.Id)
                : null;
        }
        catch (ErroDaApi ex) { _erro = ex.Message; }
        // After issuing, the checkbox returns to its default, the proposal and form are reset, and
        // the list jumps to the receipt's year: a receipt dated in the previous year shows that
        // year's list.
        _enviarPorEmail = EnviarPorOmissao;
        EsquecerProposta();
        _recebido = new Recebido();
        _ano = data.Year;
        await CarregarAsync();
    });

    private void ComecarAAnular(ReciboEmitido recibo)
    {
        // Opening the annulment closes any date correction and starts with an empty reason.
        _erro = null;
        _aCorrigir = null;
        _aAnular = recibo.Id;
        _motivo = null;
    }

    private void ComecarACorrigir(ReciboEmitido recibo)
    {
        _erro = null;
        _aAnular = null;
        _aCorrigir = recibo.Id;
        // The current date is prefilled, so Gravar data starts disabled until a different date is
        // chosen.
        _novaData = recibo.Data;
    }

    private Task CorrigirDataAsync(ReciboEmitido recibo) => Executar(async () =>
    {
        // _novaData has a value because the button that calls this is disabled while it is null.
        await Api.CorrigirDataDoReciboAsync(recibo.Id, _novaData!.Value);
        _aCorrigir = null;
        await CarregarAsync();
    });

    private Task AnularAsync(ReciboEmitido recibo) => Executar(async () =>
    {
        // The button is disabled while _motivo is blank, so a reason is present here.
        await Api.AnularReciboAsync(recibo.Id, _motivo);
        _aAnular = null;
        await CarregarAsync();
    });

    private Task DescarregarAsync(ReciboEmitido recibo) => Executar(async () =>
    {
        // Fetches the PDF bytes and hands them to the download service with the receipt's file
        // name and the PDF media type.
        var pdf = await Api.ReciboEmPdfAsync(recibo.Id);
        await Descarregador.GuardarAsync(recibo.NomeDoFicheiro, "application/pdf", pdf);
    });

    private async Task Executar(Func<Task> accao)
    {
        // Clears the previous error and marks the page busy before the action starts.
        _erro = null;
        _ocupado = true;
        try
        {
            await accao();
        }
        catch (ErroDaApi ex)
        {
            _erro = ex.Message;
        }
        finally
        {
            _ocupado = false;
        }
    }

    /// <summary>
    /// N2 follows the current culture; under the invariant culture 1234.5 becomes "1,234.50 €".
    /// </summary>
    private static string Euros(decimal valor) => valor.ToString("N2") + " €";

    // O ícone do caixote, no botão que perdoa a dívida de uma linha.
    private static readonly RenderFragment Caixote = builder =>
    {
        // Static markup shared by every line's forgive button, inserted as raw markup.
        builder.AddMarkupContent(0, """
            <svg xmlns="http://www.w3.org/2000/svg" width="14" height="14" fill="currentColor" viewBox="0 0 16 16" aria-label="Perdoar" role="img"><path d="M5.5 5.5A.5.5 0 0 1 6 6v6a.5.5 0 0 1-1 0V6a.5.5 0 0 1 .5-.5m2.5 0a.5.5 0 0 1 .5.5v6a.5.5 0 0 1-1 0V6a.5.5 0 0 1 .5-.5m3 .5a.5.5 0 0 0-1 0v6a.5.5 0 0 0 1 0z"></path>
            <path d="M14.5 3a1 1 0 0 1-1 1H13v9a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2V4h-.5a1 1 0 0 1-1-1V2a1 1 0 0 1 1-1H6a1 1 0 0 1 1-1h2a1 1 0 0 1 1 1h3.5a1 1 0 0 1 1 1zM4.118 4 4 4.059V13a1 1 0 0 0 1 1h6a1 1 0 0 0 1-1V4.059L11.882 4zM2.5 3h11V2h-11z"></path></svg>
            """);
    };

    // Uma linha de recibo de trabalho: o valor pode ser ajustado, o original não se toca.
    private sealed class LinhaEditavel
    {
        /// <summary>
        /// Valor starts at the value the server proposed; the other members read through to the
        /// original line.
        /// </summary>
        public LinhaEditavel(LinhaDeRecibo linha)
        {
            Original = linha;
            Valor = linha.Valor;
        }

        /// <summary>
        /// Kept so EmitirAsync can send back its EncargoId, Tipo, Ano and Mes with the edited
        /// value.
        /// </summary>
        public LinhaDeRecibo Original { get; }
        public string Descricao => Original.Descricao;
        public decimal EmDivida => Original.EmDivida;
        public bool Antecipada => Original.Antecipada;
        public decimal Valor { get; set; }
    }

    /// <summary>
    /// Form model behind the EditForm; a new instance carries the defaults below.
    /// </summary>
    private sealed class Recebido
    {
        public Guid? FracaoId { get; set; }
        public decimal Valor { get; set; }
        /// <summary>
        /// Defaults to today when the instance is created, so the form after an emission shows the
        /// current date again.
        /// </summary>
        public DateOnly? Data { get; set; } = DateOnly.FromDateTime(DateTime.Today);
        /// <summary>
        /// The default payment form and account match the pairing AoMudarOModo applies to any form
        /// other than cash.
        /// </summary>
        public string Modo { get; set; } = "Transferencia";
        public string Conta { get; set; } = "DepositosAOrdem";
        public string? Referencia { get; set; }
    }
}
