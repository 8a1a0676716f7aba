# AI services: the context compactor tests call universal-ctags (Debian) and repomix (npm).
if ! ctags --version 2>/dev/null | grep -q "Universal Ctags"; then
  apt-get update -qq
  apt-get install -y -qq -o DPkg::Lock::Timeout=600 universal-ctags >/dev/null
fi
if ! command -v repomix >/dev/null 2>&1; then
  if ! command -v npm >/dev/null 2>&1; then
    apt-get update -qq
    apt-get install -y -qq -o DPkg::Lock::Timeout=600 nodejs npm >/dev/null
  fi
  npm install -g --silent --no-fund --no-audit repomix@1.18.1 >/dev/null 2>&1
fi
