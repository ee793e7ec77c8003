/*
 * Shared by the kernel32 and advapi32 stand-ins (Linux/Mono): starting a program from a Windows
 * command line (CreateProcessW, CreateProcessAsUserW), real work. The command line is split by
 * the Windows rules (double quotes group, a backslash escapes a quote); backslashes in the program
 * path become slashes when the path does not exist as written; a .exe is run by mono. The process
 * handle is the child's pid.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <sys/stat.h>
#include <sys/types.h>
#include <sys/wait.h>

extern char **environ;

struct process_information {
    void *process;
    void *thread;
    uint32_t process_id;
    uint32_t thread_id;
};

/* UTF-16 to UTF-8 (the BMP and surrogate pairs) */
static char *utf16_to_utf8(const uint16_t *s)
{
    size_t n = 0, i, o = 0;
    char *out;
    if (!s) return NULL;
    while (s[n]) n++;
    out = malloc(n * 4 + 1);
    for (i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
            i++;
        }
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = (char)(0xC0 | (c >> 6)); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { out[o++] = (char)(0xE0 | (c >> 12)); out[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
        else { out[o++] = (char)(0xF0 | (c >> 18)); out[o++] = (char)(0x80 | ((c >> 12) & 0x3F)); out[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); out[o++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[o] = 0;
    return out;
}

/* splits a Windows command line; argv[0] is left free for mono */
static char **split_command_line(const char *line, int *argc)
{
    size_t len = strlen(line);
    char **argv = calloc(len / 2 + 3, sizeof *argv);
    int n = 1;
    const char *p = line;
    while (*p) {
        char *arg, *o;
        int quoted = 0;
        while (*p == ' ' || *p == '\t') p++;
        if (!*p) break;
        arg = o = malloc(len + 1);
        while (*p && (quoted || (*p != ' ' && *p != '\t'))) {
            if (*p == '\\') {
                size_t b = 0;
                while (p[b] == '\\') b++;
                if (p[b] == '"') {
                    size_t k;
                    for (k = 0; k < b / 2; k++) *o++ = '\\';
                    p += b;
                    if (b % 2) { *o++ = '"'; p++; }
                } else {
                    size_t k;
                    for (k = 0; k < b; k++) *o++ = '\\';
                    p += b;
                }
            } else if (*p == '"') {
                quoted = !quoted;
                p++;
            } else {
                *o++ = *p++;
            }
        }
        *o = 0;
        argv[n++] = arg;
    }
    argv[n] = NULL;
    *argc = n;
    return argv;
}

static int ends_with_exe(const char *path)
{
    size_t n = strlen(path);
    return n > 4 && strcasecmp(path + n - 4, ".exe") == 0;
}

/* starts the program; gives its pid, or 0 with errno set */
static pid_t start_process(const uint16_t *application, const uint16_t *command_line, const uint16_t *directory)
{
    char *line = utf16_to_utf8(command_line ? command_line : application);
    char *dir = utf16_to_utf8(directory);
    char **argv;
    int argc, first = 1;
    pid_t pid = 0;
    struct stat st;
    if (!line) return 0;
    argv = split_command_line(line, &argc);
    if (application && command_line) {
        free(argv[1]);
        argv[1] = utf16_to_utf8(application);
    }
    if (argc < 2) { free(line); free(argv); return 0; }
    if (stat(argv[1], &st) != 0) {
        char *c;
        for (c = argv[1]; *c; c++) if (*c == '\\') *c = '/';
    }
    if (ends_with_exe(argv[1])) {
        argv[0] = "mono";
        first = 0;
    }
    pid = fork();
    if (pid == 0) {
        if (dir && *dir && chdir(dir) != 0) _exit(127);
        execvp(argv[first], argv + first);
        _exit(127);
    }
    if (pid < 0) pid = 0;
    free(line);
    free(dir);
    return pid;
}
