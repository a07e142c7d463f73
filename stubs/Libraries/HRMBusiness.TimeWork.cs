// Stand-in for the maker's business library (GARRERIA.HRMBusiness), time work side: the service
// types and the daily work time (Hr_Time_Work_V4) with its calculation. Only the members the
// program calls, working on PostgreSQL.
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using GARRERIA.Base.Systems;
using Microsoft.Practices.EnterpriseLibrary.Global.Utilities;

namespace GARRERIA.HRMBusiness.TimeKeeping
{
    public static class Hr_Service_Type
    {
        public const string TIMEKEEPING = "TIMEKEEPING";
    }

    /// <summary>
    /// Daily work time of each employee for one time work type.
    /// </summary>
    public class Hr_Time_Work_V4
    {
        private readonly GARRERIAMain _main;
        private readonly DateTime _from;
        private readonly DateTime _to;

        public Hr_Time_Work_V4(GARRERIAMain main, DateTime from, DateTime to)
        {
            _main = main;
            _from = from.Date;
            _to = to.Date;
        }

        public string TimeWorkTypeId { get; set; }
        public DataTable DataTable { get; private set; }

        /// <summary>
        /// Loads the rows of TimeWorkTypeId from..to, each with the employee's name and Email.
        /// </summary>
        public void LoadData()
        {
            Database db = _main.DbMain;
            DbCommand cmd = db.GetSqlStringCommand("SELECT v.Employee_Id, e.Employee_Name, e.Email, v.Work_Date, v.Time_In, v.Time_Out, v.Work_Minutes, v.Labor_Difference"
                + " FROM Hr_Time_Work_V4 v JOIN Hr_Employee e ON e.Employee_Id = v.Employee_Id"
                + " WHERE v.Time_Work_Type_Id=@Type AND v.Work_Date BETWEEN @From AND @To ORDER BY v.Work_Date, v.Employee_Id");
            db.AddInParameter(cmd, "@Type", DbType.String, TimeWorkTypeId);
            db.AddInParameter(cmd, "@From", DbType.Date, _from);
            db.AddInParameter(cmd, "@To", DbType.Date, _to);
            DataTable = db.LoadDataTable(cmd, "Hr_Time_Work_V4");
        }

        /// <summary>
        /// Recalculates one date for the employees of the organization lists (a blank list limits
        /// nothing) and, when employeeIds is not blank, of that list: the first and last punch of
        /// the day are the in and out times, the minutes between them are worked, and the minutes
        /// late after the shift's start plus those left before its end are the shortfall. The
        /// date's rows of those employees are replaced. On failure the reason is in sErrorOut.
        /// </summary>
        public static bool ServiceCalculateTimeWork(GARRERIAMain main, DateTime date, string timeWorkTypeId, string employeeIds, ref string sErrorOut, string listOrganizationId, string listPrOrganizationId)
        {
            try
            {
                Database db = main.DbMain;
                DbCommand cmd = db.GetSqlStringCommand("SELECT Time_In, Time_Out FROM Hr_Time_Work_Type WHERE Time_Work_Type_Id=@Type");
                db.AddInParameter(cmd, "@Type", DbType.String, timeWorkTypeId);
                DataTable shift = db.LoadDataTable(cmd, "Hr_Time_Work_Type");
                if (shift.Rows.Count == 0)
                {
                    sErrorOut = "Không tìm thấy loại thời gian làm việc: " + timeWorkTypeId;
                    return false;
                }
                DateTime shiftIn = date.Date + (TimeSpan)shift.Rows[0]["Time_In"];
                DateTime shiftOut = date.Date + (TimeSpan)shift.Rows[0]["Time_Out"];

                cmd = db.GetSqlStringCommand("SELECT e.Employee_Id, e.Organization_Id, e.Pr_Organization_Id, MIN(d.Time_Check) AS Time_In, MAX(d.Time_Check) AS Time_Out"
                    + " FROM Hr_Employee e LEFT JOIN Hr_Time_Data d ON d.Employee_Id = e.Employee_Id AND d.Time_Check >= @Day AND d.Time_Check < @NextDay"
                    + " GROUP BY e.Employee_Id, e.Organization_Id, e.Pr_Organization_Id");
                db.AddInParameter(cmd, "@Day", DbType.DateTime, date.Date);
                db.AddInParameter(cmd, "@NextDay", DbType.DateTime, date.Date.AddDays(1));
                foreach (DataRow employee in db.LoadDataTable(cmd, "Hr_Employee").Rows.Cast<DataRow>()
                    .Where(r => InScope(r["Organization_Id"], listOrganizationId) && InScope(r["Pr_Organization_Id"], listPrOrganizationId) && InScope(r["Employee_Id"], employeeIds)))
                {
                    int workMinutes = 0;
                    int laborDifference = 0;
                    if (employee["Time_In"] != DBNull.Value)
                    {
                        DateTime timeIn = (DateTime)employee["Time_In"];
                        DateTime timeOut = (DateTime)employee["Time_Out"];
                        workMinutes = (int)(timeOut - timeIn).TotalMinutes;
                        laborDifference = (int)Math.Max(0, (timeIn - shiftIn).TotalMinutes) + (int)Math.Max(0, (shiftOut - timeOut).TotalMinutes);
                    }
                    cmd = db.GetSqlStringCommand("DELETE FROM Hr_Time_Work_V4 WHERE Employee_Id=@Employee AND Work_Date=@Date;"
                        + " INSERT INTO Hr_Time_Work_V4 (Employee_Id, Work_Date, Time_Work_Type_Id, Time_In, Time_Out, Work_Minutes, Labor_Difference)"
                        + " VALUES (@Employee, @Date, @Type, @Time_In, @Time_Out, @Work_Minutes, @Labor_Difference)");
                    db.AddInParameter(cmd, "@Employee", DbType.String, employee["Employee_Id"]);
                    db.AddInParameter(cmd, "@Date", DbType.Date, date.Date);
                    db.AddInParameter(cmd, "@Type", DbType.String, timeWorkTypeId);
                    db.AddInParameter(cmd, "@Time_In", DbType.DateTime, employee["Time_In"]);
                    db.AddInParameter(cmd, "@Time_Out", DbType.DateTime, employee["Time_Out"]);
                    db.AddInParameter(cmd, "@Work_Minutes", DbType.Int32, workMinutes);
                    db.AddInParameter(cmd, "@Labor_Difference", DbType.Int32, laborDifference);
                    db.ExecuteNonQuery(cmd);
                }
                sErrorOut = string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                sErrorOut = ex.Message;
                return false;
            }
        }

        private static bool InScope(object value, string list)
        {
            return string.IsNullOrWhiteSpace(list) || Functions.InList(value.ToString(), list);
        }
    }
}
