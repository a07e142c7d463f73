/*
 * End-to-end tests of the timekeeping task. Each test gets a freshly rebuilt database and an
 * emptied mail sink from the constructor, seeds rows, and calls Program.Main with the task code
 * TK_TIME_CALC_NEW and six more arguments. It then checks Hr_Time_Data, Hr_Time_Work_V4,
 * Hr_Calculate_Timer_Log, console text and captured mail. As the tests use them, args[1] chooses
 * pulling device data (1) or calculating (0), args[2] limits the pull to a quoted device list,
 * args[3] turns on the clock sync, args[5] names the time work type and args[6] turns on timesheet
 * mails.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Xunit;

namespace GARRERIA.LorneDor.Tests
{
    /// <summary>
    /// The timekeeping task started through Program.Main against the test database, device
    /// stand-ins and the SMTP sink.
    /// </summary>
    public class TimekeepingTaskTests
    {
        /// <summary>
        /// Used to build device records of the form employee id, date and time, such as "E1," +
        /// Today + " 08:00:00".
        /// </summary>
        private static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");

        /// <summary>
        /// xUnit creates a new instance for each test, so this setup runs before every test.
        /// </summary>
        public TimekeepingTaskTests()
        {
            Db.Reset();
            SmtpSink.Start();
        }

        /// <summary>
        /// The table argument may carry a WHERE clause because it is pasted into the SQL text.
        /// PostgreSQL returns COUNT(*) as a bigint, hence the cast to long.
        /// </summary>
        private static long Count(string table)
        {
            return (long)Db.Rows("SELECT COUNT(*) FROM " + table)[0][0];
        }

        /// <summary>
        /// Whether a run today makes the catch-up pass: more than 5 days from the period start
        /// (the month's 1st) to yesterday.
        /// </summary>
        private static bool CatchUpRuns
        {
            // Example: on a run on the 10th, yesterday is the 9th, 8 days after the 1st, so the
            // catch-up pass runs. On the 7th the span is exactly 5 days, so it does not.
            get { return (DateTime.Today.AddDays(-1) - new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1)).Days > 5; }
        }

        /// <summary>
        /// Employees of organization O1 (the tests' list) with punches on day -2 and today, and
        /// one of O2 outside the list.
        /// </summary>
        private static void Employees()
        {
            // E2 has an empty email and no punches, and E3 punches but belongs to O2. The cross
            // join writes 2 employees × 2 days × 3 times = 12 rows on device D1, at 08:10, 12:00
            // and 16:55.
            Db.Exec("INSERT INTO Hr_Employee VALUES ('E1', 'Nguyễn Văn A', 'a@example.com', 'O1', 'P1'), ('E2', 'Trần Thị B', '', 'O1', 'P1'), ('E3', 'Lê Văn C', 'c@example.com', 'O2', 'P1');"
                + " INSERT INTO Hr_Time_Data SELECT 'D1', e, d + t FROM (VALUES ('E1'), ('E3')) AS x(e), (VALUES (CURRENT_DATE - 2), (CURRENT_DATE)) AS y(d), (VALUES (time '08:10'), (time '12:00'), (time '16:55')) AS z(t)");
        }

        [Fact]
        public void ANonNumericFlagStopsTheTaskBeforeAnyDeviceOrLogRow()
        {
            // The device holds a punch, so an empty Hr_Time_Data afterwards shows that the task
            // stopped before pulling.
            Run.Device("D1", "E1," + Today + " 08:00:00");

            // "x" in args[1] cannot be read as a number, and the error message for today's date
            // reaches the console.
            string output = Run.Program("TK_TIME_CALC_NEW", "x", "", "1", "1", "HC", "0");

            Assert.Contains("Lấy thiết bị đến đổi dữ liệu ngày " + DateTime.Today.ToShortDateString() + " lỗi", output);
            Assert.Equal(0, Count("Hr_Time_Data"));
            Assert.Equal(0, Count("Hr_Calculate_Timer_Log"));
        }

        [Fact]
        public void ThePullStoresTheAnsweringDeviceOnceAndReportsTheUnreachableOne()
        {
            Run.Device("D1", "E1," + Today + " 08:00:00", "E1," + Today + " 17:00:00", "E1," + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") + " 08:00:00");
            Run.UnreachableDevice("D2");
            Db.Exec("INSERT INTO Hr_Notifications_Config VALUES ('admin@example.com')");

            // Two identical runs read the same device records. Only today's two punches are kept,
            // so a repeated pull adds no duplicates, and yesterday's record is not stored. D2
            // fails on each run, which gives one notification mail and one log row per run.
            Run.Program("TK_TIME_CALC_NEW", "1", "", "0", "0", "HC", "0");
            Run.Program("TK_TIME_CALC_NEW", "1", "", "0", "0", "HC", "0");

            Assert.Equal(2, Count("Hr_Time_Data WHERE Dm_Time_Device_Id = 'D1' AND Time_Check::date = CURRENT_DATE"));
            Assert.Equal(2, Count("Hr_Time_Data"));
            Assert.Equal(2, SmtpSink.BodiesTo("admin@example.com").Count(b => b.Contains("D2") && b.Contains("Connection refused")));
            var log = Db.Rows("SELECT Message, Send_Email_Error, Machine_Name FROM Hr_Calculate_Timer_Log ORDER BY Id");
            Assert.Equal(2, log.Count);
            Assert.StartsWith("Lấy thiết bị đến đổi dữ liệu ngày", (string)log[0][0]);
            Assert.Contains("D2,Thiết bị D2: Connection refused ,Đã gửi email thông báo đến: admin@example.com", (string)log[0][1]);
            // Only the unreachable device appears in the log's error text.
            Assert.DoesNotContain("D1,Thiết bị D1: Connection", (string)log[0][1]);
            Assert.Equal(Environment.MachineName, log[0][2]);
        }

        [Fact]
        public void ThePullTakesOnlyTheListedDevicesAndSkipsThoseOfTheWeekEndList()
        {
            Run.Device("D1", "E1," + Today + " 08:00:00");
            Run.Device("D2", "E2," + Today + " 08:00:00");

            // With the quoted id 'D1' in args[2], D2 is never pulled even though it is registered
            // and serving.
            Run.Program("TK_TIME_CALC_NEW", "1", "'D1'", "0", "0", "HC", "0");
            Assert.Equal("D1", Db.Rows("SELECT string_agg(Dm_Time_Device_Id, ',') FROM Hr_Time_Data")[0][0]);

            // The SQL literal '''D1''' stores 'D1' with its quotes. With D1 in the week-end
            // variable and no list in args[2], only D2 is pulled.
            Db.Exec("DELETE FROM Hr_Time_Data; UPDATE Sys_System_Var SET Var_Value = '''D1''' WHERE Var_Name = 'Auto_Send_Email_Week_End'");
            Run.Program("TK_TIME_CALC_NEW", "1", "", "0", "0", "HC", "0");
            Assert.Equal("D2", Db.Rows("SELECT string_agg(Dm_Time_Device_Id, ',') FROM Hr_Time_Data")[0][0]);
        }

        [Fact]
        public void TheClockSyncSetsTheDeviceClockToTheServerTime()
        {
            // The device's TIME command sets its clock far into the past, and reading the one
            // reply line waits for the change. The assertion below can then pass only if the task
            // resets the clock.
            DeviceStandIn.Device device = Run.Device("D1");
            using (TcpClient client = new TcpClient("127.0.0.1", device.Port))
            {
                new StreamWriter(client.GetStream()) { AutoFlush = true }.WriteLine("TIME 2001-01-01 00:00:00");
                new StreamReader(client.GetStream()).ReadLine();
            }

            Run.Program("TK_TIME_CALC_NEW", "1", "", "1", "0", "HC", "0");

            // The check uses the database server's clock, not the test machine's, and allows five
            // seconds either way.
            DateTime server = (DateTime)Db.Rows("SELECT LOCALTIMESTAMP")[0][0];
            Assert.InRange((server - device.Now).TotalSeconds, -5, 5);
        }

        [Fact]
        public void WithoutATimekeepingSettingsRowTheTaskLogsOneRowAndCalculatesNothing()
        {
            Employees();
            // Removing every Hr_Time_Work row leaves the calculation without its work time
            // settings.
            Db.Exec("DELETE FROM Hr_Time_Work");

            Run.Program("TK_TIME_CALC_NEW", "0", "", "0", "1", "HC", "0");

            Assert.Equal("Không tìm thấy dữ liệu cấu hình thời gian làm việc trong bảng Hr_Time_Work", Db.Rows("SELECT Message FROM Hr_Calculate_Timer_Log").Single()[0]);
            Assert.Equal(0, Count("Hr_Time_Work_V4"));
        }

        [Fact]
        public void TheCalculationFillsDayMinusTwoAndTodayForTheOrganizationList()
        {
            Employees();
            Db.Exec("UPDATE Sys_System_Var SET Var_Value = 'True' WHERE Var_Name = 'TIME_TK_IS_CLOSE_PERIOD'");

            Run.Program("TK_TIME_CALC_NEW", "0", "", "0", "1", "HC", "0");

            var rows = Db.Rows("SELECT Employee_Id, Time_In::time::text, Time_Out::time::text, Work_Minutes, Labor_Difference FROM Hr_Time_Work_V4 WHERE Work_Date IN (CURRENT_DATE - 2, CURRENT_DATE) ORDER BY Work_Date, Employee_Id");
            // Each row is its columns joined by spaces, and NULL times print as empty. E1's first
            // punch at 08:10 and last at 16:55 give 525 minutes with a difference of 15. E2, with
            // no punches, gets empty times and zeros, and E3 of O2 gets no row at all.
            Assert.Equal(new[] { "E1 08:10:00 16:55:00 525 15", "E2   0 0", "E1 08:10:00 16:55:00 525 15", "E2   0 0" }, rows.Select(r => string.Join(" ", r)));
            if (CatchUpRuns)
            {
                // On catch-up days a day earlier in the month, the 3rd, is also filled for both O1
                // employees.
                Assert.Equal(2, Count("Hr_Time_Work_V4 WHERE Work_Date = date_trunc('month', CURRENT_DATE)::date + 2"));
            }
            Assert.Empty(SmtpSink.Mails);
            Assert.Equal(3, Count("Hr_Calculate_Timer_Log WHERE Message LIKE 'Lấy chênh lệch vào ra hàng ngày thành công%'"));
        }

        [Fact]
        public void AnUnknownTimeWorkTypeCalculatesNothingAndItsErrorEndsInTheTimerLog()
        {
            Employees();
            Db.Exec("UPDATE Sys_System_Var SET Var_Value = 'True' WHERE Var_Name = 'TIME_TK_IS_CLOSE_PERIOD'");

            // XX has no Hr_Time_Work_Type row, so no day is calculated. The newest log row carries
            // the error, and on catch-up days the catch-up row's Send_Email_Error holds it as
            // well.
            Run.Program("TK_TIME_CALC_NEW", "0", "", "0", "1", "XX", "0");

            Assert.Equal(0, Count("Hr_Time_Work_V4"));
            Assert.Equal("Không tìm thấy loại thời gian làm việc: XX", Db.Rows("SELECT Message FROM Hr_Calculate_Timer_Log ORDER BY Id DESC").First()[0]);
            if (CatchUpRuns)
            {
                Assert.Contains("Không tìm thấy loại thời gian làm việc: XX", (string)Db.Rows("SELECT Send_Email_Error FROM Hr_Calculate_Timer_Log WHERE Message LIKE 'Lấy chênh lệch lấy chênh lệch%'").Single()[0]);
            }
        }

        [Fact]
        public void TheTimesheetMailsOfTheGivenTimeWorkTypeGoToEachEmployeeAndAHolidayShowsOvertime()
        {
            Employees();
            // Today becomes a row in Hr_Holiday, and the CA type runs from 08:00 to 17:00.
            Db.Exec("UPDATE Sys_System_Var SET Var_Value = 'True' WHERE Var_Name IN ('Auto_Send_Email', 'Send_Email_Day_Next');"
                + " UPDATE Hr_Time_Work SET IsApply_Overday = true; INSERT INTO Hr_Holiday VALUES (CURRENT_DATE); INSERT INTO Hr_Time_Work_Type VALUES ('CA', '08:00', '17:00')");

            Run.Program("TK_TIME_CALC_NEW", "0", "", "0", "1", "CA", "1");

            var mails = SmtpSink.BodiesTo("a@example.com");
            Assert.Equal(2, mails.Count);
            // Day -2 is an ordinary day, so the 525 minutes worked fall 15 short. On today, the
            // holiday, all 525 minutes count as overtime.
            Assert.Contains("Ngày " + DateTime.Today.AddDays(-2).ToString("dd/MM/yyyy") + ": giờ vào 08:10, giờ ra 16:55, số phút làm việc 525, số phút thiếu 15", mails[0]);
            Assert.Contains("Ngày " + DateTime.Today.ToString("dd/MM/yyyy") + ": giờ vào 08:10, giờ ra 16:55, số phút làm việc 525, số phút làm thêm 525", mails[1]);
            // Only E1 receives mail: E2's address is empty and E3 is outside the organization
            // list, so the sink holds exactly two messages.
            Assert.Equal(2, SmtpSink.Mails.Count);
        }

        [Fact]
        public void WhenTheRunDateAndTheNextDayAreWeekEndDaysTheNextDayIsMailedWithItsOwnData()
        {
            Employees();
            // Today's and tomorrow's English weekday names go into the week-end variable as a
            // quoted list, e.g. 'Monday','Tuesday'. The bare HC row for E1 tomorrow is the only
            // data that day has.
            Db.Exec("UPDATE Sys_System_Var SET Var_Value = 'True' WHERE Var_Name = 'Auto_Send_Email'; UPDATE Sys_System_Var SET Var_Value = @p0 WHERE Var_Name = 'Auto_Send_Email_Week_End';"
                + " INSERT INTO Hr_Time_Work_V4 (Employee_Id, Work_Date, Time_Work_Type_Id) VALUES ('E1', CURRENT_DATE + 1, 'HC')", "'" + DateTime.Today.DayOfWeek + "','" + DateTime.Today.AddDays(1).DayOfWeek + "'");

            Run.Program("TK_TIME_CALC_NEW", "0", "", "0", "1", "HC", "1");

            // The single mail shows tomorrow's empty row, with blank times and zero minutes.
            Assert.Contains("Ngày " + DateTime.Today.AddDays(1).ToString("dd/MM/yyyy") + ": giờ vào , giờ ra , số phút làm việc 0, số phút thiếu 0", SmtpSink.BodiesTo("a@example.com").Single());
        }

        [Fact]
        public void AnUnknownTaskCodeOnlyLogsAnError()
        {
            string output = Run.Program("NO_SUCH_TASK");

            // The error reaches the console with an [ERROR] prefix, and no timer log row is
            // written.
            Assert.Contains("[ERROR] Không tìm thấy tác vụ có mã: NO_SUCH_TASK", output);
            Assert.Equal(0, Count("Hr_Calculate_Timer_Log"));
        }
    }
}
