#!/usr/bin/env bash
# Sets the registry values the code reads (Mono keeps the registry in files under /etc/mono/registry):
# SOFTWARE\WELBEZA "Installed Path" points at this checkout's install/ folder.
here=$(cd "$(dirname "$0")" && pwd)
csharp -e "var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\\WELBEZA\"); k.SetValue(\"Installed Path\", \"$here/\"); k.SetValue(\"Communication Protocol\", \"http\"); k.Close();" >/dev/null
echo "registry: Installed Path = $here/"
