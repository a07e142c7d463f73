/*
 * Builds one GARRERIAMain from the DbMain connection string and the two organization lists in app
 * settings. It then hands that object and the whole argument array to the timekeeping calculation
 * when args[0] matches its task code, and logs every other code as an error.
 */
using System.Configuration;
using System.Linq;
using GARRERIA.LorneDor.TaskManager;

namespace GARRERIA.LorneDor
{
    /// <summary>
    /// The scheduler's start: args[0] is the task code, the rest are that task's arguments.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            GARRERIA.Base.Systems.GARRERIAMain garreriaMain = new GARRERIA.Base.Systems.GARRERIAMain(ConfigurationManager.ConnectionStrings["DbMain"].ConnectionString);
            garreriaMain.UserInfo.ListOrganizationID = ConfigurationManager.AppSettings["ListOrganizationID"];
            garreriaMain.UserInfo.ListPrOrganizationID = ConfigurationManager.AppSettings["ListPrOrganizationID"];

            // FirstOrDefault gives null when args is empty, and null matches no task, so the run
            // falls to the error branch.
            string taskCode = args.FirstOrDefault();
            if (taskCode == TaskType.TK_TIME_CALCULATE_NEW)
            {
                new GARRERIA.LorneDor.Jobs.TK.TK_TimeCalculateNew().CalculateTimekeeping(garreriaMain, args);
            }
            else
            {
                Logger.LogError("Không tìm thấy tác vụ có mã: " + taskCode);
            }
        }
    }
}
