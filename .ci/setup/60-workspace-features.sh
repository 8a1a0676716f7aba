# The git command line for tests/Lorlato.Tests/App/WorkspaceFeatureTests (it builds the repository
# whose status the view model reads); csharp-ls comes from 50-lsp-debug.sh.
# Sourced by .ci/run under set -euo pipefail: installs quietly and idempotently, never exits the shell.
if ! command -v git >/dev/null; then
  apt-get update -qq >/dev/null
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq -o DPkg::Lock::Timeout=600 git >/dev/null
fi
