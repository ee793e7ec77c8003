/*
 * Stand-in for kernel32.dll (Linux/Mono).
 * Plain stand-ins (VDWTool, 012): AllocConsole and AttachConsole answer false, because the
 * program already writes to the terminal it was started from; FreeConsole answers true.
 * Real work (Vista patcher, 010): BeginUpdateResource/UpdateResource/EndUpdateResource write a
 * resource of a PE file back where it stands in the resource directory; the new data must have
 * the size of the old (adding, deleting or resizing resources is not done). GetLastError gives
 * the error these calls set.
 * Real work (the package's UI satellite): LoadLibraryEx loads a PE file as a data file (the flag
 * LOAD_LIBRARY_AS_DATAFILE; no code is run), FindResource finds a resource by type and id (numbers;
 * the first language), LoadResource/LockResource give its bytes, SizeofResource its size,
 * FreeResource does nothing, FreeLibrary frees the file.
 * GetCurrentThreadId (the module designers' thread hooks) gives the calling thread's id.
 * Real work (the registrar's Excel bitness, Utilities.GetInstalledExcelVersions): GetBinaryTypeW
 * gives SCS_32BIT_BINARY for a PE32 image and SCS_64BIT_BINARY for a PE32+ one, FALSE for a file
 * that is no PE; it finds the file as Windows does (backslashes as '/', the name matched
 * without regard to case in its folder).
 */
#include <unistd.h>
#include <dirent.h>
#include <strings.h>
#include <sys/syscall.h>
#include "pe.h"

#define ERROR_SUCCESS 0u
#define ERROR_FILE_NOT_FOUND 2u
#define ERROR_NOT_ENOUGH_MEMORY 8u
#define ERROR_BAD_FORMAT 11u
#define ERROR_WRITE_FAULT 29u
#define ERROR_NOT_SUPPORTED 50u
#define ERROR_INVALID_PARAMETER 87u
#define ERROR_CALL_NOT_IMPLEMENTED 120u
#define ERROR_BAD_EXE_FORMAT 193u
#define ERROR_RESOURCE_NOT_FOUND 1814u

static __thread uint32_t last_error;

uint32_t GetLastError(void)
{
    return last_error;
}

uint32_t GetCurrentThreadId(void)
{
    return (uint32_t)syscall(SYS_gettid);
}

int AllocConsole(void)
{
    return 0;
}

int AttachConsole(uint32_t process_id)
{
    (void)process_id;
    return 0;
}

int FreeConsole(void)
{
    return 1;
}

struct update {
    uintptr_t type, id;
    uint16_t lang;
    void *data;
    uint32_t size;
    struct update *next;
};

struct update_handle {
    char *path;
    struct update *updates;
};

void *BeginUpdateResource(const char *path, int delete_existing)
{
    struct update_handle *h;
    struct pe pe;
    if (delete_existing) { last_error = ERROR_CALL_NOT_IMPLEMENTED; return NULL; }
    if (!path || access(path, R_OK | W_OK) != 0) { last_error = ERROR_FILE_NOT_FOUND; return NULL; }
    if (pe_read_file(path, &pe) != 0) { last_error = ERROR_BAD_FORMAT; return NULL; }
    free(pe.data);
    h = calloc(1, sizeof *h);
    h->path = strdup(path);
    last_error = ERROR_SUCCESS;
    return h;
}

int UpdateResource(void *handle, uintptr_t type, uintptr_t id, uint16_t lang, const void *data, uint32_t size)
{
    struct update_handle *h = handle;
    struct update *u;
    /* resources named by string, and deleting a resource (no data), are not done */
    if (!h || type > 0xffff || id > 0xffff || !data || !size) { last_error = ERROR_INVALID_PARAMETER; return 0; }
    u = calloc(1, sizeof *u);
    u->data = malloc(size);
    if (!u || !u->data) { last_error = ERROR_NOT_ENOUGH_MEMORY; return 0; }
    memcpy(u->data, data, size);
    u->type = type; u->id = id; u->lang = lang; u->size = size;
    u->next = h->updates;
    h->updates = u;
    last_error = ERROR_SUCCESS;
    return 1;
}

int EndUpdateResource(void *handle, int discard)
{
    struct update_handle *h = handle;
    struct update *u, *next;
    int ok = 1;
    if (!h) { last_error = ERROR_INVALID_PARAMETER; return 0; }
    if (!discard) {
        struct pe pe;
        if (pe_read_file(h->path, &pe) != 0) { last_error = ERROR_BAD_FORMAT; ok = 0; }
        for (u = h->updates; ok && u; u = u->next) {
            uint32_t off, size;
            if (pe_find_resource(&pe, (long)u->type, (long)u->id, u->lang, &off, &size, NULL) != 0) {
                last_error = ERROR_RESOURCE_NOT_FOUND; ok = 0;
            } else if (size != u->size) {
                last_error = ERROR_NOT_SUPPORTED; ok = 0;
            } else {
                memcpy(pe.data + off, u->data, size);
            }
        }
        if (ok) {
            FILE *f = fopen(h->path, "wb");
            if (!f || fwrite(pe.data, 1, pe.size, f) != pe.size) { last_error = ERROR_WRITE_FAULT; ok = 0; }
            if (f && fclose(f) != 0) { last_error = ERROR_WRITE_FAULT; ok = 0; }
        }
        if (pe.data) free(pe.data);
    }
    for (u = h->updates; u; u = next) { next = u->next; free(u->data); free(u); }
    free(h->path);
    free(h);
    if (ok) last_error = ERROR_SUCCESS;
    return ok;
}

/*
 * Plain stand-ins for the WOW64 queries (base library, Utilities.CheckSystemWow64Support):
 * this is a 64-bit system running a 64-bit process, so there is a WOW64 directory and the
 * current process is not under WOW64.
 */
void *GetCurrentProcess(void)
{
    return (void *)(intptr_t)-1;
}

uint32_t GetSystemWow64DirectoryW(uint16_t *buffer, uint32_t size)
{
    static const char dir[] = "C:\\Windows\\SysWOW64";
    uint32_t n = sizeof dir - 1, i;
    if (buffer == NULL || size <= n)
        return n + 1;
    for (i = 0; i <= n; i++)
        buffer[i] = (uint16_t)dir[i];
    return n;
}

int IsWow64Process(void *process, int *wow64)
{
    (void)process;
    if (wow64 != NULL)
        *wow64 = 0;
    return 1;
}

/*
 * Processes (the updater client and service start the updater through Utilities.CreateProcess),
 * real work: CreateProcessW starts the program of a Windows command line (process.h); the process
 * handle is the pid, WaitForSingleObject waits for it, GetExitCodeProcess gives its exit code
 * (259, STILL_ACTIVE, while it runs), CloseHandle has nothing to release. GetCurrentProcessId is
 * this process's pid.
 */
#include "process.h"

#define STILL_ACTIVE 259u

static struct { pid_t pid; int status; } exited[64];
static unsigned exited_next;

uint32_t GetCurrentProcessId(void)
{
    return (uint32_t)getpid();
}

int CloseHandle(void *handle)
{
    (void)handle;
    return 1;
}

int CreateProcessW(const uint16_t *application, const uint16_t *command_line, void *process_attributes, void *thread_attributes,
                   int inherit_handles, uint32_t flags, void *environment, const uint16_t *directory, void *startup_info,
                   struct process_information *info)
{
    pid_t pid;
    (void)process_attributes; (void)thread_attributes; (void)inherit_handles; (void)flags; (void)environment; (void)startup_info;
    pid = start_process(application, command_line, directory);
    if (!pid) { last_error = ERROR_FILE_NOT_FOUND; return 0; }
    if (info) {
        info->process = (void *)(intptr_t)pid;
        info->thread = NULL;
        info->process_id = (uint32_t)pid;
        info->thread_id = 0;
    }
    last_error = ERROR_SUCCESS;
    return 1;
}

uint32_t WaitForSingleObject(void *handle, int32_t milliseconds)
{
    pid_t pid = (pid_t)(intptr_t)handle;
    int status;
    if (waitpid(pid, &status, milliseconds < 0 ? 0 : WNOHANG) == pid) {
        exited[exited_next % 64].pid = pid;
        exited[exited_next % 64].status = WIFEXITED(status) ? WEXITSTATUS(status) : 1;
        exited_next++;
        return 0; /* WAIT_OBJECT_0 */
    }
    return milliseconds < 0 ? 0xFFFFFFFFu : 0x102u; /* WAIT_FAILED, WAIT_TIMEOUT */
}

int GetExitCodeProcess(void *handle, uint32_t *exit_code)
{
    pid_t pid = (pid_t)(intptr_t)handle;
    unsigned i;
    for (i = 0; i < 64; i++) {
        if (exited[i].pid == pid && pid) {
            if (exit_code) *exit_code = (uint32_t)exited[i].status;
            return 1;
        }
    }
    if (exit_code) *exit_code = STILL_ACTIVE;
    return 1;
}

/*
 * Reading resources of a PE file loaded as a data file (the package's UI satellite).
 */
#define LOAD_LIBRARY_AS_DATAFILE 0x2u

struct found_resource {
    uint32_t offset, size;
    struct found_resource *next;
};

struct data_module {
    struct pe pe;
    struct found_resource *found;
};

/* A UTF-16 path (the callers marshal it as LPWStr) in UTF-8, backslashes as '/'. */
static void utf16_path(const uint16_t *path, char *utf8, size_t size)
{
    size_t n = 0;
    for (; *path && n + 4 < size; path++) {
        uint32_t c = *path;
        if (c >= 0xd800 && c < 0xdc00 && path[1] >= 0xdc00 && path[1] < 0xe000) { c = 0x10000 + ((c - 0xd800) << 10) + (path[1] - 0xdc00); path++; }
        if (c == '\\') c = '/';
        if (c < 0x80) utf8[n++] = (char)c;
        else if (c < 0x800) { utf8[n++] = (char)(0xc0 | c >> 6); utf8[n++] = (char)(0x80 | (c & 0x3f)); }
        else if (c < 0x10000) { utf8[n++] = (char)(0xe0 | c >> 12); utf8[n++] = (char)(0x80 | (c >> 6 & 0x3f)); utf8[n++] = (char)(0x80 | (c & 0x3f)); }
        else { utf8[n++] = (char)(0xf0 | c >> 18); utf8[n++] = (char)(0x80 | (c >> 12 & 0x3f)); utf8[n++] = (char)(0x80 | (c >> 6 & 0x3f)); utf8[n++] = (char)(0x80 | (c & 0x3f)); }
    }
    utf8[n] = 0;
}

void *LoadLibraryEx(const uint16_t *path, void *file, uint32_t flags)
{
    char utf8[4096];
    struct data_module *m;
    (void)file;
    if (!(flags & LOAD_LIBRARY_AS_DATAFILE)) { last_error = ERROR_NOT_SUPPORTED; return NULL; }
    if (!path) { last_error = ERROR_INVALID_PARAMETER; return NULL; }
    utf16_path(path, utf8, sizeof utf8);
    m = calloc(1, sizeof *m);
    if (!m) { last_error = ERROR_NOT_ENOUGH_MEMORY; return NULL; }
    if (access(utf8, R_OK) != 0) { free(m); last_error = ERROR_FILE_NOT_FOUND; return NULL; }
    if (pe_read_file(utf8, &m->pe) != 0) { free(m); last_error = ERROR_BAD_FORMAT; return NULL; }
    last_error = ERROR_SUCCESS;
    return m;
}

/* name and type are resource numbers (MAKEINTRESOURCE); names given as strings are not found. */
void *FindResource(void *module, uintptr_t name, uintptr_t type)
{
    struct data_module *m = module;
    struct found_resource *r;
    uint32_t offset, size;
    if (!m || name > 0xffff || type > 0xffff) { last_error = ERROR_INVALID_PARAMETER; return NULL; }
    if (pe_find_resource(&m->pe, (long)type, (long)name, -1, &offset, &size, NULL) != 0) { last_error = ERROR_RESOURCE_NOT_FOUND; return NULL; }
    for (r = m->found; r; r = r->next)
        if (r->offset == offset) break;
    if (!r) {
        r = calloc(1, sizeof *r);
        if (!r) { last_error = ERROR_NOT_ENOUGH_MEMORY; return NULL; }
        r->offset = offset; r->size = size; r->next = m->found;
        m->found = r;
    }
    last_error = ERROR_SUCCESS;
    return r;
}

void *LoadResource(void *module, void *resource)
{
    struct data_module *m = module;
    struct found_resource *r = resource;
    if (!m || !r) { last_error = ERROR_INVALID_PARAMETER; return NULL; }
    return m->pe.data + r->offset;
}

void *LockResource(void *loaded)
{
    return loaded;
}

uint32_t SizeofResource(void *module, void *resource)
{
    struct found_resource *r = resource;
    (void)module;
    return r ? r->size : 0;
}

int FreeResource(void *loaded)
{
    (void)loaded;
    return 0;
}

int FreeLibrary(void *module)
{
    struct data_module *m = module;
    struct found_resource *r, *next;
    if (!m) { last_error = ERROR_INVALID_PARAMETER; return 0; }
    for (r = m->found; r; r = next) { next = r->next; free(r); }
    free(m->pe.data);
    free(m);
    return 1;
}

/*
 * The kind of an executable (the registrar's Excel bitness). Where the file is not there by the
 * name given, a name of its folder that differs only in case is taken, as on Windows
 * (Excel's type library folder holds EXCEL.EXE, the code asks for excel.exe).
 */
#define SCS_32BIT_BINARY 0u
#define SCS_64BIT_BINARY 6u

int GetBinaryTypeW(const uint16_t *application, uint32_t *binary_type)
{
    char path[4096];
    char *slash;
    struct pe pe;
    if (!application || !binary_type) { last_error = ERROR_INVALID_PARAMETER; return 0; }
    utf16_path(application, path, sizeof path);
    slash = strrchr(path, '/');
    if (access(path, R_OK) != 0 && slash && slash[1]) {
        DIR *dir;
        struct dirent *e;
        *slash = 0;
        dir = opendir(slash == path ? "/" : path);
        *slash = '/';
        while (dir && (e = readdir(dir)) != NULL) {
            if (strcasecmp(e->d_name, slash + 1) == 0 && (size_t)(slash + 1 - path) + strlen(e->d_name) < sizeof path) {
                strcpy(slash + 1, e->d_name);
                break;
            }
        }
        if (dir) closedir(dir);
    }
    if (access(path, R_OK) != 0) { last_error = ERROR_FILE_NOT_FOUND; return 0; }
    if (pe_read_file(path, &pe) != 0) { last_error = ERROR_BAD_EXE_FORMAT; return 0; }
    *binary_type = pe_u16(&pe, pe.opt) == 0x20b ? SCS_64BIT_BINARY : SCS_32BIT_BINARY;
    free(pe.data);
    last_error = ERROR_SUCCESS;
    return 1;
}
