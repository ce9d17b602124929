/*
 * Holds the state and actions behind a component that lists a condominium's owners and lets an
 * administrator register, edit, remove, invite them to the portal, reset their password or revoke
 * their access. Owners and fractions are loaded only when the session has a condominium chosen and
 * the user is an administrator. Every action goes through Executar, which clears earlier messages,
 * flags the component as busy, calls the API, reloads both lists and turns an ErroDaApi into the
 * text in _erro. A single form object is shared by create and edit, and _emEdicao decides which
 * API call saving makes.
 */
using Microsoft.AspNetCore.Components;
using NordaFen.Contracts.Condominos;
using NordaFen.Contracts.Fracoes;
using NordaFen.Shared.Componentes;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

public partial class Condominos
{
    [Inject]
    private EstadoDeSessao Sessao { get; set; } = null!;

    [Inject]
    private ClienteDaApi Api { get; set; } = null!;

    /// <summary>
    /// Stays null until a load succeeds, unlike _fracoes, which starts as an empty array.
    /// </summary>
    private IReadOnlyList<CondominoRegistado>? _condominos;
    private IReadOnlyList<FracaoResumo> _fracoes = Array.Empty<FracaoResumo>();
    private FormularioDeCondomino _formulario = new();
    /// <summary>
    /// Id of the owner loaded into the form; null means saving registers a new owner.
    /// </summary>
    private Guid? _emEdicao;
    private string? _nomeEmEdicao;
    private Guid? _aConfirmarRemocao;
    private bool _formularioAberto;
    private bool _mostrarAntigos;
    private bool _ocupado;
    private string? _erro;
    private Guid? _aRetirar;
    /// <summary>
    /// Result text of the last invite or password reset, cleared at the start of every action.
    /// </summary>
    private string? _convite;

    protected override async Task OnInitializedAsync()
    {
        // Without a chosen condominium or administrator rights nothing is fetched, so _condominos
        // stays null.
        if (!Sessao.CondominioEscolhido || !Sessao.EAdministrador)
        {
            return;
        }
        await CarregarAsync();
    }

    private async Task CarregarAsync()
    {
        try
        {
            // The calls run in order: if the fraction list fails, the owners are already replaced
            // while _fracoes keeps its earlier value.
            _condominos = await Api.ListarCondominosAsync();
            var lista = await Api.ListarFracoesAsync();
            _fracoes = lista.Fracoes;
        }
        catch (ErroDaApi erro)
        {
            _erro = erro.Message;
        }
    }

    /// O capital seguro é a garantia da fracção — mora na fracção, não na pessoa.
    private string CapitalSeguro(Guid fracaoId)
    {
        // An unknown fraction or a null capital gives the dash; 1234.5 becomes "1,234.50 €" under
        // a culture that uses those separators.
        var valor = _fracoes.FirstOrDefault(f => f.Id == fracaoId)?.CapitalSeguro;
        return valor is { } montante ? montante.ToString("N2") + " €" : "—";
    }

    /// <summary>
    /// A fraction "A" with holder "Ana" reads "A (de Ana)"; without a holder only "A".
    /// </summary>
    private static string Descrever(FracaoResumo fracao) =>
        fracao.Titular is null ? fracao.Designacao : fracao.Designacao + " (de " + fracao.Titular + ")";

    private void Novo()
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

    private void Editar(CondominoRegistado condomino)
    {
        _erro = null;
        _aConfirmarRemocao = null;
        _formularioAberto = true;
        _emEdicao = condomino.Id;
        _nomeEmEdicao = condomino.Nome;
        _formulario = new FormularioDeCondomino
        {
            Nome = condomino.Nome,
            Contacto = condomino.Contacto,
            Email = condomino.Email,
            Nif = condomino.Nif,
            Iban = condomino.Iban,
        };
        // Each entry keeps its own copy of the start date, so Mudou can compare it with the loaded
        // value.
        _formulario.Entradas.AddRange(condomino.Titularidades.Select(t => new EntradaEmEdicao(t)));
    }

    private void Limpar()
    {
        _emEdicao = null;
        _nomeEmEdicao = null;
        _formulario = new FormularioDeCondomino();
    }

    private Task GravarAsync() => Executar(async () =>
    {
        var pedido = new PedidoDeCondomino(
            _formulario.Nome,
            _formulario.Contacto,
            _formulario.Email,
            _formulario.Nif,
            _formulario.Iban);
        // Editing updates the personal data first, then sends one correction per changed entry;
        // Mudou is true only when Desde has a value, so reading Value holds.
        if (_emEdicao is { } id)
        {
            await Api.AlterarCondominoAsync(id, pedido);
            // Corrige o `desde` das entradas editadas.
            foreach (var entrada in _formulario.Entradas.Where(e => e.Mudou))
            {
                await Api.CorrigirEntradaDeTitularAsync(
                    entrada.Titularidade.FracaoId,
                    entrada.Titularidade.Id,
                    entrada.Desde!.Value);
            }
        }
        else
        {
            // The start date travels only with a chosen fraction; a date typed without one is
            // dropped.
            await Api.RegistarCondominoAsync(new PedidoDeRegistoDeCondomino(
                pedido,
                _formulario.FracaoId,
                _formulario.FracaoId is not null ? _formulario.Desde : null));
        }
        // Reached only when every call succeeded; on an ErroDaApi the form stays open with what
        // was typed.
        _formularioAberto = false;
        Limpar();
    });

    private Task RemoverAsync(CondominoRegistado condomino) => Executar(async () =>
    {
        _aConfirmarRemocao = null;
        await Api.RemoverCondominoAsync(condomino.Id);
        // Clears the form when the removed owner was being edited, so a later save cannot target
        // that id.
        if (_emEdicao == condomino.Id)
        {
            Limpar();
        }
    });

    private Task ConvidarAsync(CondominoRegistado condomino) => Executar(async () =>
    {
        var envio = await Api.ConvidarParaOPortalAsync(condomino.Id);
        _convite = envio.Ensaio
            ? $"Convite de {condomino.Nome} enviado para {envio.Para}, em ensaio (seria para {envio.Destinatario})."
            : $"Convite enviado a {condomino.Nome}, para {envio.Para}.";
    });

    private Task ReporSenhaAsync(CondominoRegistado condomino) => Executar(async () =>
    {
        var envio = await Api.ReporSenhaDoPortalAsync(condomino.Id);
        _convite = envio.Ensaio
            ? $"Link para nova palavra-passe de {condomino.Nome} enviado para {envio.Para}, em ensaio (seria para {envio.Destinatario})."
            : $"Link para nova palavra-passe enviado a {condomino.Nome}, para {envio.Para}. A antiga serve até ser usado.";
    });

    private Task RetirarAsync(CondominoRegistado condomino) => Executar(async () =>
    {
        _aRetirar = null;
        await Api.RetirarAcessoAoPortalAsync(condomino.Id);
    });

    private async Task Executar(Func<Task> accao)
    {
        _erro = null;
        _convite = null;
        _ocupado = true;
        try
        {
            await accao();
            // Reloading after the action keeps the list current; an ErroDaApi raised by the reload
            // is caught the same way.
            await CarregarAsync();
        }
        catch (ErroDaApi erro)
        {
            _erro = erro.Message;
        }
        finally
        {
            // Runs on every exit, so the busy flag drops even when an exception other than
            // ErroDaApi escapes.
            _ocupado = false;
        }
    }

    /// A estrutura do formulário na página. Não é o contrato: só reúne o que o
    /// utilizador preenche, já com a forma que os pedidos pedem.
    private sealed class FormularioDeCondomino
    {
        public string Nome { get; set; } = string.Empty;
        public string? Contacto { get; set; }
        public string? Email { get; set; }
        public string? Nif { get; set; }
        public string? Iban { get; set; }
        public Guid? FracaoId { get; set; }
        public DateOnly? Desde { get; set; }
        /// As entradas de titularidade do condómino, só preenchidas em edição.
        public List<EntradaEmEdicao> Entradas { get; } = new();
    }

    /// Uma entrada de titularidade do condómino em edição, com a data de entrada
    /// que o utilizador pode acertar.
    private sealed class EntradaEmEdicao
    {
        public EntradaEmEdicao(TitularidadeDoCondomino titularidade)
        {
            Titularidade = titularidade;
            Desde = titularidade.Desde;
        }

        public TitularidadeDoCondomino Titularidade { get; }
        public DateOnly? Desde { get; set; }
        /// <summary>
        /// Loaded 2020-01-01 and set to 2021-03-01 gives true; clearing the date to null gives
        /// false, so no correction is sent.
        /// </summary>
        public bool Mudou => Desde is { } desde && desde != Titularidade.Desde;
    }
}
