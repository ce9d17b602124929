using System;
using NordaFen.Application.ContasCorrentes;

namespace NordaFen.Infrastructure.Comum;

/// <summary>
/// Os construtores do Domínio rejeitam um argumento errado com <c>ArgumentException</c> e uma
/// operação impossível com <c>InvalidOperationException</c>. Aqui as duas traduzem-se para
/// <c>PedidoInvalido</c>: um pedido recusado, com a mensagem do Domínio.
///
/// <para>A <c>ArgumentException.Message</c> desta versão faz juntar o parâmetro à mensagem
/// (<c> (Parameter 'x')</c>) — corta-se por isso para o aviso ficar com a palavra do Domínio.</para>
/// </summary>
internal static class Traducao
{
    /// <summary>
    /// The action is wrapped in a function returning 0 so both overloads share one set of catch
    /// blocks.
    /// </summary>
    public static void Traduzir(Action accao) => Traduzir<int>(() => { accao(); return 0; });

    public static T Traduzir<T>(Func<T> accao)
    {
        try
        {
            return accao();
        }
        catch (ArgumentException argumentoInvalido)
        {
            // Keeps only the text before " (Parameter", e.g. "Valor negativo. (Parameter 'x')"
            // becomes "Valor negativo."; a message without that suffix passes through whole.
            throw new PedidoInvalido(argumentoInvalido.Message.Split(" (Parameter", StringSplitOptions.None)[0]);
        }
        catch (InvalidOperationException operacaoInvalida)
        {
            // Exceptions of any other type are not caught and propagate unchanged.
            throw new PedidoInvalido(operacaoInvalida.Message);
        }
    }
}
