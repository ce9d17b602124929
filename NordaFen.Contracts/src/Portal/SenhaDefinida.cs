namespace NordaFen.Contracts.Portal
{
    /// <summary>
    /// Resultado da criação de um condómino no portal.
    /// A senha temporária não faz parte do resultado: apenas o e-mail é devolvido.
    /// </summary>
    public sealed record SenhaDefinida(string Email);
}
