/*
 * Substituto (stubs/): os três símbolos que o Photino.Native 4.0.22 pede à glibc 2.38 e ao
 * libstdc++ do GCC 13, para a janela carregar em sistemas mais antigos (Debian 12: glibc 2.36,
 * GCC 12). O remendar.sh compila-o na própria máquina, ao lado do Photino.Native.so, e liga-o a
 * ele; onde a glibc já é 2.38 ou mais recente nada disto corre.
 */
#include <stdlib.h>
#include <string.h>

/* As versões C23 só diferem por aceitarem também o prefixo 0b: os números que a janela lê não o
 * usam, basta a função de sempre. */
long long __isoc23_strtoll(const char *texto, char **fim, int base)
{
    return strtoll(texto, fim, base);
}

unsigned long long __isoc23_strtoull(const char *texto, char **fim, int base)
{
    return strtoull(texto, fim, base);
}

/*
 * std::string::_M_replace_cold(char *p, size_t len1, const char *s, size_t len2, size_t resto),
 * o caminho raro de replace() quando a origem está dentro da própria cadeia: troca, no sítio, os
 * len1 caracteres em p pelos len2 de s, e desloca os resto que vinham depois. O primeiro
 * argumento é o this, que não se usa.
 */
void _ZNSt7__cxx1112basic_stringIcSt11char_traitsIcESaIcEE15_M_replace_coldEPcmPKcmm(
    void *cadeia, char *p, size_t len1, const char *s, size_t len2, size_t resto)
{
    (void)cadeia;
    if (len2 && len2 <= len1)
        memmove(p, s, len2);
    if (resto && len1 != len2)
        memmove(p + len2, p + len1, resto);
    if (len2 > len1)
    {
        if (s + len2 <= p + len1)
            memmove(p, s, len2);
        else if (s >= p + len1)
            /* A origem já andou com o resto: está len2 - len1 mais à frente. */
            memcpy(p, s + (len2 - len1), len2);
        else
        {
            size_t antes = (size_t)((p + len1) - s);
            memmove(p, s, antes);
            memcpy(p + antes, p + len2, len2 - antes);
        }
    }
}
