/*
 * Runs one scheduled timekeeping job. It reads its switches from the command-line arguments, can
 * pull today's attendance logs from each selected device and sync device clocks, and can then
 * recalculate work time and mail timesheets. CalculateTimekeeping is the only entry point. It
 * stores the main context and the organization lists in fields that the later phases read, so
 * those fields are set before any device or calculation call. Each phase reports through one
 * shared Hr_Calculate_Timer_Log object, calling Logging and then UpdateData, and then clears
 * sError so the next phase starts with an empty message. The calculation phase recalculates a
 * catch-up set of earlier days, then the day two days before the run date, then the run date
 * itself; only the last two can be followed by timesheet mail.
 */
using System;
using System.Linq;
using GARRERIA.HRMBusiness;
using System.Data.Common;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Global.Utilities;
using System.Windows.Forms;

namespace GARRERIA.LorneDor.Jobs.TK
{
    /// <summary>
    /// Holds the switches for one job run. The public flags start with defaults, but
    /// CalculateTimekeeping overwrites all of them from its arguments before it uses them, so
    /// setting them from outside does not change a run.
    /// </summary>
    public class TK_TimeCalculateNew
    {
        /// <summary>
        /// Main context for the run, used for the database, system variables, user info and
        /// resources. It is assigned at the start of CalculateTimekeeping and read by every later
        /// step.
        /// </summary>
        GARRERIA.Base.Systems.GARRERIAMain GarreriaMainSchedulerNew;
        /// <summary>
        /// Organization list copied from the user info once every argument has parsed; it is passed
        /// to every ServiceCalculateTimeWork call.
        /// </summary>
        private string _ListOrganizationID = string.Empty;
        /// <summary>
        /// Second organization list, filled and passed on the same way as the one above.
        /// </summary>
        private string _ListPrOrganizationID = string.Empty;
        /// <summary>
        /// Device filter taken from args[2]. When it is blank, every device row is polled;
        /// otherwise InList decides, with the quote characters removed from the list first.
        /// </summary>
        public string listDeviceCalc = string.Empty;
        /// <summary>
        /// Switch for the device-polling phase, taken from args[1].
        /// </summary>
        public bool IsGetDataInOut = true;
        /// <summary>
        /// Clock-sync switch from args[3]; it only has an effect when polling runs.
        /// </summary>
        public bool IsSyncTime = false;
        /// <summary>
        /// Switch for the calculation and mail phase, taken from args[4].
        /// </summary>
        public bool IsCalcData = true;
        /// <summary>
        /// Read from the system keys when the object is built; CalculateTimekeeping replaces it
        /// with args[5].
        /// </summary>
        public string TimeWorkType = GARRERIA.Base.Systems.SystemKeys.GetSystemKeys(GARRERIA.Base.Systems.SystemKeys.SYSTEM_KEYS.HR_TIME_WORK_TYPE_ID);
        /// <summary>
        /// Mail switch from args[6]; a mail is sent only when this and the matching system variable
        /// are both true.
        /// </summary>
        public bool IsAutoSend = false;


        /// <summary>
        /// Expects at least seven arguments. args[0] is not read. args[1], [3], [4] and [6] are
        /// integers where 0 means false and any other value means true. args[2] is the device list
        /// and args[5] the time-work type. A flag that is missing or fails to parse logs an error
        /// and ends the run before any device or database work.
        /// </summary>
        public void CalculateTimekeeping(GARRERIA.Base.Systems.GARRERIAMain garreriaMain, string[] args)
        {
            GarreriaMainSchedulerNew = garreriaMain;

            try
            {
                // Example: "1" gives true, "2" also gives true and "0" gives false. "abc" throws
                // FormatException and lands in the catch, as does a missing index.
                IsGetDataInOut = Convert.ToBoolean(Convert.ToInt16(args[1]));
            }
            catch
            {
                Logger.LogError("Lấy thiết bị đến đổi dữ liệu ngày " + DateTime.Today.ToShortDateString() + " lỗi");
                return;
            }

            // This read sits outside any try, so with fewer than three arguments it throws out of
            // the method instead of logging.
            listDeviceCalc = args[2];

            try
            {
                IsSyncTime = Convert.ToBoolean(Convert.ToInt16(args[3]));
            }
            catch
            {
                Logger.LogError("Lấy đăng ký bước 2 " + DateTime.Today.ToShortDateString() + " lỗi");
                return;
            }
            try
            {
                IsCalcData = Convert.ToBoolean(Convert.ToInt16(args[4]));
            }
            catch
            {
                Logger.LogError("Lấy đăng ký bước 3 " + DateTime.Today.ToShortDateString() + " lỗi");
                return;
            }


            // Passed to every ServiceCalculateTimeWork call and to every Hr_Time_Work_V4 object
            // that is mailed.
            TimeWorkType = args[5];

            try
            {
                IsAutoSend = Convert.ToBoolean(Convert.ToInt16(args[6]));
            }
            catch
            {
                Logger.LogError("Lấy đăng ký bước 5 " + DateTime.Today.ToShortDateString() + " lỗi");
                return;
            }
            // The organization lists are taken only after every argument has parsed, so an early
            // return leaves them empty.
            _ListOrganizationID = garreriaMain.UserInfo.ListOrganizationID;
            _ListPrOrganizationID = garreriaMain.UserInfo.ListPrOrganizationID;

            // One log object is shared by every phase below; each phase fills it through Logging
            // and then commits it with UpdateData.
            GARRERIA.HRMBusiness.TimeKeeping.Hr_Calculate_Timer_Log objHr_Calculate_Timer_Log = new GARRERIA.HRMBusiness.TimeKeeping.Hr_Calculate_Timer_Log(garreriaMain, false);
            // These conversions sit outside any try. Convert.ToBoolean on a string accepts only
            // true or false text in any letter case, so any other value throws out of the method.
            bool bAuto_Send_Email = Convert.ToBoolean(GarreriaMainSchedulerNew.SystemVars["Auto_Send_Email"].ToString());
            bool aSend_Email_Day_Next = Convert.ToBoolean(GarreriaMainSchedulerNew.SystemVars["Send_Email_Day_Next"].ToString());
            // sWeek_End is used twice: as a device exclusion list in the polling phase and, with
            // its quotes removed, as the weekend day list in the mail phase.
            string sWeek_End = GarreriaMainSchedulerNew.SystemVars["Auto_Send_Email_Week_End"].ToString();
            string sSend_Email_Error = string.Empty;
            string sError_Text = string.Empty;
            string sLog = string.Empty;
            string sError = string.Empty;
            // Both stamps start as local time. dateTimeStart is replaced by server time only when
            // polling runs, and every log row below reuses it as its start time.
            DateTime dateTimeStart = DateTime.Now;
            // When polling is skipped, this local time is never updated, so the calculation phase
            // reads its date as the run date.
            DateTime dateTimeEnd = DateTime.Now;

            if (IsGetDataInOut)
            {
                try
                {
                    dateTimeStart = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(GarreriaMainSchedulerNew);
                    // The device table is loaded once. An exception here, or anywhere outside the
                    // per-device try, ends the loop and is kept in sError for the log.
                    foreach (DataRow drDevice in new GARRERIA.HRMBusiness.TimeKeeping.Dm_Time_Device(GarreriaMainSchedulerNew).DataTable.Rows)
                    {
                        string sErrorDevice = string.Empty;
                        // Detached rows are skipped.
                        if (drDevice.RowState != DataRowState.Detached)
                        {
                            // A device is polled when listDeviceCalc is blank or contains its id,
                            // and when sWeek_End is blank, holds only quotes, or does not contain
                            // its id.
                            if ((listDeviceCalc.Trim() == string.Empty || Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.InList("'" + drDevice["Dm_Time_Device_Id"].ToString() + "'", listDeviceCalc.Replace("'", "")))
                                && (sWeek_End.Trim() == string.Empty || (sWeek_End.Replace("'", "").Trim() == string.Empty
                                || !Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.InList("'" + drDevice["Dm_Time_Device_Id"].ToString() + "'", sWeek_End.Replace("'", "")))))
                            {
                                //Cập nhật log hoạt động của chấm công
                                try
                                {
                                    //lấy dữ ban thiết bị
                                    try
                                    {
                                        // Pulls the attendance log for today only, since the start
                                        // and end dates are the same. The device's error text
                                        // comes back through sErrorDevice.
                                        bool bSucess = GARRERIA.HRMBusiness.TimeKeeping.Sdk.ConnectDeviceNew_SDK.GetAttLogPeriod(GarreriaMainSchedulerNew, drDevice, DateTime.Today, DateTime.Today, ref sErrorDevice, false, false);
                                        // Clock sync runs right after the log pull, whatever the
                                        // pull's result. A sync failure is only logged and does
                                        // not stop the device loop.
                                        if (IsSyncTime == true)
                                        {
                                            try
                                            {
                                                string sError_Sync = string.Empty;
                                                bool bSynctime = GARRERIA.HRMBusiness.TimeKeeping.Sdk.ConnectDeviceNew_SDK.SyncTime(GarreriaMainSchedulerNew, drDevice, ref sError_Sync);

                                                // Success is judged by the empty error text, not by
                                                // the returned bSynctime.
                                                if (sError_Sync == string.Empty)
                                                {
                                                    Logger.LogInfo(string.Concat("Đồng bộ thời gian của thiết bị: ", drDevice["Dm_Time_Device_Id"]?.ToString(), ", Tên thiết bị: ", drDevice["Device_Name"]?.ToString(),
                                                        ", thời gian chấm công: ", DateTime.Now.ToString(), " thành công"));
                                                }
                                                else
                                                {
                                                    Logger.LogError(sError_Sync);
                                                }
                                            }
                                            catch (Exception exSyncT)
                                            {
                                                Logger.LogError(exSyncT.Message);
                                            }
                                        }
                                        // A failed pull sends a status notification with the
                                        // device id, name, IP and error. The notification's own
                                        // result text is then appended to the device error.
                                        if (!bSucess)
                                        {
                                            //nếu không kết nối được thì ghi lỗi vào Hr_Calculate_Timer_Log
                                            string sMessages = string.Concat("Kết nối đến thiết bị: ", drDevice["Dm_Time_Device_Id"].ToString(), ",", drDevice["Device_Name"].ToString(),
                                                ", IP: ", drDevice["IP"].ToString(), ", Lỗi: ", sErrorDevice);
                                            //Send_Email gửi mail nếu lỗi
                                            string sConfig = GARRERIA.HRMBusiness.HR.Hr_Notifications_Config.SendEmail_Status(GarreriaMainSchedulerNew, GarreriaMainSchedulerNew.ResourceManager.FormTitle("SERVICE", "THK_REGISTER_DATA.OPTION.SERVICE"), sMessages);
                                            sErrorDevice = sErrorDevice + " ," + sConfig;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // An exception from one device is folded into that
                                        // device's error text, so the loop moves on to the next
                                        // device.
                                        sErrorDevice = sErrorDevice + " ," + e.Message;
                                    }
                                }
                                finally
                                {
                                    // Runs for every polled device, failed or not. It adds a line
                                    // with the device id, name and error text to the summary that
                                    // goes into the timer log.
                                    sSend_Email_Error = string.Concat(sSend_Email_Error, GarreriaMainSchedulerNew.ResourceManager.FormTitle("SERVICE", "THK_REGISTER_DATA.OPTION.SERVICE"),
                                        drDevice["Dm_Time_Device_Id"].ToString(), ",", drDevice["Device_Name"].ToString(),
                                        GarreriaMainSchedulerNew.ResourceManager.FormTitle("SERVICE", "THK_REGISTER_DATA.OPTION.DEVICE_NAME"), sErrorDevice);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    sError = ex.Message;
                }
                finally
                {
                    // One timer log row covers the whole polling phase. The fixed success message
                    // is used whenever no exception stopped the loop, even if single devices
                    // failed; their errors are in sSend_Email_Error.
                    dateTimeEnd = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(GarreriaMainSchedulerNew);
                    if (sError == string.Empty)
                    {
                        sError = "Lấy thiết bị đến đổi dữ liệu ngày " + DateTime.Today.ToShortDateString() + " thành công";
                    }
                    objHr_Calculate_Timer_Log.Logging(dateTimeStart, dateTimeEnd, GarreriaMainSchedulerNew.UserInfo.ClientMachineName, GarreriaMainSchedulerNew.UserInfo.ClientIP, sError, sSend_Email_Error, "", "");
                    Logger.LogInfo(string.Concat(sError, sSend_Email_Error));
                    // Cleared so the calculation phase starts with no message left over from
                    // polling.
                    sError = string.Empty;
                    objHr_Calculate_Timer_Log.UpdateData();
                }
            }

            if (IsCalcData)
            {
                // Reads the work-time settings for the timekeeping service type; only the first
                // returned row is used.
                string sSql = "SELECT IsApply_Overday, IsApply_Weekendday FROM Hr_Time_Work WHERE Service_Type=@Service_Type";
                DbCommand cmd = GarreriaMainSchedulerNew.DbMain.GetSqlStringCommand(sSql);
                GarreriaMainSchedulerNew.DbMain.AddInParameter(cmd, "@Service_Type", DbType.String, GARRERIA.HRMBusiness.TimeKeeping.Hr_Service_Type.TIMEKEEPING);
                DataTable dt = GarreriaMainSchedulerNew.DbMain.LoadDataTable(cmd, "Data");

                // Without a settings row, the run logs the problem and stops, so no recalculation
                // or mail happens.
                if (dt.Rows.Count < 1)
                {
                    Logger.LogError("Không tìm thấy dữ liệu cấu hình thời gian làm việc trong bảng Hr_Time_Work");
                    dateTimeEnd = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(GarreriaMainSchedulerNew);
                    objHr_Calculate_Timer_Log.Logging(dateTimeStart, dateTimeEnd, GarreriaMainSchedulerNew.UserInfo.ClientMachineName, GarreriaMainSchedulerNew.UserInfo.ClientIP, "Không tìm thấy dữ liệu cấu hình thời gian làm việc trong bảng Hr_Time_Work", "Không tìm thấy dữ liệu cấu hình thời gian làm việc trong bảng Hr_Time_Work", "", "");

                    sError = string.Empty;
                    objHr_Calculate_Timer_Log.UpdateData();
                    return;
                }

                // The overtime flags come from the first settings row; the weekend days and the
                // mail subject and body from the system variables.
                bool IsApply_Overday_Holiday = Convert.ToBoolean(dt.Rows[0]["IsApply_Overday"]);//áp dụng check làm thêm ngày lễ
                bool IsApply_Overday_Weekend = Convert.ToBoolean(dt.Rows[0]["IsApply_Weekendday"]);
                string sWeekend_Day = sWeek_End.Replace("'", "");//Ngày cuối tuần
                string sSendMail_SBJ = GarreriaMainSchedulerNew.SystemVars["SendMail_SBJ"].ToString();
                string sSendMail_BODY = GarreriaMainSchedulerNew.SystemVars["SendMail_BODY"].ToString();
                // When this variable is false, the calculation phase does nothing more after
                // loading the settings.
                if (Convert.ToBoolean(GarreriaMainSchedulerNew.SystemVars["TIME_TK_GET_DATA_DIFFERENCE"]))
                {
                    // Run date: the date of the last server time taken, or of the local start time
                    // when polling was skipped.
                    DateTime dtCreate_Date = dateTimeEnd.Date;
                    try
                    {
                        string sErrorOut = "";
                        DateTime v_vdStart_Period = DateTime.Today;
                        DateTime v_vdEnd_Period = DateTime.Today;
                        // Fills the start and end of the period that contains the run date; only
                        // the start is used below.
                        GARRERIA.Base.Systems.ReportPeriod.GetDayStartDayEnd(GarreriaMainSchedulerNew, dtCreate_Date, ref v_vdStart_Period, ref v_vdEnd_Period);
                        // Counts the days from the period start to the day before the run date.
                        // Example: a period starting on the 1st with a run date of the 10th gives
                        // the 9th minus the 1st, so 8 days.
                        TimeSpan iDays_Count = (dtCreate_Date.AddDays(-1)) - v_vdStart_Period;
                        if (Convert.ToBoolean(GarreriaMainSchedulerNew.SystemVars["TIME_TK_IS_CLOSE_PERIOD"].ToString()))
                        {//tính toán nếu số ngày tính toán lớn hơn 5 ngày thì mới cho phép tính
                            // Catch-up recalculation runs only when the period-close variable is
                            // true and more than five such days have passed.
                            if (iDays_Count.Days > 5)
                            {
                                Logger.LogInfo("Lấy chênh lệch một số trường hợp đặc biệt");
                                DateTime vdDate = v_vdStart_Period;
                                string sErrorL = string.Empty;
                                try
                                {
                                    // Recalculates every second day, from two days after the
                                    // period start up to the start plus iDays_Count days. With the
                                    // 8-day example above, that is the 3rd, 5th, 7th and 9th. Each
                                    // call overwrites sErrorOut, so each day's text is appended
                                    // together with its date.
                                    for (int i = 2; i <= iDays_Count.Days; i += 2)
                                    {
                                        vdDate = v_vdStart_Period.AddDays(i);
                                        //lấy số liệu
                                        bool bRes = GARRERIA.HRMBusiness.TimeKeeping.Hr_Time_Work_V4.ServiceCalculateTimeWork(GarreriaMainSchedulerNew, vdDate, TimeWorkType, string.Empty, ref sErrorOut, _ListOrganizationID, _ListPrOrganizationID);
                                        sErrorL = string.Concat(sErrorL, vdDate.ToString("dd/MM/yyyy"), " ", sErrorOut);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A throw skips the remaining days. The message gives the
                                    // period start and the day five days before the run date as
                                    // its range.
                                    sError = string.Concat("Lỗi chênh khi lấy chênh lệch từ ngày ", v_vdStart_Period.ToShortDateString(), " đến ngày ",
                                        dtCreate_Date.AddDays(-5).ToShortDateString(), " tại thời điểm ", DateTime.Now.ToShortTimeString());
                                    sErrorL = string.Concat(sErrorL, ex.ToString());
                                }
                                finally
                                {
                                    // Writes one timer log row for the catch-up pass, with the
                                    // per-day errors, whether the loop finished or threw.
                                    dateTimeEnd = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(GarreriaMainSchedulerNew);
                                    if (sError == string.Empty)
                                    {
                                        sError = "Lấy chênh lệch lấy chênh lệch thành công từ ngày " + v_vdStart_Period.ToShortDateString() + " đến ngày " + dtCreate_Date.AddDays(-5).ToShortDateString();
                                    }
                                    objHr_Calculate_Timer_Log.Logging(dateTimeStart, dateTimeEnd, GarreriaMainSchedulerNew.UserInfo.ClientMachineName, GarreriaMainSchedulerNew.UserInfo.ClientIP, sError, sErrorL, sError_Text, sLog);

                                    Logger.LogError(string.Concat(sError, " - ", sError_Text, " - ", sLog));
                                    sError = string.Empty;
                                    objHr_Calculate_Timer_Log.UpdateData();
                                }
                            }
                        }
                        // Recalculates the day two days before the run date. When the call returns
                        // false, nothing for that day is loaded, mailed or logged in this block.
                        if (GARRERIA.HRMBusiness.TimeKeeping.Hr_Time_Work_V4.ServiceCalculateTimeWork(GarreriaMainSchedulerNew,
                            dtCreate_Date.AddDays(-2), TimeWorkType, string.Empty, ref sErrorOut, _ListOrganizationID,
                              _ListPrOrganizationID))
                        {
                            // This outer try catches throws from the logging in the inner finally.
                            try
                            {
                                try
                                {
                                    DateTime dtCreate = dtCreate_Date.AddDays(-2);
                                    // Loads the calculated rows for that single day with the job's
                                    // time-work type; the same object is handed to the mail form.
                                    GARRERIA.HRMBusiness.TimeKeeping.Hr_Time_Work_V4 objHr_Time_Work = new GARRERIA.HRMBusiness.TimeKeeping.Hr_Time_Work_V4(GarreriaMainSchedulerNew, dtCreate, dtCreate);
                                    objHr_Time_Work.TimeWorkTypeId = TimeWorkType;
                                    objHr_Time_Work.LoadData();
                                    // Mail for this day needs both the argument switch and the
                                    // Auto_Send_Email variable.
                                    if (IsAutoSend == true && bAuto_Send_Email == true)//nếu mặc định lấy email của nó
                                    {
                                        // sLog starts with a not-sent note, and each mail result
                                        // is appended to it.
                                        sLog = string.Concat("Không gửi email ngày của bạn là: ", dtCreate.ToString());
                                        dtCreate = dtCreate_Date.AddDays(-2);
                                        // A weekend list of ten characters or fewer mails the
                                        // timesheet for two days before the run date. A longer
                                        // list instead checks whether the run date's weekday name
                                        // is in it. If so, it mails for the first of the next
                                        // three days whose weekday is also in the list. Example: a
                                        // Saturday run date checks Sunday, then Monday, then
                                        // Tuesday; if none of them matches, no mail is sent.
                                        if (sWeekend_Day.Trim().Length <= 10)
                                        {
                                            string str1_Error = string.Empty;
                                            string strOut_Session = string.Empty;
                                            int iLaborDifference = 0;//lấy thiếu hụt vào ra về tháng
                                            // Sent_Email returns its error text and reports the
                                            // session text and the labor difference through its
                                            // ref parameters; all three are added to sLog.
                                            str1_Error = new GARRERIA.HRMUI.TimeKeeping.FrmOption_Send_TimeSheet_V4_Print(GarreriaMainSchedulerNew, objHr_Time_Work).Sent_Email(ref strOut_Session, ref iLaborDifference, objHr_Time_Work, dtCreate, IsApply_Overday_Holiday, IsApply_Overday_Weekend, sSendMail_SBJ, sSendMail_BODY, false);
                                            sLog = string.Concat(sLog, ", SendEmailSpecial ", iLaborDifference.ToString(), ", ", strOut_Session, str1_Error);
                                        }
                                        else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.InList(dtCreate_Date.DayOfWeek.ToString().Trim(), sWeekend_Day))//tính theo ngày của mình
                                        {
                                            if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.InList(dtCreate_Date.AddDays(1).DayOfWeek.ToString().Trim(), sWeekend_Day))//tính theo ngày của mình
                                            {
                                                // Each later branch builds a new Hr_Time_Work_V4 and
                                                // loads rows for the chosen date, instead of reusing
                                                // the two-days-back object.
                                                dtCreate = dtCreate_Date.AddDays(1);
                                                string str2_Error = string.Empty;
                                                string strOut_Session = string.Empty;
                                                int iLaborDifference = 0;//lấy thiếu hụt vào ra về tháng

                                                objHr_Time_Work = new GARRERIA.HRMBusiness.TimeKeeping.Hr_Time_Work_V4(GarreriaMainSchedulerNew, dtCreate, dtCreate);
                                                objHr_Time_Work.TimeWorkTypeId = TimeWorkType;
                                                objHr_Time_Work.LoadData();
                                                str2_Error = new GARRERIA.HRMUI.TimeKeeping.FrmOption_Send_TimeSheet_V4_Print(GarreriaMainSchedulerNew, objHr_Time_Work).Sent_Email(ref strOut_Session, ref iLaborDifference, objHr_Time_Work, dtCreate, IsApply_Overday_Holiday, IsApply_Overday_Weekend, sSendMail_SBJ, sSendMail_BODY, false);
                                                sLog = string.Concat(sLog, ", SendEmailSpecial ", iLaborDifference.ToString(), ", ", strOut_Session, str2_Error);
                                            }
                                            else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.InList(dtCreate_Date.AddDays(2).DayOfWeek.ToString().Trim(), sWeekend_Day))//tính theo ngày của mình
                                            {
                                                dtCreate = dtCreate_Date.AddDays(2);
                                                string str3_Error = string.Empty;
                                                string strOut_Session = string.Empty;
                                                int iLaborDifference = 0;//lấy thiếu hụt vào ra về tháng

                                                objHr_Time_Work = new GARRERIA.HRMBusiness.TimeKeeping.Hr_Time_Work_V4(GarreriaMainSchedulerNew, dtCreate, dtCreate);
                                                objHr_Time_Work.TimeWorkTypeId = TimeWorkType;
                                                objHr_Time_Work.LoadData();
                                                str3_Error = new GARRERIA.HRMUI.TimeKeeping.FrmOption_Send_TimeSheet_V4_Print(GarreriaMainSchedulerNew, objHr_Time_Work).Sent_Email(ref strOut_Session, ref iLaborDifference, objHr_Time_Work, dtCreate, IsApply_Overday_Holiday, IsApply_Overday_Weekend, sSendMail_SBJ, sSendMail_BODY, false);
                                                sLog = string.Concat(sLog, ", SendEmailSpecial ", iLaborDifference.ToString(), ", ", strOut_Session, str3_Error);
                                            }
                                            else if (Microsoft.Practices.EnterpriseLibrary.Global.Utilities.Functions.InList(dtCreate_Date.AddDays(3).DayOfWeek.ToString().Trim(), sWeekend_Day))//tính theo ngày của mình
                                            {
                                                dtCreate = dtCreate_Date.AddDays(3);
                                                string str4_Error = string.Empty;
                                                string strOut_Session = string.Empty;
                                                int iLaborDifference = 0;//lấy thiếu hụt vào ra về tháng

                                                objHr_Time_Work = new GARRERIA.HRMBusiness.TimeKeeping.Hr_Time_Work_V4(GarreriaMainSchedulerNew, dtCreate, dtCreate);
                                                objHr_Time_Work.TimeWorkTypeId = TimeWorkType;
                                                objHr_Time_Work.LoadData();
                                                str4_Error = new GARRERIA.HRMUI.TimeKeeping.FrmOption_Send_TimeSheet_V4_Print(GarreriaMainSchedulerNew, objHr_Time_Work).Sent_Email(ref strOut_Session, ref iLaborDifference, objHr_Time_Work, dtCreate, IsApply_Overday_Holiday, IsApply_Overday_Weekend, sSendMail_SBJ, sSendMail_BODY, false);
                                                sLog = string.Concat(sLog, ", SendEmailSpecial ", iLaborDifference.ToString(), ", ", strOut_Session, str4_Error);
                                            }
                                        }
                                        if (sLog.Trim().Length == 0)
                                        {
                                            sLog = string.Concat("Không gửi email ngày của bạn là: ", dtCreate.ToShortDateString());
                                        }
                                    }
                                    else
                                    {
                                        // Records why nothing was sent, together with both switch
                                        // values.
                                        sLog = string.Concat("Không gửi email ngày của bạn là: Check send:", dtCreate.ToShortDateString(),
                                                                                    IsAutoSend.ToString(), ", SendMail_Holiday :", bAuto_Send_Email.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The full exception text, stack trace included, is appended
                                    // to the log message.
                                    sError = string.Concat(sError, ex.ToString());
                                }
                                finally
                                {
                                    // Writes the log row for the two-days-back pass whether the
                                    // mail step finished or threw. The fixed success message is
                                    // used only when nothing was caught.
                                    dateTimeEnd = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(GarreriaMainSchedulerNew);
                                    if (sError == string.Empty)
                                    {
                                        sError = string.Concat("Lấy chênh lệch vào ra hàng ngày thành công, ngày: ", dtCreate_Date.ToShortDateString());
                                    }
                                    objHr_Calculate_Timer_Log.Logging(dateTimeStart, dateTimeEnd, GarreriaMainSchedulerNew.UserInfo.ClientMachineName,
                                        GarreriaMainSchedulerNew.UserInfo.ClientIP, sError, "", sError_Text, sLog);

                                    Logger.LogError(string.Concat(sError, " - ", sError_Text, " - ", sLog));
                                    sError = string.Empty;
                                    objHr_Calculate_Timer_Log.UpdateData();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Catches throws from the logging in the finally above.
                                sError = string.Concat(sError, ex.Message);
                            }
                        }



                        // Recalculates the run date itself, for the current-day email.
                        if (GARRERIA.HRMBusiness.TimeKeeping.Hr_Time_Work_V4.ServiceCalculateTimeWork(GarreriaMainSchedulerNew,
                       dtCreate_Date, TimeWorkType, string.Empty, ref sErrorOut, _ListOrganizationID,
                            _ListPrOrganizationID))
                        {
                            try
                            {
                                try
                                {
                                    // Loads the run date's own rows, which the current-day mail
                                    // needs.
                                    GARRERIA.HRMBusiness.TimeKeeping.Hr_Time_Work_V4 objHr_Time_Work = new GARRERIA.HRMBusiness.TimeKeeping.Hr_Time_Work_V4(GarreriaMainSchedulerNew, dtCreate_Date, dtCreate_Date);
                                    objHr_Time_Work.TimeWorkTypeId = TimeWorkType;
                                    objHr_Time_Work.LoadData();
                                    // The run-date mail needs the argument switch and the
                                    // Send_Email_Day_Next variable, not Auto_Send_Email.
                                    if (IsAutoSend == true && aSend_Email_Day_Next == true)
                                    {//nếu là gửi ngày mặc định và áp dụng cho ngày làm việc kế tiếp
                                        string sErLN = string.Empty;
                                        string sO_Session_ = string.Empty;
                                        int iLaborDifferenceN = 0;//lấy thiếu hụt vào ra về tháng
                                        sErLN = new GARRERIA.HRMUI.TimeKeeping.FrmOption_Send_TimeSheet_V4_Print(GarreriaMainSchedulerNew, objHr_Time_Work).Sent_Email(ref sO_Session_, ref iLaborDifferenceN, objHr_Time_Work, dtCreate_Date, IsApply_Overday_Holiday, IsApply_Overday_Weekend, sSendMail_SBJ, sSendMail_BODY, false);
                                        // sLog is replaced here, not appended to, so this row and
                                        // the final row carry only the run-date result.
                                        sLog = string.Concat("Trường hợp email ngày hiện tại", iLaborDifferenceN.ToString(), ", ", sO_Session_, sErLN);
                                    }
                                    else
                                    {
                                        sLog = string.Concat("Tính toán dữ liệu ngày hiện tại Mã áp dụng ngày lễ tự động: ", IsAutoSend.ToString(), ", SendMail_Holiday :", aSend_Email_Day_Next.ToString());
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Replaces sError rather than appending to it, unlike the
                                    // two-days-back pass.
                                    sError = ex.ToString();
                                }
                                finally
                                {
                                    // This pass's log row is not echoed to the error log, unlike
                                    // the other passes.
                                    dateTimeEnd = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(GarreriaMainSchedulerNew);
                                    if (sError == string.Empty)
                                    {
                                        sError = string.Concat("Lấy chênh lệch vào ra hàng ngày thành công, ngày: ", dtCreate_Date.ToShortDateString());
                                    }
                                    objHr_Calculate_Timer_Log.Logging(dateTimeStart, dateTimeEnd, GarreriaMainSchedulerNew.UserInfo.ClientMachineName,
                                        GarreriaMainSchedulerNew.UserInfo.ClientIP, sError, "", sError_Text, sLog);

                                    sError = string.Empty;
                                    objHr_Calculate_Timer_Log.UpdateData();
                                }
                            }
                            catch (Exception ex)
                            {
                                sError = string.Concat(sError, ex.Message);
                            }
                        }

                        // The last sErrorOut, from the run-date call, becomes the final message.
                        // The return still runs the finally below, which writes one more log row.
                        sError = string.Concat(sError, sErrorOut);
                        return;
                    }
                    catch (Exception ex)
                    {
                        sError = string.Concat(sError, ex.ToString());
                    }
                    finally
                    {
                        // Runs after the return above or after a throw anywhere in this phase, so
                        // the calculation path always ends with this summary row, using the run
                        // date and the last sLog.
                        dateTimeEnd = GARRERIA.Base.Utilities.Functions.GetDateTimeServer(GarreriaMainSchedulerNew);

                        if (sError == string.Empty)
                        {
                            sError = string.Concat("Lấy chênh lệch vào ra hàng ngày thành công, ngày: ", dtCreate_Date.ToShortDateString());
                        }
                        objHr_Calculate_Timer_Log.Logging(dateTimeStart, dateTimeEnd, GarreriaMainSchedulerNew.UserInfo.ClientMachineName,
                            GarreriaMainSchedulerNew.UserInfo.ClientIP, sError, "", sError_Text, sLog);
                        Logger.LogError(string.Concat(sError, " - ", sError_Text, " - ", sLog));
                        sError = string.Empty;
                        objHr_Calculate_Timer_Log.UpdateData();
                    }
                }
            }
        }
    }
}
