/*
 * Code-behind for a Blazor page that lists the chosen condominium's fracções, edits them in a form
 * dialog and manages their holders in a second dialog. Every write goes through Executar. Executar
 * clears the error, raises the busy flag, runs the call, then reloads the list so the page shows
 * what the API now holds. Its refusals arrive as ErroDaApi and become _erro. The holder handlers
 * rely on _fracaoDosTitulares, which AbrirTitularesAsync sets, and they dereference it without a
 * check.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using NordaFen.Contracts.Condominos;
using NordaFen.Contracts.Fracoes;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

public partial class Fracoes
{
    [Inject] private NavigationManager Navegacao { get; set; } = null!;
    [Inject] private EstadoDeSessao Sessao { get; set; } = null!;
    [Inject] private ClienteDaApi Api { get; set; } = null!;

    // As opções de "Tipo" mostram o nome; o código vai embebido na lista.
    private static readonly (string Codigo, string Nome)[] Tipos =
    [
        ("Habitacao", "Habitação"),
        ("Comercio", "Comércio"),
        ("Garagem", "Garagem"),
        ("Arrecadacao", "Arrecadação"),
        ("Outro", "Outro")
    ];

    /// <summary>
    /// Stays null until a load succeeds, and also when no condominium is chosen.
    /// </summary>
    private ListaDeFracoes? _lista;
    private FormularioDeFracao _formulario = new();   // a fracção que está em edição ou em criação

    // Controlo da edição / remoção: em que linha estamos e se a remoção já foi pedida.
    private Guid? _emEdicao;
    /// <summary>
    /// Holds the designation as it was when editing began, so typing in the form does not change
    /// it.
    /// </summary>
    private string? _designacaoEmEdicao;
    /// <summary>
    /// Id of the row whose removal awaits confirmation; Nova and Editar clear it.
    /// </summary>
    private Guid? _aConfirmarRemocao;

    // As janelas: a do formulário e a dos titulares.
    private bool _formularioAberto;
    private FracaoResumo? _fracaoDosTitulares;

    // A janela dos titulares: quem a teve, e o formulário da mudança de titular.
    private IReadOnlyList<TitularidadeDaFracao> _titularidades = [];
    private IReadOnlyList<CondominoRegistado> _condominos = [];
    private MudancaDeTitular _mudanca = new();

    // A correcção a uma data esquecida: que titularidade se corrige e para que dia.
    private bool _aConfirmarDesfazer;
    /// <summary>
    /// Marks the one titularidade row in correction mode; _entradaCorrigida starts at that row's
    /// current Desde.
    /// </summary>
    private Guid? _aCorrigir;
    private DateOnly? _entradaCorrigida;

    /// <summary>
    /// True only while Executar is running a call.
    /// </summary>
    private bool _ocupado;
    private string? _erro;

    /// Há uma janela aberta: o erro mostra-se dentro dela e não na página.
    private bool JanelaAberta => _formularioAberto || _fracaoDosTitulares is not null;

    protected override async Task OnInitializedAsync()
    {
        // Without a chosen condominium nothing is loaded and _lista stays null.
        if (!Sessao.CondominioEscolhido)
        {
            return;
        }

        await CarregarAsync();
    }

    /// <summary>
    /// The dialog field is set before the API calls, so a refusal still opens the dialog and
    /// JanelaAberta shows the error inside it. Executar then also reloads the fracção list.
    /// </summary>
    private Task AbrirTitularesAsync(FracaoResumo fracao)
        => Executar(async () =>
        {
            _fracaoDosTitulares = fracao;
            _aConfirmarDesfazer = false;
            _aCorrigir = null;
            _mudanca = new MudancaDeTitular();
            _titularidades = await Api.TitularidadesAsync(fracao.Id);
            _condominos = await Api.ListarCondominosAsync();
        });

    private void FecharTitulares()
    {
        _erro = null;
        _fracaoDosTitulares = null;
        _titularidades = [];
    }

    private Task MudarDeTitularAsync()
        => Executar(async () =>
        {
            // Both fields must be filled; throwing ErroDaApi here routes the message through
            // Executar's catch without calling the API.
            if (_mudanca.CondominoId is not Guid condominoId || _mudanca.Desde is not DateOnly desde)
            {
                throw new ErroDaApi("Escolha o novo titular e o dia em que passa a sê-lo.");
            }

            _titularidades = await Api.MudarDeTitularAsync(
                _fracaoDosTitulares!.Id,
                new PedidoDeTitular(condominoId, desde));
            // The form is reset only after success, so the user's choice survives a refusal.
            _mudanca = new MudancaDeTitular();
        });

    private void ComecarACorrigir(TitularidadeDaFracao titularidade)
    {
        _erro = null;
        _aCorrigir = titularidade.Id;
        _entradaCorrigida = titularidade.Desde;
    }

    private Task CorrigirEntradaAsync(TitularidadeDaFracao titularidade)
        => Executar(async () =>
        {
            if (_entradaCorrigida is not DateOnly desde)
            {
                throw new ErroDaApi("Indique o dia em que passou a ser titular.");
            }

            // The returned list replaces the shown one, and _aCorrigir is cleared only on success,
            // so a refused date keeps the row editable.
            _titularidades = await Api.CorrigirEntradaDeTitularAsync(
                _fracaoDosTitulares!.Id, titularidade.Id, desde);
            _aCorrigir = null;
        });

    private Task DesfazerAsync()
        => Executar(async () =>
        {
            // Cleared before the call, so even a refusal leaves the confirmation closed.
            _aConfirmarDesfazer = false;
            _titularidades = await Api.DesfazerMudancaDeTitularAsync(_fracaoDosTitulares!.Id);
        });

    /// <summary>
    /// Only ErroDaApi is caught; any other exception propagates to the caller.
    /// </summary>
    private async Task CarregarAsync()
    {
        try
        {
            _lista = await Api.ListarFracoesAsync();
        }
        catch (ErroDaApi ex)
        {
            _erro = ex.Message;
        }
    }

    private void Nova()
    {
        _erro = null;
        _aConfirmarRemocao = null;
        Limpar();
        _formularioAberto = true;
    }

    private void FecharFormulario()
    {
        _erro = null;
        _formularioAberto = false;
        Limpar();
    }

    private void Editar(FracaoResumo fracao)
    {
        _erro = null;
        _aConfirmarRemocao = null;
        _formularioAberto = true;
        _emEdicao = fracao.Id;
        _designacaoEmEdicao = fracao.Designacao;
        _formulario = new FormularioDeFracao
        {
            Designacao = fracao.Designacao,
            Andar = fracao.Andar,
            Permilagem = fracao.Permilagem,
            Tipo = fracao.CodigoDoTipo,
            CapitalSeguro = fracao.CapitalSeguro
        };
    }

    private void Limpar()
    {
        _emEdicao = null;
        _designacaoEmEdicao = null;
        // The last Tipo is kept. After adding a Garagem, the next new form starts at Garagem.
        // After an edit, it keeps the edited fracção's type.
        _formulario = new FormularioDeFracao { Tipo = _formulario.Tipo };
    }

    private Task GravarAsync()
        => Executar(async () =>
        {
            var pedido = new PedidoDeFracao(
                _formulario.Designacao,
                _formulario.Andar,
                _formulario.Permilagem,
                _formulario.Tipo,
                _formulario.CapitalSeguro);

            // A set _emEdicao means the form came from Editar, so the record is altered; otherwise
            // a new one is added.
            if (_emEdicao is Guid id)
            {
                await Api.AlterarFracaoAsync(id, pedido);
            }
            else
            {
                await Api.AdicionarFracaoAsync(pedido);
            }

            // Conseguiu: a janela fecha e a lista traz o registo como ficou.
            _formularioAberto = false;
            Limpar();
        });

    private Task RemoverAsync(FracaoResumo fracao)
        => Executar(async () =>
        {
            _aConfirmarRemocao = null;
            await Api.RemoverFracaoAsync(fracao.Id);
            // If the removed fracção was open in the form, edit state is dropped so a later
            // GravarAsync cannot target the removed id.
            if (_emEdicao == fracao.Id)
            {
                Limpar();
            }
        });

    /// Runs a write against the API, surfaces refusals instead of crashing,
    /// and shows the state the API now holds as the authority.
    private async Task Executar(Func<Task> accao)
    {
        _erro = null;
        _ocupado = true;
        try
        {
            await accao();
            // The reload runs only when the action succeeded; a failed reload sets _erro inside
            // CarregarAsync.
            await CarregarAsync();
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
    /// Up to four decimals with no trailing zeros: 12.5000 becomes "12.5".
    /// </summary>
    private static string Formatar(decimal permilagem) => permilagem.ToString("0.####");

    /// <summary>
    /// N2 uses the current culture's group and decimal separators.
    /// </summary>
    private static string Euros(decimal valor) => valor.ToString("N2") + " €";

    /// <summary>
    /// Converts per mille to percent: 125 becomes "12.5 %".
    /// </summary>
    private static string Percentagem(decimal permilagem) => (permilagem / 10m).ToString("0.##") + " %";

    private sealed class FormularioDeFracao
    {
        public string Designacao { get; set; } = string.Empty;
        public string? Andar { get; set; }
        public decimal Permilagem { get; set; }
        public string Tipo { get; set; } = "Habitacao";
        public decimal? CapitalSeguro { get; set; }
    }

    private sealed class MudancaDeTitular
    {
        public Guid? CondominoId { get; set; }
        /// <summary>
        /// Defaults to the current day when the form is created.
        /// </summary>
        public DateOnly? Desde { get; set; } = DateOnly.FromDateTime(DateTime.Today);
    }
}
