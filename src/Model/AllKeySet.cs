/*
 * Serializable container for all AllKeyDetails entries, with one entry per key. The constructor
 * starts the list empty so callers can add to CurKeySets without a null check; the backing field
 * is named _KeySets even though the property is CurKeySets.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace Torbetor.Model
{
    /// <summary>
    /// 所有KEY集合类
    /// </summary>
    [Serializable]
    public class AllKeySet
    {
        /// <summary>
        /// 所有的Key集合
        /// </summary>
        private ObservableCollection<AllKeyDetails> _KeySets;
        public ObservableCollection<AllKeyDetails> CurKeySets
        {
            get { return _KeySets;}
            set { _KeySets = value;}
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public AllKeySet()
        {
            this.CurKeySets = new ObservableCollection<AllKeyDetails>();
        }
    }
}
