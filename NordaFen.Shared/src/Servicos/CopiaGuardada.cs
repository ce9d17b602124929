using System;

namespace NordaFen.Shared.Servicos;

/// <summary>Uma cópia de segurança que já existe no servidor. O caminho é o do servidor, não o desta máquina.</summary>
public sealed record CopiaGuardada(string Nome, string Caminho, DateTime Data, long Tamanho);
