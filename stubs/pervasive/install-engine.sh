#!/bin/sh
# Stand-in for a Pervasive PSQL engine installation (the real engine can't be had here).
# Lays down, for Mono, what the program looks for: the InstallInfo registry key
# (in Mono's file registry under $MONO_REGISTRY_PATH), <folder>/bin/<engine exe>
# with the given file version, <folder>/bin/clilcadm.exe and <folder>/engine.dat,
# the data file read by the W3DBAV78.DLL stand-in (w3dbav78.c).
#
# Usage: install-engine.sh <Workgroup|Server|Server64Bit> <version> <folder>
set -e

usage() { echo "usage: $0 <Workgroup|Server|Server64Bit> <version> <folder>" >&2; exit 2; }
[ $# -eq 3 ] || usage
type=$1 version=$2 folder=$3
here=$(cd "$(dirname "$0")" && pwd)

if [ -z "$MONO_REGISTRY_PATH" ]; then
    echo "$0: MONO_REGISTRY_PATH is not set; refusing to write the machine's own registry" >&2
    exit 1
fi
echo "$version" | grep -Eq '^[0-9]+(\.[0-9]+){1,3}$' || { echo "$0: bad version '$version' (want e.g. 11.30.53.0)" >&2; exit 1; }

case $type in
    Workgroup)   product="pervasive.sql workgroup"; engine=w3dbsmgr.exe; licenses=5;   cfv=97; mem=202 ;;
    Server|Server64Bit)
                 product="pervasive.sql server";    engine=ntdbsmgr.exe; licenses=200; cfv=50; mem=200 ;;
    *) usage ;;
esac

mkdir -p "$folder/bin"
folder=$(cd "$folder" && pwd)

# The engine executable: does nothing, carries the file version.
tmp=$(mktemp -d)
trap 'rm -rf "$tmp"' EXIT
printf '[assembly: System.Reflection.AssemblyFileVersion("%s")]\nclass Engine { static void Main() { } }\n' "$version" > "$tmp/engine.cs"
mcs -nologo -out:"$folder/bin/$engine" "$tmp/engine.cs"

cp "$here/clilcadm.exe" "$folder/bin/clilcadm.exe"
chmod +x "$folder/bin/clilcadm.exe"

sed -e "s/@MAX_LICENSES@/$licenses/" -e "s/@CREATE_FILE_VERSION_ID@/$cfv/" -e "s/@MAX_MEMORY_ID@/$mem/" \
    "$here/engine.dat.template" > "$folder/engine.dat"

# Registry: only the chosen engine type's key may exist.
products="$MONO_REGISTRY_PATH/LocalMachine/software/pervasive software/products"
rm -rf "$products/pervasive.sql workgroup" "$products/pervasive.sql server"
mkdir -p "$products/$product/installinfo"
dir=$(printf '%s' "$folder" | sed -e 's/&/\&amp;/g' -e 's/</\&lt;/g' -e 's/>/\&gt;/g')
{
    echo "<values>"
    printf '<value name="InstallDir"\ntype="string">%s</value>\n' "$dir"
    if [ "$type" = Server64Bit ]; then
        printf '<value name="InstallDir64"\ntype="string">%s</value>\n' "$dir"
        printf '<value name="Installed64Bit"\ntype="string">YES</value>\n'
    fi
    echo "</values>"
} > "$products/$product/installinfo/values.xml"

echo "export PVSW_ENGINE_DATA=$folder/engine.dat"
