/*
 * Root object of the locally saved configuration, which groups the schedule collection, the key
 * sets and a flag for the master device's IO ports. The constructor creates both collections empty
 * so a fresh config can be filled and saved without null checks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;

namespace Torbetor.Model
{
    /// <summary>
    /// 本地配置文件类，用来将预制配置保存到本地
    /// </summary>
    [Serializable]
    public class TorbetorConfig
    {
        private SchduleCollection _schedules;
        public SchduleCollection Schedules
        {
            get { return _schedules; }
            set { _schedules = value; }
        }

        private AllKeySet _keySets;
        public AllKeySet KeySets
        {
            get { return _keySets; }
            set { _keySets = value; }
        }

        /// <summary>
        /// 主设备IO口的保存标志
        /// </summary>
        public bool bIsMasterSaveLocal = true;     

        /// <summary>
        /// 构造函数
        /// </summary>
        public TorbetorConfig()
        {
            // Both members are created here so that Schedules.Schdules and KeySets.CurKeySets are
            // usable on a new instance.
            this.Schedules = new SchduleCollection();
            this.KeySets = new AllKeySet();
        }
    }
}
