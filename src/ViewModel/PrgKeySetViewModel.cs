/*
 * Holds the lists and the current item that a view binds to, built on MvvmLight's ViewModelBase.
 * Each public property raises PropertyChanging and then PropertyChanged with its name constant,
 * but only when a different reference is assigned. The constructor takes the current key-set item
 * from the data service callback and fills the device and protocol lists from the application
 * database. It writes the fields directly, so no change notifications fire during construction.
 * The brand, model and function lists start null, and CurKeySet starts as an empty collection.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;

using System.Collections.ObjectModel;
using Torbetor.Model;
using Torbetor.Common;
using System.Windows;

namespace Torbetor.ViewModel
{
    /// <summary>
    /// PrgKeySetViewModel
    /// </summary>
    public class PrgKeySetViewModel : ViewModelBase
    {
        #region const PropertyName
        //设备组
        public const string DeviceGroupPropertyName = "DeviceGroup";
        //品牌组
        public const string BrandGroupPropertyName = "BrandGroup";
        //协议组
        public const string ProtocolGroupPropertyName = "ProtocolGroup";
        //型号组
        public const string ModelGroupPropertyName = "ModelGroup";
        //功能组
        public const string FunctionGroupPropertyName = "FunctionGroup";
        //当前按键学习信息
        public const string KeySetInfoPropertyName = "KeySetInfo";
        //当前已学习完成的按键信息
        public const string CurKeySetPropertyName = "CurKeySet";
        #endregion

        /// <summary>
        /// Source of the current key-set item; only the constructor uses it.
        /// </summary>
        private readonly IDataService _dataService;

        /// <summary>
        /// Collection of Device Type.
        /// </summary>
        private ObservableCollection<string> _deviceGroup;
        public ObservableCollection<string> DeviceGroup
        {
            get
            {
                return _deviceGroup;
            }

            set
            {
                // The comparison is by reference, so assigning the same collection again raises
                // nothing, while changes to items inside it are reported by the collection itself.
                if (_deviceGroup == value)
                    return;

                // PropertyChanging goes out before the field changes, so listeners can still read
                // the old value.
                RaisePropertyChanging(DeviceGroupPropertyName);
                _deviceGroup = value;
                RaisePropertyChanged(DeviceGroupPropertyName);
            }
        }

        /// <summary>
        /// Collection of Brand Name.
        /// </summary>
        private ObservableCollection<string> _brandGroup;
        /// <summary>
        /// Stays null until something assigns it; the constructor does not fill it.
        /// </summary>
        public ObservableCollection<string> BrandGroup
        {
            get
            {
                return _brandGroup;
            }

            set
            {
                if (_brandGroup == value)
                    return;

                RaisePropertyChanging(BrandGroupPropertyName);
                _brandGroup = value;
                RaisePropertyChanged(BrandGroupPropertyName);
            }
        }

        /// <summary>
        /// Collection of Protocol Name.
        /// </summary>
        private ObservableCollection<string> _protocolGroup;
        public ObservableCollection<string> ProtocolGroup
        {
            get
            {
                return _protocolGroup;
            }

            set
            {
                if (_protocolGroup == value)
                    return;

                RaisePropertyChanging(ProtocolGroupPropertyName);
                _protocolGroup = value;
                RaisePropertyChanged(ProtocolGroupPropertyName);
            }
        }

        /// <summary>
        /// Collection of Model Name.
        /// </summary>
        private ObservableCollection<string> _modelGroup;
        /// <summary>
        /// Like BrandGroup, null until assigned.
        /// </summary>
        public ObservableCollection<string> ModelGroup
        {
            get
            {
                return _modelGroup;
            }

            set
            {
                if (_modelGroup == value)
                    return;

                RaisePropertyChanging(ModelGroupPropertyName);
                _modelGroup = value;
                RaisePropertyChanged(ModelGroupPropertyName);
            }
        }

        /// <summary>
        /// Collection of Function Name.
        /// </summary>
        private ObservableCollection<string> _functionGroup;
        public ObservableCollection<string> FunctionGroup
        {
            get
            {
                return _functionGroup;
            }

            set
            {
                if (_functionGroup == value)
                    return;

                RaisePropertyChanging(FunctionGroupPropertyName);
                _functionGroup = value;
                RaisePropertyChanged(FunctionGroupPropertyName);
            }
        }

        private KeySetItem _keySetInfo;
        public KeySetItem KeySetInfo
        {
            get
            {
                return _keySetInfo;
            }

            set
            {
                // KeySetItem is compared with ==, which is reference equality unless that type
                // overloads the operator.
                if (_keySetInfo == value)
                    return;

                RaisePropertyChanging(KeySetInfoPropertyName);
                _keySetInfo = value;
                RaisePropertyChanged(KeySetInfoPropertyName);
            }
        }

        /// <summary>
        /// Created eagerly, so bindings see an empty list rather than null before any item is
        /// added.
        /// </summary>
        private ObservableCollection<KeySetItem> _curKeySet = new ObservableCollection<KeySetItem>();
        /// <summary>
        /// Its setter swaps the whole collection; per-item changes come from the collection's own
        /// CollectionChanged event.
        /// </summary>
        public ObservableCollection<KeySetItem> CurKeySet
        {
            get
            {
                return _curKeySet;
            }

            set
            {
                if (_curKeySet == value)
                    return;

                RaisePropertyChanging(CurKeySetPropertyName);
                _curKeySet = value;
                RaisePropertyChanged(CurKeySetPropertyName);
            }
        }

        /// <summary>
        /// Initializes a new instance of the PrgKeySetViewModel class.
        /// </summary>
        public PrgKeySetViewModel(IDataService dataService)
        {
            _dataService = dataService;

            // If the service calls back synchronously, the field is set before the lists below are
            // built; an error leaves KeySetInfo null.
            _dataService.GetKeySetInfo((item, error) =>
            {
                // On error the callback returns at once and keeps whatever value the field already
                // had.
                if (error != null)
                {
                    return;
                }
                // Writes the field, not the property, so no PropertyChanged is raised for
                // KeySetInfo here.
                _keySetInfo = item;
            });

            this._deviceGroup = App.m_Database.GetDeviceTypeCollection(true, ControlType.DEVICE_DEFAULT);

            this._protocolGroup = App.m_Database.GetControlTypeCollection(null);

            this.RefreshCollection();
        }

        private void RefreshCollection()
        {
        }
    }
}
