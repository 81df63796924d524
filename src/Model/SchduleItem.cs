/*
 * Serializable schedule data. SchduleCollection wraps a list of SchduleItem entries and starts it
 * empty. Each SchduleItem pairs a KeySetItem with a time of day and a day bit mask.
 * SchedulKey.GetValue creates these items and SchedulKey.InitSchedule reads them back.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;

namespace Torbetor.Model
{
    [Serializable]
    public class SchduleCollection
    {
        private ObservableCollection<SchduleItem> _Schdules;
        public ObservableCollection<SchduleItem> Schdules
        {
            get { return _Schdules; }
            set { _Schdules = value; }
        }

        public SchduleCollection()
        {
            this.Schdules = new ObservableCollection<SchduleItem>();
        }
    }

    [Serializable]
    public class SchduleItem
    {
        public SchduleItem()
        {
        }

        /// <summary>
        /// The constructor does not set this, so it stays null until assigned;
        /// SchedulKey.InitSchedule reads its fields and needs it set.
        /// </summary>
        private KeySetItem _keySetInfo;
        public KeySetItem keySetInfo
        {
            get { return _keySetInfo; }
            set { _keySetInfo = value; }
        }

        /// <summary>
        /// Only the hour and minute are used by SchedulKey; GetValue always stores the date as 1
        /// January 1900.
        /// </summary>
        private DateTime _schduleTime;
        public DateTime schduleTime
        {
            get { return _schduleTime; }
            set { _schduleTime = value; }
        }

        /// <summary>
        /// Bit mask of days: bit 0 is Monday through bit 6 Sunday, as SchedulKey.GetValue builds
        /// it, and 0 means no day is chosen.
        /// </summary>
        private int _iAlarmDays = 0;
        public int iAlarmDays
        {
            get { return _iAlarmDays; }
            set { _iAlarmDays = value; }
        }
    }
}
