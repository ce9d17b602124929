using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using NordaFen.Contracts.Despesas;
using NordaFen.Contracts.Orcamentos;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

/// <summary>
/// O que o condomínio <b>gastou</b>, e o que <b>está por pagar</b>, contra o orçamento do ano.
/// </summary>
public partial class Despesas
{
    [Inject] private EstadoDeSessao Sessao { get; set; } = default!;
    [Inject] private ClienteDaApi Api { get; set; } = default!;

    /// <summary>As contas por onde uma despesa pode ser paga; o fundo comum de reserva só para obras.</summary>
    private static IEnumerable<(string Conta, string Nome)> ContasPara(bool obra)
    {
        yield return ("DepositosAOrdem", "Depósitos à ordem");
        yield return ("Caixa", "Caixa");
        if (obra) yield return ("FundoComumDeReserva", "Fundo comum de reserva");
    }

    /// <summary>Há orçamento para comparar com.</summary>
    private bool ComOrcamento => _execucao is not null || _rubricas.Count > 0;

    /// <summary>
    /// O fundo comum de reserva só paga obras: deixando de ser obra, a conta volta a depósitos à ordem.
    /// </summary>
    private void AoMudarAObra()
    {
        // Runs after the works checkbox changes. Without it, an expense that is no longer works
        // could keep the reserve fund, which the account list no longer offers.
        if (!_nova.Obra && _nova.Conta == "FundoComumDeReserva")
            _nova.Conta = "DepositosAOrdem";
    }

    private string _contaDoPagamento = "DepositosAOrdem";

    private void ComecarAPagar(DespesaRegistada despesa)
    {
        _erro = null;
        _aPagar = despesa.Id;
        // The suggested payment date is the expense's own date, and the administrator can change
        // it.
        _pagaEm = despesa.Data;
        // The account goes back to deposits on each new payment, so a previous choice of reserve
        // fund can't carry over to a non-works expense.
        _contaDoPagamento = "DepositosAOrdem";
    }

    private async Task PagarAsync(DespesaRegistada despesa) => await Executar(async () =>
    {
        // The null-forgiving operator relies on the markup: the Confirm button stays disabled
        // while _pagaEm is null, so this only runs with a date.
        await Api.PagarDespesaAsync(despesa.Id, _pagaEm!.Value, _contaDoPagamento);
        _aPagar = null;
    });

    private Task DesfazerAsync(DespesaRegistada despesa) => Executar(() => Api.DesfazerPagamentoDeDespesaAsync(despesa.Id));

    /// <summary>Anula a despesa: deixa de contar.</summary>
    private Task AnularAsync(DespesaRegistada despesa) => Executar(() => Api.AnularDespesaAsync(despesa.Id));

    /// <summary>Faz a operação e volta a carregar; um erro da API fica à vista.</summary>
    private async Task Executar(Func<Task> accao)
    {
        _erro = null;
        // _ocupado disables every action button until the operation and the reload finish, so a
        // second click can't start another call meanwhile.
        _ocupado = true;
        try
        {
            // The reload happens only after a successful operation. On an API error the lists stay
            // as they were and _erro holds the message.
            await accao();
            await CarregarAsync();
        }
        catch (ErroDaApi ex) { _erro = ex.Message; }
        finally { _ocupado = false; }
    }

    private static string Euros(decimal valor) => valor.ToString("N2") + " €";

    /// <summary>O que cada rubrica gastou, e o desvio do orçamento.</summary>
    private ExecucaoDoOrcamento? _execucao;
    /// <summary>
    /// The year defaults to the current local year, and changing it reloads everything through
    /// CarregarAsync.
    /// </summary>
    private int _ano = DateTime.Now.Year;
    private IReadOnlyList<DespesaRegistada> _despesas = Array.Empty<DespesaRegistada>();
    private IReadOnlyList<RubricaDoOrcamentoDto> _rubricas = Array.Empty<RubricaDoOrcamentoDto>();
    private IReadOnlyList<FornecedorRegistado> _fornecedores = Array.Empty<FornecedorRegistado>();
    private Formulario _nova = new();
    private bool _aCarregar = true;
    private string? _lancada;
    private string? _erro;
    private bool _ocupado;

    /// <summary>Os formulários das <b>janelas</b>, que só aparecem quando se pede uma coisa.</summary>
    private bool _despesaAberta;
    private bool _fornecedorAberto;

    /// <summary>A despesa que se está a <b>corrigir,</b> nulo quando se lança uma nova.</summary>
    private Guid? _emEdicao;

    private readonly FormularioDeFornecedor _novoFornecedor = new();

    /// <summary>Para quê a janela do fornecedor: para registar, ou para corrigir um existente.</summary>
    private Guid? _fornecedorEmEdicao;

    protected override async Task OnInitializedAsync() => await CarregarAsync();

    private async Task CarregarAsync()
    {
        // Without a chosen condominium nothing is fetched, but _aCarregar must still drop, or the
        // page would show "A carregar…" forever.
        if (!Sessao.CondominioEscolhido) { _aCarregar = false; return; }

        _aCarregar = true;
        _erro = null;
        try
        {
            _execucao = await Api.ExecucaoDoAnoAsync(_ano);
            _despesas = await Api.ListarDespesasAsync(_ano);
            // A year without a budget gives null here. An empty list then hides the rubric select,
            // and ComOrcamento depends on it.
            _rubricas = (await Api.OrcamentoDoAnoAsync(_ano))?.Rubricas ?? Array.Empty<RubricaDoOrcamentoDto>();
            // Os desactivados também: uma despesa que aponta para fornecedor que já trabalhou aqui.
            _fornecedores = await Api.ListarFornecedoresAsync();
        }
        catch (ErroDaApi ex) { _erro = ex.Message; }
        finally { _aCarregar = false; }
    }

    /// <summary>Lança a despesa — ou, sendo uma <b>correcção</b>, grava-a no lugar da que se estava a ver.</summary>
    private Task LancarAsync() => Executar(async () =>
    {
        // Throwing ErroDaApi here reuses Executar's catch: the message shows in the window, and
        // nothing is sent or reloaded.
        if (!Guid.TryParse(_nova.FornecedorId, out var fornecedor))
            throw new ErroDaApi("Escolha o fornecedor.");

        // Only the calendar day is sent; the form's DateTime carries midnight.
        var data = DateOnly.FromDateTime(_nova.Data);
        var pedido = new PedidoDeDespesa(data, fornecedor, _nova.Descricao, _nova.Valor,
            Guid.TryParse(_nova.RubricaId, out var rubrica) ? rubrica : null,
            _nova.Documento,
            _nova.Obra,
            NumeroDaActa: _nova.Obra ? _nova.NumeroDaActa : null,
            DataDaActa: _nova.Obra ? _nova.DataDaActa : null,
            PagaEm: _nova.JaPaga ? _nova.PagaEm ?? data : null, // o mesmo dia, por omissão
            Conta: _nova.JaPaga ? _nova.Conta : null);

        if (_emEdicao is { } id)
        {
            await Api.CorrigirDespesaAsync(id, pedido);
            _despesaAberta = false;
            Limpar();
        }
        else
        {
            await Api.LancarDespesaAsync(pedido);
            _lancada = $"{_nova.Descricao}, {Euros(_nova.Valor)}";
            // Only the per-invoice fields are cleared. Date, supplier, rubric, works data and
            // account stay, so the next expense of a batch starts from them. _lancada keeps the
            // confirmation of the last one.
            _nova.Descricao = string.Empty; _nova.Valor = 0; _nova.Documento = null; _nova.PagaEm = null;
        }
    });

    /// <summary>Abre a janela de fornecedor vazia, para registar um novo.</summary>
    private void NovoFornecedor()
    {
        _erro = null;
        _fornecedorEmEdicao = null;
        _novoFornecedor.Nome = string.Empty; _novoFornecedor.Nif = null; _novoFornecedor.Email = null; _novoFornecedor.Telefone = null;
        _fornecedorAberto = true;
    }

    /// <summary>Abre a janela de fornecedor com o que está registado.</summary>
    private void AlterarFornecedor(FornecedorRegistado fornecedor)
    {
        _erro = null;
        _fornecedorEmEdicao = fornecedor.Id;
        _novoFornecedor.Nome = fornecedor.Nome; _novoFornecedor.Nif = fornecedor.Nif;
        _novoFornecedor.Email = fornecedor.Email; _novoFornecedor.Telefone = fornecedor.Telefone;
        _fornecedorAberto = true;
    }

    private void FecharFornecedor()
    {
        _erro = null;
        _fornecedorAberto = false;
    }

    private Task GravarFornecedorAsync() => Executar(async () =>
    {
        var pedido = new PedidoDeFornecedor(_novoFornecedor.Nome, _novoFornecedor.Nif, _novoFornecedor.Email, _novoFornecedor.Telefone);

        if (_fornecedorEmEdicao is { } id) await Api.AlterarFornecedorAsync(id, pedido);
        else
        {
            var registado = await Api.RegistarFornecedorAsync(pedido);
            // O registo aparece já escolhido na despesa que estava a meio.
            if (_despesaAberta) _nova.FornecedorId = registado.Id.ToString();
        }

        _fornecedorAberto = false;
    });

    /// <summary>Sai da lista de escolha; as despesas que já tem continuam a contar.</summary>
    private Task DesactivarFornecedorAsync(FornecedorRegistado fornecedor) => Executar(() => Api.DesactivarFornecedorAsync(fornecedor.Id));

    /// <summary>Volta a aparecer na lista de escolha.</summary>
    private Task ReactivarFornecedorAsync(FornecedorRegistado fornecedor) => Executar(() => Api.ReactivarFornecedorAsync(fornecedor.Id));

    /// <summary>Abre a janela para lançar uma despesa, limpando o estado daqui (de quando corrigia outra).</summary>
    private void NovaDespesa()
    {
        _erro = null;
        _aPagar = null;
        _lancada = null;
        Limpar();
        _despesaAberta = true;
    }

    /// <summary>Fecha a janela. Se uma despesa corrigida estivesse aberta, o que estava a ser corrigido perde-se no preenchimento.</summary>
    private void FecharDespesa()
    {
        _erro = null;
        _lancada = null;
        _despesaAberta = false;
        Limpar();
    }

    /// <summary>Passa a despesa para o formulário, para que o que se grave seja ela.</summary>
    private void Editar(DespesaRegistada despesa)
    {
        _erro = null;
        _aPagar = null;
        _lancada = null;
        _despesaAberta = true;
        _emEdicao = despesa.Id;
        // A new Formulario replaces the old one, so edits never touch the listed DespesaRegistada.
        _nova = new Formulario
        {
            Data = despesa.Data.ToDateTime(TimeOnly.MinValue),
            FornecedorId = despesa.FornecedorId.ToString(),
            Descricao = despesa.Descricao,
            RubricaId = despesa.RubricaId?.ToString(),
            Valor = despesa.Valor,
            Documento = despesa.Documento,
            Obra = despesa.Obra,
            NumeroDaActa = despesa.NumeroDaActa,
            DataDaActa = despesa.DataDaActa,
            JaPaga = despesa.Paga,
            PagaEm = despesa.DataDePagamento,
            Conta = despesa.Conta switch
            {
                "Caixa" => "Caixa",
                "Fundo comum de reserva" => "FundoComumDeReserva",
                _ => "DepositosAOrdem",
            },
        };
    }

    private void Limpar()
    {
        _emEdicao = null;
        _nova = new Formulario();
    }

    /// <summary>Despesa cujo pagamento se está a confirmar.</summary>
    private Guid? _aPagar;
    private DateOnly? _pagaEm;

    /// <summary>A despesa que se está a lançar. As datas são <b>do calendário</b>, não do relógio.</summary>
    private sealed class Formulario
    {
        /// <summary>
        /// Defaults to today by the local clock, with the time dropped.
        /// </summary>
        public DateTime Data { get; set; } = DateTime.Now.Date;
        public string? FornecedorId { get; set; }
        public string Descricao { get; set; } = string.Empty;
        public string? RubricaId { get; set; }
        public decimal Valor { get; set; }
        public string? Documento { get; set; }

        /// <summary>Obra autorizada em assembleia, com a acta que a aprovou.</summary>
        public bool Obra { get; set; }
        public string? NumeroDaActa { get; set; }
        public DateOnly? DataDaActa { get; set; }

        /// <summary>Já foi paga: cai na conta do condomínio no mesmo ato, a escolher aqui.</summary>
        public bool JaPaga { get; set; } = true;
        /// <summary>Quando foi paga — em branco, o dia da despesa.</summary>
        public DateOnly? PagaEm { get; set; }
        public string Conta { get; set; } = "DepositosAOrdem";
    }

    /// <summary>O fornecedor que se está a registar ou a alterar.</summary>
    private sealed class FormularioDeFornecedor
    {
        public string Nome { get; set; } = string.Empty;
        public string? Nif { get; set; }
        public string? Email { get; set; }
        public string? Telefone { get; set; }
    }

}
