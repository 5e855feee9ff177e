#!/usr/bin/env bash
# Builds the native stand-ins (see each .c file's head) two ways:
#   out/linux:   <Name>.dll.so, the first name .NET probes on Linux for [DllImport("<Name>.dll")]
#   out/win-x64: <Name>.dll through mingw, zlib linked in statically
# Stubs.targets (imported by ../Directory.Build.targets) copies them next to the programs.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p out/obj out/linux out/win-x64

# Only the public half of the own key goes into the library.
mod=$(sed -n 's:.*<Modulus>\([^<]*\)</Modulus>.*:\1:p' communication_key.xml)
exp=$(sed -n 's:.*<Exponent>\([^<]*\)</Exponent>.*:\1:p' communication_key.xml)
printf '#define STUB_OWN_KEY_XML "<RSAKeyValue><Modulus>%s</Modulus><Exponent>%s</Exponent></RSAKeyValue>"\n' \
    "$mod" "$exp" > out/obj/communication_key.h

CFLAGS="-O2 -std=gnu11 -Wall -Iout/obj"

gcc $CFLAGS -shared -fPIC -fvisibility=hidden -o out/linux/MinizipWrapper.dll.so minizipwrapper.c -lz
gcc $CFLAGS -shared -fPIC -fvisibility=hidden -o out/linux/WinServiceLib.dll.so winservicelib.c -lcrypto
gcc $CFLAGS -shared -fPIC -fvisibility=hidden -o out/linux/SelmeZa.Communication.dll.so communication.c -lcrypto

if command -v x86_64-w64-mingw32-gcc >/dev/null; then
    W="x86_64-w64-mingw32-gcc $CFLAGS -shared -static-libgcc -Wl,--no-insert-timestamp"
    $W -o out/win-x64/MinizipWrapper.dll minizipwrapper.c -Wl,-Bstatic -lz -Wl,-Bdynamic
    $W -o out/win-x64/WinServiceLib.dll winservicelib.c
    $W -o out/win-x64/SelmeZa.Communication.dll communication.c -lbcrypt
else
    echo "stubs: x86_64-w64-mingw32-gcc not found, Windows DLLs not built" >&2
fi
