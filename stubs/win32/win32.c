/*
 * Plain native stand-in for the Windows DLLs (advapi32, user32, gdi32, kernel32, winspool, shell32 ...) that the
 * project's P/Invokes call. Windows is a host and is not rebuilt here: this one library holds only the functions a
 * job calls, each doing the least that lets the calling code run on Linux under Mono.
 *
 * Built by the build with gcc into libwin32.so beside every assembly that imports stubs/win32/win32.targets, and
 * reached through <dllmap dll="advapi32.dll" target="libwin32.so"/> lines in that assembly's .config file.
 *
 * Adding a function: put it under the section of its DLL (add the section if missing) with the name the
 * [DllImport] binds to (Mono tries "Name", then "NameW"/"NameA" for CharSet.Auto/Unicode), plain C types for the
 * marshalled ones (LPWSTR arrives as UTF-16 when the import says CharSet.Unicode, UTF-8 otherwise), and map the DLL
 * in the calling assembly's .config (both "x.dll" and "x" when the code names it both ways).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <unistd.h>
#include <sys/stat.h>

typedef int BOOL;
typedef uint32_t DWORD;
typedef void *HANDLE;

/* The print system stand-in keeps its state in one folder: $PRINT_SYSTEM_DIR, else ~/.printsystem. */
static void print_system_file(const char *name, char *path, size_t size)
{
    const char *dir = getenv("PRINT_SYSTEM_DIR");
    if (dir != NULL && *dir != '\0')
        snprintf(path, size, "%s/%s", dir, name);
    else
        snprintf(path, size, "%s/.printsystem/%s", getenv("HOME") ? getenv("HOME") : "/tmp", name);
}

/* ---------------------------------------------------------------- advapi32: Service Control Manager ---------- */
/* One service is known, "Spooler"; its state (running/stopped) is the file <print system>/spooler, which the
 * net.exe stand-in (stubs/PrintSystem) writes too. A missing file means running. */

#define SERVICE_STOPPED 1
#define SERVICE_RUNNING 4
#define SERVICE_CONTROL_STOP 1
#define ERROR_SERVICE_ALREADY_RUNNING 1056
#define ERROR_SERVICE_DOES_NOT_EXIST 1060
#define ERROR_SERVICE_NOT_ACTIVE 1062

typedef struct
{
    DWORD dwServiceType;
    DWORD dwCurrentState;
    DWORD dwControlsAccepted;
    DWORD dwWin32ExitCode;
    DWORD dwServiceSpecificExitCode;
    DWORD dwCheckPoint;
    DWORD dwWaitHint;
} SERVICE_STATUS;

static char scmanager_handle;
static char spooler_handle;
static DWORD last_error;

static DWORD spooler_state(void)
{
    char path[4096], text[32] = "";
    print_system_file("spooler", path, sizeof path);
    FILE *f = fopen(path, "r");
    if (f == NULL)
        return SERVICE_RUNNING;
    if (fgets(text, sizeof text, f) == NULL)
        text[0] = '\0';
    fclose(f);
    return strncmp(text, "stopped", 7) == 0 ? SERVICE_STOPPED : SERVICE_RUNNING;
}

static void set_spooler_state(DWORD state)
{
    char path[4096];
    print_system_file("spooler", path, sizeof path);
    FILE *f = fopen(path, "w");
    if (f == NULL)
        return;
    fputs(state == SERVICE_STOPPED ? "stopped\n" : "running\n", f);
    fclose(f);
}

HANDLE OpenSCManager(const char *machineName, const char *databaseName, DWORD access)
{
    return &scmanager_handle;
}

HANDLE OpenService(HANDLE scManager, const char *serviceName, DWORD access)
{
    if (scManager != &scmanager_handle || serviceName == NULL || strcasecmp(serviceName, "Spooler") != 0)
    {
        last_error = ERROR_SERVICE_DOES_NOT_EXIST;
        return NULL;
    }
    return &spooler_handle;
}

BOOL QueryServiceStatus(HANDLE service, SERVICE_STATUS *status)
{
    if (service != &spooler_handle)
        return 0;
    memset(status, 0, sizeof *status);
    status->dwServiceType = 0x10; /* SERVICE_WIN32_OWN_PROCESS */
    status->dwCurrentState = spooler_state();
    return 1;
}

BOOL StartService(HANDLE service, DWORD argc, const char **argv)
{
    if (service != &spooler_handle)
        return 0;
    if (spooler_state() == SERVICE_RUNNING)
    {
        last_error = ERROR_SERVICE_ALREADY_RUNNING;
        return 0;
    }
    set_spooler_state(SERVICE_RUNNING);
    return 1;
}

BOOL ControlService(HANDLE service, DWORD control, SERVICE_STATUS *status)
{
    if (service != &spooler_handle || control != SERVICE_CONTROL_STOP)
        return 0;
    if (spooler_state() != SERVICE_RUNNING)
    {
        last_error = ERROR_SERVICE_NOT_ACTIVE;
        return 0;
    }
    set_spooler_state(SERVICE_STOPPED);
    QueryServiceStatus(service, status);
    return 1;
}

BOOL CloseServiceHandle(HANDLE handle)
{
    return handle == &scmanager_handle || handle == &spooler_handle;
}
