using System;
using System.Collections.Generic;
using System.Net.Http;

using Microsoft.Extensions.DependencyInjection;

namespace NordaFen.Shared.Servicos;

/// <summary>
/// Onde está a última cópia da BD e que cópias estão guardadas.
/// </summary>
public sealed record EstadoDasCopias(DateTime? UltimaCopiaAMao, bool TemDados, string Pasta, IReadOnlyList<CopiaGuardada> Guardadas)
{
	/// <summary>Dias que vão sem copia; null se nunca houve.</summary>
	public int? DiasSemCopia(DateTime agora) =>
        UltimaCopiaAMao is { } ultima ? (int)(agora.Date - ultima.Date).TotalDays : null;
}
