# Language server, debug adapter and test tools for tests/Lorlato.Tests/Infrastructure/{Lsp,Debugging,Testing}.
# Sourced by .ci/run under set -euo pipefail: installs quietly and idempotently, never exits the shell.

# debugpy and pytest come as Debian packages for the system Python (/usr/bin/python3); the tests
# pick that Python under pyenv with a .python-version file in their folders. lldb-19 brings the
# lldb-dap-19 adapter, gcc the native program it debugs; clangd answers the workspace's C files.
if ! /usr/bin/python3 -c "import debugpy, pytest" 2>/dev/null || ! command -v lldb-dap-19 >/dev/null || ! command -v gcc >/dev/null \
  || ! command -v clangd >/dev/null; then
  apt-get update -qq >/dev/null
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq -o DPkg::Lock::Timeout=600 \
    python3-debugpy python3-pytest lldb-19 gcc clangd >/dev/null
fi

# csharp-ls as a dotnet tool; 0.28.0 is pinned because the newest release does not install here.
export PATH="$PATH:$HOME/.dotnet/tools"
if ! dotnet tool list -g | grep -q '^csharp-ls .*0\.28\.0'; then
  dotnet tool update -g csharp-ls --version 0.28.0 >/dev/null
fi
