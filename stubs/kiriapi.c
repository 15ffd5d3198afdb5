/* Stand-in for KIRIAPI, the KIRI storage server board's vendor library (KIRIAPI.dll).
   It drives no hardware: the board is a text file, named by KIRIAPI_BOARD or else
   kiri-board.txt in the current directory, read by kiri_open and written back by kiri_close. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

#define OP_SUCCESS 1
#define OP_FAILURE 0
#define INVALID_LOCATION 14
#define INVALID_SPEED 15
#define INVALID_HDD_POWER_VALUE 16
#define INVALID_SYS_ALARM_LED_VALUE 17
#define INVALID_SYS_POWER_LED_VALUE 18
#define INVALID_HDD_ERR_LED_VALUE 19

#define TEMPS 5
#define FANS 3
#define BAYS 12

typedef struct { int location; int temp; } temp_info;
typedef struct { int location; uint32_t speed; } fan_info;
typedef struct { uint16_t model[64]; int slot; int presence; int power; int err; uint32_t capacity; } hdd_info;

typedef struct {
    char path[4096];
    int board, psu, power_led;
    unsigned alarm_led;
    int temp[TEMPS];
    unsigned fan_rpm[FANS];
    int fan_level[FANS];
    int present[BAYS], power[BAYS], err[BAYS], err_led[BAYS];
    unsigned capacity[BAYS];
    char model[BAYS][64];
} board_t;

static int in(int v, int lo, int hi) { return v >= lo && v <= hi; }

int kiri_open(int hw_platform, void **phandle)
{
    const char *path = getenv("KIRIAPI_BOARD");
    char line[256];
    char name[64];
    int i, a, b, c;
    unsigned u, cap;
    board_t *k;
    FILE *f = fopen(path ? path : "kiri-board.txt", "r");
    if (!f)
        return OP_FAILURE;
    k = calloc(1, sizeof *k);
    snprintf(k->path, sizeof k->path, "%s", path ? path : "kiri-board.txt");
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = 0;
        name[0] = 0;
        if (sscanf(line, "board %d", &a) == 1) k->board = a;
        else if (sscanf(line, "psu %d", &a) == 1) k->psu = a;
        else if (sscanf(line, "alarm_led %u", &u) == 1) k->alarm_led = u;
        else if (sscanf(line, "power_led %d", &a) == 1) k->power_led = a;
        else if (sscanf(line, "temp %d %d", &i, &a) == 2 && in(i, 1, TEMPS)) k->temp[i - 1] = a;
        else if (sscanf(line, "fan %d %u %d", &i, &u, &a) == 3 && in(i, 1, FANS)) {
            k->fan_rpm[i - 1] = u;
            k->fan_level[i - 1] = a;
        }
        else if (sscanf(line, "hdd %d %d %d %d %u %63[^\n]", &i, &a, &b, &c, &cap, name) >= 5 && in(i, 1, BAYS)) {
            i--;
            k->present[i] = 1;
            k->power[i] = a;
            k->err[i] = b;
            k->err_led[i] = c;
            k->capacity[i] = cap;
            memcpy(k->model[i], name, sizeof name);
        }
    }
    fclose(f);
    *phandle = k;
    return OP_SUCCESS;
}

int kiri_close(void *handle)
{
    board_t *k = handle;
    int i;
    FILE *f = fopen(k->path, "w");
    if (f) {
        fprintf(f, "board %d\npsu %d\n", k->board, k->psu);
        for (i = 0; i < TEMPS; i++)
            fprintf(f, "temp %d %d\n", i + 1, k->temp[i]);
        for (i = 0; i < FANS; i++)
            fprintf(f, "fan %d %u %d\n", i + 1, k->fan_rpm[i], k->fan_level[i]);
        for (i = 0; i < BAYS; i++)
            if (k->present[i])
                fprintf(f, "hdd %d %d %d %d %u %s\n", i + 1, k->power[i], k->err[i], k->err_led[i], k->capacity[i], k->model[i]);
        fprintf(f, "alarm_led %u\npower_led %d\n", k->alarm_led, k->power_led);
        fclose(f);
    }
    free(k);
    return OP_SUCCESS;
}

int kiri_getBoardID(void *handle, int *platform_id)
{
    *platform_id = ((board_t *)handle)->board;
    return OP_SUCCESS;
}

int kiri_getPSUStatus(void *handle, int *psu_status)
{
    *psu_status = ((board_t *)handle)->psu;
    return OP_SUCCESS;
}

/* The get calls fill every entry in location order: the wrapper always asks for the _ALL location. */
int kiri_getTemperatureInformation(void *handle, int temp_loc, temp_info *buf, int size)
{
    board_t *k = handle;
    int i;
    for (i = 0; i < TEMPS; i++) {
        buf[i].location = i + 1;
        buf[i].temp = k->temp[i];
    }
    return OP_SUCCESS;
}

int kiri_getFanInformation(void *handle, int fan_loc, fan_info *buf, int size)
{
    board_t *k = handle;
    int i;
    for (i = 0; i < FANS; i++) {
        buf[i].location = i + 1;
        buf[i].speed = k->fan_rpm[i] * (5 - k->fan_level[i]) / 5;
    }
    return OP_SUCCESS;
}

int kiri_getHDDInformation(void *handle, int slot_no, hdd_info *buf, int size)
{
    board_t *k = handle;
    int i, j;
    for (i = 0; i < BAYS; i++) {
        memset(&buf[i], 0, sizeof buf[i]);
        buf[i].slot = i + 1;
        if (!k->present[i])
            continue;
        for (j = 0; j < 63 && k->model[i][j]; j++)
            buf[i].model[j] = (unsigned char)k->model[i][j];
        buf[i].presence = 1;
        buf[i].power = k->power[i];
        buf[i].err = k->err[i];
        buf[i].capacity = k->capacity[i];
    }
    return OP_SUCCESS;
}

/* The PWM channel 0-2 drives fan 1-3. */
int kiri_setFanSpeed(void *handle, int fan_loc, int fan_speed)
{
    if (!in(fan_speed, 0, 4))
        return INVALID_SPEED;
    ((board_t *)handle)->fan_level[fan_loc] = fan_speed;
    return OP_SUCCESS;
}

/* Sets one bay, or every present bay for HDD_ALL (0). */
static int set_bays(board_t *k, int slot_no, int *field, int value)
{
    int i;
    if (!in(slot_no, 0, BAYS))
        return INVALID_LOCATION;
    for (i = 0; i < BAYS; i++)
        if (slot_no ? i == slot_no - 1 : k->present[i])
            field[i] = value;
    return OP_SUCCESS;
}

int kiri_setHDDPower(void *handle, int slot_no, int hdd_power)
{
    board_t *k = handle;
    if (!in(hdd_power, 0, 1))
        return INVALID_HDD_POWER_VALUE;
    return set_bays(k, slot_no, k->power, hdd_power);
}

int kiri_setHDDErrLED(void *handle, int slot_no, int hdd_err_led)
{
    board_t *k = handle;
    if (!in(hdd_err_led, 0, 1))
        return INVALID_HDD_ERR_LED_VALUE;
    return set_bays(k, slot_no, k->err_led, hdd_err_led);
}

int kiri_setSYSAlarmLED(void *handle, unsigned sys_alarm_led)
{
    if (sys_alarm_led != 0x000 && sys_alarm_led != 0x100 && sys_alarm_led != 0x200)
        return INVALID_SYS_ALARM_LED_VALUE;
    ((board_t *)handle)->alarm_led = sys_alarm_led;
    return OP_SUCCESS;
}

int kiri_setPowerLED(void *handle, int sys_power_led)
{
    if (!in(sys_power_led, 0, 2))
        return INVALID_SYS_POWER_LED_VALUE;
    ((board_t *)handle)->power_led = sys_power_led;
    return OP_SUCCESS;
}
