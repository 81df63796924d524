/*
 * Bindable item for key selection that holds a title and a selected flag. The constructor sets
 * both fields without notifying. The Title setter raises a change notification only on a real
 * change, while the Selected setter raises one on every assignment.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Torbetor.Common;
   
namespace Torbetor.Model
{
    /// <summary>
    /// Key Selection Item  
    /// </summary>
    public class KeyItem : ObservableObject
    {
        private string _title;
        private bool _selected;

        public KeyItem(string title, bool selected)
        {
            _title = title;
            _selected = selected;
        }
        
        /// <summary>
        /// Title of the Key
        /// </summary>
        public string Title
        {
            get { return _title; }
            set
            {
                // An equal string returns early, so bindings are not refreshed for a no-op
                // assignment.
                if (_title == value) return;
                _title = value;
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// Indication if Key has been selected.
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                }
                // This sits outside the if, so a notification is raised even when Selected is set
                // to its current value, and bound views re-read it each time.
                RaisePropertyChanged("Selected");
            }
        }
    }
}
