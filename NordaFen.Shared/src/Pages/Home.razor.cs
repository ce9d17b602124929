/*
 * Renders the landing page from session state: a title and heading, then either the chosen
 * condominium with the user's role and one action link, or a short intro with a link to /entrar
 * when no condominium is chosen. A footer line always shows the device form factor and platform
 * reported by the injected IFormFactor. Nothing is loaded here; each render reads EstadoDeSessao
 * directly, so the page reflects whatever that service holds at that moment.
 */
using Microsoft.AspNetCore.Components;
using NordaFen.Shared.Layout;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

[Route("/")]
public class Home : ComponentBase
{
    [Inject]
    private EstadoDeSessao Sessao { get; set; } = default!;

    [Inject]
    private IFormFactor FormFactor { get; set; } = default!;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder2) =>
        {
            __builder2.AddMarkupContent(2, "GalnenoCondomínios");
        }
        ));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.AddMarkupContent(4, "<h1>GalnenoCondomínios</h1>");
// The branch depends only on CondominioEscolhido; Condominio and Papel are read only inside it.
if (Sessao.CondominioEscolhido)
{
        builder.OpenElement(5, "p");
        builder.AddMarkupContent(6, "\n        A trabalhar em ");
        builder.OpenElement(7, "strong");
        builder.AddContent(8, Sessao.Condominio);
        builder.CloseElement();
        builder.AddContent(9, " como ");
        builder.AddContent(10, Sessao.Papel);
        builder.AddMarkupContent(11, ".\n    ");
        builder.CloseElement();
// Administrators are sent to the unit list at /fracoes and anyone else to /portal.
if (Sessao.EAdministrador)
{
        builder.AddMarkupContent(12, "<a class=\"btn btn-primary\" href=\"/fracoes\">Ver fracções</a>");
}
else
{
        builder.AddMarkupContent(13, "<a class=\"btn btn-primary\" href=\"/portal\">O meu condomínio</a>");
}
}
else
{
        builder.AddMarkupContent(14, "<p>Gestão de condomínios.</p>\n    ");
        builder.AddMarkupContent(15, "<a class=\"btn btn-primary\" href=\"/entrar\">Entrar</a>");
}
        builder.OpenElement(16, "p");
        builder.AddAttribute(17, "class", "text-muted small mt-4");
        builder.AddContent(18, FormFactor.GetFormFactor());
        builder.AddMarkupContent(19, " · ");
        builder.AddContent(20, FormFactor.GetPlatform());
        builder.CloseElement();
    }
}
