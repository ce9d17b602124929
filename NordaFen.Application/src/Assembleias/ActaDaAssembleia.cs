/*
 * Groups a condominium's name, address and optional Nif with one detailed assembly record.
 */
using NordaFen.Contracts.Assembleias;

namespace NordaFen.Application.Assembleias;

public sealed record ActaDaAssembleia(
    string Condominio,
    string Morada,
    string? Nif,
    AssembleiaDetalhada Assembleia);
