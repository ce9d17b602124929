using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.ContasCorrentes;
using NordaFen.Infrastructure.Recibos;

namespace NordaFen.Infrastructure.Data.Configuracoes;

/// <summary>
/// Mapeamento do LOG de envios de recibos. Correspondência um-para-muitos com o pagamento
/// (um pagamento tem zero ou mais envios; cada tentativa, de ensaio ou a sério, cria um). RESTRICT:
/// o pagamento não pode ser eliminado enquanto tiver envios registados.
/// </summary>
public sealed class EnvioDeReciboConfiguration : IEntityTypeConfiguration<EnvioDeRecibo>
{
    public void Configure(EntityTypeBuilder<EnvioDeRecibo> builder)
    {
        builder.ToTable("envios_de_recibos");
        builder.HasKey(e => e.Id);
        builder.Property(e => e.Em).IsRequired();
        builder.Property(e => e.Destinatario).HasMaxLength(200);
        builder.Property(e => e.Para).HasMaxLength(200);
        builder.Property(e => e.Ensaio).IsRequired();
        // Stored as the enum's integer value, so reordering or renumbering the enum members
        // changes the meaning of existing rows.
        builder.Property(e => e.Estado).HasConversion<int>().IsRequired();
        builder.Property(e => e.Erro).HasMaxLength(500);

        // No navigation on either side; the payment is referenced only by its key, and Restrict
        // keeps the send log from losing its parent.
        builder.HasOne<Pagamento>()
            .WithMany()
            .HasForeignKey(e => e.PagamentoId)
            .OnDelete(DeleteBehavior.Restrict);

        // Para ler, de uma vez, todos os envios de cada pagamento; e para aceder à chave de
        // conclusão (PagamentoId, Em) sem varredura. NÃO único: um pagamento pode ter várias
        // tentativas (ensaios e envios reais a mais do que um destinatário).
        builder.HasIndex(e => new { e.PagamentoId, e.Em });
    }
}
