/*
 * Lets the user define a code set: a device, brand and model, a protocol, and five KeyFunction
 * rows. Each row gets either a typed RS-232 code or a learned IR code. The constructor works on a
 * copy of the caller's item. Choosing a protocol rebuilds the rows, each bound to the shared
 * m_KeySet, and pushes the serial settings to them. Text edits copy the trimmed names into
 * m_KeySet and refresh every row. Save checks the names and the rows, then passes each used row to
 * App.m_Database. Delete sends name conditions and closes with a false result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Torbetor.Common;
using Torbetor.Model;

namespace Torbetor
{
    /// <summary>
    /// 定义用户控制码: 设备, 品牌, 型号和通讯方式, 以及五行 KeyFunction (输入 RS-232 码或学习红外码)
    /// </summary>
    public partial class AddNewKeySet : Window
    {
        /// <summary>
        /// 由各字段组成的控制码项, 保存后 KeySelect 显示其设备, 品牌和型号
        /// </summary>
        public KeySetItem m_KeySet;

        /// <summary>
        /// Key number handed to every KeyFunction row this dialog builds.
        /// </summary>
        private int m_KeyName;
        /// <summary>
        /// Holds the same rows as panelFunctions, in the same order, so Save can report a 1-based
        /// row number. It is filled only by comProtocol_SelectionChanged.
        /// </summary>
        private List<KeyFunction> m_Functions = new List<KeyFunction>();

        public AddNewKeySet(KeySetItem item, int keyName)
        {
            InitializeComponent();
            // Working on a copy means edits here reach the caller only if it reads m_KeySet back
            // after the dialog closes.
            m_KeySet = new KeySetItem(item);
            m_KeyName = keyName;

            txtDevice.Text = item.DeviceType;
            txtBrand.Text = item.BrandName;
            txtModel.Text = item.ModelName;
            comProtocol.ItemsSource = ConstValue.CurrentLocator.PrgKeySetWnd.ProtocolGroup;
            // Any protocol other than RS232 or DC12V, Unknown included, is shown as IR.
            comProtocol.Text = item.CommProtal == ControlType.RS232 ? "RS-232" : item.CommProtal == ControlType.DC12V ? "DC12V" : "IR";
        }

        /// <summary>
        /// 通讯方式改变时重建五行, 其构造函数按通讯方式显示学习按钮
        /// </summary>
        private void comProtocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only clears the selection is ignored, so the current rows stay in
            // place.
            if (e.AddedItems.Count == 0) return;
            string protocol = e.AddedItems[0].ToString();
            // Maps the display text back to ControlType. Any text other than RS-232 or DC12V
            // becomes IR, matching the constructor.
            m_KeySet.CommProtal = protocol == "RS-232" ? ControlType.RS232 : protocol == "DC12V" ? ControlType.DC12V : ControlType.IR;
            // Baud rate, parity and hex display only apply to RS-232.
            panelSerial.Visibility = m_KeySet.CommProtal == ControlType.RS232 ? Visibility.Visible : Visibility.Collapsed;

            // The panel and the list are cleared together to keep them in step, because Save and
            // Serial_Changed walk only m_Functions.
            panelFunctions.Children.Clear();
            m_Functions.Clear();
            for (int i = 0; i < 5; i++)
            {
                KeyFunction row = new KeyFunction(m_KeySet, m_KeyName, i);
                m_Functions.Add(row);
                panelFunctions.Children.Add(row);
            }
            // New rows get the current baud rate, parity and display mode at once, without waiting
            // for the next change to a serial control.
            Serial_Changed(null, null);
        }

        private void Field_Changed(object sender, TextChangedEventArgs e)
        {
            // m_KeySet is null only before the constructor assigns it, so text events raised
            // during InitializeComponent are ignored.
            if (m_KeySet == null) return;
            m_KeySet.DeviceType = txtDevice.Text.Trim();
            m_KeySet.BrandName = txtBrand.Text.Trim();
            m_KeySet.ModelName = txtModel.Text.Trim();
            foreach (KeyFunction row in m_Functions)
                row.RefreshFunction(m_KeySet);
        }

        private void Serial_Changed(object sender, RoutedEventArgs e)
        {
            foreach (KeyFunction row in m_Functions)
            {
                // This requires both combo boxes to hold ComboBoxItem entries and to have a
                // selection. The Content text is passed on as it is.
                row.SetBaudrate(((ComboBoxItem)comBaudrate.SelectedItem).Content.ToString());
                row.SetEvCheck(((ComboBoxItem)comParity.SelectedItem).Content.ToString());
                // KeyFunction.GetValue 只在16进制显示时保留红外码
                row.SetDisplay(m_KeySet.CommProtal != ControlType.RS232 || chkHex.IsChecked == true);
            }
        }

        private void butSave_Click(object sender, RoutedEventArgs e)
        {
            if (m_KeySet.DeviceType.Length == 0 || m_KeySet.BrandName.Length == 0 || m_KeySet.ModelName.Length == 0)
            {
                MessageBox.Show("Please fill in the device, brand and model.");
                return;
            }
            // The first incomplete row stops the save, so nothing is written unless every row
            // passes.
            for (int i = 0; i < m_Functions.Count; i++)
            {
                if (!m_Functions[i].IsReady())
                {
                    MessageBox.Show(string.Format("Row {0} is incomplete: choose or type a function and enter or learn its code.", i + 1));
                    return;
                }
            }
            // Only rows marked as used are stored, although IsReady above is checked on every row,
            // used or not.
            foreach (KeyFunction row in m_Functions.Where(v => v.IsUsed()))
                App.m_Database.AddUserKeySetItem(row.GetValue());

            // Setting DialogResult closes the dialog and makes ShowDialog return true. KeySelect
            // then reselects the new names.
            DialogResult = true;
        }

        private void butDelete_Click(object sender, RoutedEventArgs e)
        {
            // Only non-empty names become conditions. For example, device TV, brand B1 and an
            // empty model give DeviceType=TV and BrandName=B1.
            var conditions = new List<string>();
            if (m_KeySet.DeviceType.Length > 0) conditions.Add("DeviceType=" + m_KeySet.DeviceType);
            if (m_KeySet.BrandName.Length > 0) conditions.Add("BrandName=" + m_KeySet.BrandName);
            if (m_KeySet.ModelName.Length > 0) conditions.Add("ModelName=" + m_KeySet.ModelName);
            App.m_Database.DeleteUserKeySetItem(conditions.ToArray());
            // A false result still closes the dialog. KeySelect then reloads its lists without
            // reselecting anything.
            DialogResult = false;
        }
    }
}
