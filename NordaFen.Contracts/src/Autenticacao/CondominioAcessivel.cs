namespace NordaFen.Contracts.Autenticacao;

// Um condomínio acessível: só o que o cliente precisa para listar e escolher —
// id e nome do condomínio e o papel do utilizador nele.
public sealed record CondominioAcessivel(Guid Id, string Nome, string Papel);
