/*
 * Shows the chosen condominium's data: its record, its quota values over time and the opening
 * balance of each account. An administrator instead gets an editing form followed by the
 * receipt-data component. OnInitializedAsync fetches the condominium from the API, and Mostrar
 * stores it together with a form model built for today's date. GravarAsync sends that model back
 * and calls Mostrar with the API's reply, so after a save the page shows the values the server
 * returned. An error after loading is shown above the data that is still on screen, and an error
 * before loading replaces the page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NordaFen.Contracts.Condominios;
using NordaFen.Shared.Componentes;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

/// <summary>Dados do condomínio do utilizador: ficha, contas, valores de quota e dados dos recibos.</summary>
[Route("/condominio")]
public class DadosDoCondominio : ComponentBase
{
    /// <summary>
    /// Decides whether anything loads at all (CondominioEscolhido) and whether the form or the
    /// read-only list is shown (EAdministrador).
    /// </summary>
    [Inject] private EstadoDeSessao Sessao { get; set; } = null!;
    [Inject] private ClienteDaApi Api { get; set; } = null!;

    /// <summary>
    /// Null until the first successful load. When it is null, the render shows either the load
    /// error or "A carregar…".
    /// </summary>
    private CondominioDetalhado? _condominio;
    /// <summary>
    /// Form model built from the last condominium received. It is rebuilt by Mostrar after loading
    /// and after every successful save.
    /// </summary>
    private ModeloDeCondominio? _modelo;
    private bool _ocupado;
    /// <summary>
    /// Set only after a save succeeds and cleared at the start of the next save.
    /// </summary>
    private bool _gravado;
    private string? _erro;

    /// <summary>
    /// Today's date from the local clock as a DateOnly. It is read fresh on each use, both when
    /// building the model and when turning it into a request.
    /// </summary>
    private static DateOnly Hoje => DateOnly.FromDateTime(DateTime.Today);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titulo => titulo.AddMarkupContent(2, "Condomínio")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.AddMarkupContent(4, "<h1>Condomínio</h1>");

        // Without a chosen condominium the page only links to sign-in. OnInitializedAsync makes
        // the same check, so no API call is made in this case.
        if (!Sessao.CondominioEscolhido)
        {
            builder.AddMarkupContent(5, "<p>Precisa de escolher um condomínio. <a href=\"/entrar\">Entrar</a></p>");
            return;
        }

        // A failed first load leaves _condominio null with _erro set. The error is shown alone,
        // without the loading text, and the page stays that way.
        if (_condominio is null)
        {
            if (_erro is not null)
            {
                builder.OpenElement(6, "div");
                builder.AddAttribute(7, "class", "alert alert-danger");
                builder.AddAttribute(8, "role", "alert");
                builder.AddContent(9, _erro);
                builder.CloseElement();
                return;
            }
            builder.AddMarkupContent(10, "<p><em>A carregar…</em></p>");
            return;
        }

        // Here the data is loaded, so an error can only come from a failed save, and it is shown
        // above the form.
        if (_erro is not null)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "alert alert-danger");
            builder.AddAttribute(13, "role", "alert");
            builder.AddContent(14, _erro);
            builder.CloseElement();
        }

        if (_gravado)
            builder.AddMarkupContent(15, "<div class=\"alert alert-success\" role=\"status\">Alterações gravadas.</div>");

        // The administrator view returns early, so the form and the read-only list are never drawn
        // together.
        if (Sessao.EAdministrador && _modelo is not null)
        {
            builder.OpenComponent<FormularioDeCondominio>(16);
            builder.AddComponentParameter(17, "Modelo", _modelo);
            builder.AddComponentParameter(18, "TextoDoBotao", "Gravar alterações");
            builder.AddComponentParameter(19, "OnSubmeter", EventCallback.Factory.Create(this, GravarAsync));
            builder.AddComponentParameter(20, "Ocupado", _ocupado);
            // Passed through from the API's reply, so the form component can decide whether the
            // start date may still be edited.
            builder.AddComponentParameter(21, "ArranqueAlteravel", _condominio.ArranqueAlteravel);
            builder.CloseComponent();
            builder.OpenComponent<DadosDosRecibos>(22);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(23, "dl");
        builder.AddAttribute(24, "class", "row col-lg-8");

        builder.AddMarkupContent(25, "<dt class=\"col-sm-4\">Nome</dt>");
        builder.OpenElement(26, "dd");
        builder.AddAttribute(27, "class", "col-sm-8");
        builder.AddContent(28, _condominio.Nome);
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n            ");

        builder.AddMarkupContent(30, "<dt class=\"col-sm-4\">Morada</dt>");
        builder.OpenElement(31, "dd");
        builder.AddAttribute(32, "class", "col-sm-8");
        builder.AddContent(33, _condominio.Morada);
        builder.CloseElement();
        builder.AddMarkupContent(34, "\n            ");

        builder.AddMarkupContent(35, "<dt class=\"col-sm-4\">NIF</dt>");
        builder.OpenElement(36, "dd");
        builder.AddAttribute(37, "class", "col-sm-8");
        // Optional fields show a dash when empty instead of leaving the description blank.
        builder.AddContent(38, _condominio.Nif ?? "—");
        builder.CloseElement();
        builder.AddMarkupContent(39, "\n            ");

        builder.AddMarkupContent(40, "<dt class=\"col-sm-4\">IBAN</dt>");
        builder.OpenElement(41, "dd");
        builder.AddAttribute(42, "class", "col-sm-8");
        builder.AddContent(43, _condominio.Iban ?? "—");
        builder.CloseElement();
        builder.AddMarkupContent(44, "\n            ");

        builder.AddMarkupContent(45, "<dt class=\"col-sm-4\">Constituição</dt>");
        builder.OpenElement(46, "dd");
        builder.AddAttribute(47, "class", "col-sm-8");
        builder.AddContent(48, Data(_condominio.DataDeConstituicao));
        builder.CloseElement();
        builder.AddMarkupContent(49, "\n            ");

        builder.AddMarkupContent(50, "<dt class=\"col-sm-4\">Início na aplicação</dt>");
        builder.OpenElement(51, "dd");
        builder.AddAttribute(52, "class", "col-sm-8");
        builder.AddContent(53, Data(_condominio.DataDeArranque));
        builder.CloseElement();

        foreach (var vigencia in _condominio.ValoresDeQuota)
        {
            builder.OpenElement(54, "dt");
            builder.AddAttribute(55, "class", "col-sm-4");
            builder.AddContent(56, "Quota desde ");
            // Only month and year are shown, because each entry is the period from which that
            // quota applies.
            builder.AddContent(57, vigencia.Desde.ToString("MM/yyyy"));
            builder.CloseElement();
            builder.AddMarkupContent(58, "\n                ");
            builder.OpenElement(59, "dd");
            builder.AddAttribute(60, "class", "col-sm-8");
            builder.AddContent(61, Euros(vigencia.Quota));
            builder.AddContent(62, " + fundo de reserva ");
            builder.AddContent(63, Euros(vigencia.FundoDeReserva));
            builder.AddMarkupContent(64, "\n                    = ");
            // The total is taken as supplied by each entry and is not added up here.
            builder.AddContent(65, Euros(vigencia.TotalMensal));
            builder.AddMarkupContent(66, " por mês\n                ");
            builder.CloseElement();
        }

        // Each account adds its own row, labelled with its name, to the same description list.
        foreach (var conta in _condominio.Contas)
        {
            builder.OpenElement(67, "dt");
            builder.AddAttribute(68, "class", "col-sm-4");
            builder.AddContent(69, "Saldo inicial: ");
            builder.AddContent(70, conta.Designacao);
            builder.CloseElement();
            builder.AddMarkupContent(71, "\n                ");
            builder.OpenElement(72, "dd");
            builder.AddAttribute(73, "class", "col-sm-8");
            builder.AddContent(74, Euros(conta.SaldoInicial));
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        if (!Sessao.CondominioEscolhido)
            return;
        try
        {
            // Only ErroDaApi is caught. Any other exception from the call or from building the
            // model passes on to the caller.
            Mostrar(await Api.CondominioAtualAsync());
        }
        catch (ErroDaApi exc)
        {
            _erro = exc.Message;
        }
    }

    /// <summary>
    /// Saves the administrator's form. _ocupado is passed to the form as Ocupado while the request
    /// runs, and finally clears it whatever the outcome.
    /// </summary>
    private async Task GravarAsync()
    {
        _erro = null;
        _gravado = false;
        _ocupado = true;
        try
        {
            // If ParaPedido or the API call throws, Mostrar and the success flag are skipped and
            // the current data stays on screen.
            Mostrar(await Api.AlterarCondominioAsync(_modelo!.ParaPedido(Hoje)));
            _gravado = true;
        }
        catch (Exception exc) when (exc is ErroDaApi or InvalidOperationException)
        {
            // Errors of both caught types are shown by their message. Other exceptions are not
            // caught.
            _erro = exc.Message;
        }
        finally
        {
            _ocupado = false;
        }
    }

    /// <summary>
    /// Keeps the condominium and its form model in step. Every load and every successful save goes
    /// through here, so the form always starts from the server's latest values.
    /// </summary>
    private void Mostrar(CondominioDetalhado condominio)
    {
        _condominio = condominio;
        _modelo = ModeloDeCondominio.De(condominio, Hoje);
    }

    /// <summary>
    /// Null becomes "—". A date is shown day first, for example 5 March 2021 as "05/03/2021".
    /// </summary>
    private static string Data(DateOnly? data) => data?.ToString("dd/MM/yyyy") ?? "—";

    /// <summary>
    /// Formats with two decimals in the current culture and adds " €". Under en-US, 1234.5 gives
    /// "1,234.50 €".
    /// </summary>
    private static string Euros(decimal valor) => valor.ToString("N2") + " €";
}
