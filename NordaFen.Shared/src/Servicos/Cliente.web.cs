namespace NordaFen.Shared.Servicos;

/// <summary>
/// O servidor recusou o que se pediu, com uma razão escrita para o utilizador.
/// </summary>
public sealed class ErroDaApi(string mensagem) : Exception(mensagem);
