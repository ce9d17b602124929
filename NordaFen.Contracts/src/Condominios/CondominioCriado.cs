namespace NordaFen.Contracts.Condominios;

// Resposta à criação de um condomínio e ao clone — devolve o registo criado e o
// papel do utilizador nele.
public sealed record CondominioCriado(Guid Id, string Nome, string Papel);
