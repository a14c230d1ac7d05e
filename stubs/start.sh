#!/bin/sh
# Stand-in start: runs RobRunCN under Mono against a copy of the stand-in Steam folder in
# stubs/Steam, with a throwaway HOME that holds the SteamPath registry value and the user
# profile (the game's cache), so nothing else on this machine is touched.
# Usage: stubs/start.sh [--install|--uninstall [game folder]]
set -e
here=$(cd "$(dirname "$0")" && pwd)
exe=${ROBRUNCN_EXE:-$here/../src/bin/Debug/net48/RobRunCN.exe}
HOME=$(mktemp -d)
export HOME
cp -r "$here/Steam" "$HOME/Steam"
reg="$HOME/.mono/registry/CurrentUser/software/valve/steam"
mkdir -p "$reg"
printf '<values>\n<value name="SteamPath"\ntype="string">%s</value>\n</values>\n' "$HOME/Steam" > "$reg/values.xml"
echo "HOME=$HOME"
exec mono "$exe" "$@"
