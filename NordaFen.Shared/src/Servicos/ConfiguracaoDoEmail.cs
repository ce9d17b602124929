namespace NordaFen.Shared.Servicos;

/// <summary>O que a tela da configuração recebe do servidor — sem a senha, que o servidor não devolve.</summary>
public sealed record ConfiguracaoDoEmail(
    string Servidor,
    int Porta,
    string Conta,
    bool TemSenha,
    bool EnviarAosCondominos);
