namespace NordaFen.Domain.Comum;

/// <summary>
/// Base das entidades do domínio. Identificadas por um identificador opaco (UUIDv7), ordenável
/// no tempo; a identidade manda na igualdade, nunca os valores das propriedades.
/// </summary>
public abstract class Entidade
{
    /// <summary>
    /// The Id is set at construction. Materialization through a private constructor gets a fresh Id
    /// unless the stored one is written over it.
    /// </summary>
    public Guid Id { get; protected set; } = Guid.CreateVersion7();

    /// <summary>
    /// Equality also compares the runtime type, so two different entity types that share an Id are
    /// not equal.
    /// </summary>
    public override bool Equals(object? obj)
        => obj is Entidade outra && outra.GetType() == GetType() && outra.Id == Id;

    /// <summary>
    /// Hashes the same type and Id pair that Equals compares, so equal entities hash alike.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(GetType(), Id);
}
