# Arranca um servidor PostgreSQL local para os testes (instala o postgresql do Debian onde falte).
# Lê-se com `source .ci/postgres.sh`: exporta NORDAFEN_POSTGRES, a cadeia de ligação sem base de
# dados; cada execução dos testes cria e apaga a sua própria base.
PG_PORTA="${PG_PORTA:-55432}"
PG_DADOS="${PG_DADOS:-/tmp/nordafen-postgres}"

if ! ls /usr/lib/postgresql/*/bin/pg_ctl >/dev/null 2>&1; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q postgresql
fi
PG_BIN="$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)"

# O servidor não corre como root: os dados e o socket ficam do utilizador postgres.
if [ ! -s "$PG_DADOS/PG_VERSION" ]; then
    rm -rf "$PG_DADOS"
    install -d -o postgres -g postgres -m 700 "$PG_DADOS"
    runuser -u postgres -- "$PG_BIN/initdb" -D "$PG_DADOS" -U postgres -A trust -E UTF8 >/dev/null
fi
# Um servidor que ficou de uma execução anterior serve; um que morreu deixa o postmaster.pid para trás.
if ! "$PG_BIN/pg_isready" -q -h 127.0.0.1 -p "$PG_PORTA"; then
    rm -f "$PG_DADOS/postmaster.pid"
    runuser -u postgres -- "$PG_BIN/pg_ctl" -D "$PG_DADOS" -w -l "$PG_DADOS/servidor.log" \
        -o "-p $PG_PORTA -c listen_addresses=127.0.0.1 -k $PG_DADOS" start >/dev/null
fi

export NORDAFEN_POSTGRES="Host=127.0.0.1;Port=$PG_PORTA;Username=postgres"
