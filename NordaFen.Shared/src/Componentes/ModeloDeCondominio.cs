/*
 * Holds the form for creating or editing a condominium and converts it both ways: De fills it from
 * a CondominioDetalhado, and ParaPedido builds the PedidoDeCondominio for the API. DataDeArranque
 * turns the start choice into a date, and both ParaPedido and AcrescentarAnoAnterior rely on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;

using Microsoft.AspNetCore.Components.Forms;

using NordaFen.Contracts.Condominios;

namespace NordaFen.Shared.Componentes;

/// <summary>
/// O formulário de um condomínio, ao criar ou editar, e a sua tradução
/// para o pedido à API.
/// </summary>
public sealed class ModeloDeCondominio
{
	public string Nome { get; set; } = string.Empty;

	public string Morada { get; set; } = string.Empty;

	public string Nif { get; set; } = string.Empty;
	public string Iban { get; set; } = string.Empty;

	public DateOnly? DataDeConstituicao { get; set; }

	public OpcaoDeArranque Arranque { get; set; }
	/// <summary>
	/// Read only when Arranque is DesdeOAno; a year outside 1900 to 2200 makes DataDeArranque null,
	/// so ParaPedido throws.
	/// </summary>
	public int AnoDeArranque { get; set; } = DateTime.Today.Year - 1;

	public bool HaAnosAnteriores { get; set; }

	/// <summary>
	/// Previous-year rows apply only under the fixed-value regime and when the start is not the
	/// constitution date.
	/// </summary>
	public bool AceitaAnosAnteriores => ValorFixo && Arranque != OpcaoDeArranque.DesdeAConstituicao;

	/// <summary>Acrescenta a linha do ano que a lista ainda não tem, um abaixo.</summary>
	public void AcrescentarAnoAnterior(DateOnly hoje)
	{
		// The lowest year is taken, so the new row goes one below the oldest: rows 2022 and 2021
		// add 2020 with 2021's amounts. With no rows, the year is one before the start date, or
		// before today's year, and the amounts come from Quota and FundoDeReserva.
		var ultimo = ValoresAnteriores.OrderBy(v => v.Ano).FirstOrDefault();
		ValoresAnteriores.Add(new()
		{
			Ano = (ultimo?.Ano ?? DataDeArranque(hoje)?.Year ?? hoje.Year) - 1,
			Quota = ultimo?.Quota ?? Quota,
			FundoDeReserva = ultimo?.FundoDeReserva ?? FundoDeReserva
		});
	}

	/// <summary>
	/// Any value other than "ValorFixo" is treated as the percentage regime.
	/// </summary>
	public string Regime { get; set; } = "ValorFixo";
	public decimal? Quota { get; set; }
	public decimal? FundoDeReserva { get; set; }
	/// <summary>
	/// A whole-number percentage: 10 here is sent as 0.10 by ParaPedido, and De multiplies the
	/// stored fraction back by 100.
	/// </summary>
	public decimal? PercentagemFundoReserva { get; set; } = 10m;
	public bool ValorFixo => Regime == "ValorFixo";

	/// <summary>
	/// Null when either part is null.
	/// </summary>
	public decimal? TotalMensal => Quota + FundoDeReserva;

	public decimal SaldoDepositosAOrdem { get; set; }
	public decimal SaldoFundoDeReserva { get; set; }
	public decimal SaldoCaixa { get; set; }

	/// <summary>
	/// Os anos com valor próprio antes do arranque, um por linha. Só seguem
	/// no pedido quando <see cref="AceitaAnosAnteriores"/> e
	/// <see cref="HaAnosAnteriores"/>.
	/// </summary>
	public List<ValorAnteriorEditavel> ValoresAnteriores { get; } = [];

	/// <summary>A data concreta que a escolha de arranque implica.</summary>
	public DateOnly? DataDeArranque(DateOnly hoje) => Arranque switch
	{
		OpcaoDeArranque.AnoCorrente =>
			new DateOnly(hoje.Year, 1, 1),

		OpcaoDeArranque.DesdeOAno =>
			AnoDeArranque is >= 1900 and <= 2200
				? new DateOnly(AnoDeArranque, 1, 1)
				: null,

		_ => DataDeConstituicao
	};

	/// <summary>
	/// Throws InvalidOperationException with a user-facing message if the constitution date, the
	/// start date or the year of a sent row is missing; empty row amounts go as 0. Fixed-value
	/// sends the amounts without a percentage, the other regime the reverse.
	/// </summary>
	public PedidoDeCondominio ParaPedido(DateOnly hoje)
	{
		var constituicao = DataDeConstituicao
			?? throw new InvalidOperationException("Indique a data de constituição do condomínio.");
		var arranque = DataDeArranque(hoje)
			?? throw new InvalidOperationException("Indique o ano a partir do qual quer carregar os dados.");

		var anosAnteriores = AceitaAnosAnteriores && HaAnosAnteriores
			? ValoresAnteriores.Select(v => new ValorDeAnoAnterior(
				v.Ano ?? throw new InvalidOperationException("Indique o ano de cada linha dos anos anteriores."),
				v.Quota.GetValueOrDefault(),
				v.FundoDeReserva.GetValueOrDefault()))
				.ToList()
			: [];

		return new(
			Nome, Morada, Nif, Iban,
			constituicao, arranque,
			Regime,
			ValorFixo ? Quota : null,
			ValorFixo ? FundoDeReserva : null,
			ValorFixo ? null : PercentagemFundoReserva / 100,
			SaldoDepositosAOrdem, SaldoFundoDeReserva, SaldoCaixa,
			anosAnteriores);
	}

	/// <summary>Para editar um que já existe.</summary>
	public static ModeloDeCondominio De(CondominioDetalhado c, DateOnly hoje)
	{
		// Without a start date, every quota value counts as previous and atual stays null; with a
		// 2023 start, values from 2021 and 2022 become rows and the first from 2023 on becomes
		// current.
		var anoDoArranque = c.DataDeArranque?.Year ?? int.MaxValue;
		var anosAnteriores = c.ValoresDeQuota.Where(v => v.Desde.Year < anoDoArranque).ToList();
		var atual = c.ValoresDeQuota.FirstOrDefault(v => v.Desde.Year >= anoDoArranque);

		// Arranque is inferred in this order: no start date gives AnoCorrente, a start equal to
		// the constitution date DesdeAConstituicao, a start in the current year AnoCorrente, and
		// any other DesdeOAno.
		var modelo = new ModeloDeCondominio
		{
			Nome = c.Nome,
			Morada = c.Morada,
			Nif = c.Nif ?? string.Empty,
			Iban = c.Iban ?? string.Empty,
			DataDeConstituicao = c.DataDeConstituicao,
			Arranque = c.DataDeArranque is null ? OpcaoDeArranque.AnoCorrente
				: c.DataDeArranque == c.DataDeConstituicao ? OpcaoDeArranque.DesdeAConstituicao
				: c.DataDeArranque.Value.Year == hoje.Year ? OpcaoDeArranque.AnoCorrente
				: OpcaoDeArranque.DesdeOAno,
			AnoDeArranque = c.DataDeArranque?.Year ?? hoje.Year - 1,
			Regime = c.Regime,
			Quota = atual?.Quota,
			FundoDeReserva = atual?.FundoDeReserva,
			PercentagemFundoReserva = c.PercentagemFundoReserva * 100,
			SaldoDepositosAOrdem = Saldo(c, "DepositosAOrdem"),
			SaldoFundoDeReserva = Saldo(c, "FundoComumDeReserva"),
			SaldoCaixa = Saldo(c, "Caixa"),
			HaAnosAnteriores = anosAnteriores.Count > 0
		};

		// Rows are listed newest first.
		modelo.ValoresAnteriores.AddRange(
			anosAnteriores.OrderByDescending(v => v.Desde).Select(v => new ValorAnteriorEditavel
			{
				Ano = v.Desde.Year,
				Quota = v.Quota,
				FundoDeReserva = v.FundoDeReserva
			}));

		return modelo;
	}

	/// <summary>
	/// A missing account type gives an opening balance of 0.
	/// </summary>
	private static decimal Saldo(CondominioDetalhado c, string tipo) =>
		c.Contas.FirstOrDefault(conta => conta.Tipo == tipo)?.SaldoInicial ?? 0;
}

public sealed class ValorAnteriorEditavel
{
	public int? Ano { get; set; }
	public decimal? Quota { get; set; }
	public decimal? FundoDeReserva { get; set; }
}
