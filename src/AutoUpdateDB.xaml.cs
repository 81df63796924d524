/*
 * Edits the auto-update settings kept in dat/config.ini under the startup folder. The constructor
 * loads the auto/update flag, url/updateurl and ver/version from that file, or falls back to
 * automatic mode with an empty URL when the file is absent. It then fills the radio buttons and
 * the URL box. Confirming writes the flag and the URL back and closes the dialog, while Cancel
 * closes it without writing.
 */
using System;
using System.Windows;
using System.Windows.Forms;


namespace Torbetor
{
    public class AutoUpdateDB : BaseUpdate
    {
        private Torbetor.Update.OperateINI m_RWINI;

        private bool m_bAutoUpdate;
        private string m_strUpdateURL;
        private string m_strVersion;
        private string m_strDownINIPath;

        public AutoUpdateDB()
        {

            this.InitializeComponent();

            // Both panels start hidden, so the dialog opens showing only the settings.
            this.spFindUpdate.Visibility = System.Windows.Visibility.Hidden;
            this.spNote.Visibility       = System.Windows.Visibility.Hidden;
            m_strDownINIPath = "";
            this.Title = "Update Set";
            string strFilePath = System.Windows.Forms.Application.StartupPath + "./dat/config.ini";
            m_RWINI            = new Torbetor.Update.OperateINI(strFilePath);
            if (m_RWINI.ExistINIFile())
            {
                string strAuto = m_RWINI.IniReadValue("auto","update");
                // A missing, empty or "1" value means automatic. Any other value, such as "2",
                // leaves the radio buttons as the layout sets them and m_bAutoUpdate false.
                if ((null == strAuto) || ("" == strAuto) || ("1" == strAuto))
                {
                    m_bAutoUpdate = true;
                    radAuto.IsChecked = true;
                }
                else if ("0" == strAuto)
                {
                    m_bAutoUpdate = false;
                    radAuto.IsChecked = false;
                    radManual.IsChecked = true;
                }


                string strURL = m_RWINI.IniReadValue("url","updateurl");
                if ((null == strURL) || ("" == strURL))
                {
                    m_strUpdateURL = "";
                }
                else
                {
                    m_strUpdateURL = strURL;
                    this.tboxUpdateURL.Text = m_strUpdateURL;
                }

                string strVer = m_RWINI.IniReadValue("ver","version");
                if ((null == strVer) || ("" == strVer))
                {
                    m_strVersion = "";
                }
                else
                {
                    m_strVersion = strVer;
                }
            }
            else
            {
                // Without the file, the defaults are only shown; nothing is written until the user
                // confirms.
                m_bAutoUpdate       = true;
                radAuto.IsChecked   = true;
                m_strUpdateURL      = "";
                this.tboxUpdateURL.Text = "";
                m_strVersion        = "";
            }
        }

        #region ""事件
        public override void butFunction_Click(object sender, RoutedEventArgs e)
        {
            m_bAutoUpdate = radAuto.IsChecked.Value;
            m_strUpdateURL = this.tboxUpdateURL.Text.Trim();
            // Convert.ToInt32 turns true into 1 and false into 0, so the file gets "1" or "0",
            // which is the form the constructor reads back.
            m_RWINI.IniWriteValue("auto","update",Convert.ToInt32(m_bAutoUpdate).ToString());
            m_RWINI.IniWriteValue("url","updateurl",m_strUpdateURL);
            this.Close();
        }

        public override void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }
}
