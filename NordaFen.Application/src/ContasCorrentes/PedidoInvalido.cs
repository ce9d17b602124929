namespace NordaFen.Application.ContasCorrentes;

/// <summary>Um pedido que não chega a decidir-se: faltam dados, datas por onde passar, um<br/>
/// destino que não existe.</summary>
public sealed class PedidoInvalido : Exception
{
    /// <summary>
    /// Thrown before anything is applied; the message is the only detail carried, so it should say
    /// which datum or date failed.
    /// </summary>
    public PedidoInvalido(string mensagem) : base(mensagem) { }
}

/// <summary>O pedido até está bem feito e era válido, mas já não o é na altura de aplicar.</summary>
public sealed class PedidoEmConflito : Exception
{
    /// <summary>
    /// Kept apart from PedidoInvalido so callers can tell a stale request from a malformed one.
    /// </summary>
    public PedidoEmConflito(string mensagem) : base(mensagem) { }
}
