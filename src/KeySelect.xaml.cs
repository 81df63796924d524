/*
 * One program key's row. Cascading combo boxes pick a device, brand, model, protocol and function
 * from App.m_Database. Each handler stores its pick in m_CurKeySet and refills or clears the lists
 * below it. Picking "Add New" in any list opens an AddNewKeySet dialog after the event. The device
 * list is then reloaded and, on save, the new names are selected. GetValue returns a copy of the
 * matching database item with its control code, or a copy of the row's own item. SetKeyName must
 * be called before Add New is used, since it supplies the key number and the dialog owner.
 */
using System;
using System.Windows.Controls;
using Torbetor.Common;
using Torbetor.Model;

namespace Torbetor
{
    /// <summary>
    /// KeySelect 控件: ProgramKeySet 中的一行, 选择按键发送的一个控制码
    /// </summary>
    public partial class KeySelect : UserControl
    {
        //该行对应的keyset项目
        private KeySetItem m_CurKeySet = new KeySetItem();

        /// <summary>
        /// Key number and parent window, both set by SetKeyName and passed to AddNewKeySet.
        /// </summary>
        private int m_KeyName;
        private ProgramKeySet m_Parent;
        private TransmitMode m_TranMode = TransmitMode.UnKnown;

        public KeySelect()
        {
            InitializeComponent();

            // Selecting index 0 runs comDevice_SelectionChanged, which loads no brands while index
            // 0 is selected.
            comDevice.ItemsSource = App.m_Database.GetDeviceTypeCollection();
            comDevice.SelectedIndex = 0;
        }

        public void SetKeyName(int keyName, ProgramKeySet parent)
        {
            m_KeyName = keyName;
            m_Parent = parent;
        }

        public void SetKeyTransmitMode(TransmitMode mode)
        {
            m_TranMode = mode;
        }

        /// <summary>
        /// Only a true check counts; an unchecked or indeterminate box means unused.
        /// </summary>
        public bool IsUsed()
        {
            return chkIndex.IsChecked == true;
        }

        public ControlType GetCurKeyControlType()
        {
            return m_CurKeySet.CommProtal;
        }

        /// <summary>
        /// 显示已保存的项, 与 SchedulKey.InitSchedule 相同按级联顺序设置
        /// </summary>
        public void InitKeyValue(KeySetItem item)
        {
            chkIndex.IsChecked = item.IsUsed;
            comDevice.Text = item.DeviceType;
            comBrand.Text = item.BrandName;
            comModel.Text = item.ModelName;
            // RS232 is shown as RS-232 and other values by enum name, the same texts
            // comProtocol_SelectionChanged maps back.
            comProtocol.Text = item.CommProtal == ControlType.RS232 ? "RS-232" : item.CommProtal.ToString();
            comFunction.Text = item.FunctionType;
        }

        /// <summary>
        /// 代码库中所选的项 (ID 和控制码), 没有时为该行自己的项 (ID 为 0)
        /// </summary>
        public KeySetItem GetValue()
        {
            // The row's current choices are the lookup key; found is null when the database has no
            // match.
            KeySetItem found = App.m_Database.GetKeySetItem(m_CurKeySet);
            // Copying lets callers change the result without touching the database item or
            // m_CurKeySet.
            KeySetItem item = new KeySetItem(found ?? m_CurKeySet);
            // The control code is fetched only for a database match. The fallback keeps
            // m_CurKeySet's code, which no handler in this control sets.
            if (found != null)
                item.ControlCode = App.m_Database.GetControlCode(m_CurKeySet);
            // IsUsed reflects the checkbox at this moment, not any stored value.
            item.IsUsed = IsUsed();
            return item;
        }

        #region Responce to user selection, the same cascade as SchedulKey

        private void comDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Add New is handled first, so m_CurKeySet and the lists below keep their state until
            // the dialog finishes.
            if (IsAddNew(e)) return;
            if (e.AddedItems.Count > 0)
            {
                m_CurKeySet.DeviceType = e.AddedItems[0].ToString();
                // Brands load only for entries past index 0. Index 0 leaves comBrand's list as it
                // was, though its selection is still reset below.
                if (comDevice.SelectedIndex > 0)
                    comBrand.ItemsSource = App.m_Database.GetBrandNameCollection(m_CurKeySet.DeviceType);
            }
            else
            {
                comBrand.ItemsSource = null;
            }
            // The lower lists are cleared. Resetting brand to its first entry re-runs the brand
            // handler when that changes the selection.
            comBrand.SelectedIndex = 0;
            comModel.ItemsSource = null;
            comFunction.ItemsSource = null;
            comProtocol.ItemsSource = null;
        }

        private void comBrand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsAddNew(e)) return;
            if (e.AddedItems.Count > 0)
            {
                m_CurKeySet.BrandName = e.AddedItems[0].ToString();
                // The model list depends on both device and brand, so models from an earlier brand
                // do not remain.
                comModel.ItemsSource = App.m_Database.GetModelNameCollection(m_CurKeySet.DeviceType, m_CurKeySet.BrandName);
            }
            else
            {
                comModel.ItemsSource = null;
            }
            comModel.SelectedIndex = 0;
            comFunction.ItemsSource = null;
            comProtocol.ItemsSource = null;
        }

        private void comModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsAddNew(e)) return;
            if (e.AddedItems.Count > 0)
            {
                m_CurKeySet.ModelName = e.AddedItems[0].ToString();
                comFunction.ItemsSource = App.m_Database.GetFunctionCollection(m_CurKeySet.DeviceType, m_CurKeySet.BrandName, m_CurKeySet.ModelName);
                // The function list is not yet filtered by protocol here;
                // comProtocol_SelectionChanged narrows it once a protocol is picked.
                comProtocol.ItemsSource = App.m_Database.GetControlTypeCollection(m_CurKeySet.DeviceType, m_CurKeySet.BrandName, m_CurKeySet.ModelName);
            }
            else
            {
                comFunction.ItemsSource = null;
                comProtocol.ItemsSource = null;
            }
            // Protocol is selected before function, so the protocol handler filters the function
            // list before the first function is taken.
            comProtocol.SelectedIndex = 0;
            comFunction.SelectedIndex = 0;
        }

        private void comProtocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsAddNew(e)) return;
            if (e.AddedItems.Count > 0)
            {
                // Maps display text to ControlType, for example RS-232 to RS232. Any other text
                // sets Unknown and returns without changing the function list.
                switch (e.AddedItems[0].ToString())
                {
                    case "RS-232":
                        m_CurKeySet.CommProtal = ControlType.RS232;
                        break;
                    case "IR":
                        m_CurKeySet.CommProtal = ControlType.IR;
                        break;
                    case "DC12V":
                        m_CurKeySet.CommProtal = ControlType.DC12V;
                        break;
                    default:
                        m_CurKeySet.CommProtal = ControlType.Unknown;
                        return;
                }

                comFunction.ItemsSource = App.m_Database.GetFunctionCollection(m_CurKeySet.DeviceType, m_CurKeySet.BrandName, m_CurKeySet.ModelName, m_CurKeySet.CommProtal);
            }
        }

        private void comFunction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsAddNew(e)) return;
            if (e.AddedItems.Count > 0)
            {
                m_CurKeySet.FunctionType = e.AddedItems[0].ToString();
            }
        }

        /// <summary>
        /// 选中 "Add New" 时, 在当前事件结束后打开 AddNewKeySet 窗口
        /// </summary>
        private bool IsAddNew(SelectionChangedEventArgs e)
        {
            // Only the first added item is checked. Returning true tells the calling handler to
            // skip its own work.
            if (e.AddedItems.Count == 0 || e.AddedItems[0].ToString() != "Add New")
                return false;
            Dispatcher.BeginInvoke(new Action(OpenAddNewKeySet));
            return true;
        }

        private void OpenAddNewKeySet()
        {
            // Names come from the combo boxes and placeholders become empty. For example, Add New
            // picked in the model list gives the dialog the chosen device and brand with an empty
            // model.
            KeySetItem rowItem = new KeySetItem(m_CurKeySet);
            rowItem.DeviceType = SelectedText(comDevice);
            rowItem.BrandName = SelectedText(comBrand);
            rowItem.ModelName = SelectedText(comModel);

            AddNewKeySet wnd = new AddNewKeySet(rowItem, m_KeyName) { Owner = m_Parent };
            // Only a true DialogResult counts as saved; closing the window any other way gives
            // false.
            bool saved = wnd.ShowDialog() == true;

            // 重新载入列表; 保存后显示刚定义的设备, 品牌和型号
            comDevice.ItemsSource = App.m_Database.GetDeviceTypeCollection();
            // The reload shows names added in the dialog, and index 0 resets the cascade before
            // the saved names are set in order.
            comDevice.SelectedIndex = 0;
            if (saved)
            {
                // Setting the names in cascade order lets each handler fill the next list before
                // its Text is matched.
                comDevice.Text = wnd.m_KeySet.DeviceType;
                comBrand.Text = wnd.m_KeySet.BrandName;
                comModel.Text = wnd.m_KeySet.ModelName;
            }
        }

        private static string SelectedText(ComboBox box)
        {
            // The as cast yields null for non-string items, which also map to empty.
            string text = box.SelectedItem as string;
            return text == null || text == "Select" || text == "Add New" ? string.Empty : text;
        }

        #endregion
    }
}
