/*
 * Stand-in for the Windows API functions (user32, kernel32, shell32) that the
 * program calls through DllImport, for running it on Linux under Mono.
 * Built as a shared library and placed beside the assemblies under the names
 * Mono looks for (see Directory.Build.targets).
 *
 * Strings arrive as UTF-8 char* (Mono marshals CharSet.Auto/Ansi that way).
 * Path and file functions do the real work; window functions succeed plainly,
 * as there are no Win32 windows under X11.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statvfs.h>

/* kernel32 */

/* No 8.3 names here: copy the path. Like Windows, return the length without
   the NUL, or the size needed (with the NUL) when the buffer is too small,
   counted in bytes of UTF-8 (Mono gives a StringBuilder size + 1 bytes). */
static unsigned copy_path(const char *in, char *out, unsigned size)
{
    size_t n;
    if (!in) return 0;
    n = strlen(in);
    if (!out || n + 1 > size) return (unsigned)n + 1;
    memcpy(out, in, n + 1);
    return (unsigned)n;
}

unsigned GetShortPathName(const char *path, char *buf, unsigned size) { return copy_path(path, buf, size); }
unsigned GetLongPathName(const char *path, char *buf, unsigned size) { return copy_path(path, buf, size); }

int GetDiskFreeSpaceEx(const char *dir, uint64_t *freeAvail, uint64_t *total, uint64_t *totalFree)
{
    struct statvfs s;
    if (statvfs(dir && *dir ? dir : ".", &s) != 0) return 0;
    if (freeAvail) *freeAvail = (uint64_t)s.f_bavail * s.f_frsize;
    if (total) *total = (uint64_t)s.f_blocks * s.f_frsize;
    if (totalFree) *totalFree = (uint64_t)s.f_bfree * s.f_frsize;
    return 1;
}

int GetDiskFreeSpaceExA(const char *dir, uint64_t *a, uint64_t *t, uint64_t *f)
{
    return GetDiskFreeSpaceEx(dir, a, t, f);
}

/* shell32 */

/* As shellapi.h lays it out: packed to 1 byte on 32-bit only, natural
   alignment on 64-bit. */
#if UINTPTR_MAX == 0xffffffffu
#pragma pack(push, 1)
#endif
typedef struct {
    void *hwnd;
    unsigned wFunc;
    const char *pFrom;   /* Windows: a NUL-separated list ended by an extra NUL */
    const char *pTo;
    short fFlags;
    int fAnyOperationsAborted;
    void *hNameMappings;
    const char *lpszProgressTitle;
} SHFILEOPSTRUCT;
#if UINTPTR_MAX == 0xffffffffu
#pragma pack(pop)
#endif

#define FO_MOVE 1
#define FO_DELETE 3

/* Copy then delete, for a move across file systems. */
static int copy_and_remove(const char *from, const char *to)
{
    char buf[65536];
    size_t n;
    int err = 0;
    FILE *in = fopen(from, "rb"), *out;
    if (!in) return errno;
    out = fopen(to, "wb");
    if (!out) { err = errno; fclose(in); return err; }
    while ((n = fread(buf, 1, sizeof buf, in)) > 0)
        if (fwrite(buf, 1, n, out) != n) { err = errno ? errno : EIO; break; }
    if (ferror(in)) err = EIO;
    fclose(in);
    if (fclose(out) != 0 && !err) err = errno;
    if (err) { remove(to); return err; }
    return remove(from) == 0 ? 0 : errno;
}

static int move_one(const char *from, const char *to)
{
    char path[4096];
    struct stat st;
    if (stat(to, &st) == 0 && S_ISDIR(st.st_mode)) {   /* into a folder */
        const char *base = strrchr(from, '/');
        snprintf(path, sizeof path, "%s/%s", to, base ? base + 1 : from);
        to = path;
    }
    if (rename(from, to) == 0) return 0;
    return errno == EXDEV ? copy_and_remove(from, to) : errno;
}

/* Returns 0 on success, else an error number. Only the first name in pFrom
   is used: Mono's UTF-8 marshalling stops at the first NUL, so the rest of
   the list (and its closing NUL) does not arrive. The program passes one. */
int SHFileOperation(SHFILEOPSTRUCT *op)
{
    int err;
    if (!op || !op->pFrom) return EINVAL;
    if (op->wFunc == FO_MOVE)
        err = op->pTo ? move_one(op->pFrom, op->pTo) : EINVAL;
    else if (op->wFunc == FO_DELETE)
        err = remove(op->pFrom) == 0 ? 0 : errno;
    else
        err = EINVAL;
    op->fAnyOperationsAborted = err != 0;
    return err;
}

/* user32: no Win32 windows here, so these succeed plainly. */

int LockWindowUpdate(void *hwnd) { return 1; }
int ShowWindow(void *hwnd, int cmdShow) { return 1; }
int SetForegroundWindow(void *hwnd) { return 1; }
int SetWindowText(void *hwnd, const char *text) { return 1; }
int EnumWindows(void *callback, int lParam) { return 1; }   /* no windows to report */
void *GetForegroundWindow(void) { return 0; }               /* none */
int GetWindowThreadProcessId(void *hwnd, int *pid) { if (pid) *pid = 0; return 0; }
int GetSystemMenu(void *hwnd, int revert) { return 0; }
int RemoveMenu(int hMenu, unsigned pos, unsigned flags) { return 1; }
int SendMessage(void *hwnd, int msg, int wParam, void *lParam) { return 0; }
