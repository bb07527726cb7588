#!/usr/bin/env bash
# Builds, starts the stand-ins on test ports with a fresh database, runs every test under Mono
# and prints "N passed, N failed".
set -u
cd "$(dirname "$0")"
export MONO_IOMAP=all
bash build.sh || exit 1
T=bin/tests
export DORVITEC_SQL_PORT=${DORVITEC_SQL_PORT:-14331} DORVITEC_GATEWAY_PORT=${DORVITEC_GATEWAY_PORT:-18081}
export DORVITEC_GATEWAY_RECORD=$PWD/$T/gateway-record.txt
rm -rf $T/test.db* $T/userdata "$DORVITEC_GATEWAY_RECORD"
python3 stubs/sqlserver/tds_server.py --port $DORVITEC_SQL_PORT --db $T/test.db --user sa --password Dorvitec123 sql/schema.sql sql/providers.sql > $T/sqlserver.log 2>&1 &
pids=$!
python3 stubs/gateway/sms_gateway.py --port $DORVITEC_GATEWAY_PORT --record "$DORVITEC_GATEWAY_RECORD" > $T/gateway.log 2>&1 &
pids="$pids $!"
trap 'kill $pids 2>/dev/null' EXIT
for i in $(seq 50); do [ "$(cat $T/sqlserver.log $T/gateway.log | grep -c listening)" -ge 2 ] && break; sleep 0.2; done
# One runner process a test assembly, without AppDomains (Mono may hang unloading one): the runner is
# copied beside the tests, so the program's folder is bin/tests, and the assembly's .config is its own.
runner=${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net472
cp $runner/xunit.console.exe $runner/xunit.runner.*.dll $T/
rm -f $T/*.Tests.xml
for d in $T/*.Tests.dll; do
  cp "$d.config" $T/xunit.console.exe.config 2>/dev/null || rm -f $T/xunit.console.exe.config
  # each assembly keeps its own user settings, as each program does
  XDG_DATA_HOME=$PWD/$T/userdata/$(basename "$d") timeout 600 xvfb-run -a mono $T/xunit.console.exe "$d" -noappdomain -parallel none -xml "${d%.dll}.xml"
done
python3 - $T <<'PY'
import sys, glob, xml.etree.ElementTree as ET
a = [x for f in glob.glob(sys.argv[1] + '/*.Tests.xml') for x in ET.parse(f).getroot().findall('assembly')]
# an assembly whose runner died wrote no results: it counts as a failure
missing = len(glob.glob(sys.argv[1] + '/*.Tests.dll')) - len(a)
p = sum(int(x.get('passed', 0)) for x in a); f = missing + sum(int(x.get('failed', 0)) + int(x.get('errors', 0)) for x in a)
print("%d passed, %d failed" % (p, f)); sys.exit(1 if f or not p else 0)
PY
