# Design, marketplace, MCP and plugin tests: the tiny plugin and the stdio MCP server
# the tests write are python3 scripts; the Open VSX stand-in is a project of the solution.
if ! command -v python3 >/dev/null 2>&1; then
  apt-get update -qq
  apt-get install -y -qq -o DPkg::Lock::Timeout=600 python3 >/dev/null
fi
