using System.Globalization;

namespace NordaFen.Contracts;

/// <summary>Define que a plataforma opera em português de Portugal (<c>pt-PT</c>). Chamar <see cref="Fixar"/> no início de cada executável.</summary>
public static class CulturaDaAplicacao
{
    /// <summary>
    /// GetCultureInfo returns a cached read-only instance.
    /// </summary>
    public static readonly CultureInfo Portugues = CultureInfo.GetCultureInfo("pt-PT");

    public static void Fixar()
    {
        // The Default* setters cover threads created later; the two below change only the calling
        // thread, so both pairs are needed.
        CultureInfo.DefaultThreadCurrentCulture = Portugues;
        CultureInfo.DefaultThreadCurrentUICulture = Portugues;
        CultureInfo.CurrentCulture = Portugues;
        CultureInfo.CurrentUICulture = Portugues;
    }
}
