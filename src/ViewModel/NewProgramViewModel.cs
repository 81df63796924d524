/*
 * Backs the new-program window. It holds two key collections, one for master keys and one for
 * extension keys, and two panel-visibility flags. All four are filled from IDataService in the
 * constructor and filled again by RefreshStatus. Setting IsShowExtKeyPanel also sets the master
 * panel flag and the main view model's bIsMaster to the opposite value, which keeps the panel
 * shown and the master/slave mode in step. CmdKeyPressed opens ProgramKeySet for the pressed key
 * and then sets the key's Selected flag from whether that dialog reported an update.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using Torbetor.Model;
using Torbetor.Common;
using Xceed.Wpf.Toolkit;
using Torbetor;


namespace Torbetor.ViewModel
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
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
    public class NewProgramViewModel : ViewModelBase
    {
        /// <summary>
        /// 扩展窗口数据项
        /// </summary>
        private ObservableCollection<KeyItem> _extKeyItemsInfo;

        /// <summary>
        /// 扩展窗口数据项名称
        /// </summary>
        public const string ExtKeyItemsInfoPropertyName = "ExtKeyItemsInfo";

        /// <summary>
        /// 按键数据项
        /// </summary>
        private ObservableCollection<KeyItem> _keyItemsInfo = new ObservableCollection<KeyItem>();

        /// <summary>
        /// 按键数据项名称
        /// </summary>
        public const string KeyItemInfoPropertyName = "KeyItemsInfo";

        /// <summary>
        /// 是否显示Master按键面板
        /// </summary>
        private bool _isShowMasterKeyPanel = true;

        /// <summary>
        /// 是否显示Master按键面板名称
        /// </summary>
        public const string IsShowMasterKeyPanelName = "IsShowMasterKeyPanel";
        /// <summary>
        /// 是否显示扩展按键面板
        /// </summary>
        private bool _isShowExtKeyPanel = false;

        /// <summary>
        /// 是否显示扩展按键面板名称
        /// </summary>
        public const string IsShowExtKeyPanelName = "IsShowExtKeyPanel";

        /// <summary>
        /// The <see cref="ExtKeyItemsInfo" /> property's name.
        /// </summary>
        public ObservableCollection<KeyItem> ExtKeyItemsInfo
        {
            get
            {
                // Null until GetExtKeyCollections returns without error. KeyItemsInfo, by
                // contrast, starts as an empty collection.
                return _extKeyItemsInfo;
            }

            set
            {
                // Compared by reference, so only a different collection instance raises events.
                if (_extKeyItemsInfo == value)
                {
                    return;
                }

                RaisePropertyChanging(ExtKeyItemsInfoPropertyName);
                _extKeyItemsInfo = value;
                RaisePropertyChanged(ExtKeyItemsInfoPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="KeyItemsInfo" /> property's name.
        /// </summary>
        public ObservableCollection<KeyItem> KeyItemsInfo
        {
            get
            {
                return _keyItemsInfo;
            }

            set
            {
                if (_keyItemsInfo == value)
                {
                    return;
                }

                RaisePropertyChanging(KeyItemInfoPropertyName);
                _keyItemsInfo = value;
                RaisePropertyChanged(KeyItemInfoPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="IsShowMasterKeyPanel" /> property's name.
        /// </summary>
        public bool IsShowMasterKeyPanel
        {
            get
            {
                return _isShowMasterKeyPanel;
            }

            set
            {
                if (_isShowMasterKeyPanel == value)
                {
                    return;
                }

                // Only this flag changes here; the extension panel flag and bIsMaster are left as
                // they are.
                _isShowMasterKeyPanel = value;
                RaisePropertyChanged(IsShowMasterKeyPanelName);
            }
        }

        /// <summary>
        /// The <see cref="IsShowExtKeyPanel" /> property's name.
        /// </summary>
        public bool IsShowExtKeyPanel
        {
            get
            {
                return _isShowExtKeyPanel;
            }

            set
            {
                if (_isShowExtKeyPanel == value)
                {
                    return;
                }

                // Example: setting true shows the extension panel, hides the master panel and sets
                // Main.bIsMaster to false; setting false does the reverse.
                _isShowExtKeyPanel = value;
                ConstValue.CurrentLocator.Main.bIsMaster = !value;
                // Writes the field rather than the IsShowMasterKeyPanel property, so both
                // notifications are raised explicitly just below.
                _isShowMasterKeyPanel = !value;
                RaisePropertyChanged(IsShowExtKeyPanelName);
                RaisePropertyChanged(IsShowMasterKeyPanelName);
            }
        }

        /// <summary>
        /// Every load in the constructor and in RefreshStatus goes through this service.
        /// </summary>
        private readonly IDataService _dataService;

        /// <param name="dataService"></param>
        public NewProgramViewModel(IDataService dataService)
        {
            _dataService = dataService;

            _dataService.GetKeyCollections(
                (item, error) =>
                {
                    if (error != null)
                    {
                        return;
                    }
                    // Assigns the field directly, so no notification is raised here; RefreshStatus
                    // uses the property so bound views do see a new collection.
                    _keyItemsInfo = item;
                }
                );

            _dataService.GetExtKeyCollections(
                (item, error) =>
                {
                    if (error != null)
                    {
                        return;
                    }
                    ExtKeyItemsInfo = item;
                }
                );

            _dataService.GetShowExtPanel(
                (item, error) =>
                {
                    if (error != null)
                    {
                        return;
                    }
                    // When the loaded value is false, matching the default, the setter's guard
                    // returns early and Main.bIsMaster is not touched.
                    IsShowExtKeyPanel = item.IsShowPanel;
                }
            );

            #region 按键按下后命令
            // The parameter v is the KeyItem bound to the pressed key.
            CmdKeyPressed =
                new RelayCommand<KeyItem>(
                    v =>
                    {

                        // The key's Title is passed to the dialog together with
                        // TransmitMode.Simultaneous. The dialog is owned by the new-program window
                        // when that window is known.
                        ProgramKeySet wnd = new ProgramKeySet(v.Title, TransmitMode.Simultaneous);
                        if (ConstValue.g_newProgramWnd != null)
                        {
                            wnd.Owner = ConstValue.g_newProgramWnd;
                        }
                        wnd.ShowDialog();

                        // Runs after the modal dialog closes and overwrites Selected, so a key
                        // that was selected before becomes unselected if this dialog reports no
                        // update.
                        v.Selected = wnd.IsUpdate;
                    }
                );
            #endregion
        }


        public RelayCommand<KeyItem> CmdKeyPressed { get; private set; }

        /// <summary>
        /// Reloads all three values through their properties, so bound views are notified whenever
        /// the service returns a different collection instance.
        /// </summary>
        public void RefreshStatus()
        {
            _dataService.GetKeyCollections(
                (item, error) =>
                {
                    if (error != null)
                    {
                        return;
                    }
                    KeyItemsInfo = item;
                }
                );

            _dataService.GetExtKeyCollections(
                (item, error) =>
                {
                    if (error != null)
                    {
                        return;
                    }
                    ExtKeyItemsInfo = item;
                }
                );

            _dataService.GetShowExtPanel(
                (item, error) =>
                {
                    if (error != null)
                    {
                        return;
                    }
                    // Here too, an unchanged value raises nothing and leaves Main.bIsMaster
                    // unchanged.
                    IsShowExtKeyPanel = item.IsShowPanel;
                }
            );
        }
    }
}
