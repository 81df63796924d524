/*
 * Shares the application's data file paths, static references to its windows, and the view model
 * locator taken from application resources.
 */
using System.Windows;


namespace Torbetor.Common
{
    public class ConstValue
    {
        /// <summary>
        /// Relative paths resolve against the process's current directory, not the executable's
        /// folder.
        /// </summary>
        public const string AppConfigName = "./dat/Torbetor.ksf";
        public const string UserSQLName = "./dat/user_db.sdf";
        public const string StandSQLName = "./dat/stand_db.sdf";

        public static MainWindow g_mainWnd = null;
        public static ProgramKeySet g_programWnd = null;
        public static NewProgram g_newProgramWnd = null;
        public static DebugWindow WndDebug = new DebugWindow();

        public static ViewModel.ViewModelLocator CurrentLocator
        {
            // Null when the Locator resource is missing or is not a ViewModelLocator.
            get
            { return Application.Current.Resources["Locator"] as ViewModel.ViewModelLocator; }

        }
     
    }


}
