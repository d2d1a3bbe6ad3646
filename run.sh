#!/usr/bin/env bash
# bash run.sh start: builds the site and serves it on http://127.0.0.1:8088 (nginx in front of
#                    fastcgi-mono-server4, with the HIS stand-in).
# bash run.sh stop:  stops both.
# bash run.sh test:  builds, starts the site on a fresh stand-in database, runs the tests, stops.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
run="$root/run"

start() {
    dotnet build "$root/src/RENBETIX.csproj" -nologo -v q
    mkdir -p "$run/logs" "$run/tmp"
    fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:9088 > "$run/logs/fastcgi.log" 2>&1 &
    echo $! > "$run/fastcgi.pid"
    nginx -p "$run/" -c "$root/nginx.conf" -e "$run/logs/error.log"
    # The first request compiles the site: wait until the home page answers.
    for _ in $(seq 60); do
        curl -sf -o /dev/null http://127.0.0.1:8088/ && echo "serving on http://127.0.0.1:8088" && return
        sleep 1
    done
    echo "the site did not answer; see $run/logs" >&2
    return 1
}

stop() {
    [ -f "$run/nginx.pid" ] && nginx -p "$run/" -c "$root/nginx.conf" -e "$run/logs/error.log" -s quit || true
    [ -f "$run/fastcgi.pid" ] && kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
    rm -f "$run/fastcgi.pid"
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    test)
        stop
        rm -f "$root/src/App_Data/his.db"
        export TZ=Asia/Shanghai  # a zone that is not UTC, as the hospital's server has
        trap stop EXIT
        start
        dotnet test "$root/tests/Tests.csproj" -nologo
        ;;
    *) echo "usage: bash run.sh start|stop|test" >&2; exit 2 ;;
esac
