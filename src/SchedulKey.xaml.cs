/*
 * User control that edits one schedule entry. A cascade of combo boxes fills m_CurKeySet with
 * device type, brand, model, protocol and function, two numeric boxes give the hour and minute,
 * and a multi-select combo of check boxes (ALL, then Monday to Sunday) picks the days.
 * InitSchedule loads an existing SchduleItem into the controls, and GetValue builds a new
 * SchduleItem from them, encoding the days as a bit mask. Each selection handler resets the combos
 * below it, so choices are expected in the order device, brand, model, then protocol and function.
 * The day check-box handler shares m_SelectString and m_bAllItemsTag to keep the combo text and
 * the ALL box consistent.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.ObjectModel;
using System.Windows.Markup;
using Torbetor.Model;
using System.Text;

namespace Torbetor
{
    /// <summary>
    /// SchedulKey 控件
    /// </summary>
    public partial class SchedulKey : UserControl
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected
        {
            // IsChecked is a nullable bool, so comparing with true maps an indeterminate state to
            // false.
            get { return chkIndex.IsChecked == true; }
            set { chkIndex.IsChecked = value; }
        }

        /// <summary>
        /// 星期选项集合
        /// </summary>
        private ObservableCollection<SelectableObject> m_ItemContent = new ObservableCollection<SelectableObject>();

        /// <summary>
        /// Selects the string.
        /// </summary>
        public string m_SelectString = string.Empty;

        //meter对应的keyset项目
        private KeySetItem m_CurKeySet = new KeySetItem();

        /// <summary>
        /// 全部选中的标志
        /// </summary>
        public bool m_bAllItemsTag = false;

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public SchedulKey()
        {
            // This must run first, because the following lines use the named controls created from
            // the XAML.
            InitializeComponent();

            comDevice.ItemsSource = App.m_Database.GetDeviceTypeCollection(false);
            // Index 0 acts as the no-device entry: comDevice_SelectionChanged loads brands only
            // for indexes above 0.
            comDevice.SelectedIndex = 0;

            // Order matters: index 0 must be ALL and indexes 1 to 7 Monday to Sunday. InitSchedule
            // and GetValue map bit i to index i + 1, and the check handler treats Items[0] as ALL.
            m_ItemContent.Add(new SelectableObject("ALL", false, this));
            // DayOfWeek names are English, such as "Monday", so their first three letters
            // upper-cased give display tokens like "MON".
            m_ItemContent.Add(new SelectableObject(DayOfWeek.Monday.ToString(), false, this));
            m_ItemContent.Add(new SelectableObject(DayOfWeek.Tuesday.ToString(), false, this));
            m_ItemContent.Add(new SelectableObject(DayOfWeek.Wednesday.ToString(), false, this));
            m_ItemContent.Add(new SelectableObject(DayOfWeek.Thursday.ToString(), false, this));
            m_ItemContent.Add(new SelectableObject(DayOfWeek.Friday.ToString(), false, this));
            m_ItemContent.Add(new SelectableObject(DayOfWeek.Saturday.ToString(), false, this));
            m_ItemContent.Add(new SelectableObject(DayOfWeek.Sunday.ToString(), false, this));

            // cbObjects.Items therefore has the same order as m_ItemContent, which the handlers
            // index by position.
            cbObjects.ItemsSource = m_ItemContent;
        }
   
        /// <summary>
        /// 初始化schedule,将schedule项的值赋值给schedulekey对应的项目
        /// </summary>
        /// <param name="schdule"></param>
        public void InitSchedule(SchduleItem schdule)
        {
            // A null schedule leaves every control unchanged; a non-null one must have keySetInfo
            // set, or the reads below throw.
            if (schdule != null)
            {
                // The row check box is ticked so that IsSelected reports true for a loaded entry.
                chkIndex.IsChecked = true;
                comDevice.Text = schdule.keySetInfo.DeviceType;
                comBrand.Text = schdule.keySetInfo.BrandName;
                comModel.Text = schdule.keySetInfo.ModelName;
                
                // RS232 is shown as "RS-232" to match the case label in
                // comProtocol_SelectionChanged; other members use their enum names, which match
                // "IR" and "DC12V" there.
                if(schdule.keySetInfo.CommProtal == Common.ControlType.RS232)
                    comProtocol.Text = "RS-232";
                else            
                    comProtocol.Text = schdule.keySetInfo.CommProtal.ToString();
                
                comFunction.Text = schdule.keySetInfo.FunctionType;

                // Only the hour and minute are shown; the date part of schduleTime is ignored. The
                // cast matches the numeric controls' value type.
                numHour.Value = (short)schdule.schduleTime.Hour;
                numMinute.Value = (short)schdule.schduleTime.Minute;

                // 获得时间选中
                StringBuilder sbSelections = new StringBuilder();
                // Bit i selects item i + 1, which skips ALL at index 0. ALL is never ticked here,
                // even when all seven day bits are set.
                for (int i = 0; i < m_ItemContent.Count; i++)
                {
                    if ((schdule.iAlarmDays & (1 << i)) > 0) 
                    {
                        m_ItemContent[i + 1].IsSelected = true;
                        sbSelections.AppendFormat("{0}, ", m_ItemContent[i + 1].ObjectData.Substring(0, 3).ToUpper());
                    }
                }

                // Example: iAlarmDays 5 (binary 101) ticks Monday and Wednesday and builds "MON,
                // WED, ". Trim removes the trailing space and TrimEnd removes the comma, leaving
                // "MON, WED".
                m_SelectString = sbSelections.ToString().Trim().TrimEnd(',');
                // The combo shows this summary text instead of a selected item.
                cbObjects.Text = m_SelectString;
            }
        }

        #region --- Methods Region ---

        /// <summary>
        /// Represents the checkbox is checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCbObjectCheckBoxChecked(object sender, RoutedEventArgs e)
        {
            // The handler branches on the source check box's current state, so the same method
            // handles both checking and unchecking.
            StringBuilder sbCombinedText = new StringBuilder();
            SelectableObject contentData = ((FrameworkElement)sender).DataContext as SelectableObject;
            CheckBox sourceCheckBox = e.Source as CheckBox;

            // If the row data or the source check box is missing, no branch runs and only the
            // final Text assignment happens.
            if (contentData != null && sourceCheckBox != null)
            {
                // 选中ALL
                if (contentData.ObjectData == "ALL")
                {
                    // Is the ALL checkbox checked
                    if (sourceCheckBox.IsChecked == true)
                    {
                        // 设置值
                        m_SelectString = "ALL";

                        // 设置所有的项目为被选中状态
                        for (int i = 1; i < cbObjects.Items.Count; i++)                            
                        {
                            SelectableObject contentItem = cbObjects.Items[i] as SelectableObject;
                            if (contentItem != null)
                            {
                                contentItem.IsSelected = true;
                            }
                        }
                    }
                    // ALL is checked and it gets unchecked
                    else if (sourceCheckBox.IsChecked == false)
                    {
                        m_SelectString = string.Empty;

                        // The flag is true only when ALL was unticked as a side effect of
                        // unticking a day, so the remaining days stay ticked; a direct untick of
                        // ALL clears every day.
                        if (!m_bAllItemsTag)
                        {
                            for (int i = 1; i < cbObjects.Items.Count; i++)
                            {
                                SelectableObject contentItem = cbObjects.Items[i] as SelectableObject;
                                if (contentItem != null)
                                {
                                    contentItem.IsSelected = false;
                                }
                            }
                        }
                       
                        // The flag is reset so that the next direct untick of ALL clears the days
                        // again.
                        m_bAllItemsTag = false;
                    }
                }
                // Any other item apart from ALL item is checked or unchecked
                else
                {
                    // Any other item is checked
                    if (sourceCheckBox.IsChecked == true)
                    {
                        // The text is rebuilt from every ticked row, ALL included. Example: Monday
                        // and Friday ticked gives "MON, FRI". Substring(0, 3) relies on each entry
                        // having at least three characters, which "ALL" and every day name do.
                        foreach (SelectableObject item in cbObjects.Items)
                        {
                            if (item.IsSelected)
                                sbCombinedText.AppendFormat("{0}, ", item.ObjectData.Substring(0, 3).ToUpper());
                        }

                        m_SelectString = sbCombinedText.ToString().Trim().TrimEnd(',');

                        // No day token contains "ALL", so this collapses the text only when the
                        // ALL row is ticked. Ticking all seven days one by one does not tick ALL
                        // and shows all seven tokens.
                        if (m_SelectString.Contains("ALL"))
                            m_SelectString = "ALL";
                    }
                    //  Any other item is unchecked
                    else if (sourceCheckBox.IsChecked == false)
                    {
                        // Set only when ALL is unchecked below, so that the ALL branch does not
                        // clear the remaining days.
                        m_bAllItemsTag = (cbObjects.Items[0] as SelectableObject).IsSelected;

                        // Check to see if the ALL is already unchecked
                        SelectableObject allContentObj = cbObjects.Items[0] as SelectableObject;
                        // Any day being unticked means not all days are chosen, so ALL is cleared
                        // when it was ticked.
                        if (allContentObj.IsSelected)
                            allContentObj.IsSelected = false;

                        // ALL is already unticked at this point, so only the remaining ticked days
                        // appear in the text.
                        foreach (SelectableObject item in cbObjects.Items)
                        {
                            if (item.IsSelected)
                                sbCombinedText.AppendFormat("{0}, ", item.ObjectData.Substring(0, 3).ToUpper());
                        }

                        m_SelectString = sbCombinedText.ToString().Trim().TrimEnd(',');          
                    }
                }
            }
            // This runs on every path, so the combo always ends up showing m_SelectString.
            cbObjects.Text = m_SelectString;
        }

        /// <summary>
        /// Called when [cb objects selection changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void OnCbObjectsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selected item keeps the combo from showing a single row, and resetting
            // Text restores the day summary built by the check handler.
            var comboBox = (ComboBox)sender;
            comboBox.SelectedItem = null;
            comboBox.Text = m_SelectString;
        }

        #endregion

        #region Responce to user selection to constructe Key and get Control Code

        /// <summary>
        /// 用户选中设备类型后, 根据设备类型获取品牌类型集
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared.
            if (e.AddedItems.Count > 0)
            {
                m_CurKeySet.DeviceType = e.AddedItems[0].ToString();

                // For index 0 the brand list is not reloaded and keeps its current items.
                if (comDevice.SelectedIndex > 0)
                    comBrand.ItemsSource = App.m_Database.GetBrandNameCollection(m_CurKeySet.DeviceType);
            }
            else
            {
                //恢复到没有选中设备的状态
                comBrand.ItemsSource = null;
                // Items.Add is only allowed while ItemsSource is null, which is why ItemsSource is
                // cleared on the line before.
                comBrand.Items.Add("Select");
            }
            //都清空
            comProtocol.SelectedIndex = 0;
            // The lists below the device combo are reset so that no list from the previous device
            // remains. BrandName, ModelName and the other fields of m_CurKeySet keep their earlier
            // values until the next selections overwrite them.
            comBrand.SelectedIndex = 0;
            comModel.ItemsSource = null;
            comFunction.ItemsSource = null;
            comProtocol.ItemsSource = null;
        }

        /// <summary>
        /// 用户选中传输协议后, 根据通讯协议获取功能集
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comProtocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                // The display strings map to ControlType members. Any other text sets Unknown and
                // returns early, leaving the function list unchanged.
                switch (e.AddedItems[0].ToString())
                {
                    case "RS-232":
                        m_CurKeySet.CommProtal = Common.ControlType.RS232;
                        break;
                    case "IR":
                        m_CurKeySet.CommProtal = Common.ControlType.IR;
                        break;
                    case "DC12V":
                        m_CurKeySet.CommProtal = Common.ControlType.DC12V;
                        break;
                    default:
                        m_CurKeySet.CommProtal = Common.ControlType.Unknown;
                        return;
                }

                //根据通讯协议选择功能
                comFunction.ItemsSource = App.m_Database.GetFunctionCollection(m_CurKeySet.DeviceType, m_CurKeySet.BrandName, m_CurKeySet.ModelName, m_CurKeySet.CommProtal);
            }
        }

        /// <summary>
        /// 用户选中品牌后, 根据品牌名称获取型号
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comBrand_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (e.AddedItems.Count > 0)
            {
                m_CurKeySet.BrandName = e.AddedItems[0].ToString();
                // Models are looked up by both device type and brand, so the device must be chosen
                // first.
                comModel.ItemsSource = App.m_Database.GetModelNameCollection(m_CurKeySet.DeviceType, m_CurKeySet.BrandName);
            }
            else
            {
                //恢复到没有选中品牌的状态
                comModel.ItemsSource = null;
            }
            // The first model is preselected, and the function and protocol lists are cleared so
            // the model handler can reload them for the new brand.
            comModel.SelectedIndex = 0;
            comFunction.ItemsSource = null;
            comProtocol.ItemsSource = null;
        }

        /// <summary>
        /// 用户选中型号后, 获取功能集
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comModel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                m_CurKeySet.ModelName = e.AddedItems[0].ToString();
                // Without a protocol, the function list covers every protocol of this model;
                // picking a protocol later narrows it through comProtocol_SelectionChanged.
                comFunction.ItemsSource = App.m_Database.GetFunctionCollection(m_CurKeySet.DeviceType, m_CurKeySet.BrandName, m_CurKeySet.ModelName);
                // The protocol list offers only the control types recorded for this device, brand
                // and model.
                comProtocol.ItemsSource = App.m_Database.GetControlTypeCollection(m_CurKeySet.DeviceType, m_CurKeySet.BrandName, m_CurKeySet.ModelName);
            }
            else
            {
                //恢复到没有选中型号的状态
                comFunction.ItemsSource = null;
                comProtocol.ItemsSource = null;
            }
            // The first protocol and function are preselected so each combo starts with an entry.
            comProtocol.SelectedIndex = 0;
            comFunction.SelectedIndex = 0;
        }

        /// <summary>
        /// 用户选中功能选项后, 获取设备对应的指令信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comFunction_SelectionChanged(object sender, SelectionChangedEventArgs e) 
        {
            if (e.AddedItems.Count > 0)
            {
                // Clearing the function selection keeps the previous FunctionType in m_CurKeySet.
                m_CurKeySet.FunctionType = e.AddedItems[0].ToString();
            }
        }

        /// <summary>
        /// keyset接口 曝露给父层的Keyset项目
        /// </summary>
        /// <returns></returns>
        public SchduleItem GetValue()
        {
            // A new SchduleItem is built on each call from the controls' current state.
            SchduleItem curSchdule = new SchduleItem();

            //如果通讯方式是IR 或者是 RS-232
            //要把数据库里的指令添加到keyset项目中
            if (m_CurKeySet.CommProtal == Common.ControlType.DC12V)
            {
                //如果通讯方式DC12V 控制指令添加为空
                m_CurKeySet.ControlCode = string.Empty;
                //给当前schedule 设置keySetInfo值
                curSchdule.keySetInfo = App.m_Database.GetKeySetItem(m_CurKeySet);
            }
            else
            {
                // The code is written into m_CurKeySet before GetKeySetItem is called, so the
                // lookup receives the code.
                m_CurKeySet.ControlCode = App.m_Database.GetControlCode(m_CurKeySet);
                curSchdule.keySetInfo = App.m_Database.GetKeySetItem(m_CurKeySet);
            }

            // Item i (1 to 7) sets bit i − 1, and ALL itself is not encoded. Example: Monday and
            // Wednesday ticked gives 1 | 4 = 5, which InitSchedule decodes back. Ticking ALL ticks
            // all seven days and gives 127.
            int iDay = 0;
            for (int i = 1; i < m_ItemContent.Count; i++)
            {
                if (m_ItemContent[i].IsSelected)
                    iDay |= 1 << (i - 1);
            }

            curSchdule.iAlarmDays = iDay;
            // Both numeric boxes must hold a value, since .Value.Value on an empty nullable throws
            // InvalidOperationException. The hour must be 0 to 23 and the minute 0 to 59, or the
            // DateTime constructor throws. The date is fixed and the seconds are zero.
            curSchdule.schduleTime = new DateTime(1900, 1, 1,numHour.Value.Value, numMinute.Value.Value, 0);

            return curSchdule;
        }

        #endregion
    }
}
