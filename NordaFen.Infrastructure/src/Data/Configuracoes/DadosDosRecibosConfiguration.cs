/*
 * Maps each condominium's receipt settings to the dados_dos_recibos table, with at most one row
 * per condominium and length caps on its text columns.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using NordaFen.Domain.Condominios;
using NordaFen.Infrastructure.Recibos;

namespace NordaFen.Infrastructure.Data.Configuracoes;

public sealed class DadosDosRecibosConfiguration : IEntityTypeConfiguration<DadosDosRecibos>
{
    public void Configure(EntityTypeBuilder<DadosDosRecibos> builder)
    {
        builder.ToTable("dados_dos_recibos");

        // Relação 1:1 com o condomínio, chaveada pelo próprio Id do condomínio.
        builder.HasKey(d => d.CondominioId);

        builder.Property(d => d.Email).HasMaxLength(200);
        // Both messages take their column length from DadosDosRecibos.TamanhoMaximoDaMensagem, so
        // changing that constant changes both columns.
        builder.Property(d => d.MensagemDePagamento).HasMaxLength(DadosDosRecibos.TamanhoMaximoDaMensagem);
        builder.Property(d => d.MensagemAoCondomino).HasMaxLength(DadosDosRecibos.TamanhoMaximoDaMensagem);
        builder.Property(d => d.NomeDoAdministrador).HasMaxLength(200);
        // Assinatura is mapped with no length limit, unlike the text fields around it.
        builder.Property(d => d.Assinatura);
        builder.Property(d => d.TipoDaAssinatura).HasMaxLength(20);
        builder.Property(d => d.EnviarPorEmailAoEmitir).IsRequired();

        // Deleting the condominium also deletes its receipt settings row.
        builder.HasOne<Condominio>().WithOne()
            .HasForeignKey<DadosDosRecibos>(d => d.CondominioId).OnDelete(DeleteBehavior.Cascade);
    }
}
