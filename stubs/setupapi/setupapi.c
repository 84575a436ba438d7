/*
 * Stand-in for the Windows device manager calls (setupapi.dll) that EnumUSBClassLibrary makes,
 * so that the libraries run on Linux under Mono. It is not Plug and Play: its devices are read
 * from the text file that the environment variable DEVICE_TREE names, read again whenever the
 * variable names another file. Built with gcc into libsetupapi.so beside the assemblies that
 * call it; Mono loads that file for "setupapi.dll". Strings are UTF-8, as Mono marshals them.
 *
 * One devnode a line, in the order in which children are walked, fields separated by '|':
 *   instance id | parent instance id (empty for a root) | service | setup class name |
 *   setup class GUID | hardware IDs, separated by ',' | device description | driver key |
 *   1 when present, else 0 | optionally, the description it takes when installed again
 * Blank lines and lines that start with '#' are skipped. A devnode's handle is its number among
 * the devnodes, from 1.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <time.h>

#define CR_SUCCESS 0x00
#define CR_INVALID_DEVNODE 0x05
#define CR_NO_SUCH_DEVNODE 0x0D
#define CR_BUFFER_SMALL 0x1A

#define DIGCF_PRESENT 0x02
#define DIGCF_ALLCLASSES 0x04
#define DIGCF_DEVICEINTERFACE 0x10

#define SPDRP_DEVICEDESC 0x00
#define SPDRP_HARDWAREID 0x01
#define SPDRP_SERVICE 0x04
#define SPDRP_CLASS 0x07
#define SPDRP_CLASSGUID 0x08
#define SPDRP_DRIVER 0x09
#define SPDRP_ENUMERATOR_NAME 0x16

#define REG_SZ 1
#define REG_MULTI_SZ 7

enum { F_ID, F_PARENT, F_SERVICE, F_CLASS, F_CLASSGUID, F_HWIDS, F_DESC, F_DRIVER, F_PRESENT, F_REINSTALL, F_COUNT };

typedef struct {
    uint32_t Data1;
    uint16_t Data2;
    uint16_t Data3;
    uint8_t Data4[8];
} GUID;

typedef struct {
    uint32_t cbSize;
    GUID ClassGuid;
    uint32_t DevInst;
    void *Reserved;
} SP_DEVINFO_DATA;

typedef struct {
    char *field[F_COUNT];
    int present;
    int removed;
    double back_at;
} devnode;

typedef struct {
    int count;
    int handle[];
} devinfo_set;

static const GUID usb_device_interface = { 0xA5DCBF10, 0x6530, 0x11D2, { 0x90, 0x1F, 0x00, 0xC0, 0x4F, 0xB9, 0x51, 0xED } };

static devnode *nodes;
static int node_count;
static char *loaded_file;

static char *trim(char *s)
{
    while (*s == ' ' || *s == '\t') s++;
    char *end = s + strlen(s);
    while (end > s && (end[-1] == ' ' || end[-1] == '\t' || end[-1] == '\r' || end[-1] == '\n')) end--;
    *end = '\0';
    return s;
}

static void unload(void)
{
    for (int i = 0; i < node_count; i++)
        for (int f = 0; f < F_COUNT; f++)
            free(nodes[i].field[f]);
    free(nodes);
    nodes = NULL;
    node_count = 0;
    free(loaded_file);
    loaded_file = NULL;
}

static double now(void)
{
    struct timespec clock;
    clock_gettime(CLOCK_MONOTONIC, &clock);
    return clock.tv_sec + clock.tv_nsec / 1e9;
}

/* Re-enumerated devnodes whose time has come are present again, with their reinstall descriptions. */
static void settle(void)
{
    for (int i = 0; i < node_count; i++) {
        devnode *node = &nodes[i];
        if (node->back_at != 0 && node->back_at <= now()) {
            node->back_at = 0;
            node->present = 1;
            if (node->field[F_REINSTALL][0] != '\0') {
                free(node->field[F_DESC]);
                node->field[F_DESC] = strdup(node->field[F_REINSTALL]);
            }
        }
    }
}

/* Reads the tree again when DEVICE_TREE names another file than the one loaded. */
static void load(void)
{
    settle();
    const char *path = getenv("DEVICE_TREE");
    if (path == NULL || (loaded_file != NULL && strcmp(path, loaded_file) == 0))
        return;
    unload();
    loaded_file = strdup(path);

    FILE *file = fopen(path, "r");
    if (file == NULL)
        return;
    char line[4096];
    while (fgets(line, sizeof line, file) != NULL) {
        char *text = trim(line);
        if (*text == '\0' || *text == '#')
            continue;
        nodes = realloc(nodes, (node_count + 1) * sizeof *nodes);
        devnode *node = &nodes[node_count++];
        for (int f = 0; f < F_COUNT; f++) {
            char *bar = strchr(text, '|');
            if (bar != NULL)
                *bar = '\0';
            node->field[f] = strdup(trim(text));
            text = bar != NULL ? bar + 1 : text + strlen(text);
        }
        node->present = strcmp(node->field[F_PRESENT], "1") == 0;
        node->removed = 0;
        node->back_at = 0;
    }
    fclose(file);
}

static devnode *node_of(uint32_t handle)
{
    return handle >= 1 && handle <= (uint32_t)node_count ? &nodes[handle - 1] : NULL;
}

static int has_enumerator(const devnode *node, const char *enumerator)
{
    size_t length = strlen(enumerator);
    return strncasecmp(node->field[F_ID], enumerator, length) == 0 && node->field[F_ID][length] == '\\';
}

/* A USB device that is not an interface of a composite device exposes the USB device interface. */
static int has_usb_device_interface(const devnode *node)
{
    return has_enumerator(node, "USB") && strstr(node->field[F_ID], "&MI_") == NULL
        && strstr(node->field[F_ID], "&mi_") == NULL;
}

static GUID parse_guid(const char *text)
{
    GUID guid = { 0 };
    unsigned int d4[8];
    if (*text == '{')
        text++;
    if (sscanf(text, "%8x-%4hx-%4hx-%2x%2x-%2x%2x%2x%2x%2x%2x", &guid.Data1, &guid.Data2, &guid.Data3,
               &d4[0], &d4[1], &d4[2], &d4[3], &d4[4], &d4[5], &d4[6], &d4[7]) == 11)
        for (int i = 0; i < 8; i++)
            guid.Data4[i] = (uint8_t)d4[i];
    return guid;
}

/* Whether the devnode lies somewhere below ancestor. */
static int is_below(int handle, int ancestor)
{
    const char *parent = nodes[handle - 1].field[F_PARENT];
    for (int depth = 0; *parent != '\0' && depth < node_count; depth++) {
        if (strcasecmp(parent, nodes[ancestor - 1].field[F_ID]) == 0)
            return 1;
        int next = 0;
        for (int i = 1; i <= node_count && next == 0; i++)
            if (strcasecmp(nodes[i - 1].field[F_ID], parent) == 0)
                next = i;
        if (next == 0)
            return 0;
        parent = nodes[next - 1].field[F_PARENT];
    }
    return 0;
}

void *SetupDiGetClassDevs(const GUID *classGuid, const char *enumerator, void *hwndParent, uint32_t flags)
{
    (void)hwndParent;
    load();
    devinfo_set *set = malloc(sizeof *set + (node_count + 1) * sizeof(int));
    set->count = 0;
    for (int i = 1; i <= node_count; i++) {
        devnode *node = &nodes[i - 1];
        if ((flags & DIGCF_PRESENT) && !node->present)
            continue;
        if (enumerator != NULL && !has_enumerator(node, enumerator))
            continue;
        if (!(flags & DIGCF_ALLCLASSES)) {
            if (classGuid == NULL)
                continue;
            if (flags & DIGCF_DEVICEINTERFACE) {
                if (memcmp(classGuid, &usb_device_interface, sizeof(GUID)) != 0 || !has_usb_device_interface(node))
                    continue;
            } else {
                GUID setupClass = parse_guid(node->field[F_CLASSGUID]);
                if (memcmp(classGuid, &setupClass, sizeof(GUID)) != 0)
                    continue;
            }
        }
        set->handle[set->count++] = i;
    }
    return set;
}

/* Frees a set that SetupDiGetClassDevs made. */
int SetupDiDestroyDeviceInfoList(devinfo_set *set)
{
    free(set);
    return 1;
}

int SetupDiEnumDeviceInfo(devinfo_set *set, uint32_t index, SP_DEVINFO_DATA *data)
{
    if (index >= (uint32_t)set->count || node_of(set->handle[index]) == NULL)
        return 0;
    data->DevInst = set->handle[index];
    data->ClassGuid = parse_guid(nodes[data->DevInst - 1].field[F_CLASSGUID]);
    return 1;
}

int SetupDiGetDeviceInstanceId(devinfo_set *set, SP_DEVINFO_DATA *data, char *buffer, int size, int *required)
{
    (void)set;
    devnode *node = node_of(data->DevInst);
    if (node == NULL)
        return 0;
    int needed = (int)strlen(node->field[F_ID]) + 1;
    if (required != NULL)
        *required = needed;
    if (buffer == NULL || size < needed)
        return 0;
    memcpy(buffer, node->field[F_ID], needed);
    return 1;
}


int SetupDiGetDeviceRegistryProperty(devinfo_set *set, SP_DEVINFO_DATA *data, uint32_t property,
                                     uint32_t *type, uint8_t *buffer, uint32_t size, uint32_t *required)
{
    (void)set;
    devnode *node = node_of(data->DevInst);
    if (node == NULL)
        return 0;

    char value[4100];
    uint32_t length;
    uint32_t valueType = REG_SZ;
    switch (property) {
    case SPDRP_DEVICEDESC: snprintf(value, sizeof value, "%s", node->field[F_DESC]); break;
    case SPDRP_SERVICE: snprintf(value, sizeof value, "%s", node->field[F_SERVICE]); break;
    case SPDRP_CLASS: snprintf(value, sizeof value, "%s", node->field[F_CLASS]); break;
    case SPDRP_CLASSGUID: snprintf(value, sizeof value, "%s", node->field[F_CLASSGUID]); break;
    case SPDRP_DRIVER: snprintf(value, sizeof value, "%s", node->field[F_DRIVER]); break;
    case SPDRP_ENUMERATOR_NAME: {
        const char *backslash = strchr(node->field[F_ID], '\\');
        size_t n = backslash != NULL ? (size_t)(backslash - node->field[F_ID]) : strlen(node->field[F_ID]);
        snprintf(value, sizeof value, "%.*s", (int)n, node->field[F_ID]);
        break;
    }
    case SPDRP_HARDWAREID:
        valueType = REG_MULTI_SZ;
        snprintf(value, sizeof value, "%s", node->field[F_HWIDS]);
        break;
    default:
        return 0;
    }
    if (value[0] == '\0')
        return 0;

    length = (uint32_t)strlen(value) + 1;
    if (valueType == REG_MULTI_SZ) {
        /* "a,b" becomes "a\0b\0\0". */
        for (char *c = value; *c != '\0'; c++)
            if (*c == ',')
                *c = '\0';
        value[length++] = '\0';
    }
    if (type != NULL)
        *type = valueType;
    if (required != NULL)
        *required = length;
    if (buffer == NULL || size < length)
        return 0;
    memcpy(buffer, value, length);
    return 1;
}


/* The devnode and every devnode below it are no longer present. */
int SetupDiRemoveDevice(devinfo_set *set, SP_DEVINFO_DATA *data)
{
    (void)set;
    if (node_of(data->DevInst) == NULL)
        return 0;
    for (int i = 1; i <= node_count; i++) {
        if (i == (int)data->DevInst || is_below(i, data->DevInst)) {
            if (nodes[i - 1].present)
                nodes[i - 1].removed = 1;
            nodes[i - 1].present = 0;
        }
    }
    return 1;
}

/* The removed devnodes below devInst come back a second and a half later, as Plug and Play
 * installs them again in the background. */
int CM_Reenumerate_DevNode_Ex(uint32_t devInst, uint32_t flags, void *machine)
{
    (void)flags;
    (void)machine;
    load();
    if (node_of(devInst) == NULL)
        return CR_INVALID_DEVNODE;
    for (int i = 1; i <= node_count; i++) {
        devnode *node = &nodes[i - 1];
        if (node->removed && is_below(i, devInst)) {
            node->removed = 0;
            node->back_at = now() + 1.5;
        }
    }
    return CR_SUCCESS;
}

/* The next present devnode after 'after' in file order whose parent is parentId. */
static int next_child(const char *parentId, int after)
{
    for (int i = after + 1; i <= node_count; i++)
        if (nodes[i - 1].present && strcasecmp(nodes[i - 1].field[F_PARENT], parentId) == 0)
            return i;
    return 0;
}

static int answer(uint32_t *result, int handle)
{
    *result = (uint32_t)handle;
    return handle != 0 ? CR_SUCCESS : CR_NO_SUCH_DEVNODE;
}

int CM_Get_Child(uint32_t *child, uint32_t devInst, int flags)
{
    (void)flags;
    load();
    *child = 0;
    devnode *node = node_of(devInst);
    if (node == NULL)
        return CR_INVALID_DEVNODE;
    return answer(child, next_child(node->field[F_ID], 0));
}

int CM_Get_Sibling(uint32_t *sibling, uint32_t devInst, int flags)
{
    (void)flags;
    load();
    *sibling = 0;
    devnode *node = node_of(devInst);
    if (node == NULL)
        return CR_INVALID_DEVNODE;
    return answer(sibling, next_child(node->field[F_PARENT], (int)devInst));
}

int CM_Get_Parent(uint32_t *parent, uint32_t devInst, int flags)
{
    (void)flags;
    load();
    *parent = 0;
    devnode *node = node_of(devInst);
    if (node == NULL)
        return CR_INVALID_DEVNODE;
    int found = 0;
    for (int i = 1; i <= node_count && found == 0 && node->field[F_PARENT][0] != '\0'; i++)
        if (nodes[i - 1].present && strcasecmp(nodes[i - 1].field[F_ID], node->field[F_PARENT]) == 0)
            found = i;
    return answer(parent, found);
}

int CM_Get_Device_ID(uint32_t devInst, char *buffer, int length, int flags)
{
    (void)flags;
    load();
    devnode *node = node_of(devInst);
    if (node == NULL)
        return CR_INVALID_DEVNODE;
    int needed = (int)strlen(node->field[F_ID]) + 1;
    if (buffer == NULL || length < needed)
        return CR_BUFFER_SMALL;
    memcpy(buffer, node->field[F_ID], needed);
    return CR_SUCCESS;
}


int CM_Locate_DevNode(uint32_t *devInst, const char *deviceId, int flags)
{
    (void)flags;
    load();
    *devInst = 0;
    int found = 0;
    for (int i = 1; i <= node_count && found == 0 && deviceId != NULL; i++)
        if (nodes[i - 1].present && strcasecmp(nodes[i - 1].field[F_ID], deviceId) == 0)
            found = i;
    return answer(devInst, found);
}

