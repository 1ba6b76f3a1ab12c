#!/bin/bash
# Builds every project, starts Program unless it answers already, and runs the tests against it.
cd "$(dirname "$0")"
dotnet build Program.slnx -v q --nologo || exit 1
if ! curl -sf -o /dev/null 127.0.0.1:8080/UPl/UID22002A.ashx; then
	setsid bash start.sh > /dev/null 2>&1 &
	S=$!
	for i in $(seq 90); do curl -sf -o /dev/null 127.0.0.1:8080/UPl/UID22002A.ashx && break; sleep 1; done
fi
dotnet test Program.slnx --no-build
R=$?
[ -n "$S" ] && kill -- -$S
exit $R
