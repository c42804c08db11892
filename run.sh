#!/bin/sh
# Builds both programs and lays out the install folder (install/: the sample secure.cfg, the
# stand-ins' folders), then starts the scheduler window with the local update server
# (./run.sh, or ./run.sh -i), or runs the service under mono-service (./run.sh service).
set -eu
cd "$(dirname "$0")"
dotnet build Galvalor.slnx -nologo -v q
top=$PWD/install
[ -f "$top/secure.cfg" ] || cp stubs/secure.cfg "$top/"
mkdir -p /tmp/galvalor-reports "$top/services" "$top/allusers/Programs/Startup"
export MONO_IOMAP=all MONO_EVENTLOG_TYPE="local:$top/eventlog" GALVALOR_SERVICES_DIR="$top/services" \
    GALVALOR_ALLUSERS_DIR="$top/allusers" GALVALOR_UPDATE_URL=http://127.0.0.1:8765/pmeupdate
if [ "${1:-}" = service ]; then
    exec mono-service -l:"$top/service.lock" -d:"$top/app" "$top/app/CYMEVIA_DNservice.exe"
fi
python3 -m http.server 8765 --bind 127.0.0.1 --directory "$top/updates" >/dev/null 2>&1 &
server=$!
trap 'kill $server' EXIT
mono "$top/app/Dotnet_Desktop.exe" "$@"
