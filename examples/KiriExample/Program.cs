/*
 * Top-level program that runs the KiriWrapper calls in sequence. It reads the board id,
 * temperatures, fans, bays and PSU state. It then sends fan, LED and drive-power commands and
 * reads fans and bays again, so the before and after values can be compared. Each call's return
 * code is printed beside its result.
 */
using System;
using KiriWrapperLibrary;

KiriWrapper kiri = new KiriWrapper();

// The wrapper fills this through ref, and the int is cast to KIRI_HW_PLATFORM only for display.
int id = -1;
Console.WriteLine("getBoardId: " + kiri.getBoardId(ref id) + ", board " + (KIRI_HW_PLATFORM)id);

// The empty arrays are placeholders that the get calls replace through ref, so a loop prints
// nothing if a call leaves its array untouched.
KIRI_TEMP_INFORMATION[] temps = new KIRI_TEMP_INFORMATION[0];
Console.WriteLine("getTemperatureInformation: " + kiri.getTemperatureInformation(ref temps));
foreach (KIRI_TEMP_INFORMATION t in temps)
{
    Console.WriteLine("  " + t.location + ": " + t.temp + " C");
}

PrintFansAndBays();

KIRI_PSU_STATUS psu = KIRI_PSU_STATUS.PSU_UNKNOW;
Console.WriteLine("getPsuStatus: " + kiri.getPsuStatus(ref psu) + ", " + psu);

Console.WriteLine("setFanSpeed(FS_FULL): " + kiri.setFanSpeed(KIRI_FAN_SPEED.FS_FULL));
Console.WriteLine("setHddErrLed(HDD3, HDD_ERR_LED_OFF): " + kiri.setHddErrLed(KIRI_HDD_LOCATION.HDD3, KIRI_HDD_ERR_LED.HDD_ERR_LED_OFF));
Console.WriteLine("setSYSAlarmLED(SYSAlarmLED_HW_BLINKING): " + kiri.setSYSAlarmLED(KiriWrapper.SYSAlarmLED_HW_BLINKING));
Console.WriteLine("setPowerLED(SYS_POWER_LED_BLINK): " + kiri.setPowerLED(KIRI_SYS_POWER_LED.SYS_POWER_LED_BLINK));
Console.WriteLine("setHddPower(HDD3, HDD_POWER_OFF): " + kiri.setHddPower(KIRI_HDD_LOCATION.HDD3, KIRI_HDD_POWER.HDD_POWER_OFF));

PrintFansAndBays();

// This local function captures kiri, and top-level statements allow it to be called above its
// declaration.
void PrintFansAndBays()
{
    KIRI_FAN_SPD_INFORMATION[] fans = new KIRI_FAN_SPD_INFORMATION[0];
    Console.WriteLine("getFanInformation: " + kiri.getFanInformation(ref fans));
    foreach (KIRI_FAN_SPD_INFORMATION f in fans)
    {
        Console.WriteLine("  " + f.location + ": " + f.speed + " rpm");
    }

    KIRI_HDD_INFORMATION[] bays = new KIRI_HDD_INFORMATION[0];
    Console.WriteLine("getHddInformation: " + kiri.getHddInformation(ref bays));
    foreach (KIRI_HDD_INFORMATION h in bays)
    {
        // Only occupied bays are printed, so empty slots are skipped.
        if (h.hd_PresenceStatus == KIRI_HDD_PLUG_STTS.HDD_PRESENCE)
        {
            Console.WriteLine("  " + h.hd_SlotNumber + ": " + h.hd_ModelName + ", " + h.hd_Capacity + ", " + h.hd_PowerStatus + ", " + h.hd_ErrStatus);
        }
    }
}
