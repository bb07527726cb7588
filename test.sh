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
rm -f $T/test.db "$DORVITEC_GATEWAY_RECORD"
python3 stubs/sqlserver/tds_server.py --port $DORVITEC_SQL_PORT --db $T/test.db --user sa --password Dorvitec123 sql/schema.sql sql/providers.sql > $T/sqlserver.log 2>&1 &
pids=$!
if [ -f stubs/gateway/sms_gateway.py ]; then
  python3 stubs/gateway/sms_gateway.py --port $DORVITEC_GATEWAY_PORT --record "$DORVITEC_GATEWAY_RECORD" > $T/gateway.log 2>&1 &
  pids="$pids $!"
fi
trap 'kill $pids 2>/dev/null' EXIT
for i in $(seq 50); do grep -q listening $T/sqlserver.log 2>/dev/null && break; sleep 0.2; done
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe)
xvfb-run -a mono "$runner" $T/*.Tests.dll -noshadow -parallel none -xml $T/results.xml
python3 - $T/results.xml <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().findall('assembly')
p = sum(int(x.get('passed', 0)) for x in a); f = sum(int(x.get('failed', 0)) + int(x.get('errors', 0)) for x in a)
print("%d passed, %d failed" % (p, f)); sys.exit(1 if f or not p else 0)
PY
