/*
 * Stand-in for Windows' Native Wifi API (wlanapi.dll), built into libwlanapi.so: a device (the
 * Wi-Fi adapter). Only the functions the service calls. It reports one interface, connected to
 * the network written in the file that DF_WLAN_STATE names, one line "SSID,authentication,cipher,security"
 * (numbers; security 1 on, 0 off), and disconnected when the file is missing or empty. The file
 * is read on every query.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_ENOUGH_MEMORY 8
#define OPCODE_CURRENT_CONNECTION 7
#define STATE_CONNECTED 1
#define STATE_DISCONNECTED 4

typedef struct { uint8_t data[16]; } guid_t;

typedef struct {
    guid_t interface_guid;
    uint16_t description[256];
    int32_t state;
} interface_info_t;

typedef struct {
    uint32_t count;
    uint32_t index;
    interface_info_t items[1];
} interface_list_t;

typedef struct {
    int32_t state;
    int32_t connection_mode;
    uint16_t profile_name[256];
    uint32_t ssid_length;
    uint8_t ssid[32];
    int32_t bss_type;
    uint8_t bssid[6];
    int32_t phy_type;
    uint32_t phy_index;
    uint32_t signal_quality;
    uint32_t rx_rate;
    uint32_t tx_rate;
    int32_t security_enabled;
    int32_t one_x_enabled;
    int32_t auth_algorithm;
    int32_t cipher_algorithm;
} connection_attributes_t;

typedef struct {
    char ssid[33];
    int auth;
    int cipher;
    int security;
} state_t;

static void to_utf16(uint16_t *target, const char *source, size_t size)
{
    size_t i;
    for (i = 0; i + 1 < size && source[i]; i++)
        target[i] = (unsigned char)source[i];
    target[i] = 0;
}

/* Reads the state file; returns 1 when a network is connected. */
static int read_state(state_t *state)
{
    const char *path = getenv("DF_WLAN_STATE");
    char line[256];
    char *field;
    FILE *file;

    if (path == NULL || (file = fopen(path, "r")) == NULL)
        return 0;
    if (fgets(line, sizeof line, file) == NULL) {
        fclose(file);
        return 0;
    }
    fclose(file);

    /* SSID is everything before the last three commas. */
    if ((field = strrchr(line, ',')) == NULL)
        return 0;
    state->security = atoi(field + 1);
    *field = 0;
    if ((field = strrchr(line, ',')) == NULL)
        return 0;
    state->cipher = atoi(field + 1);
    *field = 0;
    if ((field = strrchr(line, ',')) == NULL)
        return 0;
    state->auth = atoi(field + 1);
    *field = 0;
    if (line[0] == 0 || strlen(line) > 32)
        return 0;
    strcpy(state->ssid, line);
    return 1;
}

uint32_t WlanOpenHandle(uint32_t client_version, void *reserved, uint32_t *negotiated_version, void **handle)
{
    static int client;
    if (negotiated_version == NULL || handle == NULL)
        return ERROR_INVALID_PARAMETER;
    *negotiated_version = client_version;
    *handle = &client;
    return ERROR_SUCCESS;
}

uint32_t WlanCloseHandle(void *handle, void *reserved)
{
    return handle == NULL ? ERROR_INVALID_PARAMETER : ERROR_SUCCESS;
}

uint32_t WlanEnumInterfaces(void *handle, void *reserved, interface_list_t **list)
{
    state_t state;
    if (handle == NULL || list == NULL)
        return ERROR_INVALID_PARAMETER;
    if ((*list = calloc(1, sizeof(interface_list_t))) == NULL)
        return ERROR_NOT_ENOUGH_MEMORY;
    (*list)->count = 1;
    (*list)->items[0].interface_guid.data[0] = 1;
    to_utf16((*list)->items[0].description, "Wireless adapter", 256);
    (*list)->items[0].state = read_state(&state) ? STATE_CONNECTED : STATE_DISCONNECTED;
    return ERROR_SUCCESS;
}

uint32_t WlanQueryInterface(void *handle, const guid_t *interface_guid, int32_t opcode, void *reserved,
                            uint32_t *data_size, void **data, int32_t *value_type)
{
    state_t state;
    connection_attributes_t *connection;

    if (handle == NULL || interface_guid == NULL || data_size == NULL || data == NULL)
        return ERROR_INVALID_PARAMETER;
    if (opcode != OPCODE_CURRENT_CONNECTION || !read_state(&state))
        return ERROR_INVALID_PARAMETER;
    if ((connection = calloc(1, sizeof(connection_attributes_t))) == NULL)
        return ERROR_NOT_ENOUGH_MEMORY;

    connection->state = STATE_CONNECTED;
    to_utf16(connection->profile_name, state.ssid, 256);
    connection->ssid_length = (uint32_t)strlen(state.ssid);
    memcpy(connection->ssid, state.ssid, connection->ssid_length);
    connection->security_enabled = state.security;
    connection->auth_algorithm = state.auth;
    connection->cipher_algorithm = state.cipher;

    *data_size = sizeof(connection_attributes_t);
    *data = connection;
    if (value_type != NULL)
        *value_type = 0;
    return ERROR_SUCCESS;
}

void WlanFreeMemory(void *memory)
{
    free(memory);
}
