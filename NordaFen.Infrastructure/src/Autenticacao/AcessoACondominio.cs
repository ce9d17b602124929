using System;
using NordaFen.Domain.Condominios;
using NordaFen.Domain.Condominos;

namespace NordaFen.Infrastructure.Autenticacao;

/// <summary>
/// Um utilizador tem acesso a um condomínio com um papel. O campo <see cref="CondominoId"/>
/// liga-o a uma ficha de condómino de <i>outro</i> agregado, daí o Guid simples.
/// </summary>
public sealed class AcessoACondominio
{
    public Guid UtilizadorId { get; set; }
    public Utilizador? Utilizador { get; set; }

    public Guid CondominioId { get; set; }
    public Condominio? Condominio { get; set; }

    public PapelNoCondominio Papel { get; set; }

    /// <summary>Só os condóminos comuns têm ficha.</summary>
    public Guid? CondominoId { get; set; }
    /// <summary>
    /// Navigation paired with CondominoId; it stays null for roles that have no owner record.
    /// </summary>
    public Condomino? Condomino { get; set; }

    /// <summary>Quando o utilizador foi convidado para este acesso; <c>null</c> sem convite.</summary>
    public DateTimeOffset? ConvidadoEm { get; set; }
}
