using NordaFen.Domain.Comum;
using NordaFen.Domain.Condominios;

namespace NordaFen.Domain.ContasCorrentes;

/// <summary>
/// Um recebimento — dinheiro que entra numa conta do condomínio, vindo de uma fracção.
/// </summary>
/// <remarks>
/// O pagamento é uma quantia por uma fracção, numa data; a <em>imputação</em> diz a que
/// encargos essa quantia foi abatida, e pode parti-la por vários encargos. Nunca se
/// imputa mais do que foi recebido.
/// </remarks>
public sealed class Pagamento : Entidade, IDeCondominio
{
	private readonly List<Imputacao> _imputacoes = [];

	/// <summary>
	/// A conta onde o valor entrou. Por omissão, os depósitos à ordem; fixada ao numerar
	/// o recibo.
	/// </summary>
	public TipoDeConta Conta { get; private set; } = TipoDeConta.DepositosAOrdem;

	private Pagamento() { }

	public Pagamento(Fracao fracao, decimal valor, DateOnly data, ModoDePagamento modo, string? referencia = null)
	{
		if (valor <= 0)
		{
			throw new ArgumentOutOfRangeException(nameof(valor), valor,
				"Um pagamento tem de ter valor positivo.");
		}

		CondominioId = fracao.CondominioId;
		FracaoId = fracao.Id;
		// Rounded to cents with banker's rounding, e.g. 10,005 becomes 10,00 and 10,015 becomes
		// 10,02; the positive check runs first, so 0,004 passes it and is stored as 0,00.
		Valor = decimal.Round(valor, 2, MidpointRounding.ToEven);
		Data = data;
		Modo = modo;
		// Blank or whitespace-only references are stored as null; others are trimmed.
		Referencia = string.IsNullOrWhiteSpace(referencia) ? null : referencia.Trim();
	}

	public Guid CondominioId { get; private set; }
	public Guid FracaoId { get; private set; }

	/// <summary>Valor recebido.</summary>
	public decimal Valor { get; private set; }

	/// <summary>Data do recebimento.</summary>
	public DateOnly Data { get; private set; }

	public ModoDePagamento Modo { get; private set; }

	/// <summary>Referência do depósito ou do vale.</summary>
	public string? Referencia { get; private set; }

	/// <summary>A que dívidas este recebimento foi aplicado, e por quanto.</summary>
	public IReadOnlyList<Imputacao> Imputacoes => _imputacoes;

	/// <summary>
	/// O ano do recibo, fixado ao numerar a partir da data do pagamento. Sem número,
	/// não tem.
	/// </summary>
	public int? AnoDoRecibo { get; private set; }

	/// <summary>
	/// O número do recibo. <c>null</c> enquanto o pagamento não for numerado.
	/// </summary>
	public int? NumeroDoRecibo { get; private set; }

	/// <summary>«ano/número», como se escreve nos livros: «2024/0326».</summary>
	public string? Recibo => NumeroDoRecibo is { } n ? $"{AnoDoRecibo}/{n:0000}" : null;

	/// <summary>O condómino que pagou.</summary>
	public Guid? PagadorId { get; private set; }

	/// <summary>O nome de quem pagou.</summary>
	public string? NomeDoPagador { get; private set; }

	/// <summary>O NIF de quem pagou.</summary>
	public string? NifDoPagador { get; private set; }

	/// <summary>Foi anulado.</summary>
	public bool Anulado { get; private set; }

	/// <summary>Por que foi anulado.</summary>
	public string? MotivoDaAnulacao { get; private set; }

	/// <summary>
	/// A que se refere o recibo, composto a partir dos encargos imputados ao numerar;
	/// limitado a 200 caracteres.
	/// </summary>
	public string? Referente { get; private set; }

	/// <summary>
	/// A data que o recibo tinha antes da primeira correcção.
	/// <see cref="DataCorrigidaEm"/> muda com cada correcção; isto não.
	/// </summary>
	public DateOnly? DataOriginal { get; private set; }

	/// <summary>O dia em que foi lançada a última correcção da data.</summary>
	public DateOnly? DataCorrigidaEm { get; private set; }

	/// <summary>
	/// Corrige a data do recibo, sem o renumerar, e regista de novo quem pagou. A nova
	/// data tem de ficar no ano do recibo e não pode ser futura.
	/// </summary>
	/// <exception cref="InvalidOperationException">Sem número, ou anulado.</exception>
	public void CorrigirData(DateOnly data, DateOnly hoje, Pagador? pagador)
	{
		if (Recibo is null)
		{
			throw new InvalidOperationException("Só a data de um recibo se corrige.");
		}
		if (Anulado)
		{
			throw new InvalidOperationException(
				$"O recibo {Recibo} está anulado; a data já não se corrige.");
		}
		if (data == Data)
		{
			throw new ArgumentException($"O recibo {Recibo} já tem a data {data:dd/MM/yyyy}.",
				nameof(data));
		}
		// AnoDoRecibo is null before numbering, but the Recibo check above already rejects that
		// case.
		if (data.Year != AnoDoRecibo)
		{
			throw new ArgumentException(
				$"O recibo {Recibo} é de {AnoDoRecibo}: a data tem de ficar nesse ano, para manter o número.",
				nameof(data));
		}
		if (data > hoje)
		{
			throw new ArgumentException("A data do recibo não pode ser futura.", nameof(data));
		}

		// Only the first correction sets DataOriginal; later corrections leave it at the date the
		// receipt was numbered with.
		DataOriginal ??= Data;
		DataCorrigidaEm = hoje;
		Data = data;
		// The payer is replaced even when null is passed, clearing any payer recorded at
		// numbering.
		PagadorId = pagador?.CondominoId;
		NomeDoPagador = pagador?.Nome.Trim();
		NifDoPagador = pagador?.Nif;
	}

	/// <summary>O que já está atribuído a dívidas — a soma das imputações.</summary>
	public decimal ValorImputado => _imputacoes.Sum(i => i.Valor);

	/// <summary>
	/// O que ainda está por atribuir. Num pagamento anulado, zero.
	/// </summary>
	public decimal PorImputar => Anulado ? 0 : Valor - ValorImputado;

	/// <summary>
	/// Atribui parte do pagamento a um encargo, liquidando-o nesse valor. Uma segunda
	/// imputação ao mesmo encargo acrescenta à existente.
	/// </summary>
	/// <exception cref="InvalidOperationException">
	/// O pagamento está anulado, é de outra fracção, ou o valor excede o que ainda está
	/// por imputar.
	/// </exception>
	public void Imputar(Encargo encargo, decimal valor)
	{
		if (Anulado)
		{
			throw new InvalidOperationException(
				$"O recibo {Recibo} está anulado e não se imputa a nada.");
		}
		if (encargo.FracaoId != FracaoId)
		{
			throw new InvalidOperationException(
				"Um pagamento só pode ser imputado a encargos da mesma fracção.");
		}
		if (valor <= 0)
		{
			throw new ArgumentOutOfRangeException(nameof(valor), valor,
				"A imputação tem de ser positiva.");
		}
		if (valor > PorImputar)
		{
			throw new InvalidOperationException(
				$"A imputação de {valor:N2} excede os {PorImputar:N2} por imputar deste pagamento.");
		}

		// The encargo is settled before the imputation is recorded; if Liquidar throws, the list
		// is left untouched and PorImputar is unchanged.
		encargo.Liquidar(valor);

		// SingleOrDefault holds because this method merges repeat imputations to the same encargo,
		// so each EncargoId appears at most once; adding a second entry would make this throw on
		// the next call.
		var existente = _imputacoes.SingleOrDefault(i => i.EncargoId == encargo.Id);
		if (existente is not null)
		{
			existente.Acrescentar(valor);
		}
		else
		{
			_imputacoes.Add(new Imputacao(Id, encargo.Id, valor));
		}
	}

	/// <summary>
	/// Distribui automaticamente o que ainda sobra pelos encargos da fracção, começando
	/// no mais antigo. Os encargos anulados ou já liquidados não são tocados.
	/// </summary>
	/// <returns>
	/// O que ficou por imputar — diferente de zero quando a fracção já não deve o
	/// suficiente.
	/// </returns>
	public decimal ImputarAutomaticamente(IEnumerable<Encargo> encargos)
	{
		// Materialised with ToList so the order is fixed before Imputar changes PorLiquidar on the
		// encargos being walked.
		var porLiquidar = encargos
			.Where(e => e.FracaoId == FracaoId && !e.Anulado && e.PorLiquidar > 0)
			.OrderBy(e => e.DataDeVencimento)
			.ThenBy(e => e.DataDeEmissao)
			// Quota antes do fundo de reserva antes do resto.
			.ThenBy(e => OrdemNoMes(e.Tipo))
			.ToList();

		foreach (var encargo in porLiquidar)
		{
			// PorImputar shrinks with every Imputar, so the loop stops as soon as the payment is
			// spent rather than passing zero, which Imputar rejects.
			if (PorImputar <= 0)
			{
				break;
			}
			// Each step takes the smaller of what is left here and what the encargo still owes,
			// e.g. 50,00 left against 30,00 and 40,00 owed gives 30,00 then 20,00, leaving the
			// second encargo 20,00 short.
			Imputar(encargo, Math.Min(PorImputar, encargo.PorLiquidar));
		}

		return PorImputar;
	}

	/// <summary>A ordem, dentro do mesmo mês, por que os encargos se liquidam.</summary>
	internal static int OrdemNoMes(TipoDeEncargo tipo) => tipo switch
	{
		TipoDeEncargo.QuotaOrdinaria => 0,
		TipoDeEncargo.FundoDeReserva => 1,
		_ => 2
	};

	/// <summary>
	/// As linhas que o recibo lista. Preenchidas por <see cref="RegistarLinhasDeAbertura"/>
	/// nos pagamentos de abertura e por <see cref="Numerar"/> nos restantes.
	/// </summary>
	private readonly List<LinhaImpressa> _linhasDoRecibo = [];

	/// <summary>
	/// As parcelas em dívida que o recibo imprime sob «Dívidas em atraso».
	/// </summary>
	private readonly List<LinhaImpressa> _dividasEmAtraso = [];

	/// <summary>As linhas do recibo com os encargos liquidados, pela ordem das imputações.</summary>
	public IReadOnlyList<LinhaImpressa> LinhasDoRecibo => _linhasDoRecibo;

	/// <summary>
	/// As parcelas em dívida que o recibo imprime sob «Dívidas em atraso».
	/// </summary>
	public IReadOnlyList<LinhaImpressa> DividasEmAtraso => _dividasEmAtraso;

	/// <summary>
	/// Fixa as dívidas da fracção em atraso à data do pagamento, por ordem de vencimento,
	/// com o que cada uma ainda tem por liquidar.
	/// </summary>
	public void AnotarDividasEmAtraso(IEnumerable<Encargo> encargosDaFracao)
	{
		// Cleared first so repeated calls replace the arrears list instead of appending to it.
		_dividasEmAtraso.Clear();
		// Each line keeps PorLiquidar as it stands at this call, not a value that follows later
		// payments.
		_dividasEmAtraso.AddRange(encargosDaFracao
			.Where(e => e.FracaoId == FracaoId && e.EstaEmAtraso(Data))
			.OrderBy(e => e.DataDeVencimento)
			.ThenBy(e => OrdemNoMes(e.Tipo))
			.Select(e => new LinhaImpressa(e.Descricao, e.PorLiquidar)));
	}

	/// <summary>
	/// Regista as linhas de um pagamento de abertura a partir das suas imputações, com a
	/// descrição de cada encargo e o valor imputado.
	/// </summary>
	public void RegistarLinhasDeAbertura(IReadOnlyCollection<Encargo> encargos)
	{
		// Opening payments get their lines here instead of through Numerar, so they carry no
		// receipt number.
		if (!DeAbertura)
		{
			throw new InvalidOperationException(
				"Só os pagamentos de abertura se registam assim; os outros têm recibo.");
		}

		_linhasDoRecibo.Clear();
		foreach (var imputacao in _imputacoes)
		{
			// Lines follow the order of the imputations; every imputed encargo must be in the
			// collection passed in.
			var encargo = encargos.SingleOrDefault(e => e.Id == imputacao.EncargoId) ?? throw new InvalidOperationException(
					"Faltam encargos do pagamento para o registar.");
			_linhasDoRecibo.Add(new LinhaImpressa(encargo.Descricao, imputacao.Valor));
		}
	}

	/// <summary>
	/// Atribui o número do recibo e, com ele, a conta que recebe e quem pagou. As linhas
	/// do recibo e o <see cref="Referente"/> são compostos a partir dos encargos imputados.
	/// </summary>
	public void Numerar(
		int numero,
		TipoDeConta conta,
		Pagador? pagador,
		IReadOnlyCollection<Encargo> encargos)
	{
		// Numbering happens once; the check comes before the lines are rebuilt, so a second call
		// cannot overwrite lines, account or payer.
		if (Recibo is not null)
		{
			throw new InvalidOperationException($"O pagamento já tem o recibo {Recibo}.");
		}
		// Recria as linhas a cada numeração, não acrescenta: uma numeração repetida não
		// pode acumular descrições em duplicado.
		_linhasDoRecibo.Clear();
		var encargosDaImputacao = new List<Encargo>();
		foreach (var imputacao in _imputacoes)
		{
			var encargo = encargos.SingleOrDefault(e => e.Id == imputacao.EncargoId)
				?? throw new InvalidOperationException("Faltam encargos do recibo para o numerar.");
			_linhasDoRecibo.Add(new LinhaImpressa(encargo.Descricao, imputacao.Valor));
			encargosDaImputacao.Add(encargo);
		}

		var referente = ReferenteDoRecibo.De(encargosDaImputacao);
		// Cut to the first 200 characters to fit the documented limit; a null referente stays
		// null.
		Referente = referente is not null && referente.Length > 200
			? referente[..200]
			: referente;

		// The number and account checks run after the lines and Referente are rebuilt, so a
		// rejected call still leaves those rewritten while the receipt stays unnumbered.
		if (numero <= 0)
		{
			throw new ArgumentOutOfRangeException(nameof(numero), numero,
				"O número do recibo tem de ser positivo.");
		}
		if (conta == TipoDeConta.FundoComumDeReserva)
		{
			throw new ArgumentException(
				"Os recebimentos entram nos depósitos à ordem ou na caixa; o fundo de reserva recebe-se por transferência.",
				nameof(conta));
		}

		// The year comes from the payment date at numbering time; CorrigirData later keeps the
		// date inside this year so "ano/número" stays valid.
		AnoDoRecibo = Data.Year;
		NumeroDoRecibo = numero;
		Conta = conta;
		PagadorId = pagador?.CondominoId;
		NomeDoPagador = pagador?.Nome.Trim();
		NifDoPagador = pagador?.Nif;
	}

	/// <summary>
	/// Anula o pagamento: repõe as dívidas que ele liquidou e retira as imputações.
	/// </summary>
	/// <exception cref="InvalidOperationException">Já anulado.</exception>
	public void Anular(string motivo, IReadOnlyCollection<Encargo> encargos)
	{
		if (Anulado)
		{
			throw new InvalidOperationException($"O recibo {Recibo} já está anulado.");
		}
		if (string.IsNullOrWhiteSpace(motivo))
		{
			throw new ArgumentException("Indique o motivo da anulação.", nameof(motivo));
		}

		// Every imputed amount is given back to its encargo before the list is cleared; a missing
		// encargo throws midway, after earlier encargos have already been restored.
		foreach (var imputacao in _imputacoes)
		{
			var encargo = encargos.SingleOrDefault(e => e.Id == imputacao.EncargoId) ?? throw new InvalidOperationException(
					"Faltam encargos do recibo para o anular.");
			encargo.DesfazerLiquidacao(imputacao.Valor);
		}
		// With no imputations left and Anulado set, ValorImputado is zero and PorImputar is forced
		// to zero, so nothing can be imputed again.
		_imputacoes.Clear();
		Anulado = true;
		MotivoDaAnulacao = motivo.Trim();
	}

	/// <summary>
	/// Pagamento recebido antes do arranque do programa; as suas linhas registam-se com
	/// <see cref="RegistarLinhasDeAbertura"/>.
	/// </summary>
	public bool DeAbertura { get; private set; }

	/// <summary>
	/// Um pagamento recebido antes do arranque do programa, datado da véspera do
	/// arranque.
	/// </summary>
	public static Pagamento AntesDoArranque(
		Fracao fracao, decimal valor, DateOnly dataDeArranque) =>
		new(fracao, valor, dataDeArranque.AddDays(-1), ModoDePagamento.Outro,
			"Pago antes do arranque")
		{
			DeAbertura = true
		};
}

/// <summary>Quem pagou: o condómino, o nome e o NIF.</summary>
public sealed record Pagador(Guid CondominoId, string Nome, string Nif);

/// <summary>Uma linha de uma proposta de pagamento.</summary>
public sealed record LinhaProposta(
	Guid? EncargoId,
	TipoDeEncargo Tipo,
	string Descricao,
	Comum.PeriodoMensal? Periodo,
	decimal EmDivida,
	decimal Valor)
{
	/// <summary>Sem encargo associado, a linha é antecipada.</summary>
	public bool Antecipada => EncargoId is null;
}

/// <summary>
/// Um mês que falta cobrar, com o tipo de encargo e o valor.
/// </summary>
public sealed record MesPorCobrar(
	TipoDeEncargo Tipo, Comum.PeriodoMensal Periodo, decimal Valor)
{
	/// <summary>
	/// Any type other than QuotaOrdinaria is described as "Fundo de reserva".
	/// </summary>
	public string Descricao =>
		$"{(Tipo == TipoDeEncargo.QuotaOrdinaria ? "Quota" : "Fundo de reserva")} {Periodo}";
}

/// <summary>
/// Uma linha a imprimir no recibo: a descrição do que foi cobrado e o montante.
/// </summary>
public sealed class LinhaImpressa
{
	private LinhaImpressa() { }

	internal LinhaImpressa(string descricao, decimal valor)
	{
		Descricao = descricao;
		Valor = valor;
	}

	/// <summary>Como o encargo se descreve no recibo.</summary>
	public string Descricao { get; private set; } = null!;

	/// <summary>O montante da linha.</summary>
	public decimal Valor { get; private set; }
}
