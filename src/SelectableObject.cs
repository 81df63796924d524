using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace Torbetor

{
    /// <summary>
    /// A list item with a selection flag and display text. Both properties raise PropertyChanging
    /// before the new value is stored and PropertyChanged after.
    /// </summary>
    public class SelectableObject:ObservableObject
    {
        /// <summary>
        /// The <see cref="IsSelected" /> property's name.
        /// </summary>
        public const string IsSelectedPropertyName = "IsSelected";

        private bool _isSelected = false;

        /// <summary>
        /// Sets and gets the IsSelected property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                // Assigning the current value returns early, so no change events fire.
                if (_isSelected == value)
                {
                    return;
                }

                RaisePropertyChanging(IsSelectedPropertyName);
                _isSelected = value;
                RaisePropertyChanged(IsSelectedPropertyName);              
            }
        }


        /// <summary>
        /// The <see cref="ObjectData" /> property's name.
        /// </summary>
        public const string ObjectDataPropertyName = "ObjectData";

        private string _objectData = string.Empty;

        /// <summary>
        /// Sets and gets the ObjectData property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public string ObjectData
        {
            get
            {
                return _objectData;
            }

            set
            {
                // Strings are compared by value here, so assigning equal text raises no events.
                if (_objectData == value)
                {
                    return;
                }

                RaisePropertyChanging(ObjectDataPropertyName);
                _objectData = value;
                RaisePropertyChanged(ObjectDataPropertyName);
            }
        }

        /// <summary>
        /// Private and only set by the three-argument constructor. When it is non-null, ToString
        /// shows its m_SelectString instead of ObjectData.
        /// </summary>
        private SchedulKey KeyWnd
        {
            get;
            set;
        }
        
        public SelectableObject(string objectData)
        {
            // The constructors assign the backing fields directly, so no change notifications are
            // raised during construction.
            _objectData = objectData;
        }

 
        public SelectableObject(string objectData, bool isSelected, SchedulKey keyWnd)
        {
            _isSelected = isSelected;
            _objectData = objectData;           
            KeyWnd = keyWnd;
        }

        public override string ToString()
        {
            // WPF list controls without a template or DisplayMemberPath display this string, so
            // setting KeyWnd changes what the user sees.
            return KeyWnd != null ? KeyWnd.m_SelectString : ObjectData;
        }
    }
}
