/*
 * Holds string constants that serve as task type codes. Because they are const, their values are
 * copied into each assembly that compiles against them, so a changed value only reaches callers
 * that are rebuilt.
 */
namespace GARRERIA.LorneDor.TaskManager
{
	public static class TaskType
	{
		/// <summary>
		/// A value can differ from its constant's name: TK_CALC_TIMECHECK_V3 holds "TK_CALC_V3".
		/// Code that matches stored or received codes must use the values.
		/// </summary>
		public const string TK_CALC_TIMECHECK_V3 = "TK_CALC_V3";
		public const string TK_CALC_AND_SEND_TIMECHECK_V3 = "TK_CALC_SEND_V3";
		public const string TK_CALC_TIMECHECK_V4 = "TK_CALC_V4";
		public const string TK_CALC_AND_SEND_TIMECHECK_V4 = "TK_CALC_SEND_V4";
		public const string TK_TIME_GET_DATALOG = "TK_TIME_GET_DATALOG";
		public const string TK_AIVIEW_GET_DATALOG = "TK_AIVIEW_GET_DATALOG";
		public const string TK_TIME_CALCULATE_NEW = "TK_TIME_CALC_NEW";
		/// <summary>
		/// Here too the value, "CRM_CHECK_CONTRACT", is shorter than the name.
		/// </summary>
		public const string CRM_CHECK_CONTRACT_EXPIRATION = "CRM_CHECK_CONTRACT";
		public const string PR_CAL_SALARY_NEW = "PR_CAL_SALARY_NEW";
		public const string PR_SAL_ADV_GETDATA = "PR_SAL_ADV_GETDATA";
		public const string PR_SAL_UPD_EMP_STATUS = "PR_SAL_UPD_EMP_STATUS";
		public const string TK_SYNC_MCC = "TK_SYNC_MCC";
		public const string TK_GET_DATA_MCC = "TK_GET_DATA_MCC";
		public const string HR_NOTIFY_FOR_V2 = "HR_NOTIFY_FOR_V2";
		public const string HR_NOTIFY_NOTIFICATIONS = "HR_NOTIFY_NOTIFICATIONS";
		public const string HR_EMP_PERMISSION_APPROVAL = "HR_EMP_PERMISSION_APPROVAL";
		public const string OTHER_BACKUP_DB = "OTHER_BACKUP_DB";
		public const string EMAIL_SEND_SYS_LOG_MAIL = "EMAIL_SYS_LOG_MAIL";
		public const string JOB_TRAN_OVER_DATE = "JOB_TRAN_OVER_DATE";
		public const string HIS_TRAN = "HIS_TRAN";
	}
}
