using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using NordaFen.Contracts.Documentos;
using NordaFen.Shared.Componentes;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

/// <summary>O arquivo de documentos do condomínio: actas, regulamentos e os demais.</summary>
/// <remarks>
/// Quem administra carrega, classifica e marca o que é visível aos condóminos; quem só
/// consulta vê e descarrega os documentos.
/// </remarks>
public partial class Documentos
{
    [Inject] private ClienteDaApi Api { get; set; } = null!;

    [Inject] private EstadoDeSessao Sessao { get; set; } = null!;

    [Inject] private IDescarregador Descarregador { get; set; } = null!;

    private IReadOnlyList<DocumentoArquivado>? _documentos;
    private IReadOnlyList<TipoDeDocumentoRegistado> _tipos = Array.Empty<TipoDeDocumentoRegistado>();
    private string _filtro = string.Empty;

    // A janela do que se regista, em criação e em alteração.
    private bool _formularioAberto;
    private Guid? _emEdicao;
    private string? _ficheiroEmEdicao;
    private IBrowserFile? _ficheiro;

    /// <summary>O maior ficheiro que se aceita: 20 MB.</summary>
    private const long TamanhoMaximo = LimitesDoArquivo.TamanhoMaximo;

    private FormularioDeDocumento _formulario = new();

    /// <summary>O que se pede para gravar um documento. A data por escolher é o dia de hoje.</summary>
    private sealed class FormularioDeDocumento
    {
        public string? TipoId { get; set; }
        public string Titulo { get; set; } = string.Empty;
        public DateOnly? Data { get; set; } = DateOnly.FromDateTime(DateTime.Today);
        public bool Visivel { get; set; } = true;
    }

    private Guid? _aConfirmarRemocao;

    // A janela dos tipos: o que o separador dos documentos mostra a seguir ao “Todos”.
    private bool _tiposAbertos;
    private Guid? _tipoARenomear;
    private string? _nomeDoTipo;
    private string? _novoTipo;

    /// <summary>
    /// While a window is open, _erro is shown inside it and not above the table, so a message
    /// appears once.
    /// </summary>
    private bool JanelaAberta => _formularioAberto || _tiposAbertos;

    private bool _ocupado;
    private string? _erro;

    /// <summary>Os tipos a oferecer no filtro: os da lista, ordenados pelo nome.</summary>
    private IEnumerable<string> TiposNaLista =>
        (_documentos ?? Array.Empty<DocumentoArquivado>())
        .Select(d => d.Tipo).Distinct().Order(StringComparer.CurrentCulture);

    /// <summary>Os documentos do tipo escolhido, ou todos quando nenhum está escolhido.</summary>
    private IReadOnlyList<DocumentoArquivado> Visiveis =>
        (_documentos ?? Array.Empty<DocumentoArquivado>())
        .Where(d => _filtro.Length == 0 || d.Tipo == _filtro)
        .ToList();

    protected override async Task OnInitializedAsync()
    {
        // Sem condomínio escolhido não se pergunta a lista: a página pede primeiro a escolha.
        if (!Sessao.CondominioEscolhido)
        {
            return;
        }

        await CarregarAsync();
    }

    /// <summary>
    /// A failure here leaves _documentos as it was; on first load it stays null and the page shows
    /// the error instead of the table.
    /// </summary>
    private async Task CarregarAsync()
    {
        try
        {
            _documentos = await Api.ListarDocumentosAsync();
        }
        catch (ErroDaApi e)
        {
            _erro = e.Message;
        }
    }

    private async Task CarregarTiposAsync() => _tipos = await Api.TiposDeDocumentoAsync();

    /// <summary>
    /// Reloading the list is skipped: opening the form changes nothing on the server.
    /// </summary>
    private Task NovoAsync() => Executar(async () =>
    {
        // Os tipos vêm ao abrir: o tipo só se escolhe depois de o condomínio o ter registado,
        // e a lista do filtro pode estar desactualizada.
        await CarregarTiposAsync();
        _emEdicao = null;
        _ficheiro = null;
        _formulario = new FormularioDeDocumento();
        _formularioAberto = true;
    }, recarregar: false);

    private Task AlterarAsync(DocumentoArquivado documento) => Executar(async () =>
    {
        await CarregarTiposAsync();
        // Any pending delete confirmation is cancelled so it does not stay armed behind the form.
        _aConfirmarRemocao = null;
        _emEdicao = documento.Id;
        // Kept apart from _formulario because the form cannot change the file; it is only shown.
        _ficheiroEmEdicao = documento.NomeDoFicheiro;
        _formulario = new FormularioDeDocumento
        {
            TipoId = documento.TipoId.ToString(),
            Titulo = documento.Titulo,
            Data = documento.Data,
            Visivel = documento.VisivelAosCondominos,
        };
        _formularioAberto = true;
    }, recarregar: false);

    /// <summary>
    /// Clears _erro so a message from this form does not show up later above the table.
    /// </summary>
    private void FecharFormulario()
    {
        _erro = null;
        _formularioAberto = false;
        _ficheiro = null;
    }

    private void EscolherFicheiro(InputFileChangeEventArgs escolha)
    {
        _erro = null;
        _ficheiro = escolha.File;

        // Files over TamanhoMaximo (20 * 1024 * 1024 = 20,971,520 bytes) are rejected here and
        // _ficheiro goes back to null, so GravarAsync then asks for a file instead of reading one
        // too large.
        if (_ficheiro.Size > TamanhoMaximo)
        {
            // O browser manda o ficheiro inteiro: um documento a mais de 20 MB não passa nem até à API.
            _erro = $"O ficheiro tem {Tamanho(_ficheiro.Size)}; o máximo são {TamanhoMaximo / 1024 / 1024} MB.";
            _ficheiro = null;
        }
    }

    private Task GravarAsync() => Executar(async () =>
    {
        // Validation errors are thrown as ErroDaApi so they reach the same _erro message as API
        // failures. An empty TipoId ("Escolha…") fails TryParse.
        if (!Guid.TryParse(_formulario.TipoId, out var tipoId))
        {
            throw new ErroDaApi("Escolha o tipo de documento.");
        }

        if (_formulario.Data is not { } data)
        {
            throw new ErroDaApi("Indique a data do documento.");
        }

        var pedido = new PedidoDeDocumento(tipoId, _formulario.Titulo, data, _formulario.Visivel);

        // _emEdicao set means an existing document; no file is read or sent on this path.
        if (_emEdicao is { } id)
        {
            // Sem ficheiro: a alteração troca o texto e quem vê, e o que está guardado fica.
            await Api.AlterarDocumentoAsync(id, pedido);
        }
        else
        {
            if (_ficheiro is null)
            {
                throw new ErroDaApi("Escolha o ficheiro.");
            }

            // The whole file is buffered in memory before sending, up to 20 MB per upload.
            using var memoria = new MemoryStream();
            // The same limit is passed to OpenReadStream, which throws when the stream would
            // exceed it; that exception is not an ErroDaApi, so Executar does not catch it.
            await using var leitura = _ficheiro.OpenReadStream(TamanhoMaximo);
            await leitura.CopyToAsync(memoria);

            await Api.CarregarDocumentoAsync(
                pedido, _ficheiro.Name, _ficheiro.ContentType, memoria.ToArray());
        }

        _formularioAberto = false;
        _ficheiro = null;
    }, recarregar: true);

    private Task RemoverAsync(DocumentoArquivado documento) => Executar(async () =>
    {
        // Cleared before the call so the confirmation closes even when deletion fails.
        _aConfirmarRemocao = null;
        await Api.RemoverDocumentoAsync(documento.Id);
    });

    private Task AbrirAsync(DocumentoArquivado documento) => Executar(async () =>
    {
        var conteudo = await Api.FicheiroDoDocumentoAsync(documento.Id);

        await Descarregador.GuardarAsync(
            documento.NomeDoFicheiro, documento.TipoDeConteudo, conteudo);
    }, recarregar: false);

    private Task AbrirTiposAsync() => Executar(async () =>
    {
        await CarregarTiposAsync();
        _tipoARenomear = null;
        _novoTipo = null;
        _tiposAbertos = true;
    }, recarregar: false);

    private void FecharTipos()
    {
        _erro = null;
        _tiposAbertos = false;
    }

    private void ComecarARenomear(TipoDeDocumentoRegistado tipo)
    {
        _erro = null;
        _tipoARenomear = tipo.Id;
        _nomeDoTipo = tipo.Nome;
    }

    /// <summary>
    /// The type list is reloaded after creating so counts and names match the server; the document
    /// list reloads too, since recarregar is true.
    /// </summary>
    private Task CriarTipoAsync() => Executar(async () =>
    {
        await Api.CriarTipoDeDocumentoAsync(_novoTipo ?? string.Empty);
        _novoTipo = null;
        await CarregarTiposAsync();
    });

    private Task RenomearTipoAsync(TipoDeDocumentoRegistado tipo) => Executar(async () =>
    {
        await Api.RenomearTipoDeDocumentoAsync(tipo.Id, _nomeDoTipo ?? string.Empty);
        _tipoARenomear = null;
        await CarregarTiposAsync();
    });

    private Task RemoverTipoAsync(TipoDeDocumentoRegistado tipo) => Executar(async () =>
    {
        await Api.RemoverTipoDeDocumentoAsync(tipo.Id);
        await CarregarTiposAsync();
    });

    /// <summary>
    /// Runs one action with _ocupado set, which disables the buttons bound to it, and shows only
    /// ErroDaApi messages in _erro. With recarregar true (the default) the document list is fetched
    /// again after success, so deletions and type changes appear without a reload.
    /// </summary>
    private async Task Executar(Func<Task> accao, bool recarregar = true)
    {
        _erro = null;
        _ocupado = true;

        try
        {
            await accao();

            if (recarregar)
            {
                await CarregarAsync();
            }
        }
        catch (ErroDaApi e)
        {
            _erro = e.Message;
        }
        finally
        {
            _ocupado = false;
        }
    }

    /// <summary>Um tamanho legível, p.ex. 123 KB ou 1,5 MB.</summary>
    private static string Tamanho(long bytes) =>
        bytes < 1024 ? $"{bytes} B" :
        bytes < 1024 * 1024 ? $"{bytes / 1024.0:0} KB" :
        $"{bytes / 1024.0 / 1024.0:0.#} MB";
}
