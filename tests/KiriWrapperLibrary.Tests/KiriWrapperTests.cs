/*
 * xUnit tests that drive KiriWrapper against a board description held in kiri-board.txt. Each test
 * writes the file's lines with Board, calls the wrapper, and checks return codes, values handed
 * back through ref, or the rewritten file via BoardFile. The constructor gives every test its own
 * empty temporary directory and captures standard error. This lets Logger output be asserted and
 * keeps files from leaking between tests.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static KiriWrapperLibrary.KiriWrapper;

namespace KiriWrapperLibrary.Tests
{
    // Runs KiriWrapper on the KIRIAPI stand-in, which reads kiri-board.txt in the current directory.
    public class KiriWrapperTests : IDisposable
    {
        /// <summary>
        /// The current directory and Console.Error are process-wide, so both are saved here and put
        /// back in Dispose. xUnit builds a fresh instance for each test.
        /// </summary>
        readonly string home = Directory.GetCurrentDirectory();
        /// <summary>
        /// A new GUID per instance keeps each test's directory distinct.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "kiri-" + Guid.NewGuid().ToString("N"));
        readonly TextWriter stderr = Console.Error;
        readonly StringWriter log = new StringWriter();

        public KiriWrapperTests()
        {
            Directory.CreateDirectory(dir);
            Directory.SetCurrentDirectory(dir);
            // Logger writes to Console.Error, so this redirect is what lets tests read its lines
            // from log.
            Console.SetError(log);
        }

        public void Dispose()
        {
            Console.SetError(stderr);
            // The process leaves the directory before deleting it, because removing the current
            // directory can fail on some systems.
            Directory.SetCurrentDirectory(home);
            Directory.Delete(dir, true);
        }

        static void Board(params string[] lines)
        {
            File.WriteAllLines("kiri-board.txt", lines);
        }

        static string[] BoardFile()
        {
            return File.ReadAllLines("kiri-board.txt");
        }

        [Fact]
        public void GetBoardIdReadsTheBoardAndKeepsIt()
        {
            Board("board 2");
            KiriWrapper kiri = new KiriWrapper();
            int id = 0;
            Assert.Equal(OP_SUCCESS, kiri.getBoardId(ref id));
            Assert.Equal((int)KIRI_HW_PLATFORM.KIRI_2U12BAY, id);

            // With the file gone, the second call still returns the same id, so the wrapper must
            // keep the board after its first successful read.
            File.Delete("kiri-board.txt");
            Assert.Equal(OP_SUCCESS, kiri.getBoardId(ref id));
            Assert.Equal((int)KIRI_HW_PLATFORM.KIRI_2U12BAY, id);
        }

        [Fact]
        public void GetTemperatureInformationReadsFiveSensors()
        {
            Board("temp 1 52", "temp 2 38", "temp 3 36", "temp 4 41", "temp 5 43");
            KIRI_TEMP_INFORMATION[] temps = null;
            Assert.Equal(OP_SUCCESS, new KiriWrapper().getTemperatureInformation(ref temps));
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, temps.Select(t => (int)t.location));
            Assert.Equal(new[] { 52, 38, 36, 41, 43 }, temps.Select(t => t.temp));
        }

        [Fact]
        public void GetFanInformationReadsThreeFans()
        {
            Board("fan 1 6000 0", "fan 2 5000 2", "fan 3 4500 4");
            KIRI_FAN_SPD_INFORMATION[] fans = null;
            Assert.Equal(OP_SUCCESS, new KiriWrapper().getFanInformation(ref fans));
            Assert.Equal(new[] { 1, 2, 3 }, fans.Select(f => (int)f.location));
            // Only fan 1, whose last value is 0, reports its second column unchanged. The others
            // expect 3000 and 900, which pins the speed derived from the whole line rather than
            // just its second column.
            Assert.Equal(new uint[] { 6000, 3000, 900 }, fans.Select(f => f.speed));
        }

        [Theory]
        [InlineData(KIRI_HW_PLATFORM.KIRI_1U4BAY)]
        [InlineData(KIRI_HW_PLATFORM.KIRI_2U12BAY)]
        public void SetFanSpeedSetsEverySystemFanOfTheBoard(KIRI_HW_PLATFORM board)
        {
            Board("board " + (int)board, "fan 1 6000 0", "fan 2 6000 0", "fan 3 6000 0");
            KiriWrapper kiri = new KiriWrapper();
            int id = 0;
            // The board id is loaded before the speed is set. With either board, all three listed
            // fans are expected to end at 2400 for FS_SLOW.
            kiri.getBoardId(ref id);
            Assert.Equal(OP_SUCCESS, kiri.setFanSpeed(KIRI_FAN_SPEED.FS_SLOW));

            KIRI_FAN_SPD_INFORMATION[] fans = null;
            kiri.getFanInformation(ref fans);
            Assert.Equal(new uint[] { 2400, 2400, 2400 }, fans.Select(f => f.speed));
        }

        [Fact]
        public void GetHddInformationReadsTwelveBays()
        {
            // Only bay 3 is described, yet twelve entries come back, indexed by slot minus one, so
            // bays[2] is HDD3 and bays[11] is the absent HDD12. The model name contains a space
            // and must come back whole.
            Board("hdd 3 1 2 1 3815447 WDC WD4000FYYZ-01UL1B2");
            KIRI_HDD_INFORMATION[] bays = null;
            Assert.Equal(OP_SUCCESS, new KiriWrapper().getHddInformation(ref bays));
            Assert.Equal(HDD_ARRAY_COUNT, bays.Length);

            KIRI_HDD_INFORMATION bay = bays[2];
            Assert.Equal("WDC WD4000FYYZ-01UL1B2", bay.hd_ModelName);
            Assert.Equal(KIRI_HDD_LOCATION.HDD3, bay.hd_SlotNumber);
            Assert.Equal(KIRI_HDD_PLUG_STTS.HDD_PRESENCE, bay.hd_PresenceStatus);
            Assert.Equal(KIRI_HDD_POWER.HDD_POWER_ON, bay.hd_PowerStatus);
            Assert.Equal(KIRI_HDD_ERR_STTS.HDD_STTS_FAIL, bay.hd_ErrStatus);
            Assert.Equal(3815447u, bay.hd_Capacity);

            Assert.Equal(KIRI_HDD_LOCATION.HDD12, bays[11].hd_SlotNumber);
            Assert.Equal(KIRI_HDD_PLUG_STTS.HDD_ABSENCE, bays[11].hd_PresenceStatus);
        }

        [Fact]
        public void SetHddPowerSwitchesOneBay()
        {
            Board("hdd 2 1 1 0 100 A", "hdd 5 1 1 0 100 B");
            KiriWrapper kiri = new KiriWrapper();
            Assert.Equal(OP_SUCCESS, kiri.setHddPower(KIRI_HDD_LOCATION.HDD5, KIRI_HDD_POWER.HDD_POWER_OFF));

            KIRI_HDD_INFORMATION[] bays = null;
            kiri.getHddInformation(ref bays);
            // bays[1] is HDD2 and bays[4] is HDD5, so only the named bay's power changes.
            Assert.Equal(KIRI_HDD_POWER.HDD_POWER_ON, bays[1].hd_PowerStatus);
            Assert.Equal(KIRI_HDD_POWER.HDD_POWER_OFF, bays[4].hd_PowerStatus);
        }

        [Fact]
        public void SetHddErrLedLightsOneBay()
        {
            Board("hdd 3 1 2 0 100 A");
            Assert.Equal(OP_SUCCESS, new KiriWrapper().setHddErrLed(KIRI_HDD_LOCATION.HDD3, KIRI_HDD_ERR_LED.HDD_ERR_LED_ON));
            // The expected line differs from the input only in its fifth field, so the call
            // rewrites that one bay line in place.
            Assert.Contains("hdd 3 1 2 1 100 A", BoardFile());
        }

        [Fact]
        public void GetPsuStatusReadsThePsu()
        {
            Board("psu 2");
            KIRI_PSU_STATUS status = KIRI_PSU_STATUS.PSU_UNKNOW;
            Assert.Equal(OP_SUCCESS, new KiriWrapper().getPsuStatus(ref status));
            Assert.Equal(KIRI_PSU_STATUS.PSU_BROKEN, status);
        }

        [Fact]
        public void SetSYSAlarmLEDSetsTheAlarmLed()
        {
            Board("alarm_led 0");
            Assert.Equal(OP_SUCCESS, new KiriWrapper().setSYSAlarmLED(SYSAlarmLED_HW_BLINKING));
            Assert.Contains("alarm_led " + SYSAlarmLED_HW_BLINKING, BoardFile());
        }

        [Fact]
        public void SetPowerLEDSetsThePowerLed()
        {
            Board("power_led 2");
            Assert.Equal(OP_SUCCESS, new KiriWrapper().setPowerLED(KIRI_SYS_POWER_LED.SYS_POWER_LED_BLINK));
            // The file starts at 2, so finding 1 shows the call actually wrote the value rather
            // than leaving an old one.
            Assert.Contains("power_led 1", BoardFile());
        }

        [Fact]
        public void NoBoardFailsAndLogs()
        {
            // No Board call is made here, so kiri-board.txt does not exist in the fresh directory.
            // The wrapper must then set id to -1 and log the failed open with code 0.
            int id = 0;
            Assert.Equal(OP_FAILURE, new KiriWrapper().getBoardId(ref id));
            Assert.Equal(-1, id);
            Assert.Contains("ERROR getBoardId kiri_open failed(0)", log.ToString());
        }

        [Fact]
        public void SetJobsReturnTheErrorCodeOfAnInvalidValue()
        {
            Board("board 2", "hdd 1 1 1 0 100 A");
            KiriWrapper kiri = new KiriWrapper();
            int id = 0;
            kiri.getBoardId(ref id);
            // Each invalid argument returns its own error code rather than a generic failure, and
            // the log line carries the code 15 for the speed case.
            Assert.Equal(INVALID_SPEED, kiri.setFanSpeed((KIRI_FAN_SPEED)5));
            Assert.Contains("ERROR setFanSpeed kiri_setFanSpeed failed(15)", log.ToString());
            Assert.Equal(INVALID_HDD_POWER_VALUE, kiri.setHddPower(KIRI_HDD_LOCATION.HDD1, (KIRI_HDD_POWER)2));
            Assert.Equal(INVALID_LOCATION, kiri.setHddErrLed((KIRI_HDD_LOCATION)13, KIRI_HDD_ERR_LED.HDD_ERR_LED_ON));
            Assert.Equal(INVALID_SYS_ALARM_LED_VALUE, kiri.setSYSAlarmLED(1));
            Assert.Equal(INVALID_SYS_POWER_LED_VALUE, kiri.setPowerLED((KIRI_SYS_POWER_LED)3));
            // The hdd line is unchanged, so none of the rejected calls wrote to the file.
            Assert.Contains("hdd 1 1 1 0 100 A", BoardFile());
        }
    }
}
