#!/usr/bin/python3
"""Servidor SMTP local para ensaios e testes do NordaFen (substitui o servidor de correio real).

Assenta no pacote aiosmtpd da Debian (apt-get install -y python3-aiosmtpd openssl ca-certificates)
e corre com /usr/bin/python3. Escuta em 127.0.0.1 na porta dada, oferece STARTTLS com um
certificado para localhost feito no arranque (openssl) e posto no armazém de confiança da máquina
(/usr/local/share/ca-certificates + update-ca-certificates, que o .NET lê em Linux — por isso corre
como root), aceita AUTH PLAIN/LOGIN de um só utilizador e grava cada mensagem recebida como .eml
na pasta dada. Escreve "pronto <porta>" quando aceita ligações (a porta 0 escolhe uma livre);
pára com Ctrl-C, SIGTERM ou ao fechar-se a entrada padrão (quando é um tubo), e tira então o
certificado do armazém.

    /usr/bin/python3 stubs/smtp/servidor_smtp.py PORTA PASTA UTILIZADOR SENHA
"""
import asyncio, fcntl, logging, os, shutil, signal, ssl, stat, subprocess, sys, tempfile, time
from aiosmtpd.smtp import SMTP, AuthResult, LoginPassword

logging.getLogger("mail.log").setLevel(logging.ERROR)  # cala o aviso do aiosmtpd a cada AUTH
porta, pasta, utilizador, senha = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
os.makedirs(pasta, exist_ok=True)

# O certificado: auto-assinado, para o nome localhost e o endereço 127.0.0.1.
temporaria = tempfile.mkdtemp(prefix="nordafen-smtp-")
certificado, chave = os.path.join(temporaria, "cert.pem"), os.path.join(temporaria, "chave.pem")
subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "2",
                "-keyout", chave, "-out", certificado, "-subj", "/CN=localhost",
                "-addext", "subjectAltName=DNS:localhost,IP:127.0.0.1",
                "-addext", "basicConstraints=critical,CA:TRUE",
                "-addext", "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign",
                "-addext", "extendedKeyUsage=serverAuth"], check=True, capture_output=True)


def actualizar_o_armazem():
    # Um update-ca-certificates de cada vez, se vários servidores arrancam ou param juntos.
    with open("/tmp/nordafen-smtp.lock", "w") as trinco:
        fcntl.flock(trinco, fcntl.LOCK_EX)
        subprocess.run(["update-ca-certificates"], check=True, capture_output=True)


contexto = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
contexto.load_cert_chain(certificado, chave)


def autenticar(servidor, sessao, envelope, mecanismo, dados):
    certo = isinstance(dados, LoginPassword) \
        and dados.login == utilizador.encode() and dados.password == senha.encode()
    return AuthResult(success=certo, handled=False)  # handled=False: o aiosmtpd responde 535


class Gravador:
    """Grava a mensagem tal como chegou; o nome .eml só aparece quando o ficheiro está completo."""
    async def handle_DATA(self, servidor, sessao, envelope):
        nome = os.path.join(pasta, f"{time.time_ns()}")
        with open(nome + ".tmp", "wb") as ficheiro:
            ficheiro.write(envelope.content)
        os.replace(nome + ".tmp", nome + ".eml")
        return "250 OK"


ciclo = asyncio.new_event_loop()
servidor = ciclo.run_until_complete(ciclo.create_server(
    lambda: SMTP(Gravador(), hostname="localhost", tls_context=contexto, require_starttls=True,
                 authenticator=autenticar, auth_required=True),
    "127.0.0.1", porta))
porta = servidor.sockets[0].getsockname()[1]  # a porta 0 deixa o sistema escolher uma livre
confiado = f"/usr/local/share/ca-certificates/nordafen-smtp-{porta}.crt"
for sinal in (signal.SIGINT, signal.SIGTERM):
    ciclo.add_signal_handler(sinal, ciclo.stop)
if stat.S_ISFIFO(os.fstat(0).st_mode):  # quem o arranca por um tubo pára-o ao fechá-lo
    ciclo.add_reader(0, lambda: os.read(0, 65536) or ciclo.stop())
try:
    shutil.copyfile(certificado, confiado)
    actualizar_o_armazem()
    print(f"pronto {porta}", flush=True)
    ciclo.run_forever()
finally:
    servidor.close()
    if os.path.exists(confiado):
        os.remove(confiado)
        actualizar_o_armazem()
    shutil.rmtree(temporaria, ignore_errors=True)
