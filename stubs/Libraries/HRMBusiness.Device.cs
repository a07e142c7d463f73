// Stand-in for the maker's business library (GARRERIA.HRMBusiness), device side: the device
// table, the device SDK (speaking the line protocol of stubs/DeviceStandIn), the notification
// mail and the timer log. Only the members the program calls, working on PostgreSQL.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Sockets;
using System.Windows.Forms;
using GARRERIA.Base.Systems;

namespace GARRERIA.HRMBusiness.TimeKeeping
{
    public class Dm_Time_Device
    {
        public Dm_Time_Device(GARRERIAMain main)
        {
            DataTable = main.DbMain.LoadDataTable(main.DbMain.GetSqlStringCommand("SELECT * FROM Dm_Time_Device ORDER BY Dm_Time_Device_Id"), "Dm_Time_Device");
        }

        public DataTable DataTable { get; private set; }
    }

    /// <summary>
    /// The timer log of the scheduled tasks; rows added by Logging are written by UpdateData.
    /// </summary>
    public class Hr_Calculate_Timer_Log
    {
        private static readonly string[] Columns = { "Date_Start", "Date_End", "Machine_Name", "Client_IP", "Message", "Send_Email_Error", "Error_Text", "Log_Text" };
        private readonly GARRERIAMain _main;

        public Hr_Calculate_Timer_Log(GARRERIAMain main, bool isLoadData)
        {
            _main = main;
            DataTable = main.DbMain.LoadDataTable(main.DbMain.GetSqlStringCommand("SELECT * FROM Hr_Calculate_Timer_Log" + (isLoadData ? " ORDER BY Id" : " WHERE 1=0")), "Hr_Calculate_Timer_Log");
        }

        public DataTable DataTable { get; private set; }

        public void Logging(DateTime dateStart, DateTime dateEnd, string machineName, string clientIP, string message, string sendEmailError, string errorText, string log)
        {
            object[] values = { dateStart, dateEnd, machineName, clientIP, message, sendEmailError, errorText, log };
            DataRow row = DataTable.NewRow();
            for (int i = 0; i < Columns.Length; i++)
            {
                row[Columns[i]] = values[i] ?? DBNull.Value;
            }
            DataTable.Rows.Add(row);
        }

        public void UpdateData()
        {
            string insert = "INSERT INTO Hr_Calculate_Timer_Log (" + string.Join(", ", Columns) + ") VALUES (@" + string.Join(", @", Columns) + ")";
            foreach (DataRow row in DataTable.Rows.Cast<DataRow>().Where(r => r.RowState == DataRowState.Added))
            {
                DbCommand cmd = _main.DbMain.GetSqlStringCommand(insert);
                foreach (string column in Columns)
                {
                    _main.DbMain.AddInParameter(cmd, "@" + column, column.StartsWith("Date_") ? DbType.DateTime : DbType.String, row[column]);
                }
                _main.DbMain.ExecuteNonQuery(cmd);
            }
            DataTable.AcceptChanges();
        }
    }
}

namespace GARRERIA.HRMBusiness.TimeKeeping.Sdk
{
    /// <summary>
    /// Talks to a device over TCP at its IP and Port: "LOG from to" or "LOG ALL" answers records
    /// "Employee_Id,yyyy-MM-dd HH:mm:ss" then "END"; "TIME yyyy-MM-dd HH:mm:ss" answers "OK".
    /// </summary>
    public static class ConnectDeviceNew_SDK
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Stores the device's records of from..to (all of them when isAllData) in Hr_Time_Data,
        /// none twice. On failure sError gets the reason and false comes back.
        /// </summary>
        public static bool GetAttLogPeriod(GARRERIAMain main, DataRow drDevice, DateTime from, DateTime to, ref string sError, bool isAllData, bool isShowMessage)
        {
            try
            {
                string[] records = Ask(drDevice, isAllData ? "LOG ALL" : "LOG " + from.ToString("yyyy-MM-dd") + " " + to.ToString("yyyy-MM-dd"), "END");
                foreach (string record in records)
                {
                    string[] parts = record.Split(',');
                    DbCommand cmd = main.DbMain.GetSqlStringCommand("INSERT INTO Hr_Time_Data (Dm_Time_Device_Id, Employee_Id, Time_Check) VALUES (@Device, @Employee, @Time) ON CONFLICT DO NOTHING");
                    main.DbMain.AddInParameter(cmd, "@Device", DbType.String, drDevice["Dm_Time_Device_Id"].ToString());
                    main.DbMain.AddInParameter(cmd, "@Employee", DbType.String, parts[0].Trim());
                    main.DbMain.AddInParameter(cmd, "@Time", DbType.DateTime, DateTime.ParseExact(parts[1].Trim(), TimeFormat, CultureInfo.InvariantCulture));
                    main.DbMain.ExecuteNonQuery(cmd);
                }
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.GetBaseException().Message;
                if (isShowMessage)
                {
                    MessageBox.Show(sError);
                }
                return false;
            }
        }

        /// <summary>
        /// Sets the device clock to the database server's time.
        /// </summary>
        public static bool SyncTime(GARRERIAMain main, DataRow drDevice, ref string sError)
        {
            try
            {
                Ask(drDevice, "TIME " + GARRERIA.Base.Utilities.Functions.GetDateTimeServer(main).ToString(TimeFormat, CultureInfo.InvariantCulture), "OK");
                return true;
            }
            catch (Exception ex)
            {
                sError = ex.GetBaseException().Message;
                return false;
            }
        }

        /// <summary>
        /// Sends one command and gives the lines answered before the closing line.
        /// </summary>
        private static string[] Ask(DataRow drDevice, string command, string closingLine)
        {
            using (TcpClient client = new TcpClient())
            {
                if (!client.ConnectAsync(drDevice["IP"].ToString(), Convert.ToInt32(drDevice["Port"])).Wait(5000))
                {
                    throw new TimeoutException("Hết thời gian chờ kết nối");
                }
                client.ReceiveTimeout = 10000;
                StreamReader reader = new StreamReader(client.GetStream());
                StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\n" };
                writer.WriteLine(command);
                System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
                string line;
                while ((line = reader.ReadLine()) != closingLine)
                {
                    if (line == null)
                    {
                        throw new IOException("Thiết bị ngắt kết nối trước khi trả lời xong");
                    }
                    lines.Add(line);
                }
                return lines.ToArray();
            }
        }
    }
}

namespace GARRERIA.HRMBusiness.HR
{
    public static class Hr_Notifications_Config
    {
        /// <summary>
        /// Mails title and message to every address of Hr_Notifications_Config through the
        /// SMTP server of the program config; gives to whom it went, or the error.
        /// </summary>
        public static string SendEmail_Status(GARRERIAMain main, string title, string message)
        {
            try
            {
                string[] emails = main.DbMain.LoadDataTable(main.DbMain.GetSqlStringCommand("SELECT Email FROM Hr_Notifications_Config"), "Hr_Notifications_Config")
                    .Rows.Cast<DataRow>().Select(r => r[0].ToString().Trim()).Where(e => e != string.Empty).ToArray();
                if (emails.Length == 0)
                {
                    return "Không có địa chỉ nhận email thông báo";
                }
                using (MailMessage mail = new MailMessage { Subject = title, Body = message })
                using (SmtpClient smtp = new SmtpClient())
                {
                    foreach (string email in emails)
                    {
                        mail.To.Add(email);
                    }
                    smtp.Send(mail);
                }
                return "Đã gửi email thông báo đến: " + string.Join(", ", emails);
            }
            catch (Exception ex)
            {
                return "Lỗi gửi email thông báo: " + ex.Message;
            }
        }
    }
}
