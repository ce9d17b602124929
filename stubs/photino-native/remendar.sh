#!/bin/sh
# Substituto (stubs/): deixa o Photino.Native 4.0.22 (a única versão servida, feita para glibc
# 2.38 e o libstdc++ do GCC 13) carregar onde a glibc é mais antiga, como no Debian 12 (2.36),
# que de outro modo falha com "GLIBC_2.38 not found". Corre no fim de cada build e publish do
# NordaFen.Desktop (a build volta a copiar o ficheiro do pacote), só em Linux com glibc < 2.38:
#   1. compila compat.c (os três símbolos em falta) na própria máquina, ao lado da biblioteca;
#   2. com o patchelf, um passo por comando: tira a versão a esses três símbolos, junta o
#      libphotino-compat.so às dependências e põe o rpath em $ORIGIN;
#   3. marca como fracas as versões GLIBC_2.38 e GLIBCXX_3.4.31 (versoes_fracas.py).
# Uso: remendar.sh <pasta de saída>
set -eu

aqui=$(cd "$(dirname "$0")" && pwd)
saida=$1

versao=$(getconf GNU_LIBC_VERSION 2>/dev/null | awk '{print $2}') || true
[ -n "$versao" ] || exit 0
menor=$(printf '%s\n2.38\n' "$versao" | sort -V | head -n 1)
[ "$menor" != 2.38 ] || exit 0

case $(uname -m) in
    x86_64) rid=linux-x64 ;;
    aarch64|arm64) rid=linux-arm64 ;;
    *) exit 0 ;;
esac

for so in "$saida/Photino.Native.so" "$saida/runtimes/$rid/native/Photino.Native.so"; do
    [ -f "$so" ] || continue
    pasta=$(dirname "$so")
    compat="$pasta/libphotino-compat.so"
    if [ ! -f "$compat" ] || [ "$aqui/compat.c" -nt "$compat" ]; then
        cc -shared -fPIC -O2 -o "$compat" "$aqui/compat.c"
    fi
    # Já remendada (a build não a voltou a copiar).
    if patchelf --print-needed "$so" | grep -qx libphotino-compat.so; then
        continue
    fi
    patchelf --clear-symbol-version __isoc23_strtoll "$so"
    patchelf --clear-symbol-version __isoc23_strtoull "$so"
    patchelf --clear-symbol-version _ZNSt7__cxx1112basic_stringIcSt11char_traitsIcESaIcEE15_M_replace_coldEPcmPKcmm "$so"
    patchelf --add-needed libphotino-compat.so "$so"
    patchelf --set-rpath '$ORIGIN' "$so"
    python3 "$aqui/versoes_fracas.py" "$so"
done
