#!/usr/bin/env bash
# Sets the registry values the code reads (Mono keeps the registry in files under /etc/mono/registry):
# SOFTWARE\WELBEZA "Installed Path" points at this checkout's install/ folder; the cataloger values
# (installed here, reached at 127.0.0.1) are what the desktop service (005 GetCatalogerInformation) answers.
here=$(cd "$(dirname "$0")" && pwd)
csharp -e "var k = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"SOFTWARE\\WELBEZA\"); k.SetValue(\"Installed Path\", \"$here/\"); k.SetValue(\"Communication Protocol\", \"http\"); k.SetValue(\"CatalogerInstalled\", \"1\"); k.SetValue(\"CatalogerMachineIP_For_ExternalAccess\", \"127.0.0.1\"); k.Close();" >/dev/null
echo "registry: Installed Path = $here/"
