/*
 * Stand-in for the native licence-manager library FlexAPIcpp that 017 (nodedV2) calls through
 * FlexAPI.cs. It stands in for a licence server, so it always refuses: every checkout fails with
 * error code 1 (FlexAPI.eResult.Error) and a message that _getLastErrMsg returns; it holds no
 * features (configs, users and the feature list come back empty). Handles are small integers,
 * the host id comes from this machine (its network hardware address), _checkLMGRDConnection
 * tells whether a process named lmgrd runs, and _registerLogCallback keeps a callback that is
 * told of each call.
 * Built by 017_IxlevikLicensing/nodedV2.csproj with gcc into libFlexAPIcpp.so beside nodedV2.exe.
 */
#include <dirent.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define MAX_HANDLES 256
#define MSG_LEN 512

typedef void (*log_callback)(const char *text);

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
static int g_used[MAX_HANDLES];                /* 1 while the handle is open */
static char g_msg[MAX_HANDLES][MSG_LEN];       /* last error message of each handle */
static char g_badHandleMsg[MSG_LEN];
static char g_hostId[32];
static char g_vendorString[MSG_LEN];
static log_callback g_log;
static const char *g_emptyList[1] = { NULL };

static void trace(const char *fmt, ...)
{
    char text[MSG_LEN];
    va_list args;
    log_callback cb = g_log;
    if (cb == NULL)
        return;
    va_start(args, fmt);
    vsnprintf(text, sizeof text, fmt, args);
    va_end(args);
    cb(text);
}

static int valid(long handle)
{
    return handle > 0 && handle < MAX_HANDLES && g_used[handle];
}

/* Sets the handle's last error message (or the shared one for an unknown handle). */
static void set_msg(long handle, const char *fmt, ...)
{
    va_list args;
    char *dst = valid(handle) ? g_msg[handle] : g_badHandleMsg;
    va_start(args, fmt);
    vsnprintf(dst, MSG_LEN, fmt, args);
    va_end(args);
}

static int check_handle(long handle, const char *call)
{
    if (valid(handle))
        return 1;
    set_msg(handle, "%s: invalid licence handle %ld", call, handle);
    return 0;
}

/* The host id: the hardware address of the first network interface (by name) other than
   loopback, without colons; gethostid() where there is none. */
const char *_getHostId(void)
{
    struct dirent **names;
    int i, n = scandir("/sys/class/net", &names, NULL, alphasort);
    pthread_mutex_lock(&g_lock);
    g_hostId[0] = '\0';
    for (i = 0; i < n; i++)
    {
        char path[300], mac[64] = "";
        FILE *f;
        snprintf(path, sizeof path, "/sys/class/net/%s/address", names[i]->d_name);
        if (g_hostId[0] == '\0' && strcmp(names[i]->d_name, "lo") != 0 && (f = fopen(path, "r")) != NULL)
        {
            if (fgets(mac, sizeof mac, f) != NULL && strcmp(mac, "00:00:00:00:00:00\n") != 0)
            {
                char *src, *dst = g_hostId;
                for (src = mac; *src && *src != '\n' && dst < g_hostId + sizeof g_hostId - 1; src++)
                    if (*src != ':')
                        *dst++ = *src;
                *dst = '\0';
            }
            fclose(f);
        }
        free(names[i]);
    }
    if (n >= 0)
        free(names);
    if (g_hostId[0] == '\0')
        snprintf(g_hostId, sizeof g_hostId, "%08lx", (unsigned long)gethostid() & 0xffffffffUL);
    pthread_mutex_unlock(&g_lock);
    trace("_getHostId() = %s", g_hostId);
    return g_hostId;
}

int _checkLMGRDConnection(void)
{
    int found = 0;
    struct dirent *entry;
    DIR *proc = opendir("/proc");
    while (proc != NULL && !found && (entry = readdir(proc)) != NULL)
    {
        char path[300], name[64] = "";
        FILE *f;
        if (entry->d_name[0] < '0' || entry->d_name[0] > '9')
            continue;
        snprintf(path, sizeof path, "/proc/%s/comm", entry->d_name);
        f = fopen(path, "r");
        if (f == NULL)
            continue;
        if (fgets(name, sizeof name, f) != NULL)
        {
            name[strcspn(name, "\n")] = '\0';
            found = strcmp(name, "lmgrd") == 0;
        }
        fclose(f);
    }
    if (proc != NULL)
        closedir(proc);
    trace("_checkLMGRDConnection() = %d", found);
    return found;
}

void _setVendorId(long handle)
{
    pthread_mutex_lock(&g_lock);
    check_handle(handle, "_setVendorId");
    pthread_mutex_unlock(&g_lock);
    trace("_setVendorId(%ld)", handle);
}

void _setVendorString(const char *name)
{
    pthread_mutex_lock(&g_lock);
    snprintf(g_vendorString, sizeof g_vendorString, "%s", name ? name : "");
    pthread_mutex_unlock(&g_lock);
    trace("_setVendorString(%s)", name ? name : "");
}

long _createHandle(void)
{
    long handle = 0, i;
    pthread_mutex_lock(&g_lock);
    for (i = 1; i < MAX_HANDLES; i++)
    {
        if (!g_used[i])
        {
            g_used[i] = 1;
            g_msg[i][0] = '\0';
            handle = i;
            break;
        }
    }
    pthread_mutex_unlock(&g_lock);
    trace("_createHandle() = %ld", handle);
    return handle;
}

void _releaseHandle(long handle)
{
    pthread_mutex_lock(&g_lock);
    if (check_handle(handle, "_releaseHandle"))
        g_used[handle] = 0;
    pthread_mutex_unlock(&g_lock);
    trace("_releaseHandle(%ld)", handle);
}

int _checkout(long handle, const char *feature, const char *version, int count)
{
    pthread_mutex_lock(&g_lock);
    if (check_handle(handle, "_checkout"))
        set_msg(handle, "Checkout of %d '%s' version %s refused (error 1): this licence server holds no features",
                count, feature ? feature : "", version ? version : "");
    pthread_mutex_unlock(&g_lock);
    trace("_checkout(%ld, %s, %s, %d) = 1", handle, feature ? feature : "", version ? version : "", count);
    return 1;
}

/* Nothing is ever checked out, so a checkin has nothing to return. */
int _checkin1(long handle, const char *feature)
{
    int ok;
    pthread_mutex_lock(&g_lock);
    ok = check_handle(handle, "_checkin1");
    pthread_mutex_unlock(&g_lock);
    trace("_checkin1(%ld, %s) = %d", handle, feature ? feature : "", !ok);
    return !ok;
}

int _checkin2(long handle)
{
    int ok;
    pthread_mutex_lock(&g_lock);
    ok = check_handle(handle, "_checkin2");
    pthread_mutex_unlock(&g_lock);
    trace("_checkin2(%ld) = %d", handle, !ok);
    return !ok;
}

int _setAttribute1(long handle, int attr, const char *value)
{
    int ok;
    pthread_mutex_lock(&g_lock);
    ok = check_handle(handle, "_setAttribute1");
    pthread_mutex_unlock(&g_lock);
    trace("_setAttribute1(%ld, %d, %s) = %d", handle, attr, value ? value : "", !ok);
    return !ok;
}

int _setAttribute2(long handle, int attr, int value)
{
    int ok;
    pthread_mutex_lock(&g_lock);
    ok = check_handle(handle, "_setAttribute2");
    pthread_mutex_unlock(&g_lock);
    trace("_setAttribute2(%ld, %d, %d) = %d", handle, attr, value, !ok);
    return !ok;
}

const char *_getLastErrMsg(long handle)
{
    const char *msg;
    pthread_mutex_lock(&g_lock);
    msg = valid(handle) ? g_msg[handle] : g_badHandleMsg;
    pthread_mutex_unlock(&g_lock);
    trace("_getLastErrMsg(%ld) = %s", handle, msg);
    return msg;
}

/* No config is ever handed out, so no config can be asked about. */
int _getExpireDays(long handle, void *config)
{
    pthread_mutex_lock(&g_lock);
    if (check_handle(handle, "_getExpireDays"))
        set_msg(handle, "_getExpireDays: unknown licence config");
    pthread_mutex_unlock(&g_lock);
    trace("_getExpireDays(%ld, %p) = -1", handle, config);
    return -1;
}

void *_getUserInfos(long handle, const char *feature, int *size)
{
    *size = 0;
    trace("_getUserInfos(%ld, %s) = 0 users", handle, feature ? feature : "");
    return NULL;
}

void *_getConfigs(long handle, const char *feature, int *size)
{
    *size = 0;
    trace("_getConfigs(%ld, %s) = 0 configs", handle, feature ? feature : "");
    return NULL;
}

/* The feature list is a null-terminated array of names: here only the terminator. */
const char **_getFeatureList(long handle)
{
    trace("_getFeatureList(%ld) = 0 features", handle);
    return g_emptyList;
}

void _registerLogCallback(log_callback cb)
{
    g_log = cb;
    trace("_registerLogCallback()");
}
