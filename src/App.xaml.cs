using System.Windows;
using Torbetor.Model;

namespace Torbetor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// 代码库, 所有窗口共用
        /// </summary>
        public static KeySetItemInstance m_Database;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Loaded before StartupUri opens the first window, whose view models read the lists.
            m_Database = new KeySetItemInstance();
            m_Database.LoadFromDatabase();
            base.OnStartup(e);
        }
    }
}
