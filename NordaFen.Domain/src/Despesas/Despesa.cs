namespace NordaFen.Domain.Despesas;

using NordaFen.Domain.Comum;
using NordaFen.Domain.Condominios;

/// <summary>
/// Uma despesa do condomínio: o que se pagou e a quem. É o lado da saída no livro de
/// registo.
/// </summary>
public sealed class Despesa : Entidade, IDeCondominio
{
    private Despesa()
    {
    }

    private Despesa(
        Guid condominioId,
        DateOnly data,
        Guid fornecedorId,
        string descricao,
        decimal valor,
        Guid? rubricaId,
        string? documento,
        AutorizacaoDeObra? obra)
    {
        CondominioId = condominioId;
        // Creation and correction share Aplicar, so a new expense and a corrected one obey exactly
        // the same rules.
        Aplicar(data, fornecedorId, descricao, valor, rubricaId, documento, obra);
    }

    private void Aplicar(
        DateOnly data,
        Guid fornecedorId,
        string descricao,
        decimal valor,
        Guid? rubricaId,
        string? documento,
        AutorizacaoDeObra? obra)
    {
        string? numeroDaActa = null;
        if (obra is not null)
        {
            // A works authorisation needs a minutes number. The minutes date may equal the expense
            // date but may not be later.
            numeroDaActa = Obrigatorio(obra.NumeroDaActa, "número da acta");

            if (obra.DataDaActa > data)
            {
                throw new ArgumentException(
                    $"A acta ({obra.DataDaActa:dd/MM/yyyy}) tem de ser anterior à despesa ({data:dd/MM/yyyy}): " +
                    "a obra autoriza-se antes de se pagar.",
                    nameof(obra));
            }
        }

        if (valor <= 0m)
        {
            throw new ArgumentOutOfRangeException(nameof(valor), valor, "Uma despesa tem de ter valor positivo.");
        }

        if (fornecedorId == Guid.Empty)
        {
            throw new ArgumentException("A despesa tem de ter fornecedor.", nameof(fornecedorId));
        }

        var descricaoLimpa = Obrigatorio(descricao, nameof(descricao));

        Data = data;
        FornecedorId = fornecedorId;
        Descricao = descricaoLimpa;
        // Rounded to the cent using banker's rounding, the same rule as line items.
        Valor = decimal.Round(valor, 2, MidpointRounding.ToEven);
        RubricaId = rubricaId;
        Documento = string.IsNullOrWhiteSpace(documento) ? null : documento.Trim();
        // Obra and the minutes fields are rewritten on every Aplicar. A correction without minutes
        // therefore clears the works flag, which is why Corrigir guards the reserve fund case
        // first.
        Obra = obra is not null;
        NumeroDaActa = numeroDaActa;
        DataDaActa = obra?.DataDaActa;
    }

    /// <summary>
    /// Regista uma despesa. Os dados do fornecedor não se copiam: ficam na relação
    /// <see cref="FornecedorId"/>. Quando a despesa é uma obra, guarda-se o número e a
    /// data da acta que a autorizou (<paramref name="obra"/>).
    /// </summary>
    public static Despesa Lancar(
        Guid condominioId,
        DateOnly data,
        Guid fornecedorId,
        string descricao,
        decimal valor,
        Guid? rubricaId = null,
        string? documento = null,
        AutorizacaoDeObra? obra = null) =>
        new(condominioId, data, fornecedorId, descricao, valor, rubricaId, documento, obra);

    public Guid CondominioId { get; private set; }

    /// <summary>
    /// A que rubrica do orçamento a despesa se contabiliza. <c>null</c> quando é
    /// extraordinária, ou antes de se classificar.
    /// </summary>
    public Guid? RubricaId { get; private set; }

    /// <summary>A data da factura: em que o serviço ou mercadoria se prestou.</summary>
    public DateOnly Data { get; private set; }

    public Guid FornecedorId { get; private set; }

    public string Descricao { get; private set; } = default!;

    /// <summary>A referência da factura, para o condómino e para a AT a encontrarem.</summary>
    public string? Documento { get; private set; }

    /// <summary>O valor a pagar, com IVA se o houver — é o que sai da conta.</summary>
    public decimal Valor { get; private set; }

    public bool Paga { get; private set; }

    public DateOnly? DataDePagamento { get; private set; }

    /// <summary>
    /// De que conta saiu o pagamento. A conta à ordem paga o dia-a-dia; o fundo comum de
    /// reserva só paga as obras autorizadas em assembleia.
    /// </summary>
    public TipoDeConta? ContaDePagamento { get; private set; }

    public bool Anulada { get; private set; }

    public bool Obra { get; private set; }

    public string? NumeroDaActa { get; private set; }

    public DateOnly? DataDaActa { get; private set; }

    /// <summary>Vai para além do orçamento aprovado: obra, reparação, capital.</summary>
    public bool ForaDoOrcamento => RubricaId is null;

    public bool Conta => !Anulada;

    /// <summary>
    /// Corrige os dados de uma despesa lançada com lapso: a data, o fornecedor, o
    /// valor, a descrição, a rubrica, o documento, a assembleia. Uma despesa paga não
    /// pode passar a ter data posterior ao pagamento, e uma paga pelo fundo comum de
    /// reserva tem de continuar a ser uma obra com acta.
    /// </summary>
    public void Corrigir(
        DateOnly data,
        Guid fornecedorId,
        string descricao,
        decimal valor,
        Guid? rubricaId,
        string? documento,
        AutorizacaoDeObra? obra)
    {
        if (Anulada)
        {
            throw new InvalidOperationException(
                $"A despesa '{Descricao}' está anulada e não se corrige.");
        }

        // This keeps the invariant that payment is never dated before the expense, which Pagar
        // enforces when paying.
        if (Paga && DataDePagamento is { } pago && pago < data)
        {
            throw new ArgumentException(
                $"A despesa foi paga em {DataDePagamento:dd/MM/yyyy}: a data dela não pode ser depois disso.",
                nameof(data));
        }

        // Without this, a correction could remove the minutes from an expense already paid out of
        // the reserve fund.
        if (ContaDePagamento is TipoDeConta.FundoComumDeReserva && obra is null)
        {
            throw new ArgumentException(
                "A despesa foi paga pelo fundo comum de reserva: tem de continuar a ser uma obra com acta.",
                nameof(obra));
        }

        Aplicar(data, fornecedorId, descricao, valor, rubricaId, documento, obra);
    }

    /// <summary>
    /// Regista que a despesa foi paga a partir de <paramref name="conta"/> na data indicada. A
    /// conta à ordem é o caminho de todos os dias. O fundo comum de reserva só paga o que
    /// está autorizado numa acta.
    /// </summary>
    public void Pagar(DateOnly dataDePagamento, TipoDeConta conta = TipoDeConta.DepositosAOrdem)
    {
        // The check rejects numeric values outside the enum that a cast could produce.
        if (!Enum.IsDefined(conta))
        {
            throw new ArgumentOutOfRangeException(nameof(conta), conta, "Conta desconhecida.");
        }

        // The reserve fund pays only expenses marked as works, that is, those carrying minutes
        // recorded through Lancar or Corrigir.
        if (conta == TipoDeConta.FundoComumDeReserva && !Obra)
        {
            throw new ArgumentException(
                "O fundo comum de reserva só paga obras autorizadas em assembleia. " +
                "Marque a despesa como obra, com o número e a data da acta.",
                nameof(conta));
        }

        if (Anulada)
        {
            throw new InvalidOperationException($"A despesa '{Descricao}' está anulada e não se paga.");
        }

        if (Paga)
        {
            throw new InvalidOperationException(
                $"A despesa '{Descricao}' já foi paga em {DataDePagamento:dd/MM/yyyy}.");
        }

        if (dataDePagamento < Data)
        {
            throw new ArgumentException(
                $"O pagamento ({dataDePagamento:dd/MM/yyyy}) não pode ser anterior " +
                $"à despesa ({Data:dd/MM/yyyy}).",
                nameof(dataDePagamento));
        }

        Paga = true;
        DataDePagamento = dataDePagamento;
        ContaDePagamento = conta;
    }

    /// <summary>
    /// Desfaz o registo de pagamento: a despesa volta a estar por pagar. Serve para
    /// corrigir um pagamento registado por engano.
    /// </summary>
    public void DesfazerPagamento()
    {
        if (!Paga)
        {
            throw new InvalidOperationException($"A despesa '{Descricao}' não está paga.");
        }

        Paga = false;
        DataDePagamento = null;
        // The account is cleared too, so a later correction is no longer bound by the reserve fund
        // rule.
        ContaDePagamento = null;
    }

    /// <summary>
    /// Anula a despesa — erro de lançamento. Uma despesa paga não se anula: desfaça
    /// primeiro o pagamento e depois anule.
    /// </summary>
    public void Anular()
    {
        // Order: undo the payment, then cancel. This way a cancelled expense never keeps a payment
        // record.
        if (Paga)
        {
            throw new InvalidOperationException(
                $"A despesa '{Descricao}' está paga. Desfaça o pagamento antes de anular.");
        }

        // There is no way back: a cancelled expense can no longer be corrected, paid or
        // reclassified.
        Anulada = true;
    }

    /// <summary>Muda a rubrica da despesa, fora do orçamento ou a outra rubrica.</summary>
    public void Reclassificar(Guid? rubricaId)
    {
        if (Anulada)
        {
            throw new InvalidOperationException(
                $"A despesa '{Descricao}' está anulada e não se reclassifica.");
        }

        // Unlike Corrigir, this changes only the line item and is allowed on a paid expense.
        RubricaId = rubricaId;
    }

    private static string Obrigatorio(string valor, string campo)
    {
        if (string.IsNullOrWhiteSpace(valor))
        {
            throw new ArgumentException($"O campo '{campo}' é obrigatório.", campo);
        }

        return valor.Trim();
    }
}
