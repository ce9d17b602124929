#!/usr/bin/env python3
"""Substituto (stubs/) do servidor de versões, que aqui não se pode ter.

Serve os ficheiros de uma pasta em 127.0.0.1 (entre eles o manifesto das versões, como
versao.json ao lado deste ficheiro: a versão mais nova e onde a buscar), para o aviso de
actualização da aplicação de secretaria (NORDAFEN_ACTUALIZACOES=http://127.0.0.1:PORTA/versao.json).
Porta 0, ou nenhuma, escolhe uma livre; a primeira linha que escreve é o endereço em que ficou.

Uso: python3 stubs/actualizacoes/servidor.py <pasta> [porta]
"""
import functools
import http.server
import sys

pasta = sys.argv[1]
porta = int(sys.argv[2]) if len(sys.argv) > 2 else 0
servidor = http.server.ThreadingHTTPServer(
    ("127.0.0.1", porta), functools.partial(http.server.SimpleHTTPRequestHandler, directory=pasta))
print(f"http://127.0.0.1:{servidor.server_address[1]}/", flush=True)
servidor.serve_forever()
