#!/usr/bin/env bash
# Builds ext-env, then runs it under Mono against a registry kept in a temporary folder.
set -u
cd "$(dirname "$0")/.."
dotnet build src -c Release -nologo -v q || exit 1
exe=$PWD/src/bin/Release/net48/ext-env.exe

tmp=$(mktemp -d); trap 'rm -rf "$tmp"' EXIT
export HOME=$tmp/home MONO_REGISTRY_PATH=$tmp/machine EXT_ENV_TEST=$tmp EXT_ENV_LIST="$tmp/dir;$tmp/file"
user_key="$HOME/.mono/registry/CurrentUser/environment"
machine_key="$MONO_REGISTRY_PATH/LocalMachine/system/currentcontrolset/control/session manager/environment"
mkdir -p "$user_key" "$machine_key" "$tmp/dir"
touch "$tmp/file"

# set_path KEY_FOLDER VALUE: stores VALUE as the key's expandable Path
set_path() {
  echo "<values><value name=\"Path\" type=\"expand\">$2</value></values>" > "$1/values.xml"
}

passed=0; failed=0
# check NAME EXPECTED ARGS...: runs the program with ARGS and compares what it prints
check() {
  local name=$1 expected=$2 actual; shift 2
  actual=$(mono "$exe" "$@" 2>&1)
  if [ "$actual" == "$expected" ]; then
    passed=$((passed + 1)); echo "ok: $name"
  else
    failed=$((failed + 1)); printf 'FAIL: %s\nexpected:\n%s\nactual:\n%s\n' "$name" "$expected" "$actual"
  fi
}

check "usage" "ext-env.exe {USER | MACHINE} <name> {BROKEN | DUPLICATES | OPTIMIZE}" USER Path

set_path "$user_key" "%EXT_ENV_TEST%/missing;$tmp/dir;;$tmp/file;$tmp/gone;$tmp/gone"
check "BROKEN prints each missing entry once, as stored" "%EXT_ENV_TEST%/missing
$tmp/gone" USER Path BROKEN
set_path "$user_key" "%EXT_ENV_LIST%;$tmp/missing;$tmp/dir"
check "BROKEN checks each entry against every path of its own expansion" "$tmp/missing" USER Path BROKEN

set_path "$machine_key" "%EXT_ENV_TEST%/x;$tmp/y;$tmp/x;;$tmp/y;$tmp/x"
check "DUPLICATES prints every repeat after the first, expanded text compared" "$tmp/x
$tmp/y
$tmp/x" MACHINE Path DUPLICATES

set_path "$user_key" "%EXT_ENV_TEST%/dir;$tmp/missing;;$tmp/file;$tmp/dir;$tmp/missing;$tmp/file"
check "OPTIMIZE keeps the first of each existing entry, joined by ;" "%EXT_ENV_TEST%/dir;$tmp/file" USER Path OPTIMIZE

check "a name the key does not hold prints nothing" "" USER NoSuchName BROKEN

echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ]
