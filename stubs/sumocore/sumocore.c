/*
 * Stand-in for the native simulation core sumocore.dll that 004_Sumo/src/Engine/SumoCore.cs
 * loads through LoadLibrary/GetProcAddress. Built with gcc as an ELF shared object under the
 * name sumocore.dll. It has every export SumoCore binds (cdecl, UTF-8 strings).
 *
 * It holds a variable table loaded from the plain model file that the slcompiler stand-in
 * writes (see stubs/README text and read_model below), a command thread with a command queue,
 * a message buffer ("CCCCCC text" messages joined by the caller's delimiter) and the three
 * callbacks (data communication, messages, simulation finished). Simulated time (Sumo__Time,
 * ms) runs from 0 to Sumo__StopTime in steps of Sumo__DataComm, calling the data-comm callback
 * at every step; it solves no equations: values change by `set`, by loaded TSV inputs, by
 * loadstates and by reset (back to the initial conditions taken by maptoic).
 *
 * Every licence function refuses: no licence is valid, the licence is never active, and no
 * file, setting or argument changes that.
 *
 * Ownership, as SumoCore.cs reads it: csumo_var_get, csumo_model_get_variable_info_unit and
 * the types/positions arrays are malloc'd and freed by the caller with csumo_free_array (an
 * empty text is a static "" the caller does not free); the texts of csumo_get_variables,
 * csumo_var_get_dimension_variables, csumo_messages_get_all and the licence texts stay owned
 * by the core.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <limits.h>
#include <locale.h>
#include <math.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

enum { T_REAL = 0, T_INT = 1, T_BOOL = 2, T_STRING = 3, T_REALARRAY = 4 };
static const char *type_names[] = { "REAL", "INT", "BOOL", "STRING", "REALARRAY" };

#define MS_PER_DAY 86400000.0
#define RING 8

typedef int (*callback_f)(void *handle);

typedef struct {
    double num;   /* REAL, INT, BOOL */
    char *str;    /* STRING */
    double *arr;  /* REALARRAY */
    int len;
} val_t;

typedef struct {
    char *name;
    int type;
    int target;   /* index of the variable an alias stands for; own index otherwise */
    char *unit;
    char *dims;   /* dimension variables, comma-joined, "" if none */
    val_t cur, ic, stored;
} var_t;

typedef struct tsv {
    char *file;
    int ncols;    /* data columns after the time column */
    int *var, *elem;
    int nrows;
    double *data; /* nrows x (ncols + 1), time first */
    int interp;   /* 0 hold, 1 linear (cubic is taken as linear) */
    int cyclic;
    double cstart, ctime;
    struct tsv *next;
} tsv_t;

typedef struct core {
    pthread_mutex_t mu;
    pthread_cond_t cv;
    var_t *v;
    int n;
    int *hash;
    int hsize;
    int loaded;
    char model[PATH_MAX];
    int i_time, i_stop, i_comm;

    char **q;
    int qhead, qn, qcap;
    long long qposted, qdone;

    char *msg;
    size_t msglen, msgcap;
    char *handed[RING];
    int handed_i;
    char *names;
    char *dimtext[RING];
    int dim_i;

    callback_f cb_data, cb_msg, cb_fin;

    pthread_t th;
    int th_state; /* 0 none, 1 running, 2 ended */
    int quit;
    int running;  /* 0 idle, 1 running, 2 paused */
    int at_start;
    char mode[64];
    char dir[PATH_MAX];
    tsv_t *tsv;
    FILE *wtsv;
    char wtsvname[PATH_MAX];
    int *wvar, *welem, nw;

    int licerr;
} core_t;

static locale_t c_locale;
static int gui_validation_code;

/* ------------------------------------------------------------------ text helpers */

static char *dupstr(const char *s)
{
    size_t l = strlen(s ? s : "");
    char *d = malloc(l + 1);
    memcpy(d, s ? s : "", l + 1);
    return d;
}

static char *trim(char *s)
{
    char *e;
    while (*s && isspace((unsigned char)*s))
        s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1]))
        *--e = 0;
    return s;
}

static char *unquote(char *s)
{
    size_t l;
    s = trim(s);
    l = strlen(s);
    if (l >= 2 && s[0] == '"' && s[l - 1] == '"') {
        s[l - 1] = 0;
        s++;
    }
    return s;
}

/* Next argument: a quoted text or a word. Returns NULL at the end. */
static char *next_arg(char **p)
{
    char *s = *p, *start;
    while (*s && isspace((unsigned char)*s))
        s++;
    if (!*s)
        return NULL;
    if (*s == '"') {
        start = ++s;
        while (*s && *s != '"')
            s++;
    } else {
        start = s;
        while (*s && !isspace((unsigned char)*s))
            s++;
    }
    if (*s)
        *s++ = 0;
    *p = s;
    return start;
}

static int parse_num(const char *s, double *out)
{
    char *end;
    while (isspace((unsigned char)*s))
        s++;
    if (!*s)
        return 0;
    if (!strcasecmp(s, "true")) { *out = 1; return 1; }
    if (!strcasecmp(s, "false")) { *out = 0; return 1; }
    *out = strtod_l(s, &end, c_locale);
    while (isspace((unsigned char)*end))
        end++;
    return *end == 0;
}

static void fmt_num(char *buf, size_t size, double d)
{
    char *p;
    snprintf(buf, size, "%.15g", d);
    if (strtod_l(buf, NULL, c_locale) != d)
        snprintf(buf, size, "%.17g", d);
    for (p = buf; *p; p++)
        if (*p == ',')
            *p = '.';
}

typedef struct { char *s; size_t len, cap; } sbuf;

static void sb_add(sbuf *b, const char *s, size_t l)
{
    if (b->len + l + 1 > b->cap) {
        b->cap = (b->len + l + 1) * 2;
        b->s = realloc(b->s, b->cap);
    }
    memcpy(b->s + b->len, s, l);
    b->len += l;
    b->s[b->len] = 0;
}

static void sb_str(sbuf *b, const char *s) { sb_add(b, s, strlen(s)); }

static void sb_num(sbuf *b, double d)
{
    char t[40];
    fmt_num(t, sizeof t, d);
    sb_str(b, t);
}

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    sbuf b = { 0 };
    char chunk[65536];
    size_t r;
    if (!f)
        return NULL;
    sb_add(&b, "", 0);
    while ((r = fread(chunk, 1, sizeof chunk, f)) > 0)
        sb_add(&b, chunk, r);
    fclose(f);
    return b.s;
}

/* File names may come with backslashes; relative ones are taken from the `path` folder. */
static void resolve(core_t *c, const char *name, char *out, size_t size)
{
    char tmp[PATH_MAX];
    size_t i;
    for (i = 0; name[i] && i + 1 < sizeof tmp; i++)
        tmp[i] = name[i] == '\\' ? '/' : name[i];
    tmp[i] = 0;
    if (tmp[0] != '/' && c->dir[0])
        snprintf(out, size, "%s%s%s", c->dir, c->dir[strlen(c->dir) - 1] == '/' ? "" : "/", tmp);
    else
        snprintf(out, size, "%s", tmp);
}

/* ------------------------------------------------------------------ messages */

static void post(core_t *c, const char *code, const char *fmt, ...)
{
    char text[4096];
    va_list ap;
    size_t l;
    va_start(ap, fmt);
    vsnprintf(text, sizeof text, fmt, ap);
    va_end(ap);
    pthread_mutex_lock(&c->mu);
    l = strlen(code) + 1 + strlen(text) + 1;
    if (c->msglen + l + 1 > c->msgcap) {
        c->msgcap = (c->msglen + l + 1) * 2;
        c->msg = realloc(c->msg, c->msgcap);
    }
    c->msglen += (size_t)sprintf(c->msg + c->msglen, "%s %s\n", code, text);
    pthread_mutex_unlock(&c->mu);
}

/* Tells the GUI that there are messages; called without the lock held. */
static void notify(core_t *c)
{
    callback_f cb;
    size_t pending;
    pthread_mutex_lock(&c->mu);
    cb = c->cb_msg;
    pending = c->msglen;
    pthread_mutex_unlock(&c->mu);
    if (cb && pending)
        cb(c);
}

/* ------------------------------------------------------------------ values */

static void val_free(val_t *x)
{
    free(x->str);
    free(x->arr);
    x->str = NULL;
    x->arr = NULL;
    x->len = 0;
}

static void val_copy(val_t *dst, const val_t *src)
{
    val_free(dst);
    dst->num = src->num;
    dst->str = src->str ? dupstr(src->str) : NULL;
    dst->len = src->len;
    if (src->arr) {
        dst->arr = malloc(sizeof(double) * (size_t)(src->len ? src->len : 1));
        memcpy(dst->arr, src->arr, sizeof(double) * (size_t)src->len);
    }
}

static void free_vars(core_t *c)
{
    int i;
    for (i = 0; i < c->n; i++) {
        free(c->v[i].name);
        free(c->v[i].unit);
        free(c->v[i].dims);
        val_free(&c->v[i].cur);
        val_free(&c->v[i].ic);
        val_free(&c->v[i].stored);
    }
    free(c->v);
    free(c->hash);
    c->v = NULL;
    c->hash = NULL;
    c->n = c->hsize = 0;
    c->loaded = 0;
    c->i_time = c->i_stop = c->i_comm = -1;
}

static unsigned hash_name(const char *s, size_t l)
{
    unsigned h = 2166136261u;
    size_t i;
    for (i = 0; i < l; i++)
        h = (h ^ (unsigned char)s[i]) * 16777619u;
    return h;
}

static void build_hash(core_t *c)
{
    int i;
    free(c->hash);
    c->hsize = 16;
    while (c->hsize < c->n * 2)
        c->hsize *= 2;
    c->hash = malloc(sizeof(int) * (size_t)c->hsize);
    for (i = 0; i < c->hsize; i++)
        c->hash[i] = -1;
    for (i = 0; i < c->n; i++) {
        unsigned h = hash_name(c->v[i].name, strlen(c->v[i].name)) & (unsigned)(c->hsize - 1);
        while (c->hash[h] >= 0)
            h = (h + 1) & (unsigned)(c->hsize - 1);
        c->hash[h] = i;
    }
}

/* Index of the variable with this name (l bytes), or -1. */
static int find_n(core_t *c, const char *name, size_t l)
{
    unsigned h;
    if (!c->hash)
        return -1;
    h = hash_name(name, l) & (unsigned)(c->hsize - 1);
    while (c->hash[h] >= 0) {
        const char *vn = c->v[c->hash[h]].name;
        if (strlen(vn) == l && !memcmp(vn, name, l))
            return c->hash[h];
        h = (h + 1) & (unsigned)(c->hsize - 1);
    }
    return -1;
}

static int find(core_t *c, const char *name) { return name ? find_n(c, name, strlen(name)) : -1; }

/* Splits "X(3)" into the variable (its target) and the element; elem is -1 without index. */
static int find_ref(core_t *c, const char *ref, int *elem)
{
    const char *par = strchr(ref, '(');
    int i;
    *elem = -1;
    if (par) {
        char *end;
        long e = strtol(par + 1, &end, 10);
        if (*end != ')' || e < 0)
            return -1;
        *elem = (int)e;
        i = find_n(c, ref, (size_t)(par - ref));
    } else {
        i = find(c, ref);
    }
    return i < 0 ? -1 : c->v[i].target;
}

static void value_text(core_t *c, int i, int elem, sbuf *b)
{
    var_t *v = &c->v[i];
    int k;
    switch (v->type) {
    case T_STRING:
        sb_str(b, v->cur.str ? v->cur.str : "");
        break;
    case T_REALARRAY:
        if (elem >= 0) {
            if (elem < v->cur.len)
                sb_num(b, v->cur.arr[elem]);
        } else {
            for (k = 0; k < v->cur.len; k++) {
                if (k)
                    sb_str(b, " ");
                sb_num(b, v->cur.arr[k]);
            }
        }
        break;
    case T_INT:
    case T_BOOL: {
        char t[32];
        snprintf(t, sizeof t, "%lld", (long long)llround(v->cur.num));
        sb_str(b, t);
        break;
    }
    default:
        sb_num(b, v->cur.num);
    }
}

/* The arrays whose dimension variable is `dim` take its new value as their length. */
static void resize_arrays(core_t *c, int dim)
{
    int i, k;
    const char *dn = c->v[dim].name;
    size_t dl = strlen(dn);
    int len = (int)llround(c->v[dim].cur.num);
    if (len < 0)
        len = 0;
    for (i = 0; i < c->n; i++) {
        var_t *v = &c->v[i];
        const char *d = v->dims;
        if (v->type != T_REALARRAY || v->target != i || !d[0])
            continue;
        /* only the first dimension variable sizes the array */
        if (strncmp(d, dn, dl) || (d[dl] && d[dl] != ','))
            continue;
        if (v->cur.len == len)
            continue;
        v->cur.arr = realloc(v->cur.arr, sizeof(double) * (size_t)(len ? len : 1));
        for (k = v->cur.len; k < len; k++)
            v->cur.arr[k] = 0;
        v->cur.len = len;
        post(c, "530040", "array resized: %s(%d)", v->name, len);
    }
}

/* Sets a variable from text; returns 0 or an error text. Lock held. */
static const char *set_value(core_t *c, int i, int elem, char *text)
{
    var_t *v = &c->v[i];
    double d;
    text = unquote(text);
    if (v->type == T_STRING) {
        if (elem >= 0)
            return "not an array";
        free(v->cur.str);
        v->cur.str = dupstr(text);
        return NULL;
    }
    if (v->type == T_REALARRAY) {
        char *p = text, *a;
        int k = elem >= 0 ? elem : 0;
        if (elem >= v->cur.len)
            return "index out of range";
        if (elem >= 0) {
            if (!parse_num(text, &d))
                return "not a number";
            v->cur.arr[elem] = d;
            return NULL;
        }
        while ((a = next_arg(&p)) != NULL) {
            if (!parse_num(a, &d))
                return "not a number";
            if (k < v->cur.len)
                v->cur.arr[k++] = d;
        }
        return NULL;
    }
    if (elem >= 0)
        return "not an array";
    if (!parse_num(text, &d))
        return "not a number";
    if (v->type == T_INT)
        d = (double)llround(d);
    else if (v->type == T_BOOL)
        d = d != 0;
    v->cur.num = d;
    if (v->type == T_INT)
        resize_arrays(c, i);
    return NULL;
}

static int is_runtime(core_t *c, int i) { return i == c->i_time || i == c->i_stop || i == c->i_comm; }

/* ------------------------------------------------------------------ model file */

/*
 * Model file (written by the slcompiler stand-in), UTF-8 text:
 *   SUMOMODEL 1
 *   # comment
 *   <name> TAB <type> TAB <unit> TAB <start value>                 type REAL|INT|BOOL|STRING
 *   <name> TAB REALARRAY TAB <unit> TAB <start values> TAB <size> TAB <dimension variables>
 *   <alias> TAB = TAB <name>
 * Array start values are space-separated; the last one fills the remaining elements.
 */
static int add_var(core_t *c, const char *name, int type, const char *unit)
{
    var_t *v;
    c->v = realloc(c->v, sizeof(var_t) * (size_t)(c->n + 1));
    v = &c->v[c->n];
    memset(v, 0, sizeof *v);
    v->name = dupstr(name);
    v->type = type;
    v->target = c->n;
    v->unit = dupstr(unit);
    v->dims = dupstr("");
    return c->n++;
}

static int read_model(core_t *c, const char *path)
{
    char *text = read_file(path), *line, *save = NULL;
    int lineno = 0, i;
    if (!text) {
        fprintf(stderr, "sumocore: cannot read model %s\n", path);
        return -1;
    }
    if (strncmp(text, "SUMOMODEL 1", 11)) {
        fprintf(stderr, "sumocore: %s is no model file\n", path);
        free(text);
        return -1;
    }
    for (line = strtok_r(text, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        char *f[7] = { 0 }, *p = line;
        int nf = 0, type;
        size_t l = strlen(line);
        lineno++;
        if (l && line[l - 1] == '\r')
            line[l - 1] = 0;
        if (lineno == 1)
            continue;
        if (line[0] == '#' || !line[0])
            continue;
        while (nf < 7) {
            f[nf++] = p;
            p = strchr(p, '\t');
            if (!p)
                break;
            *p++ = 0;
        }
        if (nf == 3 && !strcmp(f[1], "=")) {
            int t = find(c, f[2]);
            if (t < 0 || find(c, f[0]) >= 0)
                goto bad;
            i = add_var(c, f[0], c->v[t].type, c->v[t].unit);
            c->v[i].target = c->v[t].target;
            build_hash(c);
            continue;
        }
        if (nf < 4 || find(c, f[0]) >= 0)
            goto bad;
        for (type = 0; type < 5 && strcmp(f[1], type_names[type]); type++)
            ;
        if (type == 5 || (type == T_REALARRAY && nf < 6))
            goto bad;
        i = add_var(c, f[0], type, f[2]);
        if (type == T_REALARRAY) {
            int len = atoi(f[4]), k = 0;
            double last = 0, d;
            char *a, *q = f[3];
            var_t *v = &c->v[i];
            if (len < 0)
                goto bad;
            free(v->dims);
            v->dims = dupstr(nf > 5 ? f[5] : "");
            v->cur.arr = calloc((size_t)(len ? len : 1), sizeof(double));
            v->cur.len = len;
            while ((a = next_arg(&q)) != NULL) {
                if (!parse_num(a, &d))
                    goto bad;
                if (k < len)
                    v->cur.arr[k++] = d;
                last = d;
            }
            for (; k < len; k++)
                v->cur.arr[k] = last;
        } else if (f[3][0] && set_value(c, i, -1, f[3])) {
            goto bad;
        }
        build_hash(c);
    }
    free(text);
    return 0;
bad:
    fprintf(stderr, "sumocore: %s line %d is not a valid variable line\n", path, lineno);
    free(text);
    return -1;
}

/* The core's own variables: run time, solver and debug settings the GUI sends. */
static void add_core_vars(core_t *c)
{
    static const struct { const char *name; int type; const char *unit; const char *value; } own[] = {
        { "Sumo__Time", T_INT, "ms", "0" },
        { "Sumo__StopTime", T_INT, "ms", "0" },
        { "Sumo__DataComm", T_INT, "ms", "3600000" },
        { "Sumo__JacobianApproxMode", T_INT, "", "1" },
        { "Sumo__CompositeSolverSequence_SteadyState", T_STRING, "", "3c2d" },
        { "Sumo__Debug", T_INT, "", "0" },
        { "Sumo__SilentSolvers", T_INT, "", "1" },
        /* what ProtoEngine reads after loading: this core integrates every model in time */
        { "Sumo__IntegratedModel", T_INT, "", "1" },
        { "Sumo__AlgebraicModel", T_INT, "", "0" },
    };
    size_t k;
    char value[64];
    for (k = 0; k < sizeof own / sizeof own[0]; k++) {
        if (find(c, own[k].name) < 0) {
            int i = add_var(c, own[k].name, own[k].type, own[k].unit);
            build_hash(c);
            snprintf(value, sizeof value, "%s", own[k].value);
            set_value(c, i, -1, value);
        }
    }
    c->i_time = c->v[find(c, "Sumo__Time")].target;
    c->i_stop = c->v[find(c, "Sumo__StopTime")].target;
    c->i_comm = c->v[find(c, "Sumo__DataComm")].target;
}

static void map_to_ic(core_t *c)
{
    int i;
    for (i = 0; i < c->n; i++)
        if (c->v[i].target == i)
            val_copy(&c->v[i].ic, &c->v[i].cur);
}

/* ------------------------------------------------------------------ TSV input and output */

static void free_tsv(tsv_t *t)
{
    free(t->file);
    free(t->var);
    free(t->elem);
    free(t->data);
    free(t);
}

static void unload_tsv(core_t *c, const char *file)
{
    tsv_t **pp = &c->tsv;
    while (*pp) {
        if (!strcmp((*pp)->file, file)) {
            tsv_t *t = *pp;
            *pp = t->next;
            free_tsv(t);
        } else {
            pp = &(*pp)->next;
        }
    }
}

static const char *load_tsv(core_t *c, const char *file, char *opts)
{
    char *text = read_file(file), *line, *save = NULL, *a;
    tsv_t *t;
    int row = 0;
    if (!text)
        return "cannot read the file";
    t = calloc(1, sizeof *t);
    t->file = dupstr(file);
    while ((a = next_arg(&opts)) != NULL) {
        if (!strcmp(a, "-interpolation")) {
            a = next_arg(&opts);
            t->interp = a && strcmp(a, "none") ? 1 : 0;
        } else if (!strcmp(a, "-cyclestart")) {
            a = next_arg(&opts);
            parse_num(a ? a : "0", &t->cstart);
            t->cyclic = 1;
        } else if (!strcmp(a, "-cycletime")) {
            a = next_arg(&opts);
            parse_num(a ? a : "0", &t->ctime);
            t->cyclic = 1;
        }
    }
    for (line = strtok_r(text, "\r\n", &save); line; line = strtok_r(NULL, "\r\n", &save)) {
        char *p = line, *cell;
        int col = 0;
        if (row == 0) {
            /* header: time column, then one variable (or "X(i)" element) per column */
            while ((cell = strsep(&p, "\t")) != NULL) {
                if (col++ == 0)
                    continue;
                t->var = realloc(t->var, sizeof(int) * (size_t)(t->ncols + 1));
                t->elem = realloc(t->elem, sizeof(int) * (size_t)(t->ncols + 1));
                t->var[t->ncols] = find_ref(c, trim(cell), &t->elem[t->ncols]);
                if (t->var[t->ncols] < 0)
                    post(c, "430041", "loadtsv: no variable %s in the model (%s)", trim(cell), file);
                t->ncols++;
            }
            row++;
            continue;
        }
        t->data = realloc(t->data, sizeof(double) * (size_t)(t->nrows + 1) * (size_t)(t->ncols + 1));
        for (col = 0; col <= t->ncols; col++) {
            double d = NAN;
            cell = strsep(&p, "\t");
            if (cell && strcmp(trim(cell), "?") && !parse_num(cell, &d))
                d = NAN;
            /* the time column is in days, as the program writes its input tables; time runs in ms */
            t->data[t->nrows * (t->ncols + 1) + col] = col == 0 ? d * MS_PER_DAY : d;
        }
        t->nrows++;
        row++;
    }
    free(text);
    if (t->nrows == 0) {
        free_tsv(t);
        return "no data rows";
    }
    unload_tsv(c, file);
    t->next = c->tsv;
    c->tsv = t;
    return NULL;
}

/* Puts the TSV inputs' values at time t (ms) into their variables. Lock held. */
static void apply_tsv(core_t *c, double t)
{
    tsv_t *s;
    for (s = c->tsv; s; s = s->next) {
        int w = s->ncols + 1, r = 0, col;
        double tt = t;
        if (s->cyclic && s->ctime > 0 && tt > s->cstart)
            tt = s->cstart + fmod(tt - s->cstart, s->ctime);
        while (r + 1 < s->nrows && s->data[(r + 1) * w] <= tt)
            r++;
        for (col = 1; col <= s->ncols; col++) {
            int vi = s->var[col - 1], e = s->elem[col - 1];
            double d = s->data[r * w + col];
            if (s->interp && r + 1 < s->nrows && tt > s->data[r * w]) {
                double t0 = s->data[r * w], t1 = s->data[(r + 1) * w], d1 = s->data[(r + 1) * w + col];
                if (t1 > t0 && !isnan(d1))
                    d = d + (d1 - d) * (tt - t0) / (t1 - t0);
            }
            if (vi < 0 || isnan(d))
                continue;
            if (c->v[vi].type == T_REALARRAY) {
                if (e >= 0 && e < c->v[vi].cur.len)
                    c->v[vi].cur.arr[e] = d;
            } else if (c->v[vi].type != T_STRING && e < 0) {
                c->v[vi].cur.num = c->v[vi].type == T_REAL ? d : (double)llround(d);
            }
        }
    }
}

static void close_wtsv(core_t *c)
{
    if (c->wtsv)
        fclose(c->wtsv);
    c->wtsv = NULL;
    free(c->wvar);
    free(c->welem);
    c->wvar = c->welem = NULL;
    c->nw = 0;
}

static void write_tsv_row(core_t *c)
{
    sbuf b = { 0 };
    int k;
    if (!c->wtsv)
        return;
    sb_add(&b, "", 0);
    value_text(c, c->i_time, -1, &b);
    for (k = 0; k < c->nw; k++) {
        sb_str(&b, "\t");
        if (c->wvar[k] >= 0)
            value_text(c, c->wvar[k], c->welem[k], &b);
    }
    fprintf(c->wtsv, "%s\n", b.s);
    free(b.s);
}

/* ------------------------------------------------------------------ states */

static int save_states(core_t *c, const char *file)
{
    FILE *f = fopen(file, "w");
    int i;
    if (!f)
        return -1;
    fprintf(f, "SUMOSTATES 1\n");
    for (i = 0; i < c->n; i++) {
        sbuf b = { 0 };
        if (c->v[i].target != i || i == c->i_stop || i == c->i_comm)
            continue;
        sb_add(&b, "", 0);
        value_text(c, i, -1, &b);
        fprintf(f, "%s\t%s\n", c->v[i].name, b.s);
        free(b.s);
    }
    return fclose(f);
}

/* Loads a states file; without partial every name in it must be in the model. */
static const char *load_states(core_t *c, const char *file, int partial, int maptoic)
{
    char *text = read_file(file), *line, *save = NULL;
    int pass, lineno;
    if (!text)
        return "cannot read the file";
    if (strncmp(text, "SUMOSTATES 1", 12)) {
        free(text);
        return "not a states file";
    }
    /* first pass checks, second pass sets */
    for (pass = 0; pass < 2; pass++) {
        char *copy = dupstr(text);
        lineno = 0;
        for (line = strtok_r(copy, "\r\n", &save); line; line = strtok_r(NULL, "\r\n", &save)) {
            char *tab = strchr(line, '\t');
            int i;
            if (lineno++ == 0 || !tab)
                continue;
            *tab = 0;
            i = find(c, line);
            if (i < 0) {
                if (!partial) {
                    free(copy);
                    free(text);
                    return "a variable of the file is not in the model";
                }
                continue;
            }
            if (pass == 1 && !is_runtime(c, c->v[i].target) && set_value(c, c->v[i].target, -1, tab + 1))
                post(c, "430031", "loadstates: bad value for %s", line);
        }
        free(copy);
    }
    free(text);
    if (maptoic)
        map_to_ic(c);
    return NULL;
}

/* ------------------------------------------------------------------ commands */

static void run_commands(core_t *c, const char *text, int depth);

static void start_run(core_t *c, int from_zero)
{
    pthread_mutex_lock(&c->mu);
    if (!c->loaded) {
        pthread_mutex_unlock(&c->mu);
        return;
    }
    if (from_zero)
        c->v[c->i_time].cur.num = 0;
    c->running = 1;
    c->at_start = from_zero;
    pthread_mutex_unlock(&c->mu);
}

static void statement(core_t *c, char *s, int depth)
{
    char *p, *cmd, *a;
    char file[PATH_MAX];
    const char *err;
    s = trim(s);
    if (!*s)
        return;
    p = s;
    cmd = next_arg(&p);
    if (!c->loaded && strcmp(cmd, "exit") && strcmp(cmd, "message") && strcmp(cmd, "path")) {
        post(c, "230002", "%s: no model loaded", cmd);
        return;
    }
    if (!strcmp(cmd, "set")) {
        char *name = next_arg(&p);
        int i, elem;
        if (!name) {
            post(c, "230003", "set: variable name missing");
            return;
        }
        pthread_mutex_lock(&c->mu);
        i = find_ref(c, name, &elem);
        err = i < 0 ? "no such variable" : set_value(c, i, elem, p);
        pthread_mutex_unlock(&c->mu);
        if (err)
            post(c, i < 0 ? "430004" : "230005", "set %s: %s", name, err);
    } else if (!strcmp(cmd, "start")) {
        start_run(c, 1);
        post(c, "530002", "Simulation started (%s)", c->mode);
    } else if (!strcmp(cmd, "resume")) {
        start_run(c, 0);
        post(c, "530008", "Simulation running (%s)", c->mode);
    } else if (!strcmp(cmd, "pause")) {
        pthread_mutex_lock(&c->mu);
        if (c->running == 1)
            c->running = 2;
        pthread_mutex_unlock(&c->mu);
        post(c, "530003", "Simulation paused");
    } else if (!strcmp(cmd, "stop")) {
        pthread_mutex_lock(&c->mu);
        c->running = 0;
        pthread_mutex_unlock(&c->mu);
        post(c, "530003", "Simulation stopped");
    } else if (!strcmp(cmd, "reset")) {
        int i;
        pthread_mutex_lock(&c->mu);
        c->running = 0;
        for (i = 0; i < c->n; i++)
            if (c->v[i].target == i && !is_runtime(c, i) && (c->v[i].ic.str || c->v[i].ic.arr || c->v[i].type < T_STRING))
                val_copy(&c->v[i].cur, &c->v[i].ic);
        c->v[c->i_time].cur.num = 0;
        pthread_mutex_unlock(&c->mu);
    } else if (!strcmp(cmd, "maptoic")) {
        pthread_mutex_lock(&c->mu);
        map_to_ic(c);
        pthread_mutex_unlock(&c->mu);
    } else if (!strcmp(cmd, "store")) {
        int i;
        pthread_mutex_lock(&c->mu);
        for (i = 0; i < c->n; i++)
            if (c->v[i].target == i)
                val_copy(&c->v[i].stored, &c->v[i].cur);
        pthread_mutex_unlock(&c->mu);
    } else if (!strcmp(cmd, "mode")) {
        a = next_arg(&p);
        if (a && (!strcmp(a, "dynamic") || !strcmp(a, "steady") || !strcmp(a, "algebraic"))) {
            snprintf(c->mode, sizeof c->mode, "%s", a);
            post(c, "530020", "mode: %s", a);
        } else {
            post(c, "230006", "mode: unknown mode %s", a ? a : "");
        }
    } else if (!strcmp(cmd, "path")) {
        a = next_arg(&p);
        resolve(c, a ? a : "", file, sizeof file);
        snprintf(c->dir, sizeof c->dir, "%s", file);
    } else if (!strcmp(cmd, "execute")) {
        char *text;
        a = next_arg(&p);
        resolve(c, a ? a : "", file, sizeof file);
        text = depth < 16 ? read_file(file) : NULL;
        if (!text) {
            post(c, "230007", "execute: cannot read %s", a ? a : "");
            return;
        }
        run_commands(c, text, depth + 1);
        free(text);
    } else if (!strcmp(cmd, "loadtsv")) {
        a = next_arg(&p);
        resolve(c, a ? a : "", file, sizeof file);
        pthread_mutex_lock(&c->mu);
        err = load_tsv(c, file, p);
        pthread_mutex_unlock(&c->mu);
        if (err)
            post(c, "230008", "loadtsv %s: %s", a ? a : "", err);
    } else if (!strcmp(cmd, "unloadtsv")) {
        a = next_arg(&p);
        resolve(c, a ? a : "", file, sizeof file);
        pthread_mutex_lock(&c->mu);
        unload_tsv(c, file);
        pthread_mutex_unlock(&c->mu);
    } else if (!strcmp(cmd, "savestates")) {
        int r;
        a = next_arg(&p);
        resolve(c, a ? a : "", file, sizeof file);
        pthread_mutex_lock(&c->mu);
        r = save_states(c, file);
        pthread_mutex_unlock(&c->mu);
        if (r)
            post(c, "430030", "states not saved: %s", a ? a : "");
        else
            post(c, "530045", "states saved: %s", a ? a : "");
    } else if (!strcmp(cmd, "loadstates")) {
        int partial = 0, maptoic = 0;
        char *name = next_arg(&p);
        while ((a = next_arg(&p)) != NULL) {
            if (!strcmp(a, "-partial")) {
                a = next_arg(&p);
                partial = a && atoi(a) != 0;
            } else if (!strcmp(a, "-maptoic")) {
                maptoic = 1;
            } else if (!strcmp(a, "-if-better-by")) {
                next_arg(&p); /* no residuals here to compare: the states are taken */
            }
        }
        resolve(c, name ? name : "", file, sizeof file);
        pthread_mutex_lock(&c->mu);
        err = load_states(c, file, partial, maptoic);
        pthread_mutex_unlock(&c->mu);
        if (err)
            post(c, "430030", "states not loaded: %s: %s", name ? name : "", err);
        else
            post(c, "530041", "states loaded: %s", name ? name : "");
    } else if (!strcmp(cmd, "writetsv")) {
        char *out = next_arg(&p), *hdr = next_arg(&p);
        pthread_mutex_lock(&c->mu);
        if (!out) {
            char done[PATH_MAX];
            snprintf(done, sizeof done, "%s", c->wtsvname);
            close_wtsv(c);
            c->wtsvname[0] = 0;
            pthread_mutex_unlock(&c->mu);
            post(c, "530047", "writetsv done: %s", done);
            return;
        }
        close_wtsv(c);
        resolve(c, out, file, sizeof file);
        c->wtsv = fopen(file, "w");
        snprintf(c->wtsvname, sizeof c->wtsvname, "%s", file);
        if (c->wtsv) {
            char hfile[PATH_MAX], *text, *q, *name;
            resolve(c, hdr ? hdr : "", hfile, sizeof hfile);
            text = hdr ? read_file(hfile) : NULL;
            fprintf(c->wtsv, "Sumo__Time");
            for (q = text; q && (name = strsep(&q, "\t\r\n")) != NULL;) {
                if (!*(name = trim(name)) || !strcmp(name, "Sumo__Time"))
                    continue;
                c->wvar = realloc(c->wvar, sizeof(int) * (size_t)(c->nw + 1));
                c->welem = realloc(c->welem, sizeof(int) * (size_t)(c->nw + 1));
                c->wvar[c->nw] = find_ref(c, name, &c->welem[c->nw]);
                if (c->wvar[c->nw] < 0)
                    post(c, "430042", "writetsv: no variable %s in the model", name);
                fprintf(c->wtsv, "\t%s", name);
                c->nw++;
            }
            fprintf(c->wtsv, "\n");
            free(text);
        }
        pthread_mutex_unlock(&c->mu);
        if (!c->wtsv)
            post(c, "230009", "writetsv: cannot write %s", out);
    } else if (!strcmp(cmd, "message")) {
        post(c, "530001", "%s", unquote(p));
    } else if (!strcmp(cmd, "exit")) {
        pthread_mutex_lock(&c->mu);
        c->running = 0;
        c->quit = 1;
        pthread_mutex_unlock(&c->mu);
    } else {
        post(c, "230001", "unknown command: %s", cmd);
    }
}

/* Splits a command text at ';' and line ends; '#' comments out the rest of the line. */
static void run_commands(core_t *c, const char *text, int depth)
{
    char *copy = dupstr(text), *s = copy, *start = copy;
    int quoted = 0;
    for (;; s++) {
        if (*s == '"')
            quoted = !quoted;
        if (*s == '#' && !quoted) {
            *s = 0;
            statement(c, start, depth);
            s++;
            while (*s && *s != '\n')
                s++;
            if (!*s)
                break;
            start = s + 1;
            continue;
        }
        if ((*s == ';' && !quoted) || *s == '\n' || !*s) {
            int end = !*s;
            *s = 0;
            statement(c, start, depth);
            if (end)
                break;
            start = s + 1;
            quoted = 0;
        }
    }
    free(copy);
}

/* ------------------------------------------------------------------ command thread */

/* One data-comm step of the running simulation; called without the lock. */
static void step(core_t *c)
{
    callback_f data, fin = NULL;
    double t, stop, dc;
    int finished = 0;
    pthread_mutex_lock(&c->mu);
    if (!c->loaded || c->running != 1) {
        /* the model was unloaded or the run stopped meanwhile */
        pthread_mutex_unlock(&c->mu);
        return;
    }
    t = c->v[c->i_time].cur.num;
    stop = c->v[c->i_stop].cur.num;
    dc = c->v[c->i_comm].cur.num;
    if (dc < 1)
        dc = 1;
    if (c->at_start) {
        c->at_start = 0;
    } else if (t < stop) {
        t = t + dc < stop ? t + dc : stop;
        c->v[c->i_time].cur.num = t;
    }
    if (t >= stop) {
        finished = 1;
        c->running = 0;
    }
    apply_tsv(c, t);
    write_tsv_row(c);
    data = c->cb_data;
    pthread_mutex_unlock(&c->mu);
    if (data)
        data(c);
    if (finished) {
        post(c, "530004", "Simulation finished");
        notify(c);
        pthread_mutex_lock(&c->mu);
        if (c->wtsv)
            fflush(c->wtsv);
        fin = c->cb_fin;
        pthread_mutex_unlock(&c->mu);
        if (fin)
            fin(c);
    }
}

static void *session(void *arg)
{
    core_t *c = arg;
    pthread_mutex_lock(&c->mu);
    while (!c->quit) {
        if (c->qn > 0) {
            char *cmd = c->q[c->qhead];
            c->qhead = (c->qhead + 1) % c->qcap;
            c->qn--;
            pthread_mutex_unlock(&c->mu);
            if (cmd[0] == 1) {
                /* start of a session for the loaded model */
                if (c->loaded)
                    post(c, "530049", "Model loaded: %s", c->model);
                else
                    post(c, "230075", "No model loaded");
            } else {
                run_commands(c, cmd, 0);
            }
            free(cmd);
            notify(c);
            pthread_mutex_lock(&c->mu);
            c->qdone++;
            pthread_cond_broadcast(&c->cv);
            continue;
        }
        if (c->running == 1) {
            pthread_mutex_unlock(&c->mu);
            step(c);
            notify(c);
            pthread_mutex_lock(&c->mu);
            continue;
        }
        pthread_cond_wait(&c->cv, &c->mu);
    }
    /* commands left behind count as done, so no blocking sender waits for ever */
    while (c->qn > 0) {
        free(c->q[c->qhead]);
        c->qhead = (c->qhead + 1) % c->qcap;
        c->qn--;
        c->qdone++;
    }
    if (c->th_state == 1)
        c->th_state = 2;
    pthread_cond_broadcast(&c->cv);
    pthread_mutex_unlock(&c->mu);
    return NULL;
}

/* Queues a command; returns its ticket. Lock not held. */
static long long enqueue(core_t *c, const char *cmd)
{
    long long ticket;
    pthread_mutex_lock(&c->mu);
    if (c->qn == c->qcap) {
        int k, cap = c->qcap ? c->qcap * 2 : 64;
        char **q = malloc(sizeof(char *) * (size_t)cap);
        for (k = 0; k < c->qn; k++)
            q[k] = c->q[(c->qhead + k) % c->qcap];
        free(c->q);
        c->q = q;
        c->qhead = 0;
        c->qcap = cap;
    }
    c->q[(c->qhead + c->qn) % c->qcap] = dupstr(cmd);
    c->qn++;
    ticket = ++c->qposted;
    pthread_cond_broadcast(&c->cv);
    pthread_mutex_unlock(&c->mu);
    return ticket;
}

static int on_core_thread(core_t *c)
{
    return c->th_state == 1 && pthread_equal(pthread_self(), c->th);
}

static void join_session(core_t *c)
{
    int state;
    pthread_mutex_lock(&c->mu);
    state = c->th_state;
    pthread_mutex_unlock(&c->mu);
    if (state != 0 && !pthread_equal(pthread_self(), c->th)) {
        pthread_join(c->th, NULL);
        c->th_state = 0;
    }
}

/* ------------------------------------------------------------------ exports */

__attribute__((constructor)) static void init_locale(void)
{
    c_locale = newlocale(LC_ALL_MASK, "C", (locale_t)0);
}

EXPORT void *csumo_create(void)
{
    core_t *c = calloc(1, sizeof *c);
    pthread_mutexattr_t attr;
    pthread_mutexattr_init(&attr);
    pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&c->mu, &attr);
    pthread_mutexattr_destroy(&attr);
    pthread_cond_init(&c->cv, NULL);
    c->i_time = c->i_stop = c->i_comm = -1;
    c->licerr = 2;
    snprintf(c->mode, sizeof c->mode, "dynamic");
    return c;
}

EXPORT void csumo_force_quit(void *h)
{
    core_t *c = h;
    if (!c)
        return;
    pthread_mutex_lock(&c->mu);
    c->quit = 1;
    c->running = 0;
    pthread_cond_broadcast(&c->cv);
    pthread_mutex_unlock(&c->mu);
    join_session(c);
}

EXPORT void csumo_wait_for_finished(void *h)
{
    if (h)
        join_session((core_t *)h);
}

EXPORT void csumo_destroy(void *h)
{
    core_t *c = h;
    int k;
    tsv_t *t;
    if (!c)
        return;
    csumo_force_quit(c);
    free_vars(c);
    while (c->qn > 0) {
        free(c->q[c->qhead]);
        c->qhead = (c->qhead + 1) % c->qcap;
        c->qn--;
    }
    free(c->q);
    free(c->msg);
    free(c->names);
    for (k = 0; k < RING; k++) {
        free(c->handed[k]);
        free(c->dimtext[k]);
    }
    while ((t = c->tsv) != NULL) {
        c->tsv = t->next;
        free_tsv(t);
    }
    close_wtsv(c);
    pthread_cond_destroy(&c->cv);
    pthread_mutex_destroy(&c->mu);
    free(c);
}

EXPORT void csumo_start_core_session(void *h, short septhread)
{
    core_t *c = h;
    if (!c)
        return;
    pthread_mutex_lock(&c->mu);
    if (c->th_state == 2) {
        pthread_mutex_unlock(&c->mu);
        join_session(c);
        pthread_mutex_lock(&c->mu);
    }
    if (c->th_state == 0)
        c->quit = 0;
    pthread_mutex_unlock(&c->mu);
    {
        char start[2] = { 1, 0 };
        enqueue(c, start);
    }
    pthread_mutex_lock(&c->mu);
    if (c->th_state == 0) {
        c->th_state = 1;
        if (septhread) {
            pthread_create(&c->th, NULL, session, c);
            pthread_mutex_unlock(&c->mu);
            return;
        }
        c->th = pthread_self();
        pthread_mutex_unlock(&c->mu);
        session(c);
        pthread_mutex_lock(&c->mu);
        c->th_state = 0;
    }
    pthread_mutex_unlock(&c->mu);
}

EXPORT void csumo_command_send(void *h, const char *command)
{
    if (h && command)
        enqueue((core_t *)h, command);
}

EXPORT void csumo_command_send_blocking(void *h, const char *command)
{
    core_t *c = h;
    long long ticket;
    int state;
    if (!c || !command)
        return;
    pthread_mutex_lock(&c->mu);
    state = c->th_state;
    pthread_mutex_unlock(&c->mu);
    if (state != 1 || on_core_thread(c)) {
        run_commands(c, command, 0);
        notify(c);
        return;
    }
    ticket = enqueue(c, command);
    pthread_mutex_lock(&c->mu);
    while (c->qdone < ticket && c->th_state == 1)
        pthread_cond_wait(&c->cv, &c->mu);
    pthread_mutex_unlock(&c->mu);
}

EXPORT void csumo_datacomm_callback_register(void *h, callback_f cb)
{
    core_t *c = h;
    if (!c)
        return;
    pthread_mutex_lock(&c->mu);
    c->cb_data = cb;
    pthread_mutex_unlock(&c->mu);
}

EXPORT void csumo_message_callback_register(void *h, callback_f cb)
{
    core_t *c = h;
    if (!c)
        return;
    pthread_mutex_lock(&c->mu);
    c->cb_msg = cb;
    pthread_mutex_unlock(&c->mu);
}

EXPORT void csumo_datacomm_simulation_finished_register(void *h, callback_f cb)
{
    core_t *c = h;
    if (!c)
        return;
    pthread_mutex_lock(&c->mu);
    c->cb_fin = cb;
    pthread_mutex_unlock(&c->mu);
}

EXPORT int csumo_model_load(void *h, const char *path)
{
    core_t *c = h;
    int r;
    if (!c || !path)
        return -1;
    pthread_mutex_lock(&c->mu);
    c->running = 0;
    free_vars(c);
    r = read_model(c, path);
    if (r == 0) {
        add_core_vars(c);
        map_to_ic(c);
        c->loaded = 1;
        snprintf(c->model, sizeof c->model, "%s", path);
    } else {
        free_vars(c);
    }
    pthread_mutex_unlock(&c->mu);
    return r;
}

EXPORT int csumo_model_unload(void *h)
{
    core_t *c = h;
    tsv_t *t;
    if (!c)
        return -1;
    pthread_mutex_lock(&c->mu);
    c->running = 0;
    free_vars(c);
    while ((t = c->tsv) != NULL) {
        c->tsv = t->next;
        free_tsv(t);
    }
    close_wtsv(c);
    c->model[0] = 0;
    pthread_mutex_unlock(&c->mu);
    return 0;
}

EXPORT short csumo_model_intact(void *h)
{
    core_t *c = h;
    int r;
    if (!c)
        return 0;
    pthread_mutex_lock(&c->mu);
    r = c->loaded && c->i_time >= 0 && c->i_stop >= 0 && c->i_comm >= 0;
    pthread_mutex_unlock(&c->mu);
    return (short)r;
}

EXPORT char *csumo_get_variables(void *h, unsigned char delimiter)
{
    core_t *c = h;
    sbuf b = { 0 };
    int i;
    if (!c)
        return NULL;
    pthread_mutex_lock(&c->mu);
    sb_add(&b, "", 0);
    for (i = 0; i < c->n; i++) {
        char d = (char)delimiter;
        if (i)
            sb_add(&b, &d, 1);
        sb_str(&b, c->v[i].name);
    }
    free(c->names);
    c->names = b.s;
    pthread_mutex_unlock(&c->mu);
    return b.s;
}

static int *int_array(core_t *c, int *size, int positions)
{
    int *a, i;
    pthread_mutex_lock(&c->mu);
    a = malloc(sizeof(int) * (size_t)(c->n ? c->n : 1));
    for (i = 0; i < c->n; i++)
        a[i] = positions ? c->v[i].target : c->v[i].type;
    if (size)
        *size = c->n;
    pthread_mutex_unlock(&c->mu);
    return a;
}

EXPORT int *csumo_get_variables_types(void *h, int *size)
{
    return h ? int_array((core_t *)h, size, 0) : NULL;
}

EXPORT int *csumo_get_variables_positions(void *h, int *size)
{
    return h ? int_array((core_t *)h, size, 1) : NULL;
}

EXPORT char *csumo_var_get(void *h, const char *name)
{
    core_t *c = h;
    sbuf b = { 0 };
    int i, elem;
    static char empty[] = "";
    if (!c || !name)
        return empty;
    pthread_mutex_lock(&c->mu);
    i = find_ref(c, name, &elem);
    if (i >= 0) {
        sb_add(&b, "", 0);
        value_text(c, i, elem, &b);
    }
    pthread_mutex_unlock(&c->mu);
    if (!b.s || !b.s[0]) {
        free(b.s);
        return empty;
    }
    return b.s;
}

EXPORT char *csumo_model_get_variable_info_unit(void *h, const char *name)
{
    core_t *c = h;
    char *r = NULL;
    int i;
    static char empty[] = "";
    if (!c || !name)
        return empty;
    pthread_mutex_lock(&c->mu);
    i = find(c, name);
    if (i >= 0 && c->v[i].unit[0])
        r = dupstr(c->v[i].unit);
    pthread_mutex_unlock(&c->mu);
    return r ? r : empty;
}

EXPORT char *csumo_var_get_dimension_variables(void *h, const char *name, char delimiter)
{
    core_t *c = h;
    char *r = NULL, *p;
    int i;
    if (!c || !name)
        return NULL;
    pthread_mutex_lock(&c->mu);
    i = find(c, name);
    if (i >= 0) {
        r = dupstr(c->v[c->v[i].target].dims);
        for (p = r; *p; p++)
            if (*p == ',')
                *p = delimiter;
        c->dim_i = (c->dim_i + 1) % RING;
        free(c->dimtext[c->dim_i]);
        c->dimtext[c->dim_i] = r;
    }
    pthread_mutex_unlock(&c->mu);
    return r;
}

EXPORT double csumo_var_get_pvtarray_pos(void *h, int pos, int elem)
{
    core_t *c = h;
    double d = NAN;
    if (!c)
        return d;
    pthread_mutex_lock(&c->mu);
    if (pos >= 0 && pos < c->n && c->v[pos].type == T_REALARRAY && elem >= 0 && elem < c->v[pos].cur.len)
        d = c->v[pos].cur.arr[elem];
    pthread_mutex_unlock(&c->mu);
    return d;
}

EXPORT double csumo_var_get_pvt_pos(void *h, int pos)
{
    core_t *c = h;
    double d = NAN;
    if (!c)
        return d;
    pthread_mutex_lock(&c->mu);
    if (pos >= 0 && pos < c->n && c->v[pos].type < T_STRING)
        d = c->v[pos].cur.num;
    pthread_mutex_unlock(&c->mu);
    return d;
}

EXPORT long long csumo_var_get_int_pos(void *h, int pos)
{
    core_t *c = h;
    long long r = 0;
    if (!c)
        return r;
    pthread_mutex_lock(&c->mu);
    if (pos >= 0 && pos < c->n && c->v[pos].type < T_STRING)
        r = llround(c->v[pos].cur.num);
    pthread_mutex_unlock(&c->mu);
    return r;
}

EXPORT double csumo_var_get_time_double(void *h)
{
    core_t *c = h;
    double t = 0;
    if (!c)
        return t;
    pthread_mutex_lock(&c->mu);
    if (c->i_time >= 0)
        t = c->v[c->i_time].cur.num / MS_PER_DAY;
    pthread_mutex_unlock(&c->mu);
    return t;
}

EXPORT int csumo_var_get_time_int(void *h)
{
    core_t *c = h;
    int t = 0;
    if (!c)
        return t;
    pthread_mutex_lock(&c->mu);
    if (c->i_time >= 0)
        t = (int)c->v[c->i_time].cur.num;
    pthread_mutex_unlock(&c->mu);
    return t;
}

EXPORT void csumo_set_initial_mode(void *h, const char *mode)
{
    core_t *c = h;
    if (!c || !mode)
        return;
    pthread_mutex_lock(&c->mu);
    snprintf(c->mode, sizeof c->mode, "%s", mode);
    pthread_mutex_unlock(&c->mu);
}

EXPORT int csumo_var_get_pvtarray_size(void *h, const char *name)
{
    core_t *c = h;
    int i, r = 0;
    if (!c || !name)
        return 0;
    pthread_mutex_lock(&c->mu);
    i = find(c, name);
    if (i >= 0)
        r = c->v[c->v[i].target].type == T_REALARRAY ? c->v[c->v[i].target].cur.len : 1;
    pthread_mutex_unlock(&c->mu);
    return r;
}

EXPORT int csumo_var_get_pvtarray_size_pos(void *h, int pos)
{
    core_t *c = h;
    int r = 0;
    if (!c)
        return 0;
    pthread_mutex_lock(&c->mu);
    if (pos >= 0 && pos < c->n)
        r = c->v[pos].type == T_REALARRAY ? c->v[pos].cur.len : 1;
    pthread_mutex_unlock(&c->mu);
    return r;
}

EXPORT char *csumo_messages_get_all(void *h, char delimiter)
{
    core_t *c = h;
    char *r = NULL;
    size_t k;
    if (!c)
        return NULL;
    pthread_mutex_lock(&c->mu);
    if (c->msglen) {
        /* drop the last line end, the others become the delimiter */
        r = malloc(c->msglen);
        memcpy(r, c->msg, c->msglen - 1);
        r[c->msglen - 1] = 0;
        for (k = 0; k + 1 < c->msglen; k++)
            if (r[k] == '\n')
                r[k] = delimiter;
        c->msglen = 0;
        /* the GUI does not free this text: the last few are kept, older ones freed */
        c->handed_i = (c->handed_i + 1) % RING;
        free(c->handed[c->handed_i]);
        c->handed[c->handed_i] = r;
    }
    pthread_mutex_unlock(&c->mu);
    return r;
}

EXPORT void csumo_free_array(void *p)
{
    free(p);
}

EXPORT void cguivalidation(int code)
{
    gui_validation_code = code;
}

/* ------------------------------------------------------------------ licence: always refused */

EXPORT short csumo_license_is_valid(void *h, const char *file)
{
    core_t *c = h;
    if (c)
        c->licerr = file && access(file, R_OK) == 0 ? 6 : 2;
    return 0;
}

EXPORT char *csumo_license_is_valid_details(void *h)
{
    core_t *c = h;
    static char notfound[] = "Licence file not found|None";
    static char invalid[] = "Invalid licence|None";
    return c && c->licerr == 6 ? invalid : notfound;
}

EXPORT char *csumo_license_machine_identification_code(void *h)
{
    static char none[] = "";
    (void)h;
    return none;
}

EXPORT char *csumo_license_get_licensetype(void *h)
{
    static char none[] = "";
    (void)h;
    return none;
}

EXPORT char *csumo_license_get_startdate(void *h)
{
    static char none[] = "";
    (void)h;
    return none;
}

EXPORT char *csumo_license_get_enddate(void *h)
{
    static char none[] = "";
    (void)h;
    return none;
}

EXPORT int csumo_license_get_errorcode(void *h)
{
    core_t *c = h;
    return c ? c->licerr : 5;
}

EXPORT int csumo_license_update_dongle(void *h, const char *file)
{
    (void)h;
    (void)file;
    return 1;
}

EXPORT int csumo_license_is_active(void *h)
{
    (void)h;
    return 1;
}
