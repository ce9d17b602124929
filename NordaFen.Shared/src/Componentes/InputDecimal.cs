using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace NordaFen.Shared.Componentes;

/// <summary>
/// Caixa de um valor em euros. É texto, não <c>type="number"</c>, para
/// aceitar a notação pt-PT («1.234,50») e a inglesa.
///
/// Lemos «65,00», «65.00» ou «65».
/// </summary>
public sealed class InputDecimal<TValue> : InputBase<TValue>
{
	static InputDecimal()
	{
		// Isto serve decimal e decimal?, que são dois tipos diferentes no binder.
		var alvo = Nullable.GetUnderlyingType(typeof(TValue)) ?? typeof(TValue);
		// Runs once per closed type, so using any other TValue fails the first time that type is
		// touched.
		if (alvo != typeof(decimal))
			throw new InvalidOperationException("InputDecimal só serve para decimal e decimal?.");
	}

	/// <summary>
	/// Onde está a caixa. Fica <c>null</c> até a caixa ser renderizada.
	/// </summary>
	public ElementReference? Element { get; [param: DisallowNull] private set; }

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "input");
		builder.AddAttribute(1, "type", "text");
		builder.AddAttribute(2, "inputmode", "decimal");
		builder.AddAttribute(3, "autocomplete", "off");
		builder.AddMultipleAttributes(4, AdditionalAttributes);
		if (!string.IsNullOrEmpty(NameAttributeValue))
			builder.AddAttribute(5, "name", NameAttributeValue);
		if (!string.IsNullOrEmpty(CssClass))
			builder.AddAttribute(6, "class", CssClass);
		builder.AddAttribute(7, "value", CurrentValueAsString);
		builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder<string?>(this,
			valor => CurrentValueAsString = valor, CurrentValueAsString));
		// Lets the renderer keep the typed text in "value" when the browser changes it.
		builder.SetUpdatesAttributeName("value");
		builder.AddElementReferenceCapture(9, referencia => Element = referencia);
		builder.CloseElement();
	}

	protected override bool TryParseValueFromString(string? value, [MaybeNullWhen(false)] out TValue result, [NotNullWhen(false)] out string? validationErrorMessage)
	{
		// Empty text is only valid for decimal?. For decimal it falls through to Ler, which
		// returns null, so it shows the error.
		if (string.IsNullOrWhiteSpace(value) && Nullable.GetUnderlyingType(typeof(TValue)) is not null)
		{
			result = default;
			validationErrorMessage = null;
			return true;
		}

		if (Ler(value) is { } lido)
		{
			// Boxing and then casting works for both decimal and decimal?, because the static
			// constructor allows only those.
			result = (TValue)(object)lido;
			validationErrorMessage = null;
			return true;
		}

		result = default;
		validationErrorMessage = $"{DisplayName ?? FieldIdentifier.FieldName} tem de ser um número.";
		return false;
	}

	/// <summary>
	/// Lê um número escrito em pt-PT ou inglês.
	///
	/// O último separador (vírgula ou ponto) é sempre o decimal; o outro,
	/// antes dele, separa os milhares e cai. Espaços e o símbolo do euro
	/// são ignorados. Devolve null se o texto não for um número.
	/// </summary>
	public static decimal? Ler(string? texto)
	{
		if (string.IsNullOrWhiteSpace(texto))
			return null;

		// Tira o euro e todos os espaços, incluindo os de não-separação.
		var limpo = new string(texto.Where(c => !char.IsWhiteSpace(c) && c != '€').ToArray());

		var ultimoVirgula = limpo.LastIndexOf(',');
		var ultimoPonto = limpo.LastIndexOf('.');
		// Worked example: in "1.234,50" the last comma is at 5 and the last dot at 1. When the
		// comma is last, separadorDosMilhares holds '.', which is the character removed below.
		var ultimoSeparador = Math.Max(ultimoVirgula, ultimoPonto);
		var separadorDosMilhares = ultimoVirgula > ultimoPonto ? '.' : ',';

		// With only one kind of separator, the last one is always read as decimal, so "1.234"
		// gives 1.234. Repeated separators such as "1.234.567" leave dots in the text, TryParse
		// fails and the result is null.
		if (ultimoVirgula >= 0 && ultimoPonto >= 0)
		{
			// Os dois na mesma escrita: o da casa decimal é o último, e é o
			// outro que separa os milhares.
			limpo = limpo[..ultimoSeparador].Replace(separadorDosMilhares.ToString(), "")
				  + limpo[ultimoSeparador..];
			ultimoSeparador = limpo.LastIndexOfAny([',', '.']);
		}

		// The remaining separator is turned into '.', because the parse uses the invariant
		// culture: "1234,50" gives 1234.50.
		if (ultimoSeparador >= 0)
			limpo = limpo[..ultimoSeparador] + '.' + limpo[(ultimoSeparador + 1)..];

		return decimal.TryParse(limpo, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var valor)
			? valor
			: null;
	}
}
