/*
 * Lets a signed-in user create a condominium: the shared FormularioDeCondominio edits _modelo, and
 * its submit callback runs CriarAsync, which sends the model as a request and then navigates to
 * /fracoes. Users who are not authenticated see only a link to /entrar and never get the form.
 * CriarAsync sets _ocupado and _erro and the render reads them, so the form is told it is busy
 * during the call and an API error appears above it.
 */
using System;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using NordaFen.Contracts.Condominios;
using NordaFen.Shared;
using NordaFen.Shared.Componentes;
using NordaFen.Shared.Layout;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

[Route("/condominios/novo")]
public class NovoCondominio : ComponentBase
{
    [Inject]
    private NavigationManager Navegacao { get; set; } = default!;

    [Inject]
    private EstadoDeSessao Sessao { get; set; } = default!;

    [Inject]
    private ClienteDaApi Api { get; set; } = default!;

    /// <summary>
    /// One instance for the page's lifetime, passed to the form as Modelo, so the fields the form
    /// edits are the same ones CriarAsync reads.
    /// </summary>
    private readonly ModeloDeCondominio _modelo = new();

    private bool _ocupado;
    private string? _erro;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
        {
            __builder2.AddMarkupContent(2, "Novo condomínio");
        }
        ));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.AddMarkupContent(4, "<h1>Novo condomínio</h1>");
if (!Sessao.Autenticado)
{
        builder.AddMarkupContent(5, "<p>Precisa de entrar primeiro. <a href=\"/entrar\">Entrar</a></p>");
}
else
{
        builder.AddMarkupContent(6, "<p class=\"text-muted\">\n        Depois de criado, fica a administrá-lo e passa logo ao registo das fracções.\n    </p>");
if (_erro is not null)
{
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "alert alert-danger");
        builder.AddAttribute(9, "role", "alert");
        builder.AddContent(10, _erro);
        builder.CloseElement();
}
        builder.OpenComponent<NordaFen.Shared.Componentes.FormularioDeCondominio>(11);
        builder.AddComponentParameter(12, "Modelo", _modelo);
        builder.AddComponentParameter(13, "TextoDoBotao", "Criar condomínio");
        builder.AddComponentParameter(14, "OnSubmeter", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, CriarAsync));
        builder.AddComponentParameter(15, "Ocupado", _ocupado);
        builder.CloseComponent();
}
    }

    private async Task CriarAsync()
    {
        _erro = null;
        _ocupado = true;
        try
        {
            // The request is stamped with today's local date as a DateOnly; the navigation runs
            // only if the call returns without throwing.
            await Api.CriarCondominioAsync(_modelo.ParaPedido(DateOnly.FromDateTime(DateTime.Today)));
            Navegacao.NavigateTo("/fracoes");
        }
        catch (Exception e) when (e is ErroDaApi or InvalidOperationException)
        {
            _erro = e.Message;
        }
        finally
        {
            _ocupado = false;
        }
    }
}
