#!/bin/bash
# Copies the installer's programs (stand-ins, all the one built InstallerTools.exe) into a target
# folder under the names SEC_Setup runs: <target>/SEC/ and <target>/OpenVPN/ are real subfolders.
# SEC_Setup forms targetdir + @"SEC\x.exe"; Mono's Process.Start turns the backslash into '/', and
# with MONO_IOMAP=all set before mono starts, file access (OpenVPN\vpn.dat) does the same.
# Usage: layout.sh <targetFolder>   (build first: dotnet build stubs/InstallerTools)
set -e
[ $# -eq 1 ] || { echo "usage: $0 <targetFolder>" >&2; exit 2; }
exe="${INSTALLER_TOOLS_EXE:-$(dirname "$0")/bin/Debug/net48/InstallerTools.exe}"
mkdir -p "$1/SEC" "$1/OpenVPN"
for name in SEC/vspdxp_install.exe SEC/sec_service.exe \
	OpenVPN/openvpn-install-2.3.6-I001-i686.exe OpenVPN/openvpn-install-2.3.6-I001-x86_64.exe
do
	cp "$exe" "$1/$name"
done
