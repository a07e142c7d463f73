// Stand-in for the maker's UI library (GARRERIA.HRMUI): the timesheet mail of the print option
// form, as a plain class with no window. Only the members the program calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Net.Mail;
using System.Windows.Forms;
using GARRERIA.Base.Systems;
using GARRERIA.HRMBusiness.TimeKeeping;
using Microsoft.Practices.EnterpriseLibrary.Global.Utilities;

namespace GARRERIA.HRMUI.TimeKeeping
{
    public class FrmOption_Send_TimeSheet_V4_Print
    {
        private readonly GARRERIAMain _main;

        public FrmOption_Send_TimeSheet_V4_Print(GARRERIAMain main, Hr_Time_Work_V4 objHr_Time_Work)
        {
            _main = main;
        }

        /// <summary>
        /// Mails each employee of obj that has an Email the subject, the body, the day's line and
        /// the shortfall of the report period so far. A holiday (with applyOverdayHoliday) or a
        /// weekday named in Auto_Send_Email_Week_End (with applyOverdayWeekend) shows the worked
        /// minutes as overtime and no shortfall. laborDifference gets the period shortfalls of the
        /// mailed employees added, session how many mails went and to whom; the failed addresses
        /// with their errors come back.
        /// </summary>
        public string Sent_Email(ref string session, ref int laborDifference, Hr_Time_Work_V4 obj, DateTime date, bool applyOverdayHoliday, bool applyOverdayWeekend, string subject, string body, bool isShowMessage)
        {
            Database db = _main.DbMain;
            DateTime periodStart = date.Date;
            DateTime periodEnd = date.Date;
            ReportPeriod.GetDayStartDayEnd(_main, date.Date, ref periodStart, ref periodEnd);
            DbCommand cmd = db.GetSqlStringCommand("SELECT Holiday_Date FROM Hr_Holiday WHERE Holiday_Date=@Date");
            db.AddInParameter(cmd, "@Date", DbType.Date, date.Date);
            bool overtime = (applyOverdayHoliday && db.LoadDataTable(cmd, "Hr_Holiday").Rows.Count > 0)
                || (applyOverdayWeekend && Functions.InList(date.DayOfWeek.ToString(), _main.SystemVars["Auto_Send_Email_Week_End"]));

            List<string> sent = new List<string>();
            string failed = string.Empty;
            using (SmtpClient smtp = new SmtpClient())
            {
                foreach (DataRow row in obj.DataTable.Rows.Cast<DataRow>().Where(r => r["Email"].ToString().Trim() != string.Empty))
                {
                    string email = row["Email"].ToString().Trim();
                    try
                    {
                        cmd = db.GetSqlStringCommand("SELECT COALESCE(SUM(Labor_Difference), 0) FROM Hr_Time_Work_V4 WHERE Employee_Id=@Employee AND Time_Work_Type_Id=@Type AND Work_Date BETWEEN @From AND @To");
                        db.AddInParameter(cmd, "@Employee", DbType.String, row["Employee_Id"]);
                        db.AddInParameter(cmd, "@Type", DbType.String, obj.TimeWorkTypeId);
                        db.AddInParameter(cmd, "@From", DbType.Date, periodStart);
                        db.AddInParameter(cmd, "@To", DbType.Date, date.Date);
                        int periodShortfall = Convert.ToInt32(db.LoadDataTable(cmd, "Sum").Rows[0][0]);
                        int minutes = Convert.ToInt32(row["Work_Minutes"]);
                        string text = string.Concat(body, Environment.NewLine,
                            string.Format("{0} - Ngày {1:dd/MM/yyyy}: giờ vào {2:HH:mm}, giờ ra {3:HH:mm}, số phút làm việc {4}, ", row["Employee_Name"], date, row["Time_In"], row["Time_Out"], minutes),
                            overtime ? "số phút làm thêm " + minutes : "số phút thiếu " + row["Labor_Difference"], Environment.NewLine,
                            string.Format("Số phút thiếu từ ngày {0:dd/MM/yyyy} đến ngày {1:dd/MM/yyyy}: {2}", periodStart, date, periodShortfall));
                        using (MailMessage mail = new MailMessage { Subject = subject, Body = text })
                        {
                            mail.To.Add(email);
                            smtp.Send(mail);
                        }
                        sent.Add(email);
                        laborDifference += periodShortfall;
                    }
                    catch (Exception ex)
                    {
                        failed = string.Concat(failed, email, ": ", ex.Message, "; ");
                    }
                }
            }
            session = string.Format("Đã gửi {0} email: {1}", sent.Count, string.Join(", ", sent));
            if (isShowMessage)
            {
                MessageBox.Show(session + Environment.NewLine + failed);
            }
            return failed;
        }
    }
}
