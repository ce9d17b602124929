namespace NordaFen.Domain.ContasCorrentes;

/// <summary>
/// A parte de um pagamento que abateu um encargo — a peça que faz a soma bater certo.
/// </summary>
public sealed class Imputacao
{
	private Imputacao() { }

	internal Imputacao(Guid pagamentoId, Guid encargoId, decimal valor)
	{
		PagamentoId = pagamentoId;
		EncargoId = encargoId;
		// Rounded to cents with banker's rounding, the same way as the payment value, so the sum
		// of the imputations can be compared with Valor without stray fractions.
		Valor = decimal.Round(valor, 2, MidpointRounding.ToEven);
	}

	public Guid PagamentoId { get; private set; }
	public Guid EncargoId { get; private set; }

	/// <summary>Quanto do encargo ficou liquidado por esta imputação.</summary>
	public decimal Valor { get; private set; }

	/// <summary>
	/// Each addition is rounded on its own before it is added, so the total stays in whole cents.
	/// </summary>
	internal void Acrescentar(decimal valor) =>
		Valor += decimal.Round(valor, 2, MidpointRounding.ToEven);
}
