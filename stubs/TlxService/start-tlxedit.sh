#!/bin/bash
# The start command of TlxEdit here. Builds TlxEdit and the stand-in TlxService (TlxService.cs),
# starts the stand-in on 127.0.0.1:<port> (TLXSERVICE_PORT, default 8732), points TlxEdit's
# TlxService URL setting at it (HKCU\Software\Pritevel\TlxEdit\TlxServiceUrl, which Mono keeps under
# ~/.mono/registry; FormOptions shows it, its check box "TLX Web-Service benutzen" turns the probe on),
# then runs TlxEdit under Mono. The stand-in is stopped when TlxEdit exits.
# Without a display: xvfb-run -a stubs/TlxService/start-tlxedit.sh
set -euo pipefail
cd "$(dirname "$0")/../.."
port="${TLXSERVICE_PORT:-8732}"

dotnet build -nologo -v q stubs/TlxService/TlxService.csproj
dotnet build -nologo -v q TlxEdit/TlxEdit.csproj

mono stubs/TlxService/bin/Debug/net48/TlxService.exe "$port" &
service=$!
trap 'kill "$service" 2>/dev/null || true' EXIT

csharp -e "Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@\"Software\\Pritevel\\TlxEdit\").SetValue(\"TlxServiceUrl\", \"http://127.0.0.1:$port/TlxService.asmx\");"

mono TlxEdit/bin/Debug/net48/TlxEdit.exe
