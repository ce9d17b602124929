/*
 * Pairs a path string with a read-only list of strings, as an immutable record.
 */
using System.Collections.Generic;
using System.Net.Http;

using Microsoft.Extensions.DependencyInjection;

namespace NordaFen.Shared.Servicos;

public sealed record ConteudoDaCopia(string Caminho, IReadOnlyList<string> Condominios);
