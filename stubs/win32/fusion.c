/*
 * Stand-in for fusion.dll, the global assembly cache API (Linux/Mono). Real work, on Mono's own
 * global assembly cache through Mono's gacutil:
 *   CreateAssemblyCache -> IAssemblyCache: InstallAssembly runs "gacutil -i <file>" (an assembly
 *     without a strong name is refused, as the cache refuses it), QueryAssemblyInfo asks
 *     "gacutil -l <name>" whether the assembly is there, UninstallAssembly drops the install
 *     reference and runs "gacutil -u <name>" once no reference is left.
 *   The install references (FUSION_INSTALL_REFERENCE: scheme GUID and identifier) that
 *     InstallAssembly/UninstallAssembly carry are kept as files, one folder per assembly (its full
 *     name, read with monodis and gacutil), under /usr/lib/mono/gac-references, beside Mono's gac
 *     ($FUSION_REFERENCES names another folder).
 *   CreateAssemblyNameObject -> IAssemblyName (holds the display name) and
 *     CreateInstallReferenceEnum -> IInstallReferenceEnum, which lists those references.
 * Other IAssemblyCache methods answer E_NOTIMPL.
 */
#include <stdlib.h>
#include <stdint.h>
#include <string.h>
#include <stdio.h>
#include <unistd.h>
#include <dirent.h>
#include <sys/stat.h>
#include <sys/wait.h>

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_FAIL ((HRESULT)0x80004005)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define HR_FILE_NOT_FOUND ((HRESULT)0x80070002)
#define HR_NO_MORE_ITEMS ((HRESULT)0x80070103)
#define IASSEMBLYCACHE_UNINSTALL_DISPOSITION_UNINSTALLED 1
#define IASSEMBLYCACHE_UNINSTALL_DISPOSITION_STILL_IN_USE 2
#define IASSEMBLYCACHE_UNINSTALL_DISPOSITION_ALREADY_UNINSTALLED 3

static const GUID IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x46}};
static const GUID IID_IAssemblyCache = {0xe707dcde, 0xd1cd, 0x11d2, {0xba, 0xb9, 0x00, 0xc0, 0x4f, 0x8e, 0xce, 0xae}};
static const GUID IID_IAssemblyName = {0xCD193BC0, 0xB4BC, 0x11d2, {0x98, 0x33, 0x00, 0xC0, 0x4F, 0xC3, 0x1D, 0x2E}};
static const GUID IID_IInstallReferenceEnum = {0x56b1a988, 0x7c0c, 0x4aa2, {0x86, 0x39, 0xc3, 0xeb, 0x5a, 0x90, 0x22, 0x6f}};
static const GUID IID_IInstallReferenceItem = {0x582dac66, 0xe678, 0x449f, {0xab, 0xa6, 0x6f, 0xaa, 0xec, 0x8a, 0x93, 0x94}};

/* FUSION_INSTALL_REFERENCE as the callers marshal it. */
typedef struct {
    uint32_t cbSize, dwFlags;
    GUID guidScheme;
    const uint16_t *szIdentifier, *szNonCannonicalData;
} install_reference;

/* ---------- strings ---------- */

static char *to_utf8(const uint16_t *w)
{
    if (!w) return NULL;
    size_t n = 0;
    while (w[n]) n++;
    char *out = malloc(n * 4 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = 0xC0 | (c >> 6); *o++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *o++ = 0xE0 | (c >> 12); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xF0 | (c >> 18); *o++ = 0x80 | ((c >> 12) & 0x3F); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    return out;
}

/* A file-name-safe form of a text: letters, digits, '.', '-' and '_' stay, the rest become %XX. */
static char *escape(const char *s)
{
    char *out = malloc(strlen(s) * 3 + 1), *o = out;
    for (; *s; s++) {
        unsigned char c = (unsigned char)*s;
        if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '.' || c == '-' || c == '_')
            *o++ = c;
        else
            o += sprintf(o, "%%%02X", c);
    }
    *o = 0;
    return out;
}

/* ---------- gacutil ---------- */

/* Runs a Mono tool with two arguments; gives its exit code and, when out is given, its output. */
static int run_tool(const char *tool, const char *a1, const char *a2, char **out)
{
    int fds[2];
    if (pipe(fds) != 0) return -1;
    pid_t pid = fork();
    if (pid < 0) { close(fds[0]); close(fds[1]); return -1; }
    if (pid == 0) {
        dup2(fds[1], 1);
        dup2(fds[1], 2);
        close(fds[0]);
        close(fds[1]);
        execlp(tool, tool, a1, a2, (char *)NULL);
        _exit(127);
    }
    close(fds[1]);
    size_t len = 0, cap = 4096;
    char *buf = malloc(cap);
    ssize_t r;
    while ((r = read(fds[0], buf + len, cap - len - 1)) > 0) {
        len += r;
        if (cap - len < 2) buf = realloc(buf, cap *= 2);
    }
    buf[len] = 0;
    close(fds[0]);
    int status = 0;
    waitpid(pid, &status, 0);
    if (out) *out = buf; else free(buf);
    return WIFEXITED(status) ? WEXITSTATUS(status) : -1;
}

static int gacutil(const char *a1, const char *a2, char **out)
{
    return run_tool("gacutil", a1, a2, out);
}

/* "Name, Version=a.b.c.d" of an assembly file, read by monodis; NULL when it is no assembly. */
static char *file_identity(const char *path)
{
    char *out = NULL, *id = NULL;
    if (run_tool("monodis", "--assembly", path, &out) == 0 && out) {
        char *n = strstr(out, "\nName:"), *v = strstr(out, "\nVersion:");
        if (n && v) {
            n += 6; v += 9;
            while (*n == ' ') n++;
            while (*v == ' ') v++;
            size_t nl = strcspn(n, "\r\n"), vl = strcspn(v, "\r\n");
            id = malloc(nl + vl + 16);
            sprintf(id, "%.*s, Version=%.*s", (int)nl, n, (int)vl, v);
        }
    }
    free(out);
    return id;
}

/* The "Name, Version=..." part of a display name, without processorArchitecture (gacutil does not take it). */
static char *gac_name(const char *display)
{
    char *s = strdup(display);
    char *p = strstr(s, ", processorArchitecture=");
    if (!p) p = strstr(s, ",processorArchitecture=");
    if (p) *p = 0;
    return s;
}

static int is_in_gac(const char *display)
{
    char *name = gac_name(display), *out = NULL;
    int found = 0;
    if (gacutil("-l", name, &out) == 0 && out) {
        char *p = strstr(out, "Number of items = ");
        found = p && atoi(p + strlen("Number of items = ")) > 0;
    }
    free(out);
    free(name);
    return found;
}

/* ---------- install references ---------- */

static char *references_root(void)
{
    const char *env = getenv("FUSION_REFERENCES");
    return strdup(env && *env ? env : "/usr/lib/mono/gac-references");
}

/* The folder of an assembly's references: its simple name and version (case as given). */
static char *reference_dir(const char *display)
{
    char *name = gac_name(display), *root = references_root();
    char *key = escape(name);
    char *dir = malloc(strlen(root) + strlen(key) + 2);
    sprintf(dir, "%s/%s", root, key);
    free(key);
    free(name);
    mkdir(root, 0755);
    free(root);
    return dir;
}

static char *reference_file(const char *dir, const install_reference *ref)
{
    char *id = to_utf8(ref->szIdentifier);
    char *eid = escape(id ? id : "");
    const GUID *g = &ref->guidScheme;
    char *file = malloc(strlen(dir) + strlen(eid) + 64);
    sprintf(file, "%s/%08x-%04x-%04x-%02x%02x-%02x%02x%02x%02x%02x%02x_%s", dir, g->d1, g->d2, g->d3,
            g->d4[0], g->d4[1], g->d4[2], g->d4[3], g->d4[4], g->d4[5], g->d4[6], g->d4[7], eid);
    free(eid);
    free(id);
    return file;
}

static int count_references(const char *dir)
{
    DIR *d = opendir(dir);
    if (!d) return 0;
    int n = 0;
    struct dirent *e;
    while ((e = readdir(d)) != NULL)
        if (e->d_name[0] != '.') n++;
    closedir(d);
    return n;
}

/* ---------- COM objects ---------- */

typedef struct object object;
typedef struct {
    HRESULT (*QueryInterface)(object *, const GUID *, void **);
    uint32_t (*AddRef)(object *);
    uint32_t (*Release)(object *);
    void *methods[8];
} vtable;

struct object {
    const vtable *vt;
    int refs;
    const GUID *iid;
    char *name;      /* IAssemblyName: display name; IInstallReferenceEnum: references folder */
    int remaining;   /* IInstallReferenceEnum: items not yet given */
};

static uint32_t obj_addref(object *o) { return ++o->refs; }

static uint32_t obj_release(object *o)
{
    int r = --o->refs;
    if (r == 0) { free(o->name); free(o); }
    return r;
}

static HRESULT obj_qi(object *o, const GUID *iid, void **ppv)
{
    if (!ppv) return E_POINTER;
    if (!memcmp(iid, &IID_IUnknown, sizeof(GUID)) || !memcmp(iid, o->iid, sizeof(GUID))) {
        *ppv = o;
        obj_addref(o);
        return S_OK;
    }
    *ppv = NULL;
    return E_NOINTERFACE;
}

static object *new_object(const vtable *vt, const GUID *iid, char *name)
{
    object *o = calloc(1, sizeof(object));
    o->vt = vt;
    o->refs = 1;
    o->iid = iid;
    o->name = name;
    return o;
}

/* IAssemblyCache */
static HRESULT cache_UninstallAssembly(object *o, uint32_t flags, const uint16_t *wname, const install_reference *ref, uint32_t *disposition)
{
    char *name = to_utf8(wname);
    if (!name) return E_INVALIDARG;
    HRESULT hr = S_OK;
    uint32_t disp;
    char *dir = reference_dir(name);
    if (ref) {
        char *file = reference_file(dir, ref);
        unlink(file);
        free(file);
    }
    if (!is_in_gac(name))
        disp = IASSEMBLYCACHE_UNINSTALL_DISPOSITION_ALREADY_UNINSTALLED;
    else if (count_references(dir) > 0)
        disp = IASSEMBLYCACHE_UNINSTALL_DISPOSITION_STILL_IN_USE;
    else {
        char *gname = gac_name(name);
        gacutil("-u", gname, NULL);
        free(gname);
        disp = is_in_gac(name) ? IASSEMBLYCACHE_UNINSTALL_DISPOSITION_STILL_IN_USE : IASSEMBLYCACHE_UNINSTALL_DISPOSITION_UNINSTALLED;
        if (disp != IASSEMBLYCACHE_UNINSTALL_DISPOSITION_UNINSTALLED) hr = E_FAIL;
    }
    if (count_references(dir) == 0) rmdir(dir);
    if (disposition) *disposition = disp;
    free(dir);
    free(name);
    return hr;
}

static HRESULT cache_QueryAssemblyInfo(object *o, uint32_t flags, const uint16_t *wname, void *info)
{
    char *name = to_utf8(wname);
    if (!name) return E_INVALIDARG;
    HRESULT hr = is_in_gac(name) ? S_OK : HR_FILE_NOT_FOUND;
    free(name);
    return hr;
}

static HRESULT cache_CreateAssemblyCacheItem(object *o, uint32_t flags, void *reserved, void **item, const uint16_t *name)
{
    if (item) *item = NULL;
    return E_NOTIMPL;
}

static HRESULT cache_CreateAssemblyScavenger(object *o, void **scavenger)
{
    if (scavenger) *scavenger = NULL;
    return E_NOTIMPL;
}

static HRESULT cache_InstallAssembly(object *o, uint32_t flags, const uint16_t *wpath, const install_reference *ref)
{
    char *path = to_utf8(wpath);
    if (!path) return E_INVALIDARG;
    for (char *p = path; *p; p++) if (*p == '\\') *p = '/';
    char *out = NULL;
    int rc = gacutil("-i", path, &out);
    HRESULT hr = rc == 0 ? S_OK : E_FAIL;
    char *id = hr == S_OK && ref ? file_identity(path) : NULL;
    if (id) {
        /* gacutil lists the full names installed under that name and version, one a line. */
        char *list = NULL;
        if (gacutil("-l", id, &list) == 0 && list) {
            size_t nl = strcspn(id, ",");
            for (char *line = strtok(list, "\n"); line; line = strtok(NULL, "\n")) {
                if (strncmp(line, id, nl) || line[nl] != ',') continue;
                char *dir = reference_dir(line);
                mkdir(dir, 0755);
                char *file = reference_file(dir, ref);
                FILE *f = fopen(file, "w");
                if (f) {
                    char *data = to_utf8(ref->szNonCannonicalData);
                    fputs(data ? data : "", f);
                    free(data);
                    fclose(f);
                }
                free(file);
                free(dir);
            }
        }
        free(list);
        free(id);
    }
    free(out);
    free(path);
    return hr;
}

static const vtable cache_vtable = { obj_qi, obj_addref, obj_release, {
    (void *)cache_UninstallAssembly, (void *)cache_QueryAssemblyInfo, (void *)cache_CreateAssemblyCacheItem,
    (void *)cache_CreateAssemblyScavenger, (void *)cache_InstallAssembly } };

static const vtable name_vtable = { obj_qi, obj_addref, obj_release, { NULL } };
static const vtable item_vtable = { obj_qi, obj_addref, obj_release, { NULL } };

/* IInstallReferenceEnum */
static HRESULT enum_GetNextInstallReferenceItem(object *o, object **item, uint32_t flags, void *reserved)
{
    if (!item) return E_POINTER;
    *item = NULL;
    if (o->remaining <= 0) return HR_NO_MORE_ITEMS;
    o->remaining--;
    *item = new_object(&item_vtable, &IID_IInstallReferenceItem, NULL);
    return S_OK;
}

static const vtable enum_vtable = { obj_qi, obj_addref, obj_release, { (void *)enum_GetNextInstallReferenceItem } };

HRESULT CreateAssemblyCache(object **cache, uint32_t reserved)
{
    if (!cache) return E_POINTER;
    *cache = new_object(&cache_vtable, &IID_IAssemblyCache, NULL);
    return S_OK;
}

HRESULT CreateAssemblyNameObject(object **name, const uint16_t *display, uint32_t flags, void *reserved)
{
    if (!name) return E_POINTER;
    *name = NULL;
    char *s = to_utf8(display);
    if (!s || !*s) { free(s); return E_INVALIDARG; }
    *name = new_object(&name_vtable, &IID_IAssemblyName, s);
    return S_OK;
}

HRESULT CreateInstallReferenceEnum(object **refenum, object *name, uint32_t flags, void *reserved)
{
    if (!refenum) return E_POINTER;
    *refenum = NULL;
    if (!name || !name->name) return E_INVALIDARG;
    char *dir = reference_dir(name->name);
    object *e = new_object(&enum_vtable, &IID_IInstallReferenceEnum, dir);
    e->remaining = count_references(dir);
    *refenum = e;
    return S_OK;
}
