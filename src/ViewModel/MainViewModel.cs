/*
 * Backs the main window: the application config, two firmware version strings, a master/slave flag
 * and a serial-connection flag, each a change-notifying property, plus relay commands for the menu
 * actions. The constructor reads the welcome title from IDataService and loads TorbetorConfig from
 * the file ConstValue.AppConfigName, falling back to defaults. It then builds the commands, which
 * open dialogs owned by ConstValue.g_mainWnd, copy .sdf database files into or out of the dat
 * folder under the startup path, and reload App.m_Database after an import or a manual update.
 * Other code reaches the shared instance as ConstValue.CurrentLocator.Main.
 */
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Torbetor;
using Torbetor.Common;
using Torbetor.Model;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;


namespace Torbetor.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// <para>
    /// Use the <strong>mvvminpc</strong> snippet to add bindable properties to this ViewModel.
    /// </para>
    /// <para>
    /// You can also use Blend to data bind with the tool's support.
    /// </para>
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// 应用程序的配置信息
        /// </summary>
        private TorbetorConfig _appConfigs = new TorbetorConfig();


        /// <summary>
        /// Master Code版本信息
        /// </summary>
        private string _strFirmWareVerA = string.Empty;

        /// <summary>
        /// Slave Code版本信息
        /// </summary>
        private string _strFirmWareVerB = string.Empty;

        /// <summary>
        /// 是否是Master
        /// </summary>
        private bool _bIsMaster = true;

        /// <summary>
        /// 是否连接SerialPort
        /// </summary>
        private bool _bIsConnectCom = false;


        /// <summary>
        /// Filled from the data service item's Title in the constructor; it stays empty if that
        /// call reports an error.
        /// </summary>
        private string _welcomeTitle = string.Empty;

        /// <summary>
        /// These names are passed to the change notifications and must match the property names
        /// exactly, or bound views will not refresh.
        /// </summary>
        public const string AppConfigsPropertyName = "AppConfigs";

        public const string FirmWareVerAPropertyName = "FirmWareVerA";

        public const string FirmWareVerBPropertyName = "FirmWareVerB";

        public const string bIsMasterPropertyName = "bIsMaster";

        public const string bIsConnectComPropertyName = "bIsConnectCom";

        public const string WelcomeTitlePropertyName = "WelcomeTitle";

        /// <summary>
        /// The <see cref="bIsMaster" /> property's name.
        /// </summary>
        public bool bIsMaster
        {
            get
            {
                return _bIsMaster;
            }

            set
            {
                // Assigning the current value returns early, so no change events are raised.
                if (_bIsMaster == value)
                {
                    return;
                }

                // PropertyChanging is raised with the old value still stored, then PropertyChanged
                // after the new value is in place.
                RaisePropertyChanging(bIsMasterPropertyName);
                _bIsMaster = value;
                RaisePropertyChanged(bIsMasterPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="bIsConnectCom" /> property's name.
        /// </summary>
        public bool bIsConnectCom
        {
            get
            {
                return _bIsConnectCom;
            }

            set
            {
                if (_bIsConnectCom == value)
                {
                    return;
                }

                RaisePropertyChanging(bIsConnectComPropertyName);
                _bIsConnectCom = value;
                RaisePropertyChanged(bIsConnectComPropertyName);
            }
        }
        public string FirmWareVerA
        {
            get
            {
                return _strFirmWareVerA;
            }

            set
            {
                if (_strFirmWareVerA == value)
                {
                    return;
                }

                RaisePropertyChanging(FirmWareVerAPropertyName);
                _strFirmWareVerA = value;
                RaisePropertyChanged(FirmWareVerAPropertyName);
            }
        }

        public string FirmWareVerB
        {
            get
            {
                return _strFirmWareVerB;
            }

            set
            {
                if (_strFirmWareVerB == value)
                {
                    return;
                }

                RaisePropertyChanging(FirmWareVerBPropertyName);
                _strFirmWareVerB = value;
                RaisePropertyChanged(FirmWareVerBPropertyName);
            }
        }

        public TorbetorConfig AppConfigs
        {
            get
            {
                return _appConfigs;
            }

            set
            {
                // Compared with ==, so assigning the same config object raises nothing.
                if (_appConfigs == value)
                {
                    return;
                }

                RaisePropertyChanging(AppConfigsPropertyName);
                _appConfigs = value;
                RaisePropertyChanged(AppConfigsPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="WelcomeTitle" /> property's name.
        /// </summary>
        public string WelcomeTitle
        {
            get
            {
                return _welcomeTitle;
            }

            set
            {
                if (_welcomeTitle == value)
                {
                    return;
                }

                // Unlike the other properties, only PropertyChanged is raised here.
                _welcomeTitle = value;
                RaisePropertyChanged(WelcomeTitlePropertyName);
            }
        }

        /// <summary>
        /// Supplied by the caller and used here only for the welcome title.
        /// </summary>
        private readonly IDataService _dataService;

        /// <summary>
        /// Each command is assigned once in the constructor; the private setters keep views from
        /// replacing them.
        /// </summary>
        public RelayCommand CmdCreateNew { get; private set; }
        public RelayCommand CmdOpenOnLocal { get; private set; }
        public RelayCommand CmdOpenOnDevice { get; private set; }
        public RelayCommand CmdImportDB { get; private set; }
        public RelayCommand CmdExportDB { get; private set; }
        public RelayCommand UpDateDB { get; private set; }
        public RelayCommand UpDateSet { get; private set; }

        public MainViewModel(IDataService dataService)
        {
            _dataService = dataService;

            //显示欢迎界面信息
            _dataService
                .GetData
                (
                    (item, error) =>
                    {
                        // On error the title keeps its empty default.
                        if (error != null)
                        {
                            return;
                        }
                        WelcomeTitle = item.Title;
                    }
                );

            //读取程序配置信息
            _appConfigs = BinarySerialize.DeSerialize<TorbetorConfig>(ConstValue.AppConfigName);
            // A null result from deserialization is replaced by defaults, so AppConfigs is not
            // null after construction.
            if (_appConfigs == null)
                _appConfigs = new TorbetorConfig();

            #region 按钮命令
            //NewProgram
            CmdCreateNew = new RelayCommand(() =>
                {
                    NewProgram wndProgram = new NewProgram();
                    // The owner is set only when the main window is known, so the dialog stays
                    // over it.
                    if (ConstValue.g_mainWnd != null)
                        wndProgram.Owner = ConstValue.g_mainWnd;
                    wndProgram.ShowDialog();
                });

            //Open on Local
            CmdOpenOnLocal = new RelayCommand(() =>
                {
                    #region  ShowFileDialog
                    //新建OpenFileDialog
                    using (System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog())
                    {
                        fileDialog.Title = "Import Local Key Set";
                        fileDialog.RestoreDirectory = true;
                        // The filter limits the choice to .ksf files, and CheckFileExists rejects
                        // names that do not exist.
                        fileDialog.Filter = "Key Settings File (*.ksf) | *.ksf";
                        fileDialog.ValidateNames = true;
                        fileDialog.CheckFileExists = true;

                        if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // Assigns the field directly, bypassing the AppConfigs setter, so no
                            // change notification is raised for the loaded config.
                            _appConfigs = BinarySerialize.DeSerialize<TorbetorConfig>(fileDialog.FileName);
                            // Reads the flag through the locator's Main instance; when that
                            // instance is this view model, it sees the config just loaded and
                            // copies bIsMasterSaveLocal into bIsMaster before NewProgram opens.
                            ConstValue.CurrentLocator.Main.bIsMaster = ConstValue.CurrentLocator.Main.AppConfigs.bIsMasterSaveLocal;

                            NewProgram wndProgram = new NewProgram();
                            if (ConstValue.g_mainWnd != null)
                                wndProgram.Owner = ConstValue.g_mainWnd;
                            wndProgram.ShowDialog();
                        }
                    }
                    #endregion
                });

            //Open on Device
            CmdOpenOnDevice = new RelayCommand(() =>
                {
                    ReadFromDevice wndReadDevice = new ReadFromDevice();
                    if (ConstValue.g_mainWnd != null)
                        wndReadDevice.Owner = ConstValue.g_mainWnd;
                    wndReadDevice.ShowDialog();
                });

            //Import Database
            CmdImportDB = new RelayCommand(() =>
                {
                    #region ShowFileDialog

                    using (System.Windows.Forms.OpenFileDialog fileDialog = new System.Windows.Forms.OpenFileDialog())
                    {
                        fileDialog.Title = "Import Code Library";
                        fileDialog.RestoreDirectory = true;
                        fileDialog.Filter = "Database File (*.sdf) | *.sdf";
                        fileDialog.ValidateNames = true;
                        fileDialog.CheckFileExists = true;

                        if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // The user picks the target library after the file, and closing this
                            // dialog without true skips the copy entirely.
                            DatabaseType wndDbType = new DatabaseType();
                            string strFilesDest;

                            if (wndDbType.ShowDialog() == true)
                            {
                                // IsProLibrary true writes over dat/stand_db.sdf; otherwise
                                // dat/user_db.sdf is replaced.
                                if (wndDbType.IsProLibrary)
                                {
                                    strFilesDest = System.Windows.Forms.Application.StartupPath+@"./dat/stand_db.sdf";

                                    // File.Copy without the overwrite flag throws if the
                                    // destination exists, so any old file is deleted first.
                                    if (System.IO.File.Exists(strFilesDest))
                                        System.IO.File.Delete(strFilesDest);

                                    System.IO.File.Copy(fileDialog.FileName, strFilesDest);
                                }
                                else
                                {
                                    strFilesDest = System.Windows.Forms.Application.StartupPath+@"./dat/user_db.sdf";
                                    if (System.IO.File.Exists(strFilesDest))
                                        System.IO.File.Delete(strFilesDest);

                                    System.IO.File.Copy(fileDialog.FileName, strFilesDest);
                                }

                                // Reloads the in-memory database so the newly copied file takes
                                // effect, but only when the database object exists.
                                if (App.m_Database != null)
                                {
                                    App.m_Database.LoadFromDatabase();
                                }
                            }
                        }
                    }
                    #endregion
                });

            //Export Database
            CmdExportDB = new RelayCommand(() =>
                {
                    DatabaseType wndDbType = new DatabaseType();
                    // The library is chosen first, and the save dialog opens only if that choice
                    // returns true.
                    if (wndDbType.ShowDialog() == true)
                    {
                        System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();

                        // A try/finally disposes the save dialog, the same as the using blocks
                        // around the open dialogs.
                        try
                        {
                            saveFileDialog.Title = "Export Code Library";
                            saveFileDialog.RestoreDirectory = true;
                            saveFileDialog.Filter = "Database File (*.sdf) | *.sdf";
                            saveFileDialog.ValidateNames = true;

                            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                if (wndDbType.IsProLibrary)
                                {
                                    string strFilesDest = System.Windows.Forms.Application.StartupPath + @"./dat/stand_db.sdf";

                                    // Copies with overwrite true onto the chosen file; if the
                                    // library file is absent, nothing is written and nothing is
                                    // reported.
                                    if (System.IO.File.Exists(strFilesDest))
                                        System.IO.File.Copy(strFilesDest, saveFileDialog.FileName, true);

                                }
                                else
                                {
                                    string strFilesDest = System.Windows.Forms.Application.StartupPath + @"./dat/user_db.sdf";

                                    if (System.IO.File.Exists(strFilesDest))
                                        System.IO.File.Copy(strFilesDest, saveFileDialog.FileName, true);
                                }

                            }
                        }
                        finally
                        {
                            saveFileDialog.Dispose();
                        }
                    }
                });

            //手动更新数据库
            UpDateDB = new RelayCommand(() =>
                {
                    // Held as BaseUpdate, but the ManualUpdate window is the one shown modally.
                    BaseUpdate wndUpdate = new ManualUpdate();
                    wndUpdate.ShowDialog();
                    // Reloads after the dialog closes, whatever the dialog returned.
                    App.m_Database.LoadFromDatabase();
                });

            //数据库升级设置
            UpDateSet = new RelayCommand(() =>
                {
                    // Shows the auto-update settings window modally, with no owner set and no
                    // reload afterwards.
                    AutoUpdateDB wndAutoUpdate = new AutoUpdateDB();
                    wndAutoUpdate.ShowDialog();
                });
            #endregion
        }
    }
}
