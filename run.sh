#!/usr/bin/env bash
# Builds the site and runs it on this machine:
#   bash run.sh start   the SQL Server stand-in on 127.0.0.1:14330, then fastcgi-mono-server4
#                       behind nginx, serving src/ on http://127.0.0.1:8080/
#   bash run.sh test    builds, starts both on a fresh database, runs the tests, stops both
#   bash run.sh stop
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run
export MONO_IOMAP=all

build() {
    dotnet build src/AEWebReports.csproj -nologo -v q
}

stop() {
    for name in nginx fastcgi standin; do
        if [ -f "$RUN/$name.pid" ]; then
            kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
            rm -f "$RUN/$name.pid"
        fi
    done
}

wait_for() {  # host port
    for _ in $(seq 1 60); do
        if (exec 3<>"/dev/tcp/$1/$2") 2>/dev/null; then return 0; fi
        sleep 0.5
    done
    echo "nothing answers on $1:$2" >&2
    return 1
}

start() {  # database file
    stop
    mkdir -p "$RUN/nginx"
    python3 stubs/sqlserver_standin.py --port 14330 --db "$1" --schema src/App_Data/AEReporting.sql \
        > "$RUN/standin.log" 2>&1 &
    echo $! > "$RUN/standin.pid"
    wait_for 127.0.0.1 14330
    fastcgi-mono-server4 --applications=/:"$ROOT/src" --socket=tcp:127.0.0.1:9000 \
        > "$RUN/fastcgi.log" 2>&1 &
    echo $! > "$RUN/fastcgi.pid"
    sed -e "s|@RUN@|$RUN|g" -e "s|@SRC@|$ROOT/src|g" nginx.conf > "$RUN/nginx.conf"
    nginx -p "$RUN/nginx" -c "$RUN/nginx.conf" > "$RUN/nginx.log" 2>&1 &
    wait_for 127.0.0.1 8080
    wait_for 127.0.0.1 9000
    # The first request compiles the site's markup; it is made here, so that nothing waits on it.
    curl -s -o /dev/null --max-time 300 http://127.0.0.1:8080/AjaxPages/TopViolatedMachines.aspx || true
}

case "${1:-}" in
    start)
        build
        start "$RUN/AEReporting.db"
        echo "http://127.0.0.1:8080/HomePage.aspx ('bash run.sh stop' stops it)"
        ;;
    test)
        build
        dotnet build tests/AEWebReports.Tests.csproj -nologo -v q
        rm -f "$RUN/test.db"
        trap stop EXIT
        start "$RUN/test.db"
        mono tests/bin/xunit.console.exe tests/bin/AEWebReports.Tests.dll -noshadow
        ;;
    stop)
        stop
        ;;
    *)
        echo "usage: bash run.sh start|test|stop" >&2
        exit 2
        ;;
esac
