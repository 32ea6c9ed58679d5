#!/usr/bin/env bash
# Starts the FrimsDataDB SOAP service (nginx + fastcgi-mono-server4, web root src/) on
# 127.0.0.1:8080 and the REST form-data service (host/) on 127.0.0.1:8081, after installing what
# is missing, setting up the database stand-in and building. Both run in the background from run/.
set -euo pipefail
cd "$(dirname "$0")"
./setup.sh
dotnet build host -v q -nologo

export MONO_IOMAP=all
top=$(pwd)
mkdir -p "run/C:/work/2023/doc/HTTPS"   # Comm.UP_FILE_PATH, as MONO_IOMAP maps it from run/
cd run
nohup fastcgi-mono-server4 /applications=/:"$top/src" /socket=tcp:127.0.0.1:9000 > fastcgi.log 2>&1 &
echo $! > fastcgi.pid
nohup mono ../host/bin/FrimsFormDataHost.exe > host.log 2>&1 &
echo $! > host.pid
nginx -p "$top/" -c host/nginx.conf

echo "SOAP service: http://127.0.0.1:8080/FrimsDataDB.asmx"
echo "REST service: http://127.0.0.1:8081/ (POST DownloadFormData, UploadFormData, UploadMultiData, UploadFormDataFile, UploadImageFile, GetFileInfo)"
echo "Stop both with: kill \$(cat $top/run/*.pid)"
