/*
 * Creates the first account. At start it asks the API whether one can still be created. CriarAsync
 * then checks locally that the passwords match, sends the name, email and password, and moves to
 * the sign-in page. Any API error is kept in _erro for display.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Components;
using NordaFen.Shared.Servicos;

namespace NordaFen.Shared.Pages;

public partial class PrimeiraConta
{
    [Inject] private NavigationManager Navegacao { get; set; } = null!;
    [Inject] private ClienteDaApi Api { get; set; } = null!;

    private readonly Formulario _formulario = new();

    // Pergunta-se ao princípio: se já há uma conta, não há primeira conta a
    // criar, e mostrar o formulário nesse caso só serviria para receber um "não".
    private bool? _disponivel;
    private bool _ocupado;
    private string? _erro;

    protected override async Task OnInitializedAsync() =>
        _disponivel = await Api.PrimeiraContaDisponivelAsync();

    private async Task CriarAsync()
    {
        _erro = null;

        // The comparison is ordinal and case-sensitive. On a mismatch nothing is sent and _ocupado
        // is never set.
        if (_formulario.Senha != _formulario.Confirmacao)
        {
            _erro = "As duas palavras-passe não são iguais.";
            return;
        }

        _ocupado = true;
        try
        {
            await Api.CriarPrimeiraContaAsync(_formulario.Nome,
                _formulario.Email, _formulario.Senha);
            // The page is only left once the create call returns without throwing.
            Navegacao.NavigateTo("/entrar");
        }
        catch (ErroDaApi erro)
        {
            _erro = erro.Message;
        }
        finally
        {
            _ocupado = false;
        }
    }

    /// <summary>
    /// Confirmacao only feeds the local check and is never sent to the API.
    /// </summary>
    private sealed class Formulario
    {
        public string Nome { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string Senha { get; set; } = string.Empty;
        public string Confirmacao { get; set; } = string.Empty;
    }
}
