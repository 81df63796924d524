/*
 * Runs the start-up of the main window. It registers the window in ConstValue and hooks view-model
 * cleanup to closing. On the first run, marked by a missing, empty or "0" first/first key in
 * dat/config.ini, it shows the update settings dialog modally and then sets the key to "1". On
 * later runs it constructs FindNewUpdate instead. It then shows the assembly version and requests
 * the firmware version and device status, logging any failure without stopping start-up.
 */
using System;
using System.Reflection;
using System.Windows;
using Torbetor.Common;
using Torbetor.Update;
using Torbetor.Protocol;
using Torbetor.ViewModel;
using System.Windows.Forms;

namespace Torbetor
{



    public partial class MainWindow
    {

        public MainWindow()
        {
            this.InitializeComponent();

            try
            {
                ConstValue.g_mainWnd = this;
               
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
                System.Windows.MessageBox.Show("串口数量为零");
            }

            // Cleanup runs on Closing, before Window_Closed shuts the application down.
            this.Closing += (s, e) => ViewModelLocator.Cleanup();

            string iniFilepPath = System.Windows.Forms.Application.StartupPath + "./dat/config.ini";
            OperateINI ini = new OperateINI(iniFilepPath);
            string strFirst = ini.IniReadValue("first", "first");
            if (strFirst == "0" || strFirst == "" || strFirst == null)
            {
                AutoUpdateDB wndAutoUpdate = new AutoUpdateDB();
                wndAutoUpdate.ShowDialog();
                // The key is set after the dialog closes whether it was confirmed or cancelled, so
                // the dialog appears only once.
                ini.IniWriteValue("first", "first", "1");
            }
            else
            {
                new FindNewUpdate();  //正常启动前查是否有新的文件
            }
            menuVersion.Header = "Torbetor version: " + Assembly.GetEntryAssembly().GetName().Version.ToString();

            try
            {
                // Serial failures go only to debug output, so the window still opens without a
                // device.
                SerialProtocol.ReadFirmWareVer();
                SerialProtocol.ReadDeviceStatus();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.ToString());
            }
        }
        private void menuDebug_Click(object sender, RoutedEventArgs e)
        {
            ConstValue.WndDebug.Show();
        }

        private void menuHelp_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Shutdown ends the application even while other windows, such as the hidden debug
            // window, still exist.
            System.Windows.Application.Current.Shutdown();

        }
    }
}
