/*
 * Integration tests for the drive layer against three TSIC184 controllers at addresses 1 to 3 on
 * the port named by TSIC184_PORT. A class fixture scans the bus and starts the polling thread
 * once, so every test works on the shared DriveController.IC and its Drives list, and state left
 * by one test carries into the next. Helpers wait for the polling thread to catch up and home a
 * drive so its position is known. The tests cover the scan, status polling with pause and failure
 * handling, millimetre moves with mirroring and clamping, the probe interlock, real values,
 * limits, outputs, stop and disable, and the register listing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using VelocimetrADV.Drive;
using Xunit;

namespace VelocimetrADV.Tests
{
    /// <summary>
    /// Connects DriveController.IC to the TSIC184 stand-in (drives 1, 2 and 3 at TSIC184_PORT) as
    /// the program's "Połącz" button does.
    /// </summary>
    public class DriveBus
    {
        public static readonly string Port = Environment.GetEnvironmentVariable("TSIC184_PORT");

        public DriveBus()
        {
            // Runs once for the class before its first test, scanning and then starting the thread
            // in the same order as the connect button.
            DriveController.IC.InitModbus(Port);
            DriveController.IC.StartThread();
        }
    }

    public class DriveTests : IClassFixture<DriveBus>
    {
        static DriveController IC
        {
            get { return DriveController.IC; }
        }

        /// <summary>
        /// Checks every 20 ms for up to 5 seconds, then asserts once more, so a condition that
        /// never holds fails after about 5 s instead of hanging.
        /// </summary>
        static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
                Thread.Sleep(20);
            Assert.True(condition());
        }

        /// <summary>Enabled, homed at step 0, and fast, so that moves end at once.</summary>
        static TDrive Homed(int index)
        {
            TDrive drive = IC.Drives[index];
            drive.Controller_TSIC184.ENABLE();
            drive.Controller_TSIC184.Vmax = 1000000;
            drive.GoHome(0);
            return drive;
        }

        [Fact]
        public void ScanFindsTheStandInDrivesAndAWrongPortNone()
        {
            // A port with no drives yields zero and empties the list, so the second scan rebuilds
            // it, and polling is restarted after it.
            Assert.Equal(0, IC.InitModbus(DriveBus.Port + "-brak"));
            Assert.Empty(IC.Drives);
            Assert.Equal(3, IC.InitModbus(DriveBus.Port));
            IC.StartThread();
            Assert.Equal(new ushort[] { 1, 2, 3 }, IC.Drives.Select(d => d.Modbus_NR_Urzadzenia));
            Assert.Equal("Napęd", TypeDescriptor.GetConverter(IC.Drives[0]).ConvertToString(IC.Drives[0]));
            Assert.Equal("TSIC184", TypeDescriptor.GetConverter(IC.Drives[0].Controller_TSIC184).ConvertToString(IC.Drives[0].Controller_TSIC184));
            // The drives dropped by the scans disable theirs when they are finalized.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        [Fact]
        public void PollingCachesEachDrivesStatusAndBacksOffOnFailure()
        {
            TDrive drive = Homed(0);
            drive.SetPositionMM(100, null);
            // MOTOR_is_get_pos reads 0 while a move runs and 4 once it has ended, as the stop test
            // also shows.
            WaitFor(() => drive.MOTOR_is_get_pos == 4);
            int xact = drive.Controller_TSIC184.AktualnaPoyzcja;
            HashSet<int> polled = new HashSet<int>();
            // Puls changes as the thread polls; three distinct values, one per drive, plus the
            // cached XACT matching the live position show the cached status has caught up.
            WaitFor(() =>
            {
                polled.Add(IC.Puls);
                return polled.Count == 3 && drive.Controller_TSIC184.TSIC184status.XACT == xact;
            });
            Assert.Equal(100, drive.GetPositionMMFromStatus());
            Assert.True(drive.S_MOTOR_IS_GET_POS);

            // While suspended, Puls must stay fixed: the 700 ms pause lets a cycle in progress
            // finish, then 14 reads 50 ms apart watch it for another 700 ms.
            IC.SuspedThread();
            Thread.Sleep(700);
            int parked = IC.Puls;
            for (int i = 0; i < 14; i++)
            {
                Assert.Equal(parked, IC.Puls);
                Thread.Sleep(50);
            }
            IC.StartThread();
            WaitFor(() => IC.Puls != parked);

            // Closing the link and naming a missing port makes polls fail and sets Crc_error;
            // restoring only the name must clear it, so the thread reopens the port without
            // further calls.
            IC.Modbus.Close();
            IC.Modbus.Rs485_NR_PORTU = DriveBus.Port + "-brak";
            WaitFor(() => IC.Crc_error);
            IC.Modbus.Rs485_NR_PORTU = DriveBus.Port;
            WaitFor(() => !IC.Crc_error);
        }

        [Fact]
        public void HomingAndMovesInMillimetresWithMirrorAndClamp()
        {
            TDrive drive = Homed(0);
            Assert.Equal(4, drive.Controller_TSIC184.MOTOR_is_get_home);
            Assert.Equal(0, drive.GetPositionMMFromCom());

            // SetPositionMM returns 0 when the move is accepted and -1 when it is refused, as the
            // interlock tests show.
            Assert.Equal(0, drive.SetPositionMM(120, null));
            WaitFor(() => drive.MOTOR_is_get_pos == 4);
            Assert.Equal(120, drive.GetPositionMMFromCom());

            // With ReverseX at 500 the axis is mirrored: 120 mm is sent as 500 − 120 = 380 mm in
            // steps, yet reading back in millimetres still gives 120.
            drive.ReverseX = 500;
            drive.SetPositionMM(120, null);
            WaitFor(() => drive.Controller_TSIC184.AktualnaPoyzcja == Convert.ToInt32(380 / drive.Stepper.StepDistance));
            Assert.Equal(120, drive.GetPositionMMFromCom());

            drive.ReverseX = 0;
            // 900 mm is clamped to MaxPositionMM, and SetHome2(600) then makes the drive end at
            // 600 mm.
            drive.SetPositionMM(900, null);
            WaitFor(() => drive.GetPositionMMFromCom() == drive.MaxPositionMM);
            drive.SetHome2(600);
            WaitFor(() => drive.GetPositionMMFromCom() == 600);
        }

        [Fact]
        public void MovesAreRefusedBeforeHoming()
        {
            TSIC184 drive = IC.Drives[2].Controller_TSIC184;
            // After Reset the drive is unhomed, so both a step target and a real target are
            // refused and PozycjaDocelowa keeps its old value.
            IC.Drives[2].Reset();
            int target = drive.PozycjaDocelowa;
            Assert.Equal(-1, drive.SetPosition(target + 100));
            drive.REAL_xdest = 5f;
            Assert.Equal(target, drive.PozycjaDocelowa);
        }

        [Fact]
        public void MoveWaitsForTheProbeDriveAtHome1()
        {
            TDrive drive = Homed(0);
            TDrive sonda = IC.Drives[1];
            // Drive 0's move is tied to sonda: while sonda's inputs read 0 the move returns -1 and
            // writes no target; once sonda homes, its inputs read 4 and the same move goes
            // through.
            sonda.Reset();
            Assert.Equal(0, sonda.WejsciaFromCom());
            Assert.Equal(-1, drive.SetPositionMM(10, sonda));
            Assert.Equal(0, drive.Controller_TSIC184.PozycjaDocelowa);

            sonda.GoHome(0);
            Assert.Equal(4, sonda.WejsciaFromCom());
            Assert.Equal(0, drive.SetPositionMM(10, sonda));
            WaitFor(() => drive.GetPositionMMFromCom() == 10);
        }

        [Fact]
        public void RealValuesTravelLowWordFirst()
        {
            TSIC184 drive = Homed(2).Controller_TSIC184;
            // 1.5 reads back exactly and sets the step target to 1.5 × 3200 = 4800, the same
            // factor the stop test uses to turn speed 2000 into 0.625.
            drive.REAL_xdest = 1.5f;
            Assert.Equal(1.5f, drive.REAL_xdest);
            Assert.Equal(4800, drive.PozycjaDocelowa);
            WaitFor(() => drive.REAL_xact == 1.5f);
            Assert.True(drive.TestReal());
            Assert.Equal(1234.5677f, drive.GetRealValue());
        }

        [Fact]
        public void SpeedLimitsAndOutputsAreWritten()
        {
            TSIC184 drive = IC.Drives[1].Controller_TSIC184;
            drive.Vmin = 150;
            drive.Vmax = 3000;
            drive.Amax = 6000;
            Assert.Equal(new uint[] { 150, 3000, 6000 }, new[] { drive.Vmin, drive.Vmax, drive.Amax });
            drive.Out1 = true;
            drive.OUT2 = true;
            Assert.True(drive.Out1 && drive.OUT2);
        }

        [Fact]
        public void StopHaltsAMoveAndDisableHoldsItUntilEnable()
        {
            TDrive drive = Homed(1);
            TSIC184 tsic = drive.Controller_TSIC184;
            tsic.Vmax = 2000;
            // At Vmax 2000 the long move reaches constant speed: 2000 as an integer, 2000 / 3200 =
            // 0.625 as a float, MOTOR_is_get_pos 0 and the cached on-position flag false.
            tsic.SetPosition(100000);
            WaitFor(() => drive.PredkoscIpulsowa == 2000);
            Assert.Equal(2000, tsic.GetActualSpeedINT());
            Assert.Equal(2000f / 3200, tsic.GetActualSpeedFloat());
            Assert.Equal(0, drive.MOTOR_is_get_pos);
            WaitFor(() => tsic.TSIC184status.MOTOR_IS_GET_HOME == 4 && !drive.S_MOTOR_IS_GET_POS);

            // After Stop the position stays put for 300 ms and the move counts as ended; after
            // Disable a new target is taken but not run until ENABLE.
            tsic.Stop();
            int stopped = tsic.AktualnaPoyzcja;
            Thread.Sleep(300);
            Assert.Equal(stopped, tsic.AktualnaPoyzcja);
            Assert.Equal(4, drive.MOTOR_is_get_pos);

            tsic.Disable();
            tsic.SetPosition(stopped + 300);
            Thread.Sleep(300);
            Assert.Equal(stopped, tsic.AktualnaPoyzcja);
            tsic.ENABLE();
            WaitFor(() => tsic.AktualnaPoyzcja == stopped + 300);
        }

        [Fact]
        public void RegisterListHasALinePerStatusField()
        {
            TDrive drive = IC.Drives[0];
            drive.Controller_TSIC184.Vmin = 321;
            // One line per status register as name, two spaces, value and newline: 28 in all, VMIN
            // first with the value just written, and the real test register at index 26 printed to
            // four decimals.
            List<string> lines = drive.ResjetrySterownika;
            Assert.Equal(28, lines.Count);
            Assert.Equal("VMIN  321\n", lines[0]);
            Assert.Equal("REAL_TEST_REG  1234.568\n", lines[26]);
        }
    }
}
