/*
 * A stand-in for the Windows DLLs that the back end imports (powrprof.dll, dxva2.dll,
 * user32.dll, kernel32.dll, advapi32.dll), so that the back end's tests run on Linux.
 * It is built by the test project's build and never shipped. Nothing of Windows is carried
 * out: it keeps what it is told in memory and answers from it; shutdown, hibernate and sleep
 * requests are recorded, never performed.
 *
 * It exports exactly the functions that the back end's [DllImport]s declare, with Windows'
 * signatures, plus five calls of its own for the tests (stub_*, at the end). One shared object
 * is built and the five DLL names link to it, so it is loaded once and its state is shared
 * (the shutdown privilege enabled through advapi32 is the one user32's ExitWindowsEx checks).
 *
 * Failing calls put the Windows error code in errno: .NET on Linux reports errno as
 * Marshal.GetLastWin32Error() after an import declared with SetLastError = true.
 * The version reported is Windows 7 (6.1), or what the environment variable
 * WIN32STUB_VERSION says ("5.1" for XP), or what stub_set_version last set.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define API __attribute__((visibility("default")))

/* Windows' types, as Windows lays them out. */
typedef int32_t BOOL;       /* 4 bytes */
typedef uint8_t BOOLEAN;    /* 1 byte */
typedef uint32_t DWORD;
typedef uint32_t UINT;
typedef uint16_t WCHAR;     /* UTF-16 code unit, not wchar_t */
typedef void *HANDLE;
typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;
typedef struct { DWORD LowPart; int32_t HighPart; } LUID;
typedef struct { LUID Luid; DWORD Attributes; } LUID_AND_ATTRIBUTES;
typedef struct { DWORD PrivilegeCount; LUID_AND_ATTRIBUTES Privileges[1]; } TOKEN_PRIVILEGES;
typedef struct { DWORD dwLowDateTime, dwHighDateTime; } FILETIME;
typedef struct { UINT cbSize; DWORD dwTime; } LASTINPUTINFO;
typedef struct {
    DWORD dwOSVersionInfoSize, dwMajorVersion, dwMinorVersion, dwBuildNumber, dwPlatformId;
    WCHAR szCSDVersion[128];
} OSVERSIONINFOW;
#pragma pack(push, 1)
typedef struct { HANDLE hPhysicalMonitor; WCHAR szPhysicalMonitorDescription[128]; } PHYSICAL_MONITOR;
#pragma pack(pop)

/* The XP power records (enums are 4 bytes). */
typedef struct { uint32_t Action; DWORD Flags, EventCode; } POWER_ACTION_POLICY;
typedef struct {
    BOOLEAN Enable; uint8_t Spare[3]; DWORD BatteryLevel;
    POWER_ACTION_POLICY PowerPolicy; uint32_t MinSystemState;
} SYSTEM_POWER_LEVEL;
typedef struct {
    DWORD Revision;
    POWER_ACTION_POLICY PowerButtonAc, PowerButtonDc, SleepButtonAc, SleepButtonDc, LidCloseAc, LidCloseDc;
    SYSTEM_POWER_LEVEL DischargePolicy[4];
    DWORD GlobalFlags;
} GLOBAL_USER_POWER_POLICY;
typedef struct {
    DWORD Revision; uint32_t LidOpenWakeAc, LidOpenWakeDc; DWORD BroadcastCapacityResolution;
} GLOBAL_MACHINE_POWER_POLICY;
typedef struct { GLOBAL_USER_POWER_POLICY user; GLOBAL_MACHINE_POWER_POLICY mach; } GLOBAL_POWER_POLICY;
typedef struct {
    DWORD Revision;
    POWER_ACTION_POLICY IdleAc, IdleDc;
    DWORD IdleTimeoutAc, IdleTimeoutDc;
    uint8_t IdleSensitivityAc, IdleSensitivityDc, ThrottlePolicyAc, ThrottlePolicyDc;
    uint32_t MaxSleepAc, MaxSleepDc;
    DWORD Reserved[2];
    DWORD VideoTimeoutAc, VideoTimeoutDc, SpindownTimeoutAc, SpindownTimeoutDc;
    BOOLEAN OptimizeForPowerAc, OptimizeForPowerDc;
    uint8_t FanThrottleToleranceAc, FanThrottleToleranceDc, ForcedThrottleAc, ForcedThrottleDc;
} USER_POWER_POLICY;
typedef struct {
    DWORD Revision;
    uint32_t MinSleepAc, MinSleepDc, ReducedLatencySleepAc, ReducedLatencySleepDc;
    DWORD DozeTimeoutAc, DozeTimeoutDc, DozeS4TimeoutAc, DozeS4TimeoutDc;
    uint8_t MinThrottleAc, MinThrottleDc, pad1[2];
    POWER_ACTION_POLICY OverThrottledAc, OverThrottledDc;
} MACHINE_POWER_POLICY;
typedef struct { USER_POWER_POLICY user; MACHINE_POWER_POLICY mach; } POWER_POLICY;
typedef struct {
    DWORD TimeCheck, DemoteLimit, PromoteLimit;
    uint8_t DemotePercent, PromotePercent, Spare[2];
    DWORD Flags;                /* AllowDemotion:1, AllowPromotion:1, Reserved:30 */
} PROCESSOR_POWER_POLICY_INFO;
typedef struct {
    DWORD Revision; uint8_t DynamicThrottle, Spare[3];
    DWORD Flags;                /* DisableCStates:1, Reserved:31 */
    DWORD PolicyCount; PROCESSOR_POWER_POLICY_INFO Policy[3];
} PROCESSOR_POWER_POLICY;
typedef struct {
    DWORD Revision; PROCESSOR_POWER_POLICY ProcessorPolicyAc, ProcessorPolicyDc;
} MACHINE_PROCESSOR_POWER_POLICY;

_Static_assert(sizeof(GUID) == 16 && sizeof(LUID) == 8 && sizeof(FILETIME) == 8, "layout");
_Static_assert(sizeof(TOKEN_PRIVILEGES) == 16 && sizeof(LASTINPUTINFO) == 8, "layout");
_Static_assert(sizeof(OSVERSIONINFOW) == 276, "layout");
_Static_assert(sizeof(PHYSICAL_MONITOR) == sizeof(void *) + 256, "layout");
_Static_assert(sizeof(POWER_ACTION_POLICY) == 12 && sizeof(SYSTEM_POWER_LEVEL) == 24, "layout");
_Static_assert(sizeof(GLOBAL_USER_POWER_POLICY) == 176 && sizeof(GLOBAL_POWER_POLICY) == 192, "layout");
_Static_assert(sizeof(USER_POWER_POLICY) == 80 && sizeof(MACHINE_POWER_POLICY) == 64, "layout");
_Static_assert(sizeof(POWER_POLICY) == 144 && sizeof(PROCESSOR_POWER_POLICY_INFO) == 20, "layout");
_Static_assert(sizeof(PROCESSOR_POWER_POLICY) == 76 && sizeof(MACHINE_PROCESSOR_POWER_POLICY) == 156, "layout");

/* Windows error codes. */
#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_PARAMETER 87
#define ERROR_CALL_NOT_IMPLEMENTED 120
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_ALREADY_EXISTS 183
#define ERROR_MORE_DATA 234
#define ERROR_NOT_ALL_ASSIGNED 1300
#define ERROR_NO_IMPERSONATION_TOKEN 1309
#define ERROR_NO_SUCH_PRIVILEGE 1313
#define ERROR_PRIVILEGE_NOT_HELD 1314
#define ERROR_INVALID_WINDOW_HANDLE 1400
#define RPC_S_SERVER_UNAVAILABLE 1722

/* Sets the last error and gives the value to return. */
#define FAIL(err, ret) (errno = (err), (ret))

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
#define LOCK() pthread_mutex_lock(&lock)
#define UNLOCK() pthread_mutex_unlock(&lock)

static size_t wlen(const WCHAR *s) { size_t n = 0; while (s[n]) n++; return n; }

static WCHAR *wdup(const WCHAR *s)
{
    size_t n = s ? wlen(s) : 0;
    WCHAR *d = malloc((n + 1) * sizeof(WCHAR));
    if (d) { if (n) memcpy(d, s, n * sizeof(WCHAR)); d[n] = 0; }
    return d;
}

static void wset(WCHAR *dst, size_t cap, const char *ascii)
{
    size_t i = 0;
    for (; ascii[i] && i + 1 < cap; i++) dst[i] = (WCHAR)ascii[i];
    dst[i] = 0;
}

static uint64_t now_ms(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint64_t)ts.tv_sec * 1000 + (uint64_t)ts.tv_nsec / 1000000;
}

/* ---- state ---------------------------------------------------------------------------- */

/* Windows 7 schemes: values keyed by subgroup and setting, written AC and DC apart. */
struct setting7 { GUID sub, setting; DWORD ac, dc; int has_ac, has_dc; };
struct scheme7 { GUID guid; uint8_t *name; DWORD name_size; struct setting7 *v; size_t nv; };
static struct scheme7 *schemes7;
static size_t nschemes7;
static GUID active7;
static int active7_pending;   /* the active scheme has values written since it was made active */
static const GUID BALANCED = { 0x381b4222, 0xf694, 0x41f0, { 0x96, 0x85, 0xff, 0x5b, 0xb2, 0x60, 0xdf, 0x2e } };

/* XP schemes by index; the processor policy is kept apart from the scheme, as XP does. */
struct schemexp {
    UINT id; int has_policy, has_proc;
    POWER_POLICY policy; MACHINE_PROCESSOR_POWER_POLICY proc; WCHAR *name, *desc;
};
static struct schemexp *schemesxp;
static size_t nschemesxp;
static UINT activexp;
static GLOBAL_POWER_POLICY global_policy;

/* One monitor, reached through one HMONITOR and one physical monitor handle. */
#define THE_MONITOR ((HANDLE)(uintptr_t)0x10001)
#define THE_PHYSICAL_MONITOR ((HANDLE)(uintptr_t)0x20001)
static const DWORD bright_min = 0, bright_max = 100;
static DWORD bright_cur = 80;

#define PSEUDO_PROCESS ((HANDLE)(intptr_t)-1)
#define TOKEN_QUERY 0x0008
#define TOKEN_ADJUST_PRIVILEGES 0x0020
#define SE_PRIVILEGE_ENABLED 0x00000002
#define SE_SHUTDOWN_PRIVILEGE 19         /* the LUID Windows gives SeShutdownPrivilege */
#define MAX_TOKENS 64
static DWORD token_access[MAX_TOKENS];   /* 0: slot free */
static int shutdown_enabled;             /* held by the process token, disabled at start */

/* Gives the token's access rights, or 0 when the handle is no open token. */
static DWORD token(HANDLE handle)
{
    uintptr_t h = (uintptr_t)handle, i = (h - 0x1000) / 4;
    return h >= 0x1000 && h % 4 == 0 && i < MAX_TOKENS ? token_access[i] : 0;
}

static uint64_t last_input_ms;
static uint32_t exit_count, exit_last_flags;
static uint32_t suspend_count;
static int32_t suspend_last_hibernate;
static DWORD version_major, version_minor;   /* 0.0: from the environment */

__attribute__((constructor)) static void init(void)
{
    last_input_ms = now_ms();

    static const char balanced[] = "Balanced";
    schemes7 = calloc(1, sizeof *schemes7);
    schemes7[0].guid = BALANCED;
    schemes7[0].name_size = sizeof balanced * sizeof(WCHAR);
    schemes7[0].name = malloc(schemes7[0].name_size);
    for (size_t i = 0; i < sizeof balanced; i++) ((WCHAR *)schemes7[0].name)[i] = (WCHAR)balanced[i];
    nschemes7 = 1;
    active7 = BALANCED;

    /* XP's scheme 0, "Home/Office Desk": monitor off after 20 min (5 on battery), disks
       after 30 min on battery, standby after 20 min on battery; throttling on battery. */
    WCHAR name[32], desc[64];
    wset(name, 32, "Home/Office Desk");
    wset(desc, 64, "This scheme is suited to most home or desktop computers.");
    schemesxp = calloc(1, sizeof *schemesxp);
    struct schemexp *s = &schemesxp[0];
    s->id = 0; s->has_policy = s->has_proc = 1;
    s->name = wdup(name); s->desc = wdup(desc);
    USER_POWER_POLICY *u = &s->policy.user;
    u->Revision = 1;
    u->IdleDc.Action = 2;                                /* PowerActionSleep */
    u->IdleTimeoutDc = 1200;
    u->IdleSensitivityAc = u->IdleSensitivityDc = 90;
    u->ThrottlePolicyAc = 0; u->ThrottlePolicyDc = 3;    /* none, adaptive */
    u->MaxSleepAc = u->MaxSleepDc = 4;                   /* PowerSystemSleeping3 */
    u->VideoTimeoutAc = 1200; u->VideoTimeoutDc = 300;
    u->SpindownTimeoutDc = 1800;
    u->OptimizeForPowerDc = 1;
    u->FanThrottleToleranceAc = u->FanThrottleToleranceDc = 100;
    u->ForcedThrottleAc = u->ForcedThrottleDc = 100;
    MACHINE_POWER_POLICY *m = &s->policy.mach;
    m->Revision = 1;
    m->MinSleepAc = m->MinSleepDc = 2;                   /* PowerSystemSleeping1 */
    m->ReducedLatencySleepAc = m->ReducedLatencySleepDc = 2;
    s->proc.Revision = 1;
    s->proc.ProcessorPolicyAc.Revision = s->proc.ProcessorPolicyDc.Revision = 1;
    s->proc.ProcessorPolicyAc.DynamicThrottle = 0;
    s->proc.ProcessorPolicyDc.DynamicThrottle = 3;
    nschemesxp = 1;
    activexp = 0;

    GLOBAL_USER_POWER_POLICY *g = &global_policy.user;
    g->Revision = 1;
    g->PowerButtonAc.Action = g->PowerButtonDc.Action = 6;   /* PowerActionShutdownOff */
    g->SleepButtonAc.Action = g->SleepButtonDc.Action = 2;   /* PowerActionSleep */
    g->LidCloseDc.Action = 2;
    global_policy.mach.Revision = 1;
    global_policy.mach.LidOpenWakeAc = global_policy.mach.LidOpenWakeDc = 1;  /* PowerSystemWorking */
    global_policy.mach.BroadcastCapacityResolution = 25;
}

static long find7(const GUID *g)
{
    for (size_t i = 0; i < nschemes7; i++)
        if (!memcmp(&schemes7[i].guid, g, sizeof *g)) return (long)i;
    return -1;
}

static struct setting7 *find_setting(struct scheme7 *s, const GUID *sub, const GUID *setting, int add)
{
    for (size_t i = 0; i < s->nv; i++)
        if (!memcmp(&s->v[i].sub, sub, sizeof *sub) && !memcmp(&s->v[i].setting, setting, sizeof *setting))
            return &s->v[i];
    if (!add) return NULL;
    struct setting7 *v = realloc(s->v, (s->nv + 1) * sizeof *v);
    if (!v) return NULL;
    s->v = v;
    v = &s->v[s->nv++];
    memset(v, 0, sizeof *v);
    v->sub = *sub; v->setting = *setting;
    return v;
}

static struct schemexp *findxp(UINT id, int add)
{
    for (size_t i = 0; i < nschemesxp; i++)
        if (schemesxp[i].id == id) return &schemesxp[i];
    if (!add) return NULL;
    struct schemexp *s = realloc(schemesxp, (nschemesxp + 1) * sizeof *s);
    if (!s) return NULL;
    schemesxp = s;
    s = &schemesxp[nschemesxp++];
    memset(s, 0, sizeof *s);
    s->id = id;
    return s;
}

/* ---- powrprof.dll: Windows 7 schemes --------------------------------------------------- */

/* The GUID returned is allocated here; the caller frees it (LocalFree on Windows,
   Marshal.FreeHGlobal, which is free() on Linux). */
API DWORD PowerGetActiveScheme(HANDLE root, GUID **active)
{
    (void)root;
    if (!active) return ERROR_INVALID_PARAMETER;
    GUID *g = malloc(sizeof *g);
    if (!g) return ERROR_NOT_ENOUGH_MEMORY;
    LOCK(); *g = active7; UNLOCK();
    *active = g;
    return ERROR_SUCCESS;
}

API DWORD PowerSetActiveScheme(HANDLE root, const GUID *scheme)
{
    (void)root;
    if (!scheme) return ERROR_INVALID_PARAMETER;
    DWORD r = ERROR_FILE_NOT_FOUND;
    LOCK();
    if (find7(scheme) >= 0) { active7 = *scheme; active7_pending = 0; r = ERROR_SUCCESS; }
    UNLOCK();
    return r;
}

/* Copies the source's name and values under the GUID *dest names. A new GUID chosen here
   (a NULL *dest) is not offered: the back end always names its own. */
API DWORD PowerDuplicateScheme(HANDLE root, const GUID *source, GUID **dest)
{
    (void)root;
    if (!source || !dest) return ERROR_INVALID_PARAMETER;
    if (!*dest) return ERROR_CALL_NOT_IMPLEMENTED;
    GUID g = **dest;
    DWORD r = ERROR_SUCCESS;
    LOCK();
    long src = find7(source);
    struct scheme7 *all = NULL, *s;
    if (src < 0) r = ERROR_FILE_NOT_FOUND;
    else if (find7(&g) >= 0) r = ERROR_ALREADY_EXISTS;
    else if (!(all = realloc(schemes7, (nschemes7 + 1) * sizeof *all))) r = ERROR_NOT_ENOUGH_MEMORY;
    else {
        schemes7 = all;
        s = &schemes7[nschemes7];
        const struct scheme7 *from = &schemes7[src];
        s->guid = g;
        s->name_size = from->name_size;
        s->nv = from->nv;
        s->name = malloc(from->name_size);
        s->v = malloc(from->nv ? from->nv * sizeof *s->v : 1);
        if (!s->name || !s->v) { free(s->name); free(s->v); r = ERROR_NOT_ENOUGH_MEMORY; }
        else {
            memcpy(s->name, from->name, from->name_size);
            if (from->nv) memcpy(s->v, from->v, from->nv * sizeof *s->v);
            nschemes7++;
        }
    }
    UNLOCK();
    return r;
}

API DWORD PowerDeleteScheme(HANDLE root, const GUID *scheme)
{
    (void)root;
    if (!scheme) return ERROR_INVALID_PARAMETER;
    DWORD r = ERROR_SUCCESS;
    LOCK();
    long i = find7(scheme);
    if (i < 0) r = ERROR_FILE_NOT_FOUND;
    else if (!memcmp(scheme, &active7, sizeof active7)) r = ERROR_ACCESS_DENIED;
    else {
        free(schemes7[i].name);
        free(schemes7[i].v);
        schemes7[i] = schemes7[--nschemes7];
    }
    UNLOCK();
    return r;
}

/* Names are kept for schemes only; a subgroup's or setting's name is not kept here. */
API DWORD PowerReadFriendlyName(HANDLE root, const GUID *scheme, const GUID *sub,
                                const GUID *setting, uint8_t *buffer, DWORD *size)
{
    (void)root;
    if (!scheme || !size) return ERROR_INVALID_PARAMETER;
    if (sub || setting) return ERROR_CALL_NOT_IMPLEMENTED;
    DWORD r = ERROR_SUCCESS;
    LOCK();
    long i = find7(scheme);
    if (i < 0) r = ERROR_FILE_NOT_FOUND;
    else {
        DWORD need = schemes7[i].name_size;
        if (buffer && *size < need) r = ERROR_MORE_DATA;
        else if (buffer) memcpy(buffer, schemes7[i].name, need);
        *size = need;
    }
    UNLOCK();
    return r;
}

/* The buffer holds a UTF-16 name of size bytes; it is kept with a terminating NUL. */
API DWORD PowerWriteFriendlyName(HANDLE root, const GUID *scheme, const GUID *sub,
                                 const GUID *setting, const uint8_t *buffer, DWORD size)
{
    (void)root;
    if (!scheme || (!buffer && size)) return ERROR_INVALID_PARAMETER;
    if (sub || setting) return ERROR_CALL_NOT_IMPLEMENTED;
    DWORD n = size / sizeof(WCHAR);
    WCHAR *name = malloc((n + 1) * sizeof(WCHAR));
    if (!name) return ERROR_NOT_ENOUGH_MEMORY;
    if (n) memcpy(name, buffer, n * sizeof(WCHAR));
    name[n] = 0;
    DWORD r = ERROR_SUCCESS;
    LOCK();
    long i = find7(scheme);
    if (i < 0) { r = ERROR_FILE_NOT_FOUND; free(name); }
    else {
        free(schemes7[i].name);
        schemes7[i].name = (uint8_t *)name;
        schemes7[i].name_size = (DWORD)((wlen(name) + 1) * sizeof(WCHAR));
    }
    UNLOCK();
    return r;
}

API DWORD PowerReadACValueIndex(HANDLE root, const GUID *scheme, const GUID *sub,
                                const GUID *setting, DWORD *value)
{
    (void)root;
    if (!scheme || !sub || !setting || !value) return ERROR_INVALID_PARAMETER;
    DWORD r = ERROR_FILE_NOT_FOUND;
    LOCK();
    long i = find7(scheme);
    struct setting7 *v = i < 0 ? NULL : find_setting(&schemes7[i], sub, setting, 0);
    if (v && v->has_ac) { *value = v->ac; r = ERROR_SUCCESS; }
    UNLOCK();
    return r;
}

static DWORD write_value(const GUID *scheme, const GUID *sub, const GUID *setting, DWORD value, int dc)
{
    if (!scheme || !sub || !setting) return ERROR_INVALID_PARAMETER;
    DWORD r = ERROR_SUCCESS;
    LOCK();
    long i = find7(scheme);
    struct setting7 *v = i < 0 ? NULL : find_setting(&schemes7[i], sub, setting, 1);
    if (i < 0) r = ERROR_FILE_NOT_FOUND;
    else if (!v) r = ERROR_NOT_ENOUGH_MEMORY;
    else if (dc) { v->dc = value; v->has_dc = 1; }
    else { v->ac = value; v->has_ac = 1; }
    if (v && !memcmp(scheme, &active7, sizeof active7)) active7_pending = 1;
    UNLOCK();
    return r;
}

API DWORD PowerWriteACValueIndex(HANDLE root, const GUID *scheme, const GUID *sub,
                                 const GUID *setting, DWORD value)
{
    (void)root;
    return write_value(scheme, sub, setting, value, 0);
}

API DWORD PowerWriteDCValueIndex(HANDLE root, const GUID *scheme, const GUID *sub,
                                 const GUID *setting, DWORD value)
{
    (void)root;
    return write_value(scheme, sub, setting, value, 1);
}

/* ---- powrprof.dll: both systems -------------------------------------------------------- */

/* Hibernation is allowed when this machine's kernel offers it. */
API BOOLEAN IsPwrHibernateAllowed(void)
{
    char buf[256] = "";
    FILE *f = fopen("/sys/power/state", "r");
    if (f) { if (!fgets(buf, sizeof buf, f)) buf[0] = 0; fclose(f); }
    errno = 0;
    return strstr(buf, "disk") != NULL;
}

/* Recorded, never carried out. Needs the shutdown privilege enabled. */
API BOOLEAN SetSuspendState(BOOLEAN hibernate, BOOLEAN force_critical, BOOLEAN disable_wake_event)
{
    (void)force_critical; (void)disable_wake_event;
    int ok;
    LOCK();
    ok = shutdown_enabled;
    if (ok) { suspend_count++; suspend_last_hibernate = hibernate != 0; }
    UNLOCK();
    return ok ? 1 : FAIL(ERROR_PRIVILEGE_NOT_HELD, 0);
}

/* ---- powrprof.dll: XP schemes and global policy ---------------------------------------- */

API BOOLEAN GetCurrentPowerPolicies(GLOBAL_POWER_POLICY *global, POWER_POLICY *policy)
{
    LOCK();
    struct schemexp *s = findxp(activexp, 0);
    if (s && global) *global = global_policy;
    if (s && policy) *policy = s->policy;
    UNLOCK();
    return s ? 1 : FAIL(ERROR_FILE_NOT_FOUND, 0);
}

/* Non-NULL policies replace the global policy and the scheme's policy before it is made active. */
API BOOLEAN SetActivePwrScheme(UINT id, const GLOBAL_POWER_POLICY *global, const POWER_POLICY *policy)
{
    LOCK();
    struct schemexp *s = findxp(id, 0);
    int ok = s && s->has_policy;
    if (ok) {
        if (global) global_policy = *global;
        if (policy) s->policy = *policy;
        activexp = id;
    }
    UNLOCK();
    return ok ? 1 : FAIL(ERROR_FILE_NOT_FOUND, 0);
}

API BOOLEAN ReadPwrScheme(UINT id, POWER_POLICY *policy)
{
    if (!policy) return FAIL(ERROR_INVALID_PARAMETER, 0);
    LOCK();
    struct schemexp *s = findxp(id, 0);
    int ok = s && s->has_policy;
    if (ok) *policy = s->policy;
    UNLOCK();
    return ok ? 1 : FAIL(ERROR_FILE_NOT_FOUND, 0);
}

/* Replaces the scheme of that index, or creates it. */
API BOOLEAN WritePwrScheme(UINT *id, const WCHAR *name, const WCHAR *description, const POWER_POLICY *policy)
{
    if (!id || !policy) return FAIL(ERROR_INVALID_PARAMETER, 0);
    WCHAR *n = wdup(name), *d = wdup(description);
    LOCK();
    struct schemexp *s = n && d ? findxp(*id, 1) : NULL;
    if (s) {
        free(s->name); free(s->desc);
        s->name = n; s->desc = d;
        s->policy = *policy;
        s->has_policy = 1;
    }
    UNLOCK();
    if (!s) { free(n); free(d); return FAIL(ERROR_NOT_ENOUGH_MEMORY, 0); }
    return 1;
}

API BOOLEAN DeletePwrScheme(UINT id)
{
    DWORD err = 0;
    LOCK();
    struct schemexp *s = findxp(id, 0);
    if (!s || !s->has_policy) err = ERROR_FILE_NOT_FOUND;
    else if (id == activexp) err = ERROR_ACCESS_DENIED;
    else {
        free(s->name); free(s->desc);
        *s = schemesxp[--nschemesxp];
    }
    UNLOCK();
    return err ? FAIL(err, 0) : 1;
}

API BOOLEAN ReadGlobalPwrPolicy(GLOBAL_POWER_POLICY *global)
{
    if (!global) return FAIL(ERROR_INVALID_PARAMETER, 0);
    LOCK(); *global = global_policy; UNLOCK();
    return 1;
}

API BOOLEAN WriteGlobalPwrPolicy(const GLOBAL_POWER_POLICY *global)
{
    if (!global) return FAIL(ERROR_INVALID_PARAMETER, 0);
    LOCK(); global_policy = *global; UNLOCK();
    return 1;
}

API BOOLEAN ReadProcessorPwrScheme(UINT id, MACHINE_PROCESSOR_POWER_POLICY *policy)
{
    if (!policy) return FAIL(ERROR_INVALID_PARAMETER, 0);
    LOCK();
    struct schemexp *s = findxp(id, 0);
    int ok = s && s->has_proc;
    if (ok) *policy = s->proc;
    UNLOCK();
    return ok ? 1 : FAIL(ERROR_FILE_NOT_FOUND, 0);
}

API BOOLEAN WriteProcessorPwrScheme(UINT id, const MACHINE_PROCESSOR_POWER_POLICY *policy)
{
    if (!policy) return FAIL(ERROR_INVALID_PARAMETER, 0);
    LOCK();
    struct schemexp *s = findxp(id, 1);
    if (s) { s->proc = *policy; s->has_proc = 1; }
    UNLOCK();
    return s ? 1 : FAIL(ERROR_NOT_ENOUGH_MEMORY, 0);
}

/* ---- dxva2.dll and user32.dll: the one monitor ----------------------------------------- */

#define MONITOR_DEFAULTTONULL 0

/* There are no windows here: a window lies on no monitor, so only the default is answered. */
API HANDLE MonitorFromWindow(HANDLE hwnd, DWORD flags)
{
    (void)hwnd;
    return flags == MONITOR_DEFAULTTONULL ? NULL : THE_MONITOR;
}

API BOOL GetNumberOfPhysicalMonitorsFromHMONITOR(HANDLE monitor, DWORD *count)
{
    if (monitor != THE_MONITOR) return FAIL(ERROR_INVALID_HANDLE, 0);
    if (!count) return FAIL(ERROR_INVALID_PARAMETER, 0);
    *count = 1;
    return 1;
}

API BOOL GetPhysicalMonitorsFromHMONITOR(HANDLE monitor, DWORD size, PHYSICAL_MONITOR *monitors)
{
    if (monitor != THE_MONITOR) return FAIL(ERROR_INVALID_HANDLE, 0);
    if (!monitors || size < 1) return FAIL(ERROR_INVALID_PARAMETER, 0);
    monitors[0].hPhysicalMonitor = THE_PHYSICAL_MONITOR;
    wset(monitors[0].szPhysicalMonitorDescription, 128, "Generic PnP Monitor");
    return 1;
}

API BOOL DestroyPhysicalMonitors(DWORD size, PHYSICAL_MONITOR *monitors)
{
    if (!monitors || size < 1) return FAIL(ERROR_INVALID_PARAMETER, 0);
    for (DWORD i = 0; i < size; i++)
        if (monitors[i].hPhysicalMonitor != THE_PHYSICAL_MONITOR) return FAIL(ERROR_INVALID_HANDLE, 0);
    return 1;
}

API BOOL GetMonitorBrightness(HANDLE monitor, DWORD *minimum, DWORD *current, DWORD *maximum)
{
    if (monitor != THE_PHYSICAL_MONITOR) return FAIL(ERROR_INVALID_HANDLE, 0);
    if (!minimum || !current || !maximum) return FAIL(ERROR_INVALID_PARAMETER, 0);
    LOCK();
    *minimum = bright_min; *current = bright_cur; *maximum = bright_max;
    UNLOCK();
    return 1;
}

API BOOL SetMonitorBrightness(HANDLE monitor, DWORD brightness)
{
    if (monitor != THE_PHYSICAL_MONITOR) return FAIL(ERROR_INVALID_HANDLE, 0);
    if (brightness < bright_min || brightness > bright_max) return FAIL(ERROR_INVALID_PARAMETER, 0);
    LOCK(); bright_cur = brightness; UNLOCK();
    return 1;
}

/* ---- user32.dll: windows, input, exit -------------------------------------------------- */

/* There are no windows here: every handle names a window that does not exist. */
API BOOL ShowWindow(HANDLE hwnd, int show) { (void)hwnd; (void)show; return FAIL(ERROR_INVALID_WINDOW_HANDLE, 0); }
API HANDLE SetActiveWindow(HANDLE hwnd) { (void)hwnd; return FAIL(ERROR_INVALID_WINDOW_HANDLE, NULL); }
API BOOL SetForegroundWindow(HANDLE hwnd) { (void)hwnd; return FAIL(ERROR_INVALID_WINDOW_HANDLE, 0); }

API BOOL GetLastInputInfo(LASTINPUTINFO *info)
{
    if (!info || info->cbSize != sizeof *info) return FAIL(ERROR_INVALID_PARAMETER, 0);
    LOCK(); info->dwTime = (DWORD)last_input_ms; UNLOCK();
    return 1;
}

#define EWX_SHUTDOWN 0x1
#define EWX_REBOOT 0x2
#define EWX_POWEROFF 0x8

/* Recorded, never carried out. Shutting down or restarting needs the shutdown privilege
   enabled; logging off does not. */
API BOOL ExitWindowsEx(UINT flags, DWORD reason)
{
    (void)reason;
    int ok;
    LOCK();
    ok = !(flags & (EWX_SHUTDOWN | EWX_REBOOT | EWX_POWEROFF)) || shutdown_enabled;
    if (ok) { exit_count++; exit_last_flags = flags; }
    UNLOCK();
    return ok ? 1 : FAIL(ERROR_PRIVILEGE_NOT_HELD, 0);
}

/* ---- kernel32.dll ---------------------------------------------------------------------- */

static void version(DWORD *major, DWORD *minor)
{
    LOCK(); *major = version_major; *minor = version_minor; UNLOCK();
    if (*major) return;
    const char *env = getenv("WIN32STUB_VERSION");
    if (!env || sscanf(env, "%u.%u", major, minor) != 2 || !*major) { *major = 6; *minor = 1; }
}

/* Fills an OSVERSIONINFOW, the record the back end passes. */
API BOOL GetVersionExW(OSVERSIONINFOW *info)
{
    if (!info) return FAIL(ERROR_INVALID_PARAMETER, 0);
    DWORD size = info->dwOSVersionInfoSize;
    if (size != sizeof *info) return FAIL(ERROR_INSUFFICIENT_BUFFER, 0);
    DWORD major, minor, build = 0, sp = 0;
    version(&major, &minor);
    if (major == 5 && minor == 1) { build = 2600; sp = 3; }
    else if (major == 6 && minor == 1) { build = 7601; sp = 1; }
    memset(info, 0, size);
    info->dwOSVersionInfoSize = size;
    info->dwMajorVersion = major;
    info->dwMinorVersion = minor;
    info->dwBuildNumber = build;
    info->dwPlatformId = 2;                          /* VER_PLATFORM_WIN32_NT */
    if (sp) {
        char csd[16];
        snprintf(csd, sizeof csd, "Service Pack %u", sp);
        wset(info->szCSDVersion, 128, csd);
    }
    errno = 0;
    return 1;
}

static void to_filetime(FILETIME *ft, unsigned long long ticks, unsigned long long hz)
{
    unsigned long long t = ticks / hz * 10000000ULL + ticks % hz * 10000000ULL / hz;
    ft->dwLowDateTime = (DWORD)t;
    ft->dwHighDateTime = (DWORD)(t >> 32);
}

/* Times summed over all processors, from /proc/stat. As on Windows, kernel time includes
   idle time. */
API BOOL GetSystemTimes(FILETIME *idle, FILETIME *kernel, FILETIME *user)
{
    unsigned long long us = 0, ni = 0, sy = 0, id = 0, io = 0, irq = 0, sirq = 0;
    FILE *f = fopen("/proc/stat", "r");
    int n = f ? fscanf(f, "cpu %llu %llu %llu %llu %llu %llu %llu", &us, &ni, &sy, &id, &io, &irq, &sirq) : 0;
    if (f) fclose(f);
    long hz = sysconf(_SC_CLK_TCK);
    if (n < 4 || hz <= 0) return FAIL(ERROR_FILE_NOT_FOUND, 0);
    if (idle) to_filetime(idle, id + io, (unsigned long long)hz);
    if (kernel) to_filetime(kernel, sy + irq + sirq + id + io, (unsigned long long)hz);
    if (user) to_filetime(user, us + ni, (unsigned long long)hz);
    errno = 0;
    return 1;
}

API DWORD GetTickCount(void) { return (DWORD)now_ms(); }

API HANDLE GetCurrentProcess(void) { return PSEUDO_PROCESS; }

/* Closes token handles; the process pseudo-handle needs no closing. */
API BOOL CloseHandle(HANDLE handle)
{
    if (handle == PSEUDO_PROCESS) return 1;
    int ok;
    LOCK();
    ok = token(handle) != 0;
    if (ok) token_access[((uintptr_t)handle - 0x1000) / 4] = 0;
    UNLOCK();
    return ok ? 1 : FAIL(ERROR_INVALID_HANDLE, 0);
}

/* ---- advapi32.dll ---------------------------------------------------------------------- */

API BOOL OpenProcessToken(HANDLE process, DWORD access, HANDLE *handle)
{
    if (process != PSEUDO_PROCESS) return FAIL(ERROR_INVALID_HANDLE, 0);
    if (!handle || !access) return FAIL(ERROR_INVALID_PARAMETER, 0);
    size_t i;
    LOCK();
    for (i = 0; i < MAX_TOKENS && token_access[i]; i++) {}
    if (i < MAX_TOKENS) token_access[i] = access;
    UNLOCK();
    if (i == MAX_TOKENS) return FAIL(ERROR_NOT_ENOUGH_MEMORY, 0);
    *handle = (HANDLE)(uintptr_t)(0x1000 + 4 * i);
    return 1;
}

/* This machine knows one privilege by name: the shutdown privilege. */
API BOOL LookupPrivilegeValueW(const WCHAR *system, const WCHAR *name, LUID *luid)
{
    static const char want[] = "seshutdownprivilege";
    if (system && system[0]) return FAIL(RPC_S_SERVER_UNAVAILABLE, 0);
    if (!name || !luid) return FAIL(ERROR_INVALID_PARAMETER, 0);
    size_t i = 0;
    for (; want[i]; i++) {
        WCHAR c = name[i];
        if (c >= 'A' && c <= 'Z') c = (WCHAR)(c - 'A' + 'a');
        if (c != (WCHAR)want[i]) break;
    }
    if (want[i] || name[i]) return FAIL(ERROR_NO_SUCH_PRIVILEGE, 0);
    luid->LowPart = SE_SHUTDOWN_PRIVILEGE;
    luid->HighPart = 0;
    return 1;
}

/* The process token holds the shutdown privilege (disabled until enabled here) and no other;
   asking for another leaves ERROR_NOT_ALL_ASSIGNED, as Windows does. */
API BOOL AdjustTokenPrivileges(HANDLE handle, BOOL disable_all, const TOKEN_PRIVILEGES *state,
                               DWORD length, TOKEN_PRIVILEGES *previous, DWORD *return_length)
{
    DWORD access;
    LOCK(); access = token(handle); UNLOCK();
    if (!access) return FAIL(ERROR_INVALID_HANDLE, 0);
    if (!(access & TOKEN_ADJUST_PRIVILEGES) || (previous && !(access & TOKEN_QUERY)))
        return FAIL(ERROR_ACCESS_DENIED, 0);
    if ((!disable_all && !state) || (previous && !return_length)) return FAIL(ERROR_INVALID_PARAMETER, 0);
    int touches = disable_all, others = 0, enable = 0;
    for (DWORD i = 0; !disable_all && i < state->PrivilegeCount; i++) {
        const LUID_AND_ATTRIBUTES *p = &state->Privileges[i];
        if (p->Luid.LowPart == SE_SHUTDOWN_PRIVILEGE && p->Luid.HighPart == 0) {
            touches = 1;
            enable = (p->Attributes & SE_PRIVILEGE_ENABLED) != 0;
        } else others = 1;
    }
    LOCK();
    if (previous) {
        DWORD need = (DWORD)(sizeof(DWORD) + (touches ? sizeof(LUID_AND_ATTRIBUTES) : 0));
        *return_length = need;
        if (length < need) { UNLOCK(); return FAIL(ERROR_INSUFFICIENT_BUFFER, 0); }
        previous->PrivilegeCount = (DWORD)touches;
        if (touches) {
            previous->Privileges[0].Luid.LowPart = SE_SHUTDOWN_PRIVILEGE;
            previous->Privileges[0].Luid.HighPart = 0;
            previous->Privileges[0].Attributes = shutdown_enabled ? SE_PRIVILEGE_ENABLED : 0;
        }
    }
    if (touches) shutdown_enabled = enable;
    UNLOCK();
    errno = others ? ERROR_NOT_ALL_ASSIGNED : ERROR_SUCCESS;
    return 1;
}

#define WinBuiltinAdministratorsSid 26
/* S-1-5-32-544: revision 1, two sub-authorities, authority 5, then 32 and 544. */
static const uint8_t ADMINISTRATORS[16] = { 1, 2, 0, 0, 0, 0, 0, 5, 32, 0, 0, 0, 0x20, 0x02, 0, 0 };

/* Only the SID the back end asks for is known here. */
API BOOL CreateWellKnownSid(int type, const void *domain, uint8_t *sid, DWORD *size)
{
    (void)domain;
    if (!size || type != WinBuiltinAdministratorsSid) return FAIL(ERROR_INVALID_PARAMETER, 0);
    if (!sid || *size < sizeof ADMINISTRATORS) {
        *size = sizeof ADMINISTRATORS;
        return FAIL(ERROR_INSUFFICIENT_BUFFER, 0);
    }
    memcpy(sid, ADMINISTRATORS, sizeof ADMINISTRATORS);
    *size = sizeof ADMINISTRATORS;
    return 1;
}

/* With no token given, the caller's own: an administrator when running as root. A process
   token is a primary token, which Windows refuses here. */
API BOOL CheckTokenMembership(HANDLE handle, const uint8_t *sid, BOOL *member)
{
    if (handle) {
        DWORD access;
        LOCK(); access = token(handle); UNLOCK();
        return FAIL(access ? ERROR_NO_IMPERSONATION_TOKEN : ERROR_INVALID_HANDLE, 0);
    }
    if (!sid || !member || sid[0] != 1 || sid[1] > 15) return FAIL(ERROR_INVALID_PARAMETER, 0);
    *member = !memcmp(sid, ADMINISTRATORS, sizeof ADMINISTRATORS) && geteuid() == 0;
    return 1;
}

/* No registry is kept here: every value is missing. */
API int32_t RegGetValueW(HANDLE key, const WCHAR *sub_key, const WCHAR *value, DWORD flags,
                         DWORD *type, void *data, DWORD *size)
{
    (void)key; (void)sub_key; (void)value; (void)type; (void)data; (void)size;
    if (!(flags & 0xffff)) return ERROR_INVALID_PARAMETER;   /* no RRF_RT_* type asked for */
    return ERROR_FILE_NOT_FOUND;
}

/* ---- the stand-in's own calls, for the tests ------------------------------------------- */

/* How many ExitWindowsEx requests were recorded; *last_flags (if not NULL) gets the flags
   of the last one. */
API uint32_t stub_exit_requests(uint32_t *last_flags)
{
    LOCK();
    uint32_t n = exit_count;
    if (last_flags) *last_flags = exit_last_flags;
    UNLOCK();
    return n;
}

/* How many SetSuspendState requests were recorded; *last_hibernate (if not NULL) gets 1 when
   the last one asked for hibernation, 0 for sleep. */
API uint32_t stub_suspend_requests(int32_t *last_hibernate)
{
    LOCK();
    uint32_t n = suspend_count;
    if (last_hibernate) *last_hibernate = suspend_last_hibernate;
    UNLOCK();
    return n;
}

/* 1 when values written to the active scheme are not in effect yet: Windows puts them into
   effect when the scheme is made active again. */
API int32_t stub_active_scheme_pending(void)
{
    LOCK(); int32_t pending = active7_pending; UNLOCK();
    return pending;
}

/* The user's last input was this many seconds ago. */
API void stub_user_input(uint32_t seconds_ago)
{
    LOCK(); last_input_ms = now_ms() - (uint64_t)seconds_ago * 1000; UNLOCK();
}

/* The version that GetVersionExW reports from now on (5, 1 for XP; 6, 1 for Windows 7);
   0, 0 goes back to WIN32STUB_VERSION. */
API void stub_set_version(uint32_t major, uint32_t minor)
{
    LOCK(); version_major = major; version_minor = minor; UNLOCK();
}
