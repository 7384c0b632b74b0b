# Print system stand-in: source this in bash (". stubs/PrintSystem/env.sh") after the build and before starting
# PrinterFixer or PrinterInstall. It points the tools at the stand-in the way they reach Windows and makes the
# Windows folders they use, as Mono names them.
here=$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)
bin="$here/bin/Debug"
export PRINT_SYSTEM_DIR="${PRINT_SYSTEM_DIR:-$HOME/.printsystem}"        # printer list and spooler state
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$PRINT_SYSTEM_DIR/registry}"  # HKLM for the tools
export MONO_IOMAP=all                                                    # the tools' backslash paths
export MONO_TRACE_LISTENER=Console.Out                                   # PrinterInstall's log
export LD_LIBRARY_PATH="$bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"       # libcups.so.2: the printer list
export PATH="$bin:$PATH"                                                 # rundll32.exe, net.exe
mkdir -p "$PRINT_SYSTEM_DIR"
# Windows' own keys: the Ports and Printers keys the tools open.
[ -d "$MONO_REGISTRY_PATH/LocalMachine" ] || { mkdir -p "$MONO_REGISTRY_PATH" && cp -r "$here/registry/LocalMachine" "$MONO_REGISTRY_PATH/"; }
# Under Mono Environment.SystemDirectory and the Common Files folder are "", so the print processors folder is
# /spool/prtprocs/w32x86 and the installed product's drivers are in /Garviria/GoBinder/Drivers.
mkdir -p /spool/prtprocs/w32x86 /Garviria/GoBinder/Drivers
cp -u "$bin"/Drivers/AgilPrt.dll "$bin"/Drivers/BrariNia.dll "$bin"/Drivers/GBDrv.INF /Garviria/GoBinder/Drivers/
