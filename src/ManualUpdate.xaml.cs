/*
 * Runs a manual database update. The constructor reads the update URL and the stored version from
 * dat/config.ini beside the executable. The function button downloads version.ini from that URL
 * into dat and compares its version with the stored one. On any difference it downloads
 * stand_db.sdf and writes the new version back to config.ini. Download errors are shown in the
 * CopyFailed dialog and the flow continues; the handler then deletes the downloaded version.ini if
 * it exists and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Torbetor.Update;

namespace Torbetor
{
    public class ManualUpdate : BaseUpdate
    {
        /// <summary>
        /// Kept from the constructor so the click handler can write the new version into the same
        /// config.ini after a successful database download.
        /// </summary>
        private OperateINI m_RWINI;
        private String m_strUpdateURL;
        private String m_strVersion;
        private String m_strDownINIPath;

        public ManualUpdate()
        {
            InitializeComponent();
            ModeStack.Visibility = Visibility.Collapsed;
            spFindUpdate.Visibility = Visibility.Collapsed;
            spNote.Visibility = Visibility.Collapsed;
            this.Title = "ManualUpdate";
            gpModeUrl.Header = "MaualUpdateURL";
            m_strDownINIPath = "";
            string strINIPath = System.Windows.Forms.Application.StartupPath + "./dat/config.ini";
            m_RWINI = new OperateINI(strINIPath);
            bool bRes = m_RWINI.ExistINIFile();
            if (bRes)
            {
                string strValue = m_RWINI.IniReadValue("url", "updateurl");
                // A missing or empty URL leaves the text box as laid out and the field empty, so
                // the user must type a URL before updating.
                if (null == strValue || "" == strValue)
                {
                    m_strUpdateURL = "";
                }
                else
                {
                    m_strUpdateURL = strValue;
                    tboxUpdateURL.Text = m_strUpdateURL;
                }
                strValue = m_RWINI.IniReadValue("ver", "version");
                if (null == strValue || "" == strValue)
                {
                    m_strVersion = "";
                }
                else
                {
                    m_strVersion = strValue;
                }
            }
            else
            {
                m_strUpdateURL = "";
                tboxUpdateURL.Text = "";
                m_strVersion = "";
            }
        }

        public override void butFunction_Click(object sender, System.Windows.RoutedEventArgs e)
        {
           
            // The URL is taken from the text box at click time, so an edited URL replaces the one
            // loaded from config.ini for this run; it is never written back to the file.
            m_strUpdateURL = tboxUpdateURL.Text.Trim();
            
            System.Net.WebClient down = new System.Net.WebClient();
            string strFileName = "version.ini";
            string strTarget = System.Windows.Forms.Application.StartupPath + "./dat/" + strFileName;
            m_strDownINIPath = strTarget;
           
            OperateINI downINI = new OperateINI(strTarget);
            if(m_strUpdateURL != null || m_strUpdateURL != "")
            {
                try
                {
                    // The request URL is the base plus "/version.ini", so a base of X fetches
                    // X/version.ini into the dat folder.
                    down.DownloadFile(new System.Uri(m_strUpdateURL + "/" + strFileName), strTarget);
                }
                catch (System.Exception)
                {
                    CopyFailed Failed = new CopyFailed("Please check wether the update database url is correct", "");
                    Failed.ShowDialog(); 
                }

            }
            else
            {
                CopyFailed Failed = new CopyFailed("Please check wether the update database url is correct", "");
                Failed.ShowDialog(); 
            }
            // Version checking proceeds only if a version.ini file is present at the target path
            // after the download attempt.
            bool bRes = downINI.ExistINIFile();
            if (bRes)
            {
                string strValue = downINI.IniReadValue("ver", "version");
                // Any inequality triggers the update, not only a higher value: a stored "2" and a
                // downloaded "1" also differ, so the database is replaced.
                if (null != strValue && "" != strValue && m_strVersion.CompareTo(strValue) != 0)
                {
                    string strDbPath = System.Windows.Forms.Application.StartupPath + "/dat/stand_db.sdf";
                    try
                    {
                        // The database comes from the base URL plus "/dat/stand_db.sdf" and is
                        // written over the local copy in dat.
                        down.DownloadFile(new System.Uri(m_strUpdateURL + "/dat/stand_db.sdf"), strDbPath);
                        // Reached only when the database download did not throw, so a failed
                        // download leaves the stored version unchanged in config.ini.
                        m_RWINI.IniWriteValue("ver", "version", strValue);
                        MessageBox.Show("Database update successful");
                    }
                    catch
                    {
                        CopyFailed Failed = new CopyFailed("update dabase file failed,please contact with customer service","");
                        Failed.ShowDialog();  
                    }
                    
                    
                    m_strVersion = strValue;
                }
                // The downloaded version.ini is removed after reading, whether or not the versions
                // differed.
                System.IO.File.Delete(downINI.inipath);
                
            }
            // The window closes whatever the outcome, including after a failure dialog.
            this.Close();
        }

        /// <summary>
        /// Closes without downloading anything or changing config.ini.
        /// </summary>
        public override void butCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();         
        }

        
    }

}
