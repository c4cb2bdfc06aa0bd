#!/usr/bin/env bash
# Builds both parts, the example and the Windows Installer stand-in (stubs/msi), then runs all
# tests with the stand-in on LD_LIBRARY_PATH and PATH and a products file of their own.
set -euo pipefail
cd "$(dirname "$0")"
make -C stubs/msi
dotnet build 001_Downloader/example/Example.csproj
export LD_LIBRARY_PATH="$PWD/stubs/msi${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
export PATH="$PWD/stubs/msi:$PATH"
export MSI_PRODUCTS="$(mktemp)"
dotnet test tests/Tests.csproj
