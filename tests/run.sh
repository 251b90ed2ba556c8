#!/usr/bin/env bash
# 安装缺少的依赖，构建并运行全部测试
set -euo pipefail
cd "$(dirname "$0")/.."

missing=""
for package in mono-devel libmono-system-windows-forms4.0-cil xvfb xauth; do
    dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

dotnet build tests/SmartDownload.Tests.csproj
runner="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net472/xunit.console.exe"
MONO_IOMAP=all xvfb-run -a mono "$runner" tests/bin/Debug/net48/SmartDownload.Tests.exe -noshadow
