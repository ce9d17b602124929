// Um pequeno substituto da biblioteca QuestPDF, escrito para este projecto, que aqui não pode ter o
// pacote verdadeiro. Só tem o que o código do NordaFen chama.
using QuestPDF.Infrastructure;

namespace QuestPDF;

/// <summary>As definições globais: a licença escolhida tem de estar dada antes de gerar um documento.</summary>
public static class Settings
{
    public static LicenseType? License { get; set; }
}
