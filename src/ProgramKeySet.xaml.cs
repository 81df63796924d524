/*
 * Edits the sub-key settings of one keypad key, whose number arrives as a string. The constructor
 * finds that key's stored entry in the shared configuration, loads up to five sub-key sets into
 * the KeySelect controls and picks the transmit mode button. Save rebuilds the entry from the used
 * controls, replaces the stored one, writes the configuration file and closes. IsUpdate tells code
 * that reads it after closing whether the key still has a used sub-key. ScanProtocalNum fills
 * public counters of used controls by control type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Torbetor.Common;
using Torbetor.Model;

namespace Torbetor
{
    /// <summary>
    /// Interaction logic for ProgramKeySet.xaml
    /// </summary>
    public partial class ProgramKeySet
    {
        /// <summary>
        /// Parsed with Convert.ToInt32 wherever it is compared or stored, so a non-numeric name
        /// throws FormatException.
        /// </summary>
        private string KeyName { get; set; }
        private TransmitMode TranMode { get; set; }
        /// <summary>
        /// Stays false until Save, Cancel or Closing finds a stored entry for this key.
        /// </summary>
        public bool IsUpdate { get; set; }
        /// <summary>
        /// Five slots, filled in order from keySet1 to keySet5; the radio handlers check for null
        /// in case they run before the slots are filled.
        /// </summary>
        private KeySelect[] m_KeySetControl = new KeySelect[5];

        /// <summary>
        /// Reset to zero and recounted on each call to ScanProtocalNum.
        /// </summary>
        public int iCountIR = 0;
        public int iCountRS = 0;
        public int iCountDC = 0;

        public ProgramKeySet(string keyName, TransmitMode tranMode)
        {
            InitializeComponent();
            // Locator cleanup runs whenever this window closes.
            Closing += (s, e) => Torbetor.ViewModel.ViewModelLocator.Cleanup();

            ConstValue.g_programWnd = this;

            KeyName = keyName;
            TranMode = tranMode;
            IsUpdate = false;

            txtKeyName.Text = KeyName;

            // The query is deferred, so each Any and First reads the collection as it is then.
            // Matching compares text, so key 7 matches "7" but not "07".
            IEnumerable<AllKeyDetails> foundKeySets = from v in ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets
                                                      where v.KeyName.ToString() == KeyName
                                                      select v;
            if (foundKeySets.Any())
            {
                // A stored mode overrides the mode passed in.
                TranMode = foundKeySets.First().TranMode;
            }

            // Each control gets the key number and a reference to this window.
            keySet1.SetKeyName(Convert.ToInt32(KeyName),this);
            keySet2.SetKeyName(Convert.ToInt32(KeyName), this);
            keySet3.SetKeyName(Convert.ToInt32(KeyName), this);
            keySet4.SetKeyName(Convert.ToInt32(KeyName), this);
            keySet5.SetKeyName(Convert.ToInt32(KeyName), this);

            m_KeySetControl[0] = keySet1;
            m_KeySetControl[1] = keySet2;
            m_KeySetControl[2] = keySet3;
            m_KeySetControl[3] = keySet4;
            m_KeySetControl[4] = keySet5;

            // Only the first five stored sub-key sets are shown; with seven stored, the last two
            // are ignored.
            int i = 0;
            if (foundKeySets.Any())
            {
                foreach (var item in foundKeySets.First().SubKeySets)
                {
                    if (i < 5)
                    {
                        m_KeySetControl[i++].InitKeyValue(item);
                    }
                }
            }

            // Default covers Simultaneous and any other value. Setting IsChecked raises the
            // Checked handlers below, which push the mode to the filled controls.
            switch (TranMode)
            {
                case TransmitMode.Sequential:
                    radSequential.IsChecked = true;
                    break;
                case TransmitMode.Repeat:
                    radRepeat.IsChecked = true;
                    break;
                default:
                    radSimultaneous.IsChecked = true;
                    break;
            }
        }

        private void radRepeat_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var ks in m_KeySetControl)
            {
                TranMode = TransmitMode.Repeat;
                if (ks != null) ks.SetKeyTransmitMode(TransmitMode.Repeat);
            }
        }

        /// <summary>
        /// Runs on a user click; setting IsChecked from code doesn't raise Click.
        /// </summary>
        private void radSequential_Click(object sender, RoutedEventArgs e)
        {
            foreach (var ks in m_KeySetControl)
            {
                TranMode = TransmitMode.Sequential;
                if (ks != null) ks.SetKeyTransmitMode(TransmitMode.Sequential);
            }
        }

        private void radSimultaneous_Checked(object sender, RoutedEventArgs e)
        {
            foreach (var ks in m_KeySetControl)
            {
                TranMode = TransmitMode.Simultaneous;
                if (ks != null) ks.SetKeyTransmitMode(TransmitMode.Simultaneous);
            }
        }

        private void butSave_Click(object sender, RoutedEventArgs e)
        {
            // The new entry keeps a sub-key only if its control is used, its Id is nonzero and its
            // ControlCode has at least one byte.
            var parentkset = new AllKeyDetails();
            parentkset.KeyName = Convert.ToInt32(KeyName);
            parentkset.TranMode = this.TranMode;
            foreach (KeySelect ks in m_KeySetControl)
            {
                if (ks.IsUsed())
                {
                    var childkset = new KeySetItem(ks.GetValue());
                    if (childkset != null && childkset.Id != 0)
                    {
                        if (childkset.ControlCode != null && childkset.ControlCode.Length > 0)
                        { 
                            parentkset.SubKeySets.Add(childkset);
                        }
                    } 
                }
            }

            // Removes the stored entry for this key so the rebuilt one can take its place.
            for (int i = 0; i < ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Count(); i++)
            {
                if (ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets[i].KeyName == Convert.ToInt32(KeyName))
                {
                    ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.RemoveAt(i);
                }
            }
            // A key left with no valid sub-keys gets no entry, so saving with nothing set clears
            // the key.
            if(parentkset.SubKeySets.Count>0)
            {
                ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Add(parentkset);
            }

            // IsUpdate becomes true if the stored entry has any sub-key with IsUsed set; with no
            // entry it keeps its earlier value.
            for (int i = 0; i < ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Count(); i++)
            {
                if (ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets[i].KeyName == Convert.ToInt32(KeyName))
                {
                    IsUpdate = ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets[i].SubKeySets.Where(v => v.IsUsed).Any();
                }
            }
            // Writes the whole configuration to the same settings file that NewProgram saves.
            string strCfgFileName = System.Windows.Forms.Application.StartupPath + "./dat/Torbetor.ksf";
            BinarySerialize.Serialize(ConstValue.CurrentLocator.Main.AppConfigs, strCfgFileName);
            Close();
        }

        /// <summary>
        /// Cancel writes nothing; IsUpdate reflects what is already stored before the window
        /// closes.
        /// </summary>
        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Count(); i++)
            {
                if (ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets[i].KeyName == Convert.ToInt32(KeyName))
                {
                    IsUpdate = ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets[i].SubKeySets.Where(v => v.IsUsed).Any();
                }
            }
            Close();
        }

        /// <summary>
        /// Closing runs on every way out, including the title bar, so IsUpdate is set even when
        /// neither button was used.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            for (int i = 0; i < ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Count(); i++)
            {
                if (ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets[i].KeyName == Convert.ToInt32(KeyName))
                {
                    IsUpdate = ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets[i].SubKeySets.Where(v => v.IsUsed).Any();
                }
            }
        }

        /// <summary>
        /// Counts only used controls by type; for used controls of types IR, IR and RS232 the
        /// counts become IR 2, RS 1 and DC 0. Other types are not counted.
        /// </summary>
        public void ScanProtocalNum()
        {
            iCountIR = 0;
            iCountRS=0;
            iCountDC=0;

            foreach (KeySelect ks in m_KeySetControl)
            {
                if (ks.IsUsed())
                {
                    switch (ks.GetCurKeyControlType())
                    {
                        case ControlType.IR:
                             iCountIR++;
                             break;

                        case ControlType.RS232:
                             iCountRS++;
                             break;

                        case ControlType.DC12V:
                             iCountDC++;
                             break;
                        default:
                             break;
                    }
                }
            }
        }
    }
}
