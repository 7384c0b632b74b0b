/*
 * Plain native stand-in for the Windows DLLs (advapi32, user32, gdi32, kernel32, winspool, shell32 ...) that the
 * project's P/Invokes call. Windows is a host and is not rebuilt here: this one library holds only the functions a
 * job calls, each doing the least that lets the calling code run on Linux under Mono.
 *
 * Built by the build with gcc into libwin32.so beside every assembly that imports stubs/win32/win32.targets, and
 * reached through <dllmap dll="advapi32.dll" target="libwin32.so"/> lines in that assembly's .config file.
 *
 * Adding a function: put it under the section of its DLL (add the section if missing) with the name the
 * [DllImport] binds to (its EntryPoint, else the method's name; Mono also tries it with an A or W suffix), plain C
 * types for the marshalled ones (strings arrive as UTF-16 when the import says CharSet.Unicode, UTF-8 otherwise),
 * and map the DLL in the calling assembly's .config (both "x.dll" and "x" when the code names it both ways).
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
 * sibling or parent (GetWindow, GetParent and GetWindowText are in the section above), a window has no class name
 * or rectangle here, subclassing installs nothing (the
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

typedef int (*WNDPROC)(HANDLE, int, intptr_t, intptr_t);

int CallWindowProc(WNDPROC procedure, HANDLE window, int message, intptr_t wParam, intptr_t lParam)
{
    return procedure != NULL ? procedure(window, message, wParam, lParam) : 0;
}

/* ---------------------------------------------------------------- shell32 / shlwapi: file operations ---------- */
/* SHFileOperationW over the file system: move, copy, delete, rename of the (double-null-terminated) pFrom list.
 * FOF_ALLOWUNDO on a delete moves the item into the freedesktop trash ($XDG_DATA_HOME/Trash/files, else
 * ~/.local/share/Trash/files), the Linux counterpart of the Recycle Bin. FOF_RENAMEONCOLLISION picks "name (2)".
 * No dialogs are shown, whatever the flags ask. */

#include <dirent.h>
#include <errno.h>
#include <libgen.h>
#include <wctype.h>

#define FO_MOVE 1
#define FO_COPY 2
#define FO_DELETE 3
#define FO_RENAME 4
#define FOF_RENAMEONCOLLISION 0x0008
#define FOF_ALLOWUNDO 0x0040

typedef struct
{
    void *hwnd;
    uint32_t wFunc;
    const uint16_t *pFrom;
    const uint16_t *pTo;
    uint16_t fFlags;
    int fAnyOperationsAborted;
    void *hNameMappings;
    const uint16_t *lpszProgressTitle;
} SHFILEOPSTRUCTW;

/* One UTF-16 string (up to its null) to UTF-8. */
static const uint16_t *utf16_to_utf8(const uint16_t *s, char *out, size_t size)
{
    size_t n = 0;
    for (; *s != 0; s++)
    {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        if (n + 4 >= size)
            break;
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = 0xC0 | (c >> 6); out[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[n++] = 0xE0 | (c >> 12); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xF0 | (c >> 18); out[n++] = 0x80 | ((c >> 12) & 0x3F); out[n++] = 0x80 | ((c >> 6) & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = '\0';
    return s + 1;
}

static int is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static int remove_tree(const char *path)
{
    struct stat st;
    if (lstat(path, &st) != 0)
        return -1;
    if (S_ISDIR(st.st_mode))
    {
        DIR *dir = opendir(path);
        struct dirent *entry;
        if (dir == NULL)
            return -1;
        while ((entry = readdir(dir)) != NULL)
        {
            char child[4096];
            if (strcmp(entry->d_name, ".") == 0 || strcmp(entry->d_name, "..") == 0)
                continue;
            snprintf(child, sizeof child, "%s/%s", path, entry->d_name);
            remove_tree(child);
        }
        closedir(dir);
    }
    return remove(path);
}

static int copy_tree(const char *from, const char *to)
{
    struct stat st;
    if (lstat(from, &st) != 0)
        return -1;
    if (S_ISDIR(st.st_mode))
    {
        DIR *dir;
        struct dirent *entry;
        int result = 0;
        if (mkdir(to, st.st_mode & 0777) != 0 && errno != EEXIST)
            return -1;
        if ((dir = opendir(from)) == NULL)
            return -1;
        while (result == 0 && (entry = readdir(dir)) != NULL)
        {
            char a[4096], b[4096];
            if (strcmp(entry->d_name, ".") == 0 || strcmp(entry->d_name, "..") == 0)
                continue;
            snprintf(a, sizeof a, "%s/%s", from, entry->d_name);
            snprintf(b, sizeof b, "%s/%s", to, entry->d_name);
            result = copy_tree(a, b);
        }
        closedir(dir);
        return result;
    }
    else
    {
        char buffer[65536];
        size_t n;
        FILE *in = fopen(from, "rb"), *out;
        if (in == NULL)
            return -1;
        if ((out = fopen(to, "wb")) == NULL) { fclose(in); return -1; }
        while ((n = fread(buffer, 1, sizeof buffer, in)) > 0)
            fwrite(buffer, 1, n, out);
        fclose(in);
        return fclose(out);
    }
}

/* "dir/name.ext" taken: "dir/name (2).ext", "dir/name (3).ext" ... */
static void unique_name(char *path, size_t size)
{
    char base[4096], ext[256] = "";
    char *dot, *slash;
    int i;
    struct stat st;
    if (lstat(path, &st) != 0)
        return;
    snprintf(base, sizeof base, "%s", path);
    dot = strrchr(base, '.');
    slash = strrchr(base, '/');
    if (dot != NULL && (slash == NULL || dot > slash + 1) && !is_dir(path))
    {
        snprintf(ext, sizeof ext, "%s", dot);
        *dot = '\0';
    }
    for (i = 2; ; i++)
    {
        snprintf(path, size, "%s (%d)%s", base, i, ext);
        if (lstat(path, &st) != 0)
            return;
    }
}

static int trash(const char *path)
{
    char dir[4096], target[4096], copy[4096];
    const char *data = getenv("XDG_DATA_HOME");
    if (data != NULL && *data != '\0')
        snprintf(dir, sizeof dir, "%s/Trash/files", data);
    else
        snprintf(dir, sizeof dir, "%s/.local/share/Trash/files", getenv("HOME") ? getenv("HOME") : "/tmp");
    snprintf(copy, sizeof copy, "%s", dir);
    {   /* mkdir -p */
        char *p;
        for (p = copy + 1; *p; p++)
            if (*p == '/') { *p = '\0'; mkdir(copy, 0700); *p = '/'; }
        mkdir(copy, 0700);
    }
    snprintf(copy, sizeof copy, "%s", path);
    snprintf(target, sizeof target, "%s/%s", dir, basename(copy));
    unique_name(target, sizeof target);
    if (rename(path, target) == 0)
        return 0;
    if (copy_tree(path, target) != 0)
        return -1;
    return remove_tree(path);
}

static int move_or_copy(const char *from, const char *to, int move, int flags)
{
    char target[4096], copy[4096];
    snprintf(copy, sizeof copy, "%s", from);
    if (is_dir(to) && !(move && strcmp(from, to) == 0))
        snprintf(target, sizeof target, "%s/%s", to, basename(copy));
    else
        snprintf(target, sizeof target, "%s", to);
    if (strcmp(from, target) == 0 && move)
        return 0;
    if (flags & FOF_RENAMEONCOLLISION)
        unique_name(target, sizeof target);
    if (move)
    {
        if (rename(from, target) == 0)
            return 0;
        if (errno != EXDEV || copy_tree(from, target) != 0)
            return -1;
        return remove_tree(from);
    }
    return copy_tree(from, target);
}

int SHFileOperationW(SHFILEOPSTRUCTW *op)
{
    const uint16_t *from = op->pFrom, *to = op->pTo;
    char source[4096], dest[4096] = "";
    int result = 0;
    if (from == NULL)
        return 0x7C; /* DE_INVALIDFILES */
    if (to != NULL && *to != 0)
        utf16_to_utf8(to, dest, sizeof dest);
    while (*from != 0 && result == 0)
    {
        struct stat st;
        from = utf16_to_utf8(from, source, sizeof source);
        if (lstat(source, &st) != 0)
            return 0x7C;
        switch (op->wFunc)
        {
        case FO_DELETE:
            result = (op->fFlags & FOF_ALLOWUNDO) ? trash(source) : remove_tree(source);
            break;
        case FO_MOVE:
        case FO_RENAME:
            result = move_or_copy(source, dest, 1, op->fFlags);
            break;
        case FO_COPY:
            result = move_or_copy(source, dest, 0, op->fFlags);
            break;
        default:
            return 0x7C;
        }
    }
    op->fAnyOperationsAborted = 0;
    return result == 0 ? 0 : 0x402; /* an unknown error */
}

/* SHGetSettings: the view settings of the file manager; file name extensions are shown (SSF_SHOWEXTENSIONS, 2). */
void SHGetSettings(int16_t *settings, DWORD mask)
{
    *settings = (mask & 2) ? 2 : 0;
}

/* SHGetFileInfo: there are no per-type shell icons here, so no icon is given (hIcon, the first field, is NULL). */
void *SHGetFileInfo(const char *path, DWORD attributes, void **info, DWORD size, DWORD flags)
{
    (void)path; (void)attributes; (void)size; (void)flags;
    if (info != NULL)
        *info = NULL;
    return NULL;
}

/* StrCmpLogicalW: case-insensitive, with runs of digits compared as numbers ("Note 2" before "Note 10"). */
int StrCmpLogicalW(const uint16_t *a, const uint16_t *b)
{
    while (*a != 0 && *b != 0)
    {
        if (*a >= '0' && *a <= '9' && *b >= '0' && *b <= '9')
        {
            const uint16_t *ea = a, *eb = b;
            while (*a == '0') a++;
            while (*b == '0') b++;
            ea = a; eb = b;
            while (*ea >= '0' && *ea <= '9') ea++;
            while (*eb >= '0' && *eb <= '9') eb++;
            if (ea - a != eb - b)
                return (ea - a) < (eb - b) ? -1 : 1;
            for (; a < ea; a++, b++)
                if (*a != *b)
                    return *a < *b ? -1 : 1;
        }
        else
        {
            wint_t ca = towlower(*a), cb = towlower(*b);
            if (ca != cb)
                return ca < cb ? -1 : 1;
            a++;
            b++;
        }
    }
    return (*a == 0 && *b == 0) ? 0 : (*a == 0 ? -1 : 1);
}

/* ---------------------------------------------------------------- user32: caret, scroll bars, icons ---------- */
/* The notes canvas draws its own ink and text; what it asks of the window system here is kept as plain state.
 * There is no system caret (the caret calls succeed and show nothing). Scroll bar ranges and positions are kept per
 * window and bar, so the canvas reads back what it set; no native bar is drawn. */
typedef struct { DWORD cbSize, fMask; int nMin, nMax; DWORD nPage; int nPos, nTrackPos; } SCROLLINFO;
#define SIF_RANGE 0x1
#define SIF_PAGE 0x2
#define SIF_POS 0x4
#define SIF_TRACKPOS 0x10

static struct { void *hwnd; int bar; SCROLLINFO info; } scroll_bars[64];

static SCROLLINFO *scroll_bar(void *hwnd, int bar)
{
    int i, free_slot = -1;
    for (i = 0; i < 64; i++)
    {
        if (scroll_bars[i].hwnd == hwnd && scroll_bars[i].bar == bar)
            return &scroll_bars[i].info;
        if (scroll_bars[i].hwnd == NULL && free_slot < 0)
            free_slot = i;
    }
    if (free_slot < 0)
        free_slot = (int)(((uintptr_t)hwnd + bar) % 64);
    memset(&scroll_bars[free_slot], 0, sizeof scroll_bars[free_slot]);
    scroll_bars[free_slot].hwnd = hwnd;
    scroll_bars[free_slot].bar = bar;
    return &scroll_bars[free_slot].info;
}

int SetScrollInfo(void *hwnd, int bar, SCROLLINFO *info, BOOL redraw)
{
    SCROLLINFO *s = scroll_bar(hwnd, bar);
    int last;
    if (info->fMask & SIF_RANGE) { s->nMin = info->nMin; s->nMax = info->nMax; }
    if (info->fMask & SIF_PAGE) s->nPage = info->nPage;
    if (info->fMask & SIF_POS) s->nPos = info->nPos;
    if (info->fMask & SIF_TRACKPOS) s->nTrackPos = info->nTrackPos;
    last = s->nMax - (s->nPage > 0 ? (int)s->nPage - 1 : 0);
    if (s->nPos > last) s->nPos = last;
    if (s->nPos < s->nMin) s->nPos = s->nMin;
    return s->nPos;
}

BOOL GetScrollInfo(void *hwnd, int bar, SCROLLINFO *info)
{
    SCROLLINFO *s = scroll_bar(hwnd, bar);
    if (info->fMask & SIF_RANGE) { info->nMin = s->nMin; info->nMax = s->nMax; }
    if (info->fMask & SIF_PAGE) info->nPage = s->nPage;
    if (info->fMask & SIF_POS) info->nPos = s->nPos;
    if (info->fMask & SIF_TRACKPOS) info->nTrackPos = s->nPos;
    return 1;
}

BOOL ShowScrollBar(void *hwnd, int bar, BOOL show) { return 1; }

/* SM_CXVSCROLL (2) and SM_CYHSCROLL (3): 16 pixels; double-click and drag sizes as Windows' defaults. */
int GetSystemMetrics(int index)
{
    switch (index)
    {
        case 2: case 3: case 20: case 21: return 16;
        case 36: case 37: return 4;
        case 68: case 69: return 4;
        default: return 0;
    }
}

BOOL CreateCaret(void *hwnd, void *bitmap, int width, int height) { return 1; }
BOOL DestroyCaret(void) { return 1; }
BOOL ShowCaret(void *hwnd) { return 1; }
BOOL HideCaret(void *hwnd) { return 1; }
BOOL SetCaretPos(int x, int y) { return 1; }
BOOL DestroyIcon(void *icon) { return 1; }
BOOL DrawFocusRect(void *hdc, void *rect) { return 1; }

/* ---------------------------------------------------------------- gdi32/user32: screen capture ------------ */
/* The device contexts a screen capture uses (013 ScreenCapture.CaptureScreen): the window DC of the desktop is the X
 * screen ($DISPLAY's root window), a compatible DC holds the bitmap selected into it, and BitBlt from the screen into
 * it copies the screen's pixels. A bitmap is a GDI+ (libgdiplus) bitmap, since Image.FromHbitmap takes an HBITMAP as
 * one there; the caller keeps handles in 32-bit ints, so the handle is a copy of the bitmap's header in the low 2 GB.
 * DC handles are small numbers. */

#include <dlfcn.h>
#include <malloc.h>
#include <sys/mman.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>

#define MAX_DCS 16
#define MAX_BITMAPS 16
#define DC_BASE 0x4D00

static struct device_context { int used, screen; int32_t bitmap; } device_contexts[MAX_DCS];
static struct { void *handle, *image; size_t size; int width, height; } bitmaps[MAX_BITMAPS];

static struct device_context *device_context(void *hdc)
{
    int i = (int)(int32_t)(intptr_t)hdc - DC_BASE;
    return i >= 0 && i < MAX_DCS && device_contexts[i].used ? &device_contexts[i] : NULL;
}

static int new_device_context(int screen)
{
    for (int i = 0; i < MAX_DCS; i++)
        if (!device_contexts[i].used)
        {
            device_contexts[i].used = 1;
            device_contexts[i].screen = screen;
            device_contexts[i].bitmap = 0;
            return DC_BASE + i;
        }
    return 0;
}

typedef struct { unsigned int width, height; int stride, format; void *scan0; uintptr_t reserved; } GDIP_BITMAPDATA;
static struct
{
    int (*create)(int, int, int, int, void *, void **);
    int (*lock)(void *, const int *, unsigned int, int, GDIP_BITMAPDATA *);
    int (*unlock)(void *, GDIP_BITMAPDATA *);
    int (*dispose)(void *);
} gdip;

static typeof(gdip) *gdiplus(void)
{
    if (gdip.create == NULL)
    {
        void *lib = dlopen("libgdiplus.so.0", RTLD_NOW);
        gdip.create = dlsym(lib, "GdipCreateBitmapFromScan0");
        gdip.lock = dlsym(lib, "GdipBitmapLockBits");
        gdip.unlock = dlsym(lib, "GdipBitmapUnlockBits");
        gdip.dispose = dlsym(lib, "GdipDisposeImage");
    }
    return &gdip;
}

int GetWindowDC(int hwnd)
{
    return new_device_context(1);
}

int CreateCompatibleDC(int hdc)
{
    return new_device_context(0);
}

BOOL DeleteDC(int hdc)
{
    struct device_context *dc = device_context((void *)(intptr_t)hdc);
    if (dc == NULL)
        return 0;
    dc->used = 0;
    return 1;
}

int ReleaseDC(int hwnd, int hdc)
{
    return DeleteDC(hdc);
}

#define PIXEL_FORMAT_32BPP_RGB 0x00022009

int CreateCompatibleBitmap(int hdc, int width, int height)
{
    void *image = NULL;
    for (int i = 0; i < MAX_BITMAPS; i++)
        if (bitmaps[i].handle == NULL)
        {
            if (width <= 0 || height <= 0 || gdiplus()->create(width, height, 0, PIXEL_FORMAT_32BPP_RGB, NULL, &image) != 0)
                return 0;
            bitmaps[i].size = malloc_usable_size(image);
            bitmaps[i].handle = mmap(NULL, bitmaps[i].size, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT, -1, 0);
            if (bitmaps[i].handle == MAP_FAILED)
            {
                bitmaps[i].handle = NULL;
                gdip.dispose(image);
                return 0;
            }
            memcpy(bitmaps[i].handle, image, bitmaps[i].size);
            bitmaps[i].image = image;
            bitmaps[i].width = width;
            bitmaps[i].height = height;
            return (int)(intptr_t)bitmaps[i].handle;
        }
    return 0;
}

/* Copies from the screen DC into the bitmap selected into a compatible DC (any raster operation copies). */
BOOL BitBlt(int hdcDest, int x, int y, int width, int height, int hdcSrc, int xSrc, int ySrc, int rop)
{
    struct device_context *dest = device_context((void *)(intptr_t)hdcDest), *src = device_context((void *)(intptr_t)hdcSrc);
    int b;
    if (dest == NULL || src == NULL || !src->screen || dest->bitmap == 0)
        return 0;
    for (b = 0; b < MAX_BITMAPS && (bitmaps[b].handle == NULL || (int32_t)(intptr_t)bitmaps[b].handle != dest->bitmap); b++)
        ;
    if (b == MAX_BITMAPS)
        return 0;
    void *x11 = dlopen("libX11.so.6", RTLD_NOW);
    Display *(*open_display)(const char *) = dlsym(x11, "XOpenDisplay");
    XImage *(*get_image)(Display *, Drawable, int, int, unsigned int, unsigned int, unsigned long, int) = dlsym(x11, "XGetImage");
    int (*close_display)(Display *) = dlsym(x11, "XCloseDisplay");
    Display *display = open_display != NULL ? open_display(NULL) : NULL;
    if (display == NULL)
        return 0;
    if (x + width > bitmaps[b].width) width = bitmaps[b].width - x;
    if (y + height > bitmaps[b].height) height = bitmaps[b].height - y;
    XImage *screen = get_image(display, DefaultRootWindow(display), xSrc, ySrc, width, height, AllPlanes, ZPixmap);
    if (screen != NULL)
    {
        int rect[4] = { x, y, width, height };
        GDIP_BITMAPDATA data;
        if (gdiplus()->lock(bitmaps[b].image, rect, 2 /* write */, PIXEL_FORMAT_32BPP_RGB, &data) == 0)
        {
            for (int row = 0; row < height; row++)
                for (int column = 0; column < width; column++)
                    ((uint32_t *)((char *)data.scan0 + row * data.stride))[column] = 0xFF000000 | XGetPixel(screen, column, row);
            gdip.unlock(bitmaps[b].image, &data);
        }
        XDestroyImage(screen);
        memcpy(bitmaps[b].handle, bitmaps[b].image, bitmaps[b].size);
    }
    close_display(display);
    return screen != NULL;
}

/* ---------------------------------------------------------------- gdi32: device context state ---------- */
/* There are no GDI device contexts: the calls on them succeed and change nothing, a pixel reads as white, and text
 * metrics are those of a 16-pixel line (ascent 13, descent 3). The canvas itself paints through GDI+. */
typedef struct { int32_t tmHeight, tmAscent, tmDescent, tmInternalLeading, tmExternalLeading, tmAveCharWidth,
    tmMaxCharWidth, tmWeight, tmOverhang, tmDigitizedAspectX, tmDigitizedAspectY; } TEXTMETRICW_HEAD;

BOOL GetTextMetricsW(void *hdc, TEXTMETRICW_HEAD *tm)
{
    tm->tmHeight = 16; tm->tmAscent = 13; tm->tmDescent = 3; tm->tmInternalLeading = 2; tm->tmExternalLeading = 0;
    tm->tmAveCharWidth = 7; tm->tmMaxCharWidth = 14; tm->tmWeight = 400; tm->tmOverhang = 0;
    tm->tmDigitizedAspectX = 96; tm->tmDigitizedAspectY = 96;
    return 1;
}

/* LOGPIXELSX (88) and LOGPIXELSY (90): 96; HORZRES (8) and VERTRES (10): the size of the Xvfb screen. */
int GetDeviceCaps(void *hdc, int index)
{
    switch (index)
    {
        case 88: case 90: return 96;
        case 8: return 1280;
        case 10: return 1024;
        default: return 0;
    }
}

void *SelectObject(void *hdc, void *object)
{
    struct device_context *dc = device_context(hdc);
    if (dc != NULL && dc->screen == 0)
        dc->bitmap = (int32_t)(intptr_t)object;
    return object;
}

BOOL DeleteObject(void *object)
{
    int32_t handle = (int32_t)(intptr_t)object;
    for (int i = 0; i < MAX_BITMAPS; i++)
        if (bitmaps[i].handle != NULL && (int32_t)(intptr_t)bitmaps[i].handle == handle)
        {
            gdiplus()->dispose(bitmaps[i].image);
            munmap(bitmaps[i].handle, bitmaps[i].size);
            bitmaps[i].handle = NULL;
        }
    return 1;
}
int SaveDC(void *hdc) { return 1; }
BOOL RestoreDC(void *hdc, int saved) { return 1; }
int SetGraphicsMode(void *hdc, int mode) { return 1; }
BOOL SetWorldTransform(void *hdc, void *xform) { return 1; }
int IntersectClipRect(void *hdc, int left, int top, int right, int bottom) { return 2; }
int SetBkMode(void *hdc, int mode) { return 1; }
DWORD SetBkColor(void *hdc, DWORD color) { return 0xFFFFFF; }
DWORD SetTextColor(void *hdc, DWORD color) { return 0; }
int GetPixel(void *hdc, int x, int y) { return 0xFFFFFF; }
int SetPixel(void *hdc, int x, int y, int color) { return color; }

/* ---------------------------------------------------------------- user32: windows ------------------------------ */
/* There are no Windows windows here: the desktop window is NULL and has no children, so a walk of the top-level
 * windows (008 WindowHelper.GetOutlookWindow) finds none and gives NULL. */

HANDLE GetDesktopWindow(void)
{
    return NULL;
}

HANDLE GetWindow(HANDLE hwnd, DWORD cmd)
{
    return NULL;
}

int GetWindowTextLength(HANDLE hwnd)
{
    return 0;
}

int GetWindowText(HANDLE hwnd, char *text, int maxCount)
{
    if (text != NULL && maxCount > 0)
        text[0] = '\0';
    return 0;
}

HANDLE GetParent(HANDLE hwnd)
{
    return NULL;
}

/* ---------------------------------------------------------------- PrintPress: the planner forms' print routine -- */
/* 008's print button hands a planner form, a date (an OLE date: days since 1899-12-30) and which products may run
 * to the native print routine. The stand-in prints nothing: it puts the request as a job file into
 * <print system>/printpress/ (one file per call, numbered), as a spooler would queue it, and returns 0. */

int PrintPress(const char *formName, double date, HANDLE hwnd, void *outlookNamespace,
               BOOL plusPlusLicensed, BOOL projectsPlusLicensed, BOOL tasksPlusLicensed)
{
    char dir[4096], path[4200];
    print_system_file("", dir, sizeof dir);
    mkdir(dir, 0777);
    print_system_file("printpress", dir, sizeof dir);
    mkdir(dir, 0777);
    for (int n = 1; n < 100000; n++)
    {
        snprintf(path, sizeof path, "%s/job%05d.txt", dir, n);
        if (access(path, F_OK) != 0)
            break;
    }
    FILE *f = fopen(path, "w");
    if (f == NULL)
        return -1;
    fprintf(f, "form=%s\ndate=%.0f\nnordeRixOutlook=%d\nprojectsPlus=%d\ntasksPlus=%d\n",
            formName ? formName : "", date, plusPlusLicensed != 0, projectsPlusLicensed != 0, tasksPlusLicensed != 0);
    fclose(f);
    return 0;
}
