/*
 * Stand-in for the Windows kernel32 INI profile calls GetPrivateProfileString and
 * WritePrivateProfileString, for running the code under Mono on Linux, where
 * [DllImport("kernel32")] loads this file as libkernel32.so placed beside the exe.
 *
 * Mono passes strings as UTF-8 char* and a StringBuilder as a writable char* buffer.
 * Sections and keys match ignoring ASCII case; whitespace around keys and values is
 * trimmed; ';' lines are comments; CRLF line ends and a UTF-8 BOM are tolerated and kept.
 * Backslashes in the path are folder separators, and a path component that does not
 * exist is looked up ignoring case (as on Windows).
 */
#include <ctype.h>
#include <dirent.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

typedef struct { char *buf; char **line; int n; int bom, crlf; } ini_t;

/* '\' -> '/', collapse "//", then resolve each missing component case-insensitively */
static void fix_path(const char *in, char *out)
{
    char tmp[PATH_MAX], *comp, *save = NULL;
    size_t o = 0;
    struct stat st;
    for (const char *p = in; *p && o < sizeof tmp - 1; p++) {
        char c = *p == '\\' ? '/' : *p;
        if (c == '/' && o > 0 && tmp[o - 1] == '/') continue;
        tmp[o++] = c;
    }
    tmp[o] = 0;
    strcpy(out, tmp[0] == '/' ? "/" : "");
    for (comp = strtok_r(tmp, "/", &save); comp; comp = strtok_r(NULL, "/", &save)) {
        size_t len = strlen(out);
        const char *name = comp;
        char cand[PATH_MAX];
        DIR *d = NULL;
        struct dirent *e;
        snprintf(cand, sizeof cand, "%s%s", out, comp);
        if (stat(cand, &st) != 0 && (d = opendir(len ? out : ".")) != NULL)
            while ((e = readdir(d)) != NULL)
                if (strcasecmp(e->d_name, comp) == 0) { name = e->d_name; break; }
        snprintf(out + len, PATH_MAX - len, "%s/", name);
        if (d) closedir(d);
    }
    o = strlen(out);
    if (o > 1 && out[o - 1] == '/') out[o - 1] = 0;
}

/* read the file into lines (without their CR/LF); a missing file gives no lines */
static int load(const char *path, ini_t *f)
{
    FILE *fp = fopen(path, "rb");
    long size = 0;
    memset(f, 0, sizeof *f);
    f->crlf = 1;                                   /* new files get Windows line ends */
    struct stat st;
    if (fp && (fstat(fileno(fp), &st) != 0 || !S_ISREG(st.st_mode))) { fclose(fp); fp = NULL; }
    if (fp) size = (long)st.st_size;
    f->buf = malloc(size + 1);
    f->line = malloc(sizeof(char *) * (size + 2));
    if (!f->buf || !f->line) { if (fp) fclose(fp); return 0; }
    if (fp) { size = (long)fread(f->buf, 1, size, fp); fclose(fp); }
    f->buf[size] = 0;
    char *p = f->buf;
    if (size >= 3 && memcmp(p, "\xEF\xBB\xBF", 3) == 0) { f->bom = 1; p += 3; }
    char *nl = strchr(p, '\n');
    if (nl) f->crlf = nl > p && nl[-1] == '\r';
    while (*p) {
        f->line[f->n++] = p;
        nl = strchr(p, '\n');
        char *end = nl ? nl : p + strlen(p);
        if (end > p && end[-1] == '\r') end[-1] = 0;
        *end = 0;
        p = nl ? nl + 1 : end;
    }
    return 1;
}

static void unload(ini_t *f) { free(f->buf); free(f->line); }

/* copy s[0..len), trimmed, into out[cap] */
static char *trim_copy(const char *s, size_t len, char *out, size_t cap)
{
    while (len && isspace((unsigned char)*s)) { s++; len--; }
    while (len && isspace((unsigned char)s[len - 1])) len--;
    if (len >= cap) len = cap - 1;
    memcpy(out, s, len);
    out[len] = 0;
    return out;
}

/* section header? name copied into out */
static int is_section(const char *l, char *out, size_t cap)
{
    while (isspace((unsigned char)*l)) l++;
    const char *e = *l == '[' ? strchr(l, ']') : NULL;
    if (!e) return 0;
    trim_copy(l + 1, e - l - 1, out, cap);
    return 1;
}

/* key=value line? key copied into out, *val points at the raw value */
static int is_key(const char *l, char *out, size_t cap, const char **val)
{
    const char *s = l, *eq;
    while (isspace((unsigned char)*s)) s++;
    if (*s == ';' || *s == 0 || (eq = strchr(s, '=')) == NULL) return 0;
    trim_copy(s, eq - s, out, cap);
    if (val) *val = eq + 1;
    return 1;
}

/* locate section [*sb, *se) and key line *kl (-1 if absent); returns 0 if no section */
static int find(ini_t *f, const char *sec, const char *key, int *sb, int *se, int *kl)
{
    char name[1024];
    int i;
    *sb = *se = *kl = -1;
    for (i = 0; i < f->n; i++) {
        if (is_section(f->line[i], name, sizeof name)) {
            if (*sb >= 0) break;
            if (strcasecmp(name, sec) == 0) *sb = i;
        } else if (*sb >= 0 && *kl < 0 && key && is_key(f->line[i], name, sizeof name, NULL)
                   && strcasecmp(name, key) == 0)
            *kl = i;
    }
    *se = i;
    return *sb >= 0;
}

/* copy src[0..n) into a buffer of `size`, cutting at a UTF-8 character boundary */
static int put(char *ret, int size, const char *src, size_t n)
{
    if (n > (size_t)size - 1) {
        n = size - 1;
        while (n > 0 && ((unsigned char)src[n] & 0xC0) == 0x80) n--;
    }
    memcpy(ret, src, n);
    ret[n] = 0;
    return (int)n;
}

int GetPrivateProfileString(const char *sec, const char *key, const char *def,
                            char *ret, int size, const char *path)
{
    char p[PATH_MAX], name[1024];
    const char *v;
    ini_t f;
    int sb, se, kl, i;
    size_t n;

    if (!ret || size <= 0) return 0;
    ret[0] = 0;
    fix_path(path ? path : "win.ini", p);
    if (!load(p, &f)) return 0;
    if (sec && key && find(&f, sec, key, &sb, &se, &kl) && kl >= 0) {
        is_key(f.line[kl], name, sizeof name, &v);
        while (isspace((unsigned char)*v)) v++;
        n = strlen(v);
        while (n && isspace((unsigned char)v[n - 1])) n--;
        if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0]) { v++; n -= 2; }
        i = put(ret, size, v, n);
        unload(&f);
        return i;
    }
    unload(&f);
    if (!def) def = "";
    n = strlen(def);
    while (n && isspace((unsigned char)def[n - 1])) n--;
    return put(ret, size, def, n);
}

int64_t WritePrivateProfileString(const char *sec, const char *key, const char *val,
                                  const char *path)
{
    char p[PATH_MAX];
    ini_t f;
    int sb, se, kl, i, at, skip_from, skip_to;
    int64_t ok = 1;

    if (!sec) return !key && !val;     /* all NULL: "flush the cache" */
    if (!path) return 0;
    fix_path(path, p);
    if (!load(p, &f)) return 0;
    int has = find(&f, sec, key, &sb, &se, &kl);
    at = -1; skip_from = skip_to = 0; /* insert "key=val" before line `at`; drop [from, to) */
    if (!key) {
        if (!has) { unload(&f); return 1; }
        skip_from = sb; skip_to = se;
    } else if (!val) {
        if (kl < 0) { unload(&f); return 1; }
        skip_from = kl; skip_to = kl + 1;
    } else if (kl >= 0) {
        at = kl; skip_from = kl; skip_to = kl + 1;
    } else if (has) {
        for (at = se; at - 1 > sb && strspn(f.line[at - 1], " \t") == strlen(f.line[at - 1]); at--) ;
    } else
        at = f.n;                      /* new section at the end */

    FILE *fp = fopen(p, "wb");
    if (!fp) { unload(&f); return 0; }
    const char *eol = f.crlf ? "\r\n" : "\n";
    char kept[1024];                   /* a replaced key keeps its spelling in the file */
    if (kl >= 0 && at == kl) key = is_key(f.line[kl], kept, sizeof kept, NULL) ? kept : key;
    if (f.bom) fputs("\xEF\xBB\xBF", fp);
    for (i = 0; i <= f.n; i++) {
        if (i == at) {
            if (!has) fprintf(fp, "[%s]%s", sec, eol);
            fprintf(fp, "%s=%s%s", key, val, eol);
        }
        if (i < f.n && !(i >= skip_from && i < skip_to)) fprintf(fp, "%s%s", f.line[i], eol);
    }
    if (ferror(fp)) ok = 0;
    if (fclose(fp) != 0) ok = 0;
    unload(&f);
    return ok;
}
