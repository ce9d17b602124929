#!/usr/bin/env python3
"""Substituto (stubs/), parte do remendo do Photino.Native para glibc anterior à 2.38.

Marca como fracas (VER_FLG_WEAK, em .gnu.version_r) as versões que o ficheiro pede e o sistema
não tem: GLIBC_2.38 e GLIBCXX_3.4.31. Depois do remendar.sh já nenhum símbolo as usa (vêm do
libphotino-compat.so), mas o carregador recusa a biblioteca enquanto as pedir como obrigatórias.
Só ELF de 64 bits little-endian (x86-64 e Arm64). Uso: versoes_fracas.py Photino.Native.so
"""
import struct
import sys

VERSOES = {b"GLIBC_2.38", b"GLIBCXX_3.4.31"}
VER_FLG_WEAK = 0x2

caminho = sys.argv[1]
with open(caminho, "r+b") as f:
    elf = bytearray(f.read())
    if elf[:4] != b"\x7fELF" or elf[4] != 2 or elf[5] != 1:
        sys.exit(f"{caminho}: não é ELF de 64 bits little-endian")

    e_shoff, = struct.unpack_from("<Q", elf, 0x28)
    e_shentsize, e_shnum = struct.unpack_from("<HH", elf, 0x3A)
    seccoes = [struct.unpack_from("<IIQQQQIIQQ", elf, e_shoff + i * e_shentsize) for i in range(e_shnum)]

    SHT_GNU_VERNEED = 0x6FFFFFFE
    for (_, tipo, _, _, inicio, _, ligada, _, _, _) in seccoes:
        if tipo != SHT_GNU_VERNEED:
            continue
        nomes = seccoes[ligada][4]
        vn = inicio
        while True:
            _, cnt, _, aux, seguinte = struct.unpack_from("<HHIII", elf, vn)
            va = vn + aux
            for _ in range(cnt):
                _, flags, _, nome, prox = struct.unpack_from("<IHHII", elf, va)
                fim = elf.index(b"\0", nomes + nome)
                if bytes(elf[nomes + nome:fim]) in VERSOES:
                    struct.pack_into("<H", elf, va + 4, flags | VER_FLG_WEAK)
                va += prox
            if not seguinte:
                break
            vn += seguinte

    f.seek(0)
    f.write(elf)
