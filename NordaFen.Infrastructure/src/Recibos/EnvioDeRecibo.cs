using NordaFen.Domain.Comum;

namespace NordaFen.Infrastructure.Recibos;

/// <summary>
/// Uma tentativa de enviar um recibo por email: quando, para quem devia ir, para onde foi
/// (a caixa de ensaio, se era ensaio) e como correu. Cada tentativa fica registada.
/// </summary>
public sealed class EnvioDeRecibo : Entidade, IDeCondominio
{
    private EnvioDeRecibo() { } // EF Core

    public EnvioDeRecibo(Guid condominioId, Guid pagamentoId, DateTimeOffset em, string? destinatario,
        string? para, bool ensaio, EstadoDoEnvio estado, string? erro = null)
    {
        CondominioId = condominioId;
        PagamentoId = pagamentoId;
        Em = em;
        Destinatario = destinatario;
        Para = para;
        Ensaio = ensaio;
        Estado = estado;
        // O texto do erro cabe nos 500 caracteres da coluna.
        Erro = erro is { Length: > 500 } ? erro[..500] : erro;
    }

    public Guid CondominioId { get; private set; }
    public Guid PagamentoId { get; private set; }
    public DateTimeOffset Em { get; private set; }

    /// <summary>O email do condómino; <c>null</c> quando não o tem.</summary>
    public string? Destinatario { get; private set; }

    /// <summary>Para onde o email foi de facto.</summary>
    public string? Para { get; private set; }
    public bool Ensaio { get; private set; }
    public EstadoDoEnvio Estado { get; private set; }
    public string? Erro { get; private set; }
}
