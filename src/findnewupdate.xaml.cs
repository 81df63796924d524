/*
 * Checks a server for a changed database file and downloads it, with the whole flow run from the
 * constructor. The constructor reads the auto-update flag, server URL, local version and
 * never-note flag from dat/config.ini, then calls CheckNewUpdateFile, which fetches version.ini
 * from the server and compares versions. If there is no difference the window closes; with the
 * never-note flag set the download runs hidden through DownLoadUpdateFile. Otherwise the dialog
 * opens modally and waits for butFunction_Click.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Net;
using System.Windows.Forms;
using Torbetor.Update;

namespace Torbetor
{
    public class FindNewUpdate : BaseUpdate
    {
        #region 构造函数,字段

        private OperateINI m_RWINI;
        private bool m_bAutoUpdate;
        private string m_strUpdateURL;
        /// <summary>
        /// Local database version from config.ini. CheckNewUpdateFile replaces it with the server
        /// version once they differ, and DownLoadUpdateFile writes that value back.
        /// </summary>
        private string m_strVersion;
        /// <summary>
        /// Local path of the downloaded version.ini, which DownLoadUpdateFile deletes. It stays
        /// empty until CheckNewUpdateFile reaches its download step.
        /// </summary>
        private string m_strDownINIPath;
        private bool m_bNeverNote;
        private bool m_bHasNewFile;
        #endregion

        #region 构造函数

        public FindNewUpdate()
        {
            InitializeComponent();
            ModeStack.Visibility = System.Windows.Visibility.Hidden;
            spUpdateURL.Visibility = System.Windows.Visibility.Hidden;
            this.Title = "Update Note";
            gpModeUrl.Header = "Update Note";
            m_bHasNewFile = false;
            m_strDownINIPath = "";

            string path = System.Windows.Forms.Application.StartupPath + "./dat/config.ini";
            m_RWINI = new OperateINI(path);
            bool bExist = m_RWINI.ExistINIFile();
            if (bExist)
            {
                // read auto update value
                string autoupdate = m_RWINI.IniReadValue("auto", "update");
                // Only the exact string "1" enables auto-update; any value other than "0", null or
                // empty leaves the field at its default of false.
                if (autoupdate == "1")
                {
                    m_bAutoUpdate = true;
                }
                else if (autoupdate == "0" || autoupdate == null || autoupdate == "")
                {
                    m_bAutoUpdate = false;
                }

                // read the update url
                string url = m_RWINI.IniReadValue("url", "updateurl");
                if (url == null || url == "")
                {
                    m_strUpdateURL = "";
                }
                else
                {
                    m_strUpdateURL = url;
                }

                // read the local version
                string ver = m_RWINI.IniReadValue("ver", "version");
                if (ver == null || ver == "")
                {
                    m_strVersion = "";
                }
                else
                {
                    m_strVersion = ver;
                }

                // read the ignore find the new update database file
                string NoteInput = m_RWINI.IniReadValue("note", "nevernote");
                // Surrounding spaces are trimmed, so " 0 " still means show the note, and any
                // other non-empty value sets never-note.
                if (NoteInput == null || NoteInput == "" || NoteInput.Trim() == "0")
                {
                    m_bNeverNote = false;
                }
                else
                {
                   m_bNeverNote = true;
                }
            }
            else
            {
                CopyFailed informWnd = new CopyFailed("Please check the configure,click menu Update->Update set","");
                informWnd.ShowDialog();
                this.Close();
            }
            
            if (!m_bAutoUpdate)
            {
                this.Close();
            }

            // The result picks one of three paths: no update closes the window, never-note
            // downloads with the window hidden, and otherwise the dialog waits for a button.
            m_bHasNewFile = CheckNewUpdateFile();

            if (!m_bHasNewFile)
            {
                this.Close();
            }
            else if (m_bNeverNote)      // If the user never want to input the update note,just download the database update file 
            {
                this.Hide();
                DownLoadUpdateFile();
                this.Close();
            }
            else
            {
                this.ShowDialog();   
            }                        
        }

        // Check the new update database file ,if found new file, the return value of function will be true
        public bool CheckNewUpdateFile()
        {
            // Returns false unless auto-update is on. The server's version.ini is saved in dat
            // under the startup path, replacing any earlier copy.
            if (m_bAutoUpdate)
            {
                WebClient client = new WebClient();
                string file = "version.ini";
                string LoalDownPath = System.Windows.Forms.Application.StartupPath + "./dat/" + file;
                m_strDownINIPath = LoalDownPath;

                // Download the version.ini file from remote,put it in local(dat)

                OperateINI iniWeb = new OperateINI(LoalDownPath);

                if (m_strUpdateURL != null||m_strUpdateURL != "")
                {
                try
                {
                    // The remote file is the update URL plus "/version.ini". Any download failure
                    // shows the URL warning and reports no update.
                    client.DownloadFile(new Uri(m_strUpdateURL + "/" + file), LoalDownPath);
                }
                catch (Exception ex)
                {
                        CopyFailed failWnd = new CopyFailed("Please check wether the update database url is correct","");
                        failWnd.ShowDialog();
                        return false;
                }
                }
                else
                {
                    CopyFailed failWnd = new CopyFailed("Please check wether the update database url is correct", "");
                    failWnd.ShowDialog();
                    return false;
                }


                if (iniWeb.ExistINIFile())      // The version.ini file download form server is found at local dir
                {
                    string ver = iniWeb.IniReadValue("ver", "version");
                    // check if the version inside differs from the current version, if so, download the new update file
                    if (ver != null && ver != "")
                    {
                        // Any difference counts as an update, older or newer: a local "1.2"
                        // against a server "1.1" still returns true. Taking the server version
                        // here lets DownLoadUpdateFile store it after the file arrives.
                        if (m_strVersion.CompareTo(ver) != 0)       // Founded the new update database file
                        {
                            m_strVersion = ver;
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Saves the checkbox as 1 or 0 under nevernote so later starts can skip this dialog.
        /// DownLoadUpdateFile closes the window.
        /// </summary>
        public override void butFunction_Click(object sender, RoutedEventArgs e)
        {
            m_bNeverNote = ckNote.IsChecked.Value;
            m_RWINI.IniWriteValue("note", "nevernote", Convert.ToInt32(m_bNeverNote).ToString());
            DownLoadUpdateFile();
        }
        #region 方法

        /// <summary>
        /// Downloads dat/stand_db.sdf over the local copy, records the new version and reloads the
        /// database. The version is written only after a successful download, so a failure keeps
        /// the old version and the next check finds the difference again. In every case the fetched
        /// version.ini is deleted and the window closes.
        /// </summary>
        public void DownLoadUpdateFile()
        {
            // download new file
            if (m_bHasNewFile)
            {
                WebClient client = new WebClient();
                string LoalDownPath = System.Windows.Forms.Application.StartupPath + "/dat/stand_db.sdf";
                try
                {
                    client.DownloadFile(new Uri(m_strUpdateURL + "/dat/stand_db.sdf"), LoalDownPath);
                    m_RWINI.IniWriteValue("ver", "version", m_strVersion);
                    App.m_Database.LoadFromDatabase();
                    System.Windows.MessageBox.Show("Database update successful");
                }
                catch
                {
                    CopyFailed failWnd = new CopyFailed("update dabase file failed,please contact with customer service", "");
                    failWnd.ShowDialog();
                }

            }
            File.Delete(m_strDownINIPath);
            Close();
        }
        #endregion
        /// <summary>
        /// Cancel skips the download and leaves the fetched version.ini in dat.
        /// </summary>
        public override void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            #endregion
        }
    }
}
