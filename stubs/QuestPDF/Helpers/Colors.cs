// Um pequeno substituto da biblioteca QuestPDF, escrito para este projecto, que aqui não pode ter o
// pacote verdadeiro. Só tem as cores que o código do NordaFen usa (os tons da paleta Material).
namespace QuestPDF.Helpers;

public static class Colors
{
    public static class Grey
    {
        public const string Lighten4 = "#F5F5F5";
        public const string Lighten3 = "#EEEEEE";
        public const string Lighten2 = "#E0E0E0";
        public const string Medium = "#9E9E9E";
        public const string Darken1 = "#757575";
        public const string Darken2 = "#616161";
    }

    public static class Red
    {
        public const string Lighten5 = "#FFEBEE";
        public const string Medium = "#F44336";
        public const string Darken2 = "#D32F2F";
    }

    public static class Green
    {
        public const string Lighten5 = "#E8F5E9";
        public const string Medium = "#4CAF50";
        public const string Darken2 = "#388E3C";
    }
}
