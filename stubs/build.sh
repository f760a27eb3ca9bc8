#!/usr/bin/env bash
# Builds the C stand-ins for the Windows libraries into stubs/lib (see README).
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p lib
for src in *.c; do
  [ -e "$src" ] || continue
  gcc -shared -fPIC -O2 -Wall -o "lib/lib${src%.c}.so" "$src"
done
