/*
 * Renders a fixed not-found heading and message at /not-found inside MainLayout, with no injected
 * services and no state.
 */
using Microsoft.AspNetCore.Components;
using NordaFen.Shared.Layout;

namespace NordaFen.Shared.Pages;

[Route("/not-found")]
[Layout(typeof(MainLayout))]
public class NotFound : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>Not Found</h3>\n");
        builder.AddMarkupContent(1, "<p>Sorry, the content you are looking for does not exist.</p>");
    }
}
