namespace NordaFen.Domain.Comum;

/// <summary>
/// Marca as entidades que <b>existem ao abrigo de um condomínio</b> — uma assembleia, um orçamento — e que, por isso,
/// nunca andam sozinhas: vêm sempre na companhia de quem as criou, para a camada de dados saber a que edifício pertencem.
///
/// <para>Não há uma relação de navegação a desenhar: basta <b>o identificador</b> do condomínio.</para>
/// </summary>
public interface IDeCondominio
{
    /// <summary>
    /// Only the identifier is required, so implementers need no navigation to the condominium
    /// itself.
    /// </summary>
    Guid CondominioId { get; }
}
