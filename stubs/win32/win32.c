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

/* ---------------------------------------------------------------- user32: windows (014's page controls) ---- */
/* Mono's Windows Forms windows are not native windows that this library can see: a window walk finds no child,
 * sibling or parent, a window has no class name, caption or rectangle here, subclassing installs nothing (the
 * caller's own procedure keeps running) and painting is never locked. Registered messages get real, stable
 * numbers from 0xC000 up, one per name. */

typedef intptr_t LONG_PTR;

typedef struct
{
    int32_t left;
    int32_t top;
    int32_t right;
    int32_t bottom;
} RECT;

#define MAX_REGISTERED_MESSAGES 256
static char *registered_messages[MAX_REGISTERED_MESSAGES];
static unsigned int registered_message_count;

unsigned int RegisterWindowMessage(const char *name)
{
    unsigned int i;
    if (name == NULL || *name == '\0')
        return 0;
    for (i = 0; i < registered_message_count; i++)
        if (strcasecmp(registered_messages[i], name) == 0)
            return 0xC000 + i;
    if (registered_message_count == MAX_REGISTERED_MESSAGES)
        return 0;
    registered_messages[registered_message_count] = strdup(name);
    return 0xC000 + registered_message_count++;
}

BOOL LockWindowUpdate(HANDLE window) { return 1; }
HANDLE GetWindow(HANDLE window, unsigned int command) { return NULL; }
HANDLE GetParent(HANDLE window) { return NULL; }
HANDLE GetForegroundWindow(void) { return NULL; }
BOOL IsWindowVisible(HANDLE window) { return 0; }
BOOL GetWindowRect(HANDLE window, RECT *rect) { return 0; }
BOOL MessageBeep(unsigned int type) { return 1; }
BOOL SetWindowText(HANDLE window, const char *text) { return 1; }
LONG_PTR GetWindowLongPtr(HANDLE window, int index) { return 0; }
LONG_PTR SetWindowLongPtr(HANDLE window, int index, LONG_PTR value) { return 0; }

int GetClassName(HANDLE window, char *name, int size)
{
    if (name != NULL && size > 0)
        name[0] = '\0';
    return 0;
}

int GetWindowText(HANDLE window, char *text, int size)
{
    if (text != NULL && size > 0)
        text[0] = '\0';
    return 0;
}

typedef int (*WNDPROC)(HANDLE, int, int, int);

int CallWindowProc(WNDPROC procedure, HANDLE window, int message, int wParam, int lParam)
{
    return procedure != NULL ? procedure(window, message, wParam, lParam) : 0;
}
