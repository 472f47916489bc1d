/* Stand-in for kernel32.dll's GetSystemPowerStatus: reads a Linux power-supply folder,
   POWER_SUPPLY_DIR or else /sys/class/power_supply. */
#include <stdio.h>
#include <stdlib.h>

typedef struct {
    unsigned char ACLineStatus, BatteryFlag, BatteryLifePercent, Reserved1;
    int BatteryLifeTime, BatteryFullLifeTime;
} SYSTEM_POWER_STATUS;

static long long readValue(const char *name) {
    const char *dir = getenv("POWER_SUPPLY_DIR");
    char path[4096];
    long long value = -1;
    FILE *file;
    snprintf(path, sizeof path, "%s/%s", dir != NULL ? dir : "/sys/class/power_supply", name);
    if ((file = fopen(path, "r")) != NULL) {
        if (fscanf(file, "%lld", &value) != 1) {
            value = -1;
        }
        fclose(file);
    }
    return value;
}

int GetSystemPowerStatus(SYSTEM_POWER_STATUS *status) {
    long long online = readValue("AC/online"), capacity = readValue("BAT0/capacity");
    long long energy = readValue("BAT0/energy_now"), power = readValue("BAT0/power_now");
    status->ACLineStatus = online < 0 ? 255 : online != 0;
    status->BatteryFlag = capacity < 0 ? 128 : 0;
    status->BatteryLifePercent = capacity < 0 ? 255 : (unsigned char)capacity;
    status->Reserved1 = 0;
    status->BatteryLifeTime = (online == 0 && energy >= 0 && power > 0) ? (int)(energy * 3600 / power) : -1;
    status->BatteryFullLifeTime = -1;
    return 1;
}
