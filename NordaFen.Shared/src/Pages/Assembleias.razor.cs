/*
 * Code-behind for a Blazor page that lists the assemblies of the chosen condominium and convenes
 * new ones. On initialization it loads the list through the API, but only once the session has a
 * condominium chosen. Submitting the form parses the hour, sends a convocation request and
 * navigates to the created assembly. API errors from either path are stored in _erro instead of
 * propagating.
 */
using Microsoft.AspNetCore.Components;
using NordaFen.Contracts.Assembleias;
using NordaFen.Domain.Assembleias;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

[Route("/assembleias")]
public partial class Assembleias
{
    private readonly Formulario _nova = new();
    /// <summary>
    /// Stays null when no condominium is chosen or the listing fails.
    /// </summary>
    private IReadOnlyList<AssembleiaResumida>? _assembleias;
    private string? _erro;
    private bool _ocupado;

    [Inject]
    private NavigationManager Navegacao { get; set; } = default!;

    [Inject]
    private EstadoDeSessao Sessao { get; set; } = default!;

    [Inject]
    private ClienteDaApi Api { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        await CarregarAsync();
    }

    private async Task CarregarAsync()
    {
        // Returns without loading anything or setting an error.
        if (!Sessao.CondominioEscolhido)
        {
            return;
        }

        try
        {
            _assembleias = await Api.ListarAssembleiasAsync();
        }
        catch (ErroDaApi ex)
        {
            _erro = ex.Message;
        }
    }

    /// <summary>
    /// Dias entre a data da convocatória e a da reunião.
    /// </summary>
    private int Antecedencia() => (_nova.Data.Date - _nova.Convocatoria.Date).Days;

    private async Task ConvocarAsync()
    {
        _erro = null;
        // Reset in the finally block, so it goes back to false on success, on a bad hour and on an
        // API error.
        _ocupado = true;

        try
        {
            // A malformed hour is thrown as ErroDaApi so the same catch shows it.
            if (!TimeOnly.TryParse(_nova.Hora, out var hora))
            {
                throw new ErroDaApi("A hora tem de estar no formato 21:00.");
            }

            // Each DateTime is cut to a DateOnly, which drops any time of day.
            var criada = await Api.ConvocarAssembleiaAsync(new PedidoDeConvocatoria(
                _nova.Tipo, DateOnly.FromDateTime(_nova.Data), hora, _nova.Local,
                DateOnly.FromDateTime(_nova.Convocatoria)));

            Navegacao.NavigateTo($"/assembleias/{criada.Id}");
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
    /// Any value other than the Extraordinaria name, null included, maps to "Ordinária".
    /// </summary>
    internal static string Tipo(string tipo) =>
        tipo == nameof(TipoDeAssembleia.Extraordinaria) ? "Extraordinária" : "Ordinária";

    /// <summary>
    /// Any state other than Realizada or Anulada, including unknown ones, gets bg-primary.
    /// </summary>
    private static string Cor(string estado) => estado switch
    {
        nameof(EstadoDaAssembleia.Realizada) => "bg-success",
        nameof(EstadoDaAssembleia.Anulada) => "bg-secondary",
        _ => "bg-primary"
    };

    private sealed class Formulario
    {
        public string Tipo { get; set; } = nameof(TipoDeAssembleia.Ordinaria);
        /// <summary>
        /// Convocatoria and Data stay at DateTime.MinValue until they are set.
        /// </summary>
        public DateTime Convocatoria { get; set; }
        public DateTime Data { get; set; }
        public string Hora { get; set; } = "21:00";
        public string Local { get; set; } = "";
    }
}
