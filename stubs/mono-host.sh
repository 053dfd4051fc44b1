#!/usr/bin/env bash
# Stand-in, not part of the library: gives a Linux machine under Mono the two things
# Windows gives every machine and the library expects to find.
#  (a) HKLM\SOFTWARE\Microsoft\Cryptography value MachineGuid, which LicenseController.GetMachineGuid
#      reads; Mono keeps HKLM under /etc/mono/registry. Taken from /etc/machine-id (a new random id
#      where that is missing) and written only when no value is there yet.
#  (b) the user's Desktop folder, where GenerateCustomLicenceRequest writes "Licence request.req".
set -eu

key_dir=/etc/mono/registry/LocalMachine/software/microsoft/cryptography
if ! grep -q 'name="MachineGuid"' "$key_dir/values.xml" 2>/dev/null; then
    id=$(tr -d '-' < /etc/machine-id 2>/dev/null || true)
    [ ${#id} -eq 32 ] || id=$(tr -d '-' < /proc/sys/kernel/random/uuid)
    guid="${id:0:8}-${id:8:4}-${id:12:4}-${id:16:4}-${id:20:12}"
    mkdir -p "$key_dir"
    echo "<values><value name=\"MachineGuid\" type=\"string\">$guid</value></values>" > "$key_dir/values.xml"
fi

mkdir -p "$HOME/Desktop"
