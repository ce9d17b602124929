namespace NordaFen.Application.Assembleias;

/// <summary>A acta de uma assembleia.</summary>
public interface IConsultaDeActas
{
    /// <summary>A acta da assembleia, com as deliberações, os votos e os presentes.</summary>
    Task<ActaDaAssembleia> DaAssembleiaAsync(Guid assembleiaId, CancellationToken ct = default);
}

/// <summary>Desenha a acta em PDF.</summary>
public interface IDesenhadorDeActas
{
    /// <summary>
    /// Returns the PDF as bytes. It takes the minutes already assembled and makes no query of its
    /// own.
    /// </summary>
    byte[] Desenhar(ActaDaAssembleia acta);
}
