/*
 * Holds a bindable show or hide flag for a panel. The setter raises a change notification only
 * when the value really changes, while the constructor writes the field directly and raises no
 * notification.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using GalaSoft.MvvmLight;
   
namespace Torbetor.Model
{
    public class ExtPanelItem : ObservableObject
    {
        public ExtPanelItem(bool bIsShow)
        {
            _isShowPanel = bIsShow;
        }

        private bool _isShowPanel;
        public bool IsShowPanel
        {
            get { return _isShowPanel; }
            set
            {
                // The early return avoids a notification when the same value is assigned again.
                if (_isShowPanel == value)
                    return;

                _isShowPanel = value;
                RaisePropertyChanged("IsShowPanel");
            }
        }
    }
}
