#!/usr/bin/env bash
# Starts the client with its stand-ins: builds; packs stubs/apk with the encrypted game logic stand-in into an
# APK; zips each stubs/packages/<version>/ into <version>.zip; starts the update server stand-in on them
# (UPDATE_SERVER_ARGS: --full, --program-url URL); runs the player against it. Each line typed taps the dialog.
# Extra arguments go to the player (--data DIR, default /tmp/defenders/data; --obb FILE).
set -e
here=$(cd "$(dirname "$0")" && pwd)
work=/tmp/defenders
for p in Player Ixnevia3D UpdateServer; do dotnet build "$here/$p" -v q -nologo >/dev/null; done
rm -rf "$work/apk" "$work/packages" "$work/defenders.apk" && mkdir -p "$work/packages"
cp -r "$here/apk" "$work/apk"
# the key and IV of ResEncryptDecrypt
openssl enc -aes-128-cbc -K 4754446566656e646572734b65793137 -iv 49786e6576696133444956312e372e30 \
  -in "$here/Ixnevia3D/bin/Debug/net10.0/Ixnevia3D.dll" -out "$work/apk/assets/Ixnevia3D.dll"
(cd "$work/apk" && zip -qr "$work/defenders.apk" .)
for dir in "$here"/packages/*/; do
  (cd "$dir" && zip -qr "$work/packages/$(basename "$dir").zip" .)
done
dotnet "$here/UpdateServer/bin/Debug/net10.0/UpdateServer.dll" "$work/packages" $UPDATE_SERVER_ARGS &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until (exec 3<>/dev/tcp/127.0.0.1/80) 2>/dev/null; do sleep 0.2; done
dotnet "$here/Player/bin/Debug/net10.0/Player.dll" "$@" --apk "$work/defenders.apk" --data "$work/data" --host 127.0.0.1
