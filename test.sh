#!/usr/bin/env bash
# Builds both parts and runs all tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet test tests/Tests.csproj
