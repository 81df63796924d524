/*
 * Holds one key's settings, which are an integer key number, a transmit mode and a list of
 * KeySetItem entries, and is marked Serializable so it can be stored inside the saved
 * configuration. The constructor creates an empty list, so a new instance can be filled or printed
 * at once. ToString writes a header line followed by one line per KeySetItem, each ending in CRLF.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;

namespace Torbetor.Model
{
    /// <summary>
    /// 单个Key集合类，包含一个Key对应的不同品牌的指令
    /// </summary>
    [Serializable]
    public class AllKeyDetails
    {
        /// <summary>
        /// 次级Keyset集合
        /// </summary>
        /// <value>
        /// The CurKey.
        /// </value>
        private ObservableCollection<KeySetItem> _SubKeySets;
        public ObservableCollection<KeySetItem> SubKeySets
        {
            get { return _SubKeySets;}
            set { _SubKeySets = value;}
        }

        /// <summary>
        /// key 的名字
        /// </summary>
        /// <value>The name of the key.</value>
        private int _KeyName;
        public int KeyName
        {
            get { return _KeyName;  }
            set { _KeyName = value; }
        }

        /// <summary>
        /// 传输模式
        /// </summary>
        /// <value>The transmit mode.</value>
        private Torbetor.Common.TransmitMode _TranMode;
        public Torbetor.Common.TransmitMode TranMode
        {
            get { return _TranMode;}
            set { _TranMode = value;}
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public AllKeyDetails()
        {
            // The list starts empty rather than null, because ToString enumerates it directly and
            // a null list would make the foreach throw.
            this.SubKeySets = new ObservableCollection<KeySetItem>();
        }

        /// <summary>
        /// 获得该对象的字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The header line joins the key number and the enum member name; for example, KeyName
            // 3 gives "Key:3 " followed by the mode name and CRLF.
            string strResult = "Key:" + this.KeyName.ToString() + " " + this.TranMode.ToString() + "\r\n";
            foreach ( KeySetItem keyset in this.SubKeySets )
            {
                // Each entry's text is appended in list order, so the output has as many lines as
                // there are SubKeySets plus the header.
                strResult += keyset.ToString() + "\r\n";
            }

            return strResult;
        }
    }
}
