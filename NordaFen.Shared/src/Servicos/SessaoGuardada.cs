using System;
using System.Collections.Generic;
using NordaFen.Contracts.Autenticacao;

namespace NordaFen.Shared.Servicos;

/// <summary>
/// O que se grava para a sessão poder ser restaurada: tokens, datas, condomínios e o que foi escolhido.
/// </summary>
public sealed record SessaoGuardada(
    string Token,
    DateTimeOffset Expira,
    string TokenDeRenovacao,
    DateTimeOffset RenovacaoExpira,
    string Nome,
    IReadOnlyList<CondominioAcessivel> Condominios,
    Guid? CondominioId,
    string? Condominio,
    string? Papel);
