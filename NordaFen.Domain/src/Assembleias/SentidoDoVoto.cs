/*
 * The direction of a vote, which Deliberacao weighs by permilage; abstentions never count toward
 * approval.
 */
namespace NordaFen.Domain.Assembleias;

public enum SentidoDoVoto
{
    AFavor = 1,
    Contra = 2,
    Abstencao = 3
}
