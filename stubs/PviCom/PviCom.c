/*
 * Stand-in for the native PVI communication driver (PVICom.dll, the driver the PviXComDll class
 * of src/pm/winforms/Matrix.cs calls) and for the PLC behind it.
 *
 * It exports the functions of PviXComDll that the tree calls, with the same names, the C calling convention and
 * the parameter layouts the C# side marshals (handles and link IDs as int, buffers as pointers).
 * Mono maps the DllImport names PVICom.dll and PVICOM.DLL to this library through the <dllmap>
 * entries in Matrix.dll.config (beside this file).
 *
 * The PLC is simulated in memory. It is loaded from a text file (format in the file's header):
 *   1. the file named by the environment variable SIMPLC_FILE,
 *   2. else SimPlc.txt beside this library (found through dladdr),
 *   3. else SimPlc.txt in the current directory.
 * Variables with a step advance every 100 ms, except while forced (<name>_BuRForce TRUE).
 * Clients read and write the values.
 *
 * Like the real driver it works asynchronously: a request (create, read, write) returns at once;
 * the answer is a window message posted to the window the caller gave, with
 *   wParam = the response ID (passed back to PviXCreateResponse / PviXReadResponse /
 *            PviXWriteResponse / PviXGetResponseInfo to fetch the result; fetching with one of the
 *            ...Response functions frees it),
 *   lParam = the caller's event parameter.
 * PviXCreateRequest answers with the create response on (hWndResEventMsg, nResEventMsgNo,
 * nResEventParam); a link's events (data changes, errors) and the answers of PviXReadRequest go to
 * the event message the caller named (hWndEventMsg, nEventMsgNo, nEventParam).
 * Messages are posted from a worker thread through Mono's WinForms of the AppDomain that called
 * PviXInitialize for the instance (a test runner has several): the internal
 * System.Windows.Forms.XplatUI.PostMessage(IntPtr, Msg, IntPtr, IntPtr), reached through Mono's
 * embedding API (mono_* functions found with dlsym).
 *
 * Objects are named by their path (the root "@Pvi/" may be left out), e.g.
 *   @Pvi/LnIna2/Device/Cpu/mainlogic/gSpeed
 * The parent of an object must exist. Kinds follow the object type the caller gives
 * (PviCom.POBJ): LINE 1, DEVICE 2, STATION 3, CPU 4, TASK 6, VAR_EXTERN 7.
 * Descriptor keys read here: CD (connection: task or variable name, or for a CPU "/DAIP=<ip>
 * /DA=<station> /RT=<ms>"), AT (r, w, rw), RF (refresh in ms), VT (data format), VL (length),
 * VN (count), EV (event mask: 'd' data events, 'e' error events).
 * A CPU answers only at an address of this machine (loopback or one of its interfaces) or, with
 * "/DA=" instead of "/DAIP=", by station number; any other address times out after /RT= ms.
 *
 * Access types (PviCom.POBJ_ACC): DATA 1, Refresh 2, Status 3, ListTask 4, ListPvar 5,
 * LicenceInfo 6 (on link 0, the driver itself).
 * Lists are entries separated by TAB. Tasks: "<name>"; variables: "<name> VT=<t> VL=<bytes>
 * VN=<count> SC=<g|l>" (a struct lists its members as "<struct>.<member> ...").
 * Response info (PviCom.T_RESPONSE_INFO): LinkID, nMode (1 event, 2 read, 3 write, 4 create),
 * nType (access type; for events 1 data), ErrCode, Status.
 *
 * Error codes of this stand-in:
 *   4808  response timeout (no PLC at the address)
 *   11020 object or variable does not exist
 *   12002 invalid parameter
 *   12004 parent object does not exist
 *   12030 invalid PVI instance handle
 *   12034 invalid link ID
 *   12036 access not allowed (e.g. writing a read-only link)
 *   12038 data format does not fit the variable
 *   12040 buffer too small
 *   12055 unknown response ID
 */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <ctype.h>
#include <math.h>
#include <pthread.h>
#include <dlfcn.h>
#include <unistd.h>
#include <time.h>
#include <locale.h>
#include <ifaddrs.h>
#include <netdb.h>
#include <arpa/inet.h>
#include <netinet/in.h>
#include <sys/socket.h>

#define EXPORT __attribute__((visibility("default")))

/* ---- error codes ---- */
#define ERR_TIMEOUT        4808
#define ERR_NOT_FOUND      11020
#define ERR_PARAM          12002
#define ERR_PARENT         12004
#define ERR_HANDLE         12030
#define ERR_LINK           12034
#define ERR_ACCESS         12036
#define ERR_FORMAT         12038
#define ERR_BUFFER         12040
#define ERR_RESPONSE       12055

/* ---- object types (PviCom.POBJ) ---- */
#define POBJ_LINE       1
#define POBJ_DEVICE     2
#define POBJ_STATION    3
#define POBJ_CPU        4
#define POBJ_TASK       6
#define POBJ_VAR_EXTERN 7

/* ---- access types (PviCom.POBJ_ACC) ---- */
#define ACC_DATA        1
#define ACC_REFRESH     2
#define ACC_STATUS      3
#define ACC_LIST_TASK   4
#define ACC_LIST_PVAR   5
#define ACC_LICENCE     6

/* ---- response modes and event types ---- */
#define MODE_EVENT  1
#define MODE_READ   2
#define MODE_WRITE  3
#define MODE_CREATE 4
#define EVENT_DATA  1

/* ---- simulated PLC ---- */
enum { T_BOOL, T_SINT, T_USINT, T_INT, T_UINT, T_DINT, T_UDINT, T_REAL, T_STRING };
static const char *simTypeNames[] = { "BOOL", "SINT", "USINT", "INT", "UINT", "DINT", "UDINT", "REAL", "STRING" };
static const char *simTypeVt[] =    { "boolean", "i8", "u8", "i16", "u16", "i32", "u32", "f32", "string" };
#define STRING_VL 81   /* STRING without a declared length: STRING[80] plus terminator */

typedef struct {
    char task[64];     /* "" = global (CPU) variable */
    char name[128];    /* "<struct>.<member>" for struct members */
    int type;
    int count;
    double *num;       /* numeric values, one per element */
    char **str;        /* STRING values, one per element (STRING_VL bytes each) */
    double step;
    int hasStep;
} SimVar;

static SimVar *simVars = NULL;
static int nSimVars = 0;
static char (*simTasks)[64] = NULL;
static int nSimTasks = 0;
static int simLoaded = 0;

/* ---- driver objects, links, responses ---- */
typedef struct {
    int used;
    int hPvi;
    char name[512];
    int type;
    int parent;        /* object index, -1 = root */
    int err;           /* error the object answers with (e.g. CPU without PLC) */
    int delayMs;       /* delay of the create answer (timeout case) */
    char task[64];     /* task (var/task objects); "" = CPU */
    int isCpuScope;    /* the object is a CPU or station */
    int var;           /* SimVar index of a variable, -1 otherwise */
    int elem;          /* element index, -1 = whole variable */
    int isStruct;
    char structName[256];
    int sc;            /* scope: 'g' or 'l' */
} PObj;

typedef struct {
    int used;
    int hPvi;
    int obj;
    int hwnd, msg, param;
    int at;            /* 1 read, 2 write */
    int rf;
    char vt[64];
    int vl;
    char ev[64];
    unsigned char *last;
    int lastLen;
    long long nextCheck;
} Link;

typedef struct {
    int used;
    int id;
    int hPvi;
    int linkId;
    int mode, type, err, status;
    int param;
    unsigned char *data;
    int len;
} Resp;

typedef struct PostJob {
    long long due;
    int hwnd, msg, wparam, lparam;
    int hPvi;          /* the instance the answer belongs to (0: unknown) */
    void *domain;      /* its AppDomain */
    struct PostJob *next;
} PostJob;

typedef struct {
    int LinkID;
    int nMode;
    int nType;
    int ErrCode;
    int Status;
} T_RESPONSE_INFO;

#define MAX_OBJS   8192
#define MAX_LINKS  16384
#define MAX_RESP   65536
#define MAX_INST   64

static PObj objs[MAX_OBJS];
static Link links[MAX_LINKS];   /* link ID = index; 0 is the driver itself */
static int maxLinkId = 0;
static Resp resps[MAX_RESP];
static int nextRespId = 1;
static int instUsed[MAX_INST];
static void *instDomain[MAX_INST];   /* AppDomain that called PviXInitialize (a test runner has several) */
static int nInstances = 0;

static PostJob *jobHead = NULL, *jobTail = NULL;

static pthread_mutex_t mtx = PTHREAD_MUTEX_INITIALIZER;
static pthread_t worker;
static int workerRunning = 0;
static volatile int workerStop = 0;

static locale_t cLocale = (locale_t)0;

static long long nowMs(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000;
}

/* ======================================================================================== */
/* SimPlc.txt                                                                               */
/* ======================================================================================== */

static int simTypeFromName(const char *s)
{
    for (int i = 0; i <= T_STRING; i++)
        if (strcasecmp(s, simTypeNames[i]) == 0) return i;
    return -1;
}

static double parseNum(const char *s)
{
    if (!cLocale) cLocale = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0);
    return strtod_l(s, NULL, cLocale);
}

/* Keeps a value inside the range of its PLC type, the way the PLC's memory would hold it. */
static double normalize(int type, double v)
{
    int64_t i;
    switch (type) {
    case T_BOOL:  return v != 0 ? 1 : 0;
    case T_REAL:  return (double)(float)v;
    case T_STRING: return 0;
    default: break;
    }
    i = (int64_t)llround(v);
    switch (type) {
    case T_SINT:  return (double)(int8_t)i;
    case T_USINT: return (double)(uint8_t)i;
    case T_INT:   return (double)(int16_t)i;
    case T_UINT:  return (double)(uint16_t)i;
    case T_DINT:  return (double)(int32_t)i;
    case T_UDINT: return (double)(uint32_t)i;
    }
    return v;
}

static void simAddTask(const char *task)
{
    for (int i = 0; i < nSimTasks; i++)
        if (strcmp(simTasks[i], task) == 0) return;
    simTasks = realloc(simTasks, sizeof(*simTasks) * (nSimTasks + 1));
    snprintf(simTasks[nSimTasks++], 64, "%s", task);
}

static void findSimFile(char *path, size_t len)
{
    const char *env = getenv("SIMPLC_FILE");
    Dl_info info;
    if (env && *env) { snprintf(path, len, "%s", env); return; }
    if (dladdr((void *)findSimFile, &info) && info.dli_fname) {
        char dir[1024];
        snprintf(dir, sizeof dir, "%s", info.dli_fname);
        char *slash = strrchr(dir, '/');
        if (slash) {
            *slash = 0;
            snprintf(path, len, "%s/SimPlc.txt", dir);
            if (access(path, R_OK) == 0) return;
        }
    }
    snprintf(path, len, "SimPlc.txt");
}

static void simLoad(void)
{
    char path[1100], line[4096];
    FILE *f;
    if (simLoaded) return;
    simLoaded = 1;
    findSimFile(path, sizeof path);
    f = fopen(path, "r");
    if (!f) return;   /* no PLC: a CPU object then times out */
    while (fgets(line, sizeof line, f)) {
        char *fields[8];
        int n = 0;
        char *save = NULL, *tok;
        char *hash = line;
        while (*hash && isspace((unsigned char)*hash)) hash++;
        if (*hash == '#' || *hash == 0) continue;
        for (tok = strtok_r(line, " \t\r\n", &save); tok && n < 8; tok = strtok_r(NULL, " \t\r\n", &save))
            fields[n++] = tok;
        if (n < 5) continue;
        int type = simTypeFromName(fields[2]);
        int count = atoi(fields[3]);
        if (type < 0 || count < 1) continue;
        simVars = realloc(simVars, sizeof(SimVar) * (nSimVars + 1));
        SimVar *v = &simVars[nSimVars++];
        memset(v, 0, sizeof *v);
        snprintf(v->task, sizeof v->task, "%s", strcmp(fields[0], "-") == 0 ? "" : fields[0]);
        snprintf(v->name, sizeof v->name, "%s", fields[1]);
        v->type = type;
        v->count = count;
        v->num = calloc(count, sizeof(double));
        if (type == T_STRING) {
            v->str = calloc(count, sizeof(char *));
            for (int i = 0; i < count; i++) v->str[i] = calloc(STRING_VL, 1);
        }
        /* values, ';'-separated, one per element */
        char *vs = fields[4], *vsave = NULL, *vt;
        int i = 0;
        for (vt = strtok_r(vs, ";", &vsave); vt && i < count; vt = strtok_r(NULL, ";", &vsave), i++) {
            if (type == T_STRING) snprintf(v->str[i], STRING_VL, "%s", vt);
            else v->num[i] = normalize(type, parseNum(vt));
        }
        if (n > 5) { v->step = parseNum(fields[5]); v->hasStep = v->step != 0; }
        if (v->task[0]) simAddTask(v->task);
    }
    fclose(f);
}

static int simFind(const char *task, const char *name);

/* A variable is forced while its force flag <name>_BuRForce (a BOOL of the same task) is TRUE:
 * the PLC program then leaves it alone and it keeps the value a client writes. */
static int simIsForced(const SimVar *v)
{
    char force[sizeof v->name + 16];
    snprintf(force, sizeof force, "%s_BuRForce", v->name);
    int f = simFind(v->task, force);
    return f >= 0 && simVars[f].type == T_BOOL && simVars[f].num[0] != 0;
}

/* Advances the variables with a step, unless forced: one 100 ms cycle of the PLC. */
static void simCycle(void)
{
    for (int i = 0; i < nSimVars; i++) {
        SimVar *v = &simVars[i];
        if (!v->hasStep || v->type == T_STRING || simIsForced(v)) continue;
        for (int e = 0; e < v->count; e++) {
            if (v->type == T_BOOL) v->num[e] = v->num[e] != 0 ? 0 : 1;
            else v->num[e] = normalize(v->type, v->num[e] + v->step);
        }
    }
}

static int simFind(const char *task, const char *name)
{
    for (int i = 0; i < nSimVars; i++)
        if (strcmp(simVars[i].task, task) == 0 && strcmp(simVars[i].name, name) == 0) return i;
    return -1;
}

static int simIsStruct(const char *task, const char *name)
{
    size_t n = strlen(name);
    for (int i = 0; i < nSimVars; i++)
        if (strcmp(simVars[i].task, task) == 0 && strncmp(simVars[i].name, name, n) == 0 && simVars[i].name[n] == '.')
            return 1;
    return 0;
}

static int simTaskExists(const char *task)
{
    for (int i = 0; i < nSimTasks; i++)
        if (strcmp(simTasks[i], task) == 0) return 1;
    return 0;
}

/* ======================================================================================== */
/* data formats                                                                             */
/* ======================================================================================== */

static int vtSize(const char *vt, int vl)
{
    if (!strcmp(vt, "boolean") || !strcmp(vt, "i8") || !strcmp(vt, "u8")) return 1;
    if (!strcmp(vt, "i16") || !strcmp(vt, "u16")) return 2;
    if (!strcmp(vt, "i32") || !strcmp(vt, "u32") || !strcmp(vt, "f32") || !strcmp(vt, "time") || !strcmp(vt, "dati")) return 4;
    if (!strcmp(vt, "f64")) return 8;
    if (!strcmp(vt, "string")) return vl > 0 ? vl : STRING_VL;
    return -1;
}

static void encodeNum(const char *vt, double v, unsigned char *p)
{
    int64_t i = (int64_t)llround(v);
    if (!strcmp(vt, "boolean")) { p[0] = v != 0; }
    else if (!strcmp(vt, "i8") || !strcmp(vt, "u8")) { p[0] = (uint8_t)i; }
    else if (!strcmp(vt, "i16") || !strcmp(vt, "u16")) { uint16_t x = (uint16_t)i; memcpy(p, &x, 2); }
    else if (!strcmp(vt, "f32")) { float x = (float)v; memcpy(p, &x, 4); }
    else if (!strcmp(vt, "f64")) { memcpy(p, &v, 8); }
    else { uint32_t x = (uint32_t)i; memcpy(p, &x, 4); }
}

static double decodeNum(const char *vt, const unsigned char *p)
{
    if (!strcmp(vt, "boolean")) return p[0] != 0;
    if (!strcmp(vt, "i8")) return (int8_t)p[0];
    if (!strcmp(vt, "u8")) return p[0];
    if (!strcmp(vt, "i16")) { int16_t x; memcpy(&x, p, 2); return x; }
    if (!strcmp(vt, "u16")) { uint16_t x; memcpy(&x, p, 2); return x; }
    if (!strcmp(vt, "i32") || !strcmp(vt, "time")) { int32_t x; memcpy(&x, p, 4); return x; }
    if (!strcmp(vt, "f32")) { float x; memcpy(&x, p, 4); return x; }
    if (!strcmp(vt, "f64")) { double x; memcpy(&x, p, 8); return x; }
    { uint32_t x; memcpy(&x, p, 4); return x; }
}

/* The format a link reads and writes an element in: its own VT, else the variable's. */
static void linkFormat(const Link *l, const SimVar *v, char *vt, int *vl)
{
    if (l && l->vt[0] && strcmp(l->vt, "struct") != 0) strcpy(vt, l->vt);
    else strcpy(vt, simTypeVt[v->type]);
    *vl = (l && l->vl > 0) ? l->vl : STRING_VL;
}

static int isStringVt(const char *vt) { return strcmp(vt, "string") == 0; }

/* Appends the elements [e0, e1) of v in the given format. Returns the byte count or -error. */
static int encodeVar(const SimVar *v, int e0, int e1, const char *vt, int vl, unsigned char *out, int cap)
{
    int size = vtSize(vt, vl), n = 0;
    if (size < 0) return -ERR_FORMAT;
    if (isStringVt(vt) != (v->type == T_STRING)) return -ERR_FORMAT;
    for (int e = e0; e < e1; e++) {
        if (n + size > cap) return -ERR_BUFFER;
        if (v->type == T_STRING) {
            memset(out + n, 0, size);
            strncpy((char *)out + n, v->str[e], size - 1);
        } else encodeNum(vt, v->num[e], out + n);
        n += size;
    }
    return n;
}

static int decodeVar(SimVar *v, int e0, int e1, const char *vt, int vl, const unsigned char *in, int len)
{
    int size = vtSize(vt, vl), n = 0;
    if (size < 0) return ERR_FORMAT;
    if (isStringVt(vt) != (v->type == T_STRING)) return ERR_FORMAT;
    for (int e = e0; e < e1 && n < len; e++) {
        int take = len - n < size ? len - n : size;
        if (v->type == T_STRING) {
            char buf[STRING_VL];
            int k = take < STRING_VL - 1 ? take : STRING_VL - 1;
            memcpy(buf, in + n, k);
            buf[k] = 0;
            snprintf(v->str[e], STRING_VL, "%s", buf);
        } else {
            unsigned char tmp[8] = {0};
            memcpy(tmp, in + n, take);
            v->num[e] = normalize(v->type, decodeNum(vt, tmp));
        }
        n += size;
    }
    return 0;
}

/* Current data of a variable object as the link reads it. Returns length or -error. */
static int objData(const PObj *o, const Link *l, unsigned char *out, int cap)
{
    char vt[32];
    int vl;
    if (o->isStruct) {
        /* a struct reads as its members one after another, each in its own format */
        int n = 0;
        size_t sl = strlen(o->structName);
        for (int i = 0; i < nSimVars; i++) {
            SimVar *v = &simVars[i];
            if (strcmp(v->task, o->task) || strncmp(v->name, o->structName, sl) || v->name[sl] != '.') continue;
            linkFormat(NULL, v, vt, &vl);
            int k = encodeVar(v, 0, v->count, vt, vl, out + n, cap - n);
            if (k < 0) return k;
            n += k;
        }
        return n;
    }
    if (o->var < 0) return -ERR_ACCESS;
    SimVar *v = &simVars[o->var];
    linkFormat(l, v, vt, &vl);
    if (o->elem >= 0) return encodeVar(v, o->elem, o->elem + 1, vt, vl, out, cap);
    return encodeVar(v, 0, v->count, vt, vl, out, cap);
}

static int objWrite(const PObj *o, const Link *l, const unsigned char *in, int len)
{
    char vt[32];
    int vl;
    if (o->isStruct) {
        int n = 0;
        size_t sl = strlen(o->structName);
        for (int i = 0; i < nSimVars && n < len; i++) {
            SimVar *v = &simVars[i];
            if (strcmp(v->task, o->task) || strncmp(v->name, o->structName, sl) || v->name[sl] != '.') continue;
            linkFormat(NULL, v, vt, &vl);
            int err = decodeVar(v, 0, v->count, vt, vl, in + n, len - n);
            if (err) return err;
            n += vtSize(vt, vl) * v->count;
        }
        return 0;
    }
    if (o->var < 0) return ERR_ACCESS;
    SimVar *v = &simVars[o->var];
    linkFormat(l, v, vt, &vl);
    if (o->elem >= 0) return decodeVar(v, o->elem, o->elem + 1, vt, vl, in, len);
    return decodeVar(v, 0, v->count, vt, vl, in, len);
}

/* ======================================================================================== */
/* descriptors                                                                              */
/* ======================================================================================== */

/* Finds KEY=value in a descriptor ("CD=\"a b\" AT=rw RF=100"); the value may be quoted. */
static int descGet(const char *d, const char *key, char *out, size_t len)
{
    size_t kl = strlen(key);
    const char *p = d;
    if (!d) return 0;
    while (*p) {
        while (*p == ' ' || *p == '\t') p++;
        if (!*p) break;
        const char *start = p;
        const char *eq = NULL;
        while (*p && *p != ' ' && *p != '\t' && *p != '=') p++;
        if (*p == '=') eq = p;
        if (eq) {
            const char *v = eq + 1;
            const char *ve;
            int quoted = *v == '"';
            if (quoted) { v++; ve = strchr(v, '"'); if (!ve) ve = v + strlen(v); p = *ve ? ve + 1 : ve; }
            else { ve = v; while (*ve && *ve != ' ' && *ve != '\t') ve++; p = ve; }
            if ((size_t)(eq - start) == kl && strncasecmp(start, key, kl) == 0) {
                size_t n = (size_t)(ve - v);
                if (n >= len) n = len - 1;
                memcpy(out, v, n);
                out[n] = 0;
                return 1;
            }
        } else {
            while (*p && *p != ' ' && *p != '\t') p++;
        }
    }
    return 0;
}

/* Finds "/KEY=value" inside a connection description ("/DAIP=127.0.0.1 /RT=1000"). */
static int cdGet(const char *cd, const char *key, char *out, size_t len)
{
    char pat[32];
    const char *p;
    snprintf(pat, sizeof pat, "/%s=", key);
    for (p = cd; (p = strcasestr(p, pat)) != NULL; p++) {
        const char *v = p + strlen(pat), *e = v;
        while (*e && *e != ' ' && *e != '\t') e++;
        size_t n = (size_t)(e - v);
        if (n >= len) n = len - 1;
        memcpy(out, v, n);
        out[n] = 0;
        return 1;
    }
    return 0;
}

/* Is the address one of this machine's? */
static int isLocalAddress(const char *host)
{
    struct addrinfo hints, *res = NULL, *ai;
    struct ifaddrs *ifs = NULL, *ifa;
    int local = 0;
    memset(&hints, 0, sizeof hints);
    hints.ai_family = AF_INET;
    if (getaddrinfo(host, NULL, &hints, &res) != 0) return 0;
    getifaddrs(&ifs);
    for (ai = res; ai && !local; ai = ai->ai_next) {
        struct in_addr a = ((struct sockaddr_in *)ai->ai_addr)->sin_addr;
        if ((ntohl(a.s_addr) >> 24) == 127) { local = 1; break; }
        for (ifa = ifs; ifa; ifa = ifa->ifa_next)
            if (ifa->ifa_addr && ifa->ifa_addr->sa_family == AF_INET &&
                ((struct sockaddr_in *)ifa->ifa_addr)->sin_addr.s_addr == a.s_addr) { local = 1; break; }
    }
    if (ifs) freeifaddrs(ifs);
    freeaddrinfo(res);
    return local;
}

/* ======================================================================================== */
/* Mono: posting window messages                                                            */
/* ======================================================================================== */

typedef void *(*fn_get_root_domain)(void);
typedef void *(*fn_thread_attach)(void *);
typedef void (*fn_thread_detach)(void *);
typedef void *(*fn_image_loaded)(const char *);
typedef void *(*fn_class_from_name)(void *, const char *, const char *);
typedef void *(*fn_get_method)(void *, const char *, int);
typedef void *(*fn_runtime_invoke)(void *, void *, void **, void **);
typedef int (*fn_domain_set)(void *, int);
typedef void *(*fn_gc_safe_enter)(void **);
typedef void (*fn_gc_safe_exit)(void *, void **);

static void *postMethod = NULL;
static fn_runtime_invoke monoInvoke = NULL;
static fn_domain_set monoDomainSet = NULL;
static void *monoThread = NULL;
static void *callerDomain = NULL;   /* AppDomain of the last PviXInitialize */
static void *gcSafeCookie = NULL;   /* set while the attached worker runs native code only */

/* Attaches the worker thread to Mono and finds XplatUI.PostMessage (once WinForms is loaded). */
static int monoPrepare(void)
{
    if (postMethod) return 1;
    fn_get_root_domain getRoot = (fn_get_root_domain)dlsym(RTLD_DEFAULT, "mono_get_root_domain");
    fn_thread_attach attach = (fn_thread_attach)dlsym(RTLD_DEFAULT, "mono_thread_attach");
    fn_image_loaded imageLoaded = (fn_image_loaded)dlsym(RTLD_DEFAULT, "mono_image_loaded");
    fn_class_from_name classFromName = (fn_class_from_name)dlsym(RTLD_DEFAULT, "mono_class_from_name");
    fn_get_method getMethod = (fn_get_method)dlsym(RTLD_DEFAULT, "mono_class_get_method_from_name");
    monoInvoke = (fn_runtime_invoke)dlsym(RTLD_DEFAULT, "mono_runtime_invoke");
    monoDomainSet = (fn_domain_set)dlsym(RTLD_DEFAULT, "mono_domain_set");
    if (!getRoot || !attach || !imageLoaded || !classFromName || !getMethod || !monoInvoke || !monoDomainSet) return 0;
    void *domain = callerDomain ? callerDomain : getRoot();
    if (!domain) return 0;
    if (!monoThread) monoThread = attach(domain);
    void *image = imageLoaded("System.Windows.Forms");
    if (!image) return 0;
    void *klass = classFromName(image, "System.Windows.Forms", "XplatUI");
    if (!klass) return 0;
    postMethod = getMethod(klass, "PostMessage", 4);
    return postMethod != NULL;
}

/* Between posts the attached worker runs native code only. Marked GC-safe there, Mono's garbage
   collector does not wait for it; with the default (hybrid) suspend it would wait for ever. */
static void monoGcSafe(int bSafe)
{
    void *stackdata;
    if (bSafe && !gcSafeCookie && monoThread) {
        fn_gc_safe_enter enter = (fn_gc_safe_enter)dlsym(RTLD_DEFAULT, "mono_threads_enter_gc_safe_region_unbalanced");
        if (enter) gcSafeCookie = enter(&stackdata);
    } else if (!bSafe && gcSafeCookie) {
        fn_gc_safe_exit leave = (fn_gc_safe_exit)dlsym(RTLD_DEFAULT, "mono_threads_exit_gc_safe_region_unbalanced");
        if (leave) leave(gcSafeCookie, &stackdata);
        gcSafeCookie = NULL;
    }
}

static void monoRelease(void)
{
    fn_thread_detach detach = (fn_thread_detach)dlsym(RTLD_DEFAULT, "mono_thread_detach");
    monoGcSafe(0);
    if (monoThread && detach) detach(monoThread);
    monoThread = NULL;
    postMethod = NULL;
}

/* Posts in the caller's AppDomain: its WinForms owns the window. */
static void postMessage(void *domain, int hwnd, int msg, int wparam, int lparam)
{
    intptr_t h = hwnd, w = wparam, l = lparam;
    int32_t m = msg;
    void *args[4] = { &h, &m, &w, &l };
    void *exc = NULL;
    if (!hwnd) return;
    monoGcSafe(0);
    if (monoPrepare()) {
        if (domain) monoDomainSet(domain, 0);
        monoInvoke(postMethod, NULL, args, &exc);
    }
    monoGcSafe(1);
}

/* ======================================================================================== */
/* responses and the post queue (call with mtx held)                                        */
/* ======================================================================================== */

static int newResponse(int hPvi, int linkId, int mode, int type, int err, int param,
                       const unsigned char *data, int len)
{
    int id = nextRespId++;
    if (nextRespId <= 0) nextRespId = 1;
    Resp *r = &resps[id % MAX_RESP];
    if (r->used) free(r->data);   /* the oldest answer nobody fetched */
    memset(r, 0, sizeof *r);
    r->used = 1;
    r->id = id;
    r->hPvi = hPvi;
    r->linkId = linkId;
    r->mode = mode;
    r->type = type;
    r->err = err;
    r->param = param;
    if (data && len > 0) {
        r->data = malloc(len);
        memcpy(r->data, data, len);
        r->len = len;
    }
    return id;
}

static Resp *findResponse(int hPvi, int id)
{
    Resp *r;
    if (id <= 0) return NULL;
    r = &resps[id % MAX_RESP];
    if (!r->used || r->id != id || r->hPvi != hPvi) return NULL;
    return r;
}

static void freeResponse(Resp *r)
{
    free(r->data);
    memset(r, 0, sizeof *r);
}

static void queuePost(int delayMs, int hwnd, int msg, int wparam, int lparam)
{
    PostJob *j;
    if (!hwnd) return;
    j = calloc(1, sizeof *j);
    j->due = nowMs() + delayMs;
    j->hwnd = hwnd;
    j->msg = msg;
    j->wparam = wparam;
    j->lparam = lparam;
    {
        Resp *r = &resps[wparam % MAX_RESP];   /* wparam is the response ID */
        if (r->used && r->id == wparam && r->hPvi > 0 && r->hPvi < MAX_INST) {
            j->hPvi = r->hPvi;
            j->domain = instDomain[r->hPvi];
        }
    }
    if (jobTail) jobTail->next = j; else jobHead = j;
    jobTail = j;
}

/* Data event of a link: sent at link time and whenever the value changed. */
static void sendDataEvent(int linkId, int force)
{
    Link *l = &links[linkId];
    PObj *o = &objs[l->obj];
    unsigned char buf[8192];
    int n = objData(o, l, buf, sizeof buf);
    if (n < 0) return;
    if (!force && l->last && l->lastLen == n && memcmp(l->last, buf, n) == 0) return;
    free(l->last);
    l->last = malloc(n > 0 ? n : 1);
    memcpy(l->last, buf, n);
    l->lastLen = n;
    int id = newResponse(l->hPvi, linkId, MODE_EVENT, EVENT_DATA, 0, l->param, buf, n);
    queuePost(0, l->hwnd, l->msg, id, l->param);
}

/* ======================================================================================== */
/* worker thread                                                                            */
/* ======================================================================================== */

static void *workerMain(void *arg)
{
    long long nextCycle = nowMs() + 100;
    (void)arg;
    while (!workerStop) {
        PostJob *ready = NULL, **tail = &ready;
        long long now;
        usleep(5000);
        pthread_mutex_lock(&mtx);
        now = nowMs();
        if (now >= nextCycle) {
            nextCycle += 100;
            if (nextCycle < now) nextCycle = now + 100;
            simCycle();
        }
        /* links with data events send the value again when it changed, checked every RF ms */
        for (int i = 1; i <= maxLinkId; i++) {
            Link *l = &links[i];
            if (!l->used || !strchr(l->ev, 'd') || l->rf <= 0) continue;
            if (now < l->nextCheck) continue;
            l->nextCheck += l->rf;
            if (l->nextCheck <= now) l->nextCheck = now + l->rf;
            sendDataEvent(i, 0);
        }
        /* take the due jobs in the order they were queued (only a timeout answer waits) */
        PostJob **pp = &jobHead, *prev = NULL;
        while (*pp) {
            PostJob *j = *pp;
            if (j->due <= now) {
                *pp = j->next;
                if (jobTail == j) jobTail = prev;
                j->next = NULL;
                if (j->hPvi && !instUsed[j->hPvi]) {
                    free(j);   /* the instance is gone (and maybe its AppDomain) */
                    continue;
                }
                *tail = j;
                tail = &j->next;
            } else {
                prev = j;
                pp = &j->next;
            }
        }
        pthread_mutex_unlock(&mtx);
        while (ready) {
            PostJob *j = ready;
            ready = j->next;
            postMessage(j->domain, j->hwnd, j->msg, j->wparam, j->lparam);
            free(j);
        }
    }
    monoRelease();
    return NULL;
}

/* ======================================================================================== */
/* objects                                                                                  */
/* ======================================================================================== */

static const char *stripRoot(const char *name)
{
    if (strncmp(name, "@Pvi/", 5) == 0) return name + 5;
    if (strcmp(name, "@Pvi") == 0) return "";
    return name;
}

static int findObj(int hPvi, const char *name)
{
    const char *n = stripRoot(name);
    for (int i = 0; i < MAX_OBJS; i++)
        if (objs[i].used && objs[i].hPvi == hPvi && strcmp(objs[i].name, n) == 0) return i;
    return -1;
}

static int validInstance(int hPvi)
{
    return hPvi > 0 && hPvi < MAX_INST && instUsed[hPvi];
}

/* Creates (or finds) the object. Returns its index, or -error. */
static int createObj(int hPvi, const char *name, int type, const char *descr)
{
    char cd[512] = "", parentName[512], buf[64];
    const char *n;
    int idx, parent = -1;
    if (!name || !*name) return -ERR_PARAM;
    n = stripRoot(name);
    idx = findObj(hPvi, n);
    if (idx >= 0) return idx;   /* an object that exists gets one more link */

    snprintf(parentName, sizeof parentName, "%s", n);
    char *slash = strrchr(parentName, '/');
    if (slash) {
        *slash = 0;
        parent = findObj(hPvi, parentName);
        if (parent < 0) return -ERR_PARENT;
    }
    for (idx = 0; idx < MAX_OBJS && objs[idx].used; idx++) ;
    if (idx >= MAX_OBJS) return -ERR_PARAM;
    PObj o;
    memset(&o, 0, sizeof o);
    o.used = 1;
    o.hPvi = hPvi;
    snprintf(o.name, sizeof o.name, "%s", n);
    o.type = type;
    o.parent = parent;
    o.var = -1;
    o.elem = -1;
    descGet(descr, "CD", cd, sizeof cd);
    const char *last = slash ? strrchr(n, '/') + 1 : n;

    switch (type) {
    case POBJ_LINE:
    case POBJ_DEVICE:
        break;
    case POBJ_STATION:
    case POBJ_CPU:
        o.isCpuScope = 1;
        if (!simLoaded || nSimVars == 0) {
            /* no PLC at all */
            o.err = ERR_TIMEOUT;
        } else if (cdGet(cd, "DAIP", buf, sizeof buf)) {
            if (!isLocalAddress(buf)) o.err = ERR_TIMEOUT;
        }
        if (o.err) {
            o.delayMs = 1000;
            if (cdGet(cd, "RT", buf, sizeof buf) && atoi(buf) > 0) o.delayMs = atoi(buf);
        }
        break;
    case POBJ_TASK:
        if (parent < 0 || !objs[parent].isCpuScope) return -ERR_PARENT;
        if (objs[parent].err) return -objs[parent].err;
        snprintf(o.task, sizeof o.task, "%s", cd[0] ? cd : last);
        /* the CD may hold more than the name */
        { char *sp = strchr(o.task, ' '); if (sp) *sp = 0; }
        if (!simTaskExists(o.task)) return -ERR_NOT_FOUND;
        break;
    case POBJ_VAR_EXTERN:
    default: {
        char vname[256], base[256];
        int ix = -1;
        if (parent < 0) return -ERR_PARENT;
        PObj *p = &objs[parent];
        if (p->err) return -p->err;
        if (p->type == POBJ_TASK) snprintf(o.task, sizeof o.task, "%s", p->task);
        else if (p->isCpuScope) o.task[0] = 0;
        else if (p->var >= 0 || p->isStruct) snprintf(o.task, sizeof o.task, "%s", p->task);
        else return -ERR_PARENT;
        snprintf(vname, sizeof vname, "%s", cd[0] ? cd : last);
        { char *sp = strchr(vname, ' '); if (sp) *sp = 0; }
        /* a trailing [n] addresses one element */
        snprintf(base, sizeof base, "%s", vname);
        size_t bl = strlen(base);
        if (bl > 2 && base[bl - 1] == ']') {
            char *lb = strrchr(base, '[');
            if (lb && lb > base) {
                ix = atoi(lb + 1);
                *lb = 0;
            }
        }
        o.var = simFind(o.task, base);
        if (o.var >= 0) {
            if (ix >= 0) {
                if (ix >= simVars[o.var].count) return -ERR_NOT_FOUND;
                o.elem = ix;
            }
        } else if (ix < 0 && simIsStruct(o.task, base)) {
            o.isStruct = 1;
            snprintf(o.structName, sizeof o.structName, "%s", base);
        } else {
            return -ERR_NOT_FOUND;
        }
        o.sc = o.task[0] ? 'l' : 'g';
        break;
    }
    }
    objs[idx] = o;
    return idx;
}

/* Creates a link to the object. Returns the link ID, or -error. */
static int createLink(int hPvi, int obj, const char *objDescr, const char *linkDescr, int hwnd, int msg, int param)
{
    char buf[64];
    int id;
    for (id = 1; id < MAX_LINKS && links[id].used; id++) ;
    if (id >= MAX_LINKS) return -ERR_PARAM;
    if (id > maxLinkId) maxLinkId = id;
    Link *l = &links[id];
    memset(l, 0, sizeof *l);
    l->used = 1;
    l->hPvi = hPvi;
    l->obj = obj;
    l->hwnd = hwnd;
    l->msg = msg;
    l->param = param;
    l->at = 3;
    l->rf = 0;
    /* link settings: from the object descriptor of this request, overridden by the link's */
    const char *d[2] = { objDescr, linkDescr };
    for (int k = 0; k < 2; k++) {
        if (!d[k]) continue;
        if (descGet(d[k], "AT", buf, sizeof buf))
            l->at = (strchr(buf, 'r') ? 1 : 0) | (strchr(buf, 'w') ? 2 : 0);
        if (descGet(d[k], "RF", buf, sizeof buf)) l->rf = atoi(buf);
        if (descGet(d[k], "VT", buf, sizeof buf)) snprintf(l->vt, sizeof l->vt, "%s", buf);
        if (descGet(d[k], "VL", buf, sizeof buf)) l->vl = atoi(buf);
        if (descGet(d[k], "EV", buf, sizeof buf)) snprintf(l->ev, sizeof l->ev, "%s", buf);
    }
    l->nextCheck = nowMs() + l->rf;
    return id;
}

static void freeLink(int id)
{
    free(links[id].last);
    memset(&links[id], 0, sizeof links[id]);
}

static Link *findLink(int hPvi, int id)
{
    if (id <= 0 || id >= MAX_LINKS || !links[id].used || links[id].hPvi != hPvi) return NULL;
    return &links[id];
}

/* ---- lists ---- */

static int appendStr(char *out, int cap, int *n, const char *s)
{
    int k = (int)strlen(s);
    if (*n + k + 1 > cap) return ERR_BUFFER;
    memcpy(out + *n, s, k);
    *n += k;
    out[*n] = 0;
    return 0;
}

static int varSize(const SimVar *v)
{
    return vtSize(simTypeVt[v->type], STRING_VL);
}

static int listTasks(char *out, int cap, int *n)
{
    for (int i = 0; i < nSimTasks; i++) {
        if (i && appendStr(out, cap, n, "\t")) return ERR_BUFFER;
        if (appendStr(out, cap, n, simTasks[i])) return ERR_BUFFER;
    }
    return 0;
}

/* Variables of a task ("" = the CPU's globals), a struct listed once; or a struct's members. */
static int listVars(const char *task, const char *structName, char *out, int cap, int *n)
{
    int first = 1;
    char entry[512];
    char scope = task[0] ? 'l' : 'g';
    for (int i = 0; i < nSimVars; i++) {
        SimVar *v = &simVars[i];
        if (strcmp(v->task, task) != 0) continue;
        const char *dot = strchr(v->name, '.');
        if (structName) {
            size_t sl = strlen(structName);
            if (strncmp(v->name, structName, sl) || v->name[sl] != '.') continue;
            snprintf(entry, sizeof entry, "%s VT=%s VL=%d VN=%d SC=%c", v->name, simTypeVt[v->type], varSize(v), v->count, scope);
        } else if (dot) {
            /* a struct: listed at its first member only */
            char sname[128];
            int size = 0, seen = 0;
            size_t sl = (size_t)(dot - v->name);
            snprintf(sname, sizeof sname, "%.*s", (int)sl, v->name);
            for (int k = 0; k < i; k++)
                if (!strcmp(simVars[k].task, task) && !strncmp(simVars[k].name, sname, sl) && simVars[k].name[sl] == '.') seen = 1;
            if (seen) continue;
            for (int k = 0; k < nSimVars; k++)
                if (!strcmp(simVars[k].task, task) && !strncmp(simVars[k].name, sname, sl) && simVars[k].name[sl] == '.')
                    size += varSize(&simVars[k]) * simVars[k].count;
            snprintf(entry, sizeof entry, "%s VT=struct VL=%d VN=1 SC=%c", sname, size, scope);
        } else {
            snprintf(entry, sizeof entry, "%s VT=%s VL=%d VN=%d SC=%c", v->name, simTypeVt[v->type], varSize(v), v->count, scope);
        }
        if (!first && appendStr(out, cap, n, "\t")) return ERR_BUFFER;
        if (appendStr(out, cap, n, entry)) return ERR_BUFFER;
        first = 0;
    }
    return 0;
}

/* Reads the access type of a link into out. Returns 0 or an error; *len gets the length. */
static int doRead(int hPvi, int linkId, int access, unsigned char *out, int cap, int *len)
{
    *len = 0;
    if (linkId == 0) {
        if (access == ACC_LICENCE) {
            /* <state>;<licence kind>;<on B&R hardware>; - this driver runs licence-free on a
               machine that is not B&R hardware */
            int n = 0;
            int err = appendStr((char *)out, cap, &n, "Ok;0;0;");
            *len = n + 1;
            return err;
        }
        return ERR_ACCESS;
    }
    Link *l = findLink(hPvi, linkId);
    if (!l) return ERR_LINK;
    PObj *o = &objs[l->obj];
    switch (access) {
    case ACC_DATA: {
        if (o->var < 0 && !o->isStruct) return ERR_ACCESS;
        if (!(l->at & 1)) return ERR_ACCESS;
        int n = objData(o, l, out, cap);
        if (n < 0) return -n;
        *len = n;
        return 0;
    }
    case ACC_REFRESH:
        if (cap < 4) return ERR_BUFFER;
        { int32_t rf = l->rf; memcpy(out, &rf, 4); }
        *len = 4;
        return 0;
    case ACC_STATUS: {
        int n = 0;
        int err = appendStr((char *)out, cap, &n, o->err ? "ST=Error" : (o->isCpuScope || o->type == POBJ_TASK) ? "ST=Run" : "ST=Ok");
        *len = n + 1;
        return err;
    }
    case ACC_LIST_TASK: {
        int n = 0, err;
        if (!o->isCpuScope) return ERR_ACCESS;
        if (cap > 0) out[0] = 0;
        err = listTasks((char *)out, cap, &n);
        *len = n + 1;
        return err;
    }
    case ACC_LIST_PVAR: {
        int n = 0, err;
        if (cap > 0) out[0] = 0;
        if (o->isCpuScope) err = listVars("", NULL, (char *)out, cap, &n);
        else if (o->type == POBJ_TASK) err = listVars(o->task, NULL, (char *)out, cap, &n);
        else if (o->isStruct) err = listVars(o->task, o->structName, (char *)out, cap, &n);
        else err = 0;
        *len = n + 1;
        return err;
    }
    }
    return ERR_ACCESS;
}

static int doWrite(int hPvi, int linkId, int access, const unsigned char *data, int len)
{
    Link *l = findLink(hPvi, linkId);
    if (!l) return ERR_LINK;
    PObj *o = &objs[l->obj];
    switch (access) {
    case ACC_DATA:
        if (o->var < 0 && !o->isStruct) return ERR_ACCESS;
        if (!(l->at & 2)) return ERR_ACCESS;
        if (!data && len > 0) return ERR_PARAM;
        return objWrite(o, l, data, len);
    case ACC_REFRESH: {
        int32_t rf;
        if (len < 4 || !data) return ERR_PARAM;
        memcpy(&rf, data, 4);
        l->rf = rf;
        l->nextCheck = nowMs() + (rf > 0 ? rf : 0);
        return 0;
    }
    }
    return ERR_ACCESS;
}

/* ======================================================================================== */
/* exported functions                                                                       */
/* ======================================================================================== */

EXPORT int PviXInitialize(int *hPvi, int nTimeout, int nRetryTime, const char *sInitParam, unsigned char *pRes2)
{
    int h;
    (void)nTimeout; (void)nRetryTime; (void)sInitParam; (void)pRes2;
    if (!hPvi) return ERR_PARAM;
    pthread_mutex_lock(&mtx);
    simLoad();
    for (h = 1; h < MAX_INST && instUsed[h]; h++) ;
    if (h >= MAX_INST) { pthread_mutex_unlock(&mtx); return ERR_HANDLE; }
    instUsed[h] = 1;
    nInstances++;
    {
        /* the messages go to the WinForms of the caller's AppDomain */
        void *(*domainGet)(void) = (void *(*)(void))dlsym(RTLD_DEFAULT, "mono_domain_get");
        if (domainGet) callerDomain = instDomain[h] = domainGet();
    }
    if (!workerRunning) {
        workerStop = 0;
        if (pthread_create(&worker, NULL, workerMain, NULL) == 0) workerRunning = 1;
    }
    pthread_mutex_unlock(&mtx);
    *hPvi = h;
    return 0;
}

EXPORT int PviXDeinitialize(int hPvi)
{
    int stop = 0;
    pthread_mutex_lock(&mtx);
    if (!validInstance(hPvi)) { pthread_mutex_unlock(&mtx); return ERR_HANDLE; }
    for (int i = 1; i < MAX_LINKS; i++) if (links[i].used && links[i].hPvi == hPvi) freeLink(i);
    for (int i = 0; i < MAX_OBJS; i++) if (objs[i].used && objs[i].hPvi == hPvi) memset(&objs[i], 0, sizeof objs[i]);
    for (int i = 0; i < MAX_RESP; i++) if (resps[i].used && resps[i].hPvi == hPvi) freeResponse(&resps[i]);
    instUsed[hPvi] = 0;
    nInstances--;
    if (nInstances == 0 && workerRunning) { workerStop = 1; stop = 1; workerRunning = 0; }
    pthread_mutex_unlock(&mtx);
    if (stop) {
        pthread_join(worker, NULL);
        pthread_mutex_lock(&mtx);
        while (jobHead) { PostJob *j = jobHead; jobHead = j->next; free(j); }
        jobTail = NULL;
        pthread_mutex_unlock(&mtx);
    }
    return 0;
}

EXPORT int PviXCreateRequest(int hPvi, const char *sObjectName, int nObjectType, const char *sObjectDescriptor,
                             int hWndEventMsg, int nEventMsgNo, int nEventParam, const char *sLinkDescriptor,
                             int hWndResEventMsg, int nResEventMsgNo, int nResEventParam)
{
    int obj, link = 0, err = 0, delay = 0, id;
    pthread_mutex_lock(&mtx);
    if (!validInstance(hPvi)) { pthread_mutex_unlock(&mtx); return ERR_HANDLE; }
    if (!sObjectName || !*sObjectName) { pthread_mutex_unlock(&mtx); return ERR_PARAM; }
    obj = createObj(hPvi, sObjectName, nObjectType, sObjectDescriptor);
    if (obj < 0) err = -obj;
    else if (objs[obj].err) { err = objs[obj].err; delay = objs[obj].delayMs; }
    else {
        link = createLink(hPvi, obj, sObjectDescriptor, sLinkDescriptor, hWndEventMsg, nEventMsgNo, nEventParam);
        if (link < 0) { err = -link; link = 0; }
    }
    id = newResponse(hPvi, link, MODE_CREATE, 0, err, nResEventParam, NULL, 0);
    queuePost(delay, hWndResEventMsg, nResEventMsgNo, id, nResEventParam);
    if (!err && strchr(links[link].ev, 'd')) sendDataEvent(link, 1);
    pthread_mutex_unlock(&mtx);
    return 0;
}

EXPORT int PviXCreateResponse(int hPvi, int wParam, int *pLinkID)
{
    int err;
    pthread_mutex_lock(&mtx);
    Resp *r = findResponse(hPvi, wParam);
    if (!r) { pthread_mutex_unlock(&mtx); return ERR_RESPONSE; }
    err = r->err;
    if (!err && pLinkID) pLinkID[0] = r->linkId;
    freeResponse(r);
    pthread_mutex_unlock(&mtx);
    return err;
}

EXPORT int PviXUnlink(int hPvi, int nLinkID)
{
    pthread_mutex_lock(&mtx);
    if (!validInstance(hPvi)) { pthread_mutex_unlock(&mtx); return ERR_HANDLE; }
    if (!findLink(hPvi, nLinkID)) { pthread_mutex_unlock(&mtx); return ERR_LINK; }
    freeLink(nLinkID);
    pthread_mutex_unlock(&mtx);
    return 0;
}

EXPORT int PviXReadRequest(int hPvi, int nLinkID, int nAccess, int hWndEventMsg, int nEventMsgNo, int nEventParam)
{
    unsigned char *buf;
    int len, err, id;
    pthread_mutex_lock(&mtx);
    if (!validInstance(hPvi)) { pthread_mutex_unlock(&mtx); return ERR_HANDLE; }
    if (nLinkID != 0 && !findLink(hPvi, nLinkID)) { pthread_mutex_unlock(&mtx); return ERR_LINK; }
    buf = malloc(65536);
    err = doRead(hPvi, nLinkID, nAccess, buf, 65536, &len);
    id = newResponse(hPvi, nLinkID, MODE_READ, nAccess, err, nEventParam, err ? NULL : buf, len);
    free(buf);
    queuePost(0, hWndEventMsg, nEventMsgNo, id, nEventParam);
    pthread_mutex_unlock(&mtx);
    return 0;
}

EXPORT int PviXReadResponse(int hPvi, int wParam, void *pData, int nDataLen)
{
    int err;
    pthread_mutex_lock(&mtx);
    Resp *r = findResponse(hPvi, wParam);
    if (!r) { pthread_mutex_unlock(&mtx); return ERR_RESPONSE; }
    err = r->err;
    if (!err && r->len > 0) {
        if (!pData || nDataLen < r->len) {
            if (pData && nDataLen > 0) memcpy(pData, r->data, nDataLen);
            if (!pData || nDataLen < r->len) err = ERR_BUFFER;
        } else memcpy(pData, r->data, r->len);
    }
    freeResponse(r);
    pthread_mutex_unlock(&mtx);
    return err;
}

EXPORT int PviXGetResponseInfo(int hPvi, int wParam, int *pParam, int *pDataLen, T_RESPONSE_INFO *pInfo, int nInfoLen)
{
    T_RESPONSE_INFO info;
    pthread_mutex_lock(&mtx);
    Resp *r = findResponse(hPvi, wParam);
    if (!r) { pthread_mutex_unlock(&mtx); return ERR_RESPONSE; }
    if (pParam) *pParam = r->param;
    if (pDataLen) *pDataLen = r->len;
    info.LinkID = r->linkId;
    info.nMode = r->mode;
    info.nType = r->type;
    info.ErrCode = r->err;
    info.Status = r->status;
    if (pInfo && nInfoLen > 0)
        memcpy(pInfo, &info, nInfoLen < (int)sizeof info ? nInfoLen : (int)sizeof info);
    pthread_mutex_unlock(&mtx);
    return 0;
}

EXPORT int PviXRead(int hPvi, int nLinkID, int nAccess, const void *pArgData, int nArgDataLen, void *pData, int nDataLen)
{
    int len, err;
    (void)pArgData; (void)nArgDataLen;
    pthread_mutex_lock(&mtx);
    if (!validInstance(hPvi)) { pthread_mutex_unlock(&mtx); return ERR_HANDLE; }
    if (!pData || nDataLen <= 0) { pthread_mutex_unlock(&mtx); return ERR_PARAM; }
    err = doRead(hPvi, nLinkID, nAccess, pData, nDataLen, &len);
    pthread_mutex_unlock(&mtx);
    return err;
}

EXPORT int PviXWriteRequest(int hPvi, int nLinkID, int nAccess, const void *pData, int nDataLen,
                            int hWndEventMsg, int nEventMsgNo, int nEventParam)
{
    int err, id;
    pthread_mutex_lock(&mtx);
    if (!validInstance(hPvi)) { pthread_mutex_unlock(&mtx); return ERR_HANDLE; }
    if (!findLink(hPvi, nLinkID)) { pthread_mutex_unlock(&mtx); return ERR_LINK; }
    err = doWrite(hPvi, nLinkID, nAccess, pData, nDataLen);
    id = newResponse(hPvi, nLinkID, MODE_WRITE, nAccess, err, nEventParam, NULL, 0);
    queuePost(0, hWndEventMsg, nEventMsgNo, id, nEventParam);
    pthread_mutex_unlock(&mtx);
    return 0;
}

EXPORT int PviXWriteResponse(int hPvi, int wParam)
{
    int err;
    pthread_mutex_lock(&mtx);
    Resp *r = findResponse(hPvi, wParam);
    if (!r) { pthread_mutex_unlock(&mtx); return ERR_RESPONSE; }
    err = r->err;
    freeResponse(r);
    pthread_mutex_unlock(&mtx);
    return err;
}
