/*
 * User control that configures one key: it picks a function for a device model from the database,
 * edits its control code and returns the result as a KeySetItem. RS232 codes can be shown as text
 * or as space-separated hex bytes, and three helpers convert between the two forms. SetDisplay,
 * GetValue and the selection handler use these helpers so that GetValue always stores RS232 codes
 * as hex pairs, while the text box shows whichever form is selected. IR codes are kept as typed or
 * as filled in by the learning window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Torbetor
{
    public partial class KeyFunction : UserControl
    {
        #region 属性,字段

        /// <summary>
        /// Working item built from the one passed in. Its protocol decides how codes are shown and
        /// stored, and GetValue fills and returns it.
        /// </summary>
        private Torbetor.Model.KeySetItem m_CurKeySet { get; set; }
        private int m_KeyIndex { get; set; }
        private int m_KeyName { get; set; }
        private String m_Baudrate { get; set; }
        private String m_EvCheck { get; set; }
        /// <summary>
        /// True while the text box shows hex. It decides how GetValue reads the text and what
        /// SetDisplay converts.
        /// </summary>
        private bool m_HexShow { get; set; }
        #endregion
        #region 私有方法

        //string转16进制
        //如:123转成 "31 32 33"
        public string StrToHex(string mStr)
        {
            string mRet;
            try
            {
                char[] tempChar;
                byte[] tempByte;
                // Each character is cast to one byte, so a character above 255 keeps only its low
                // 8 bits. For example, "AB" gives "41-42", and the dashes become spaces.
                tempChar = mStr.ToCharArray();
                tempByte = new byte[tempChar.Length];
                for (int i = 0; i < tempChar.Length; i++)
                {
                    tempByte[i] = (byte)tempChar[i];
                }
                return BitConverter.ToString(tempByte).Replace("-", " ");
            }
            catch (Exception ee)
            {
                // Any failure is shown in a message box, and the input is returned unchanged.
                MessageBox.Show(ee.Message);
                mRet = mStr;
            }
            return mRet;
        }

        //将16进制字符串规范成以空格分隔的16进制字符串
        //如:1213 1a 转成 12 13 1A
        public string HexShowString(string mHex)
        {
            string mRet;
            try
            {
                //16进制字符串
                mHex = mHex.Replace(" ", "");
                if (mHex.Length <= 0) return "";
                // Digits are read in pairs from the left, an odd last digit stands alone, and an
                // invalid pair becomes 00. For "abc", the length is 3, giving (3+1)/2 = 2 bytes:
                // "ab" becomes AB and "c" becomes 0C, so the result is "AB 0C".
                byte[] vBytes = new byte[(mHex.Length + 1) / 2];
                for (int i = 0; i < mHex.Length; i += 2)
                    if (!byte.TryParse(mHex.Substring(i, Math.Min(2, mHex.Length - i)), System.Globalization.NumberStyles.HexNumber, null, out vBytes[i / 2]))
                        vBytes[i / 2] = 0;//end for
                return BitConverter.ToString(vBytes).Replace("-", " ");
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
                mRet = mHex;
            }
            return mRet;
        }

        //16进制转string
        // 如："31 32 33"转成"123"
        public string HexToStr(string mHex)
        {
            string mRet;
            try
            {
                mHex = mHex.Replace(" ", "");
                if (mHex.Length <= 0) return "";
                // Parses the same way as HexShowString, then turns each byte into the character
                // with that code, so an invalid pair gives a NUL character rather than an error.
                byte[] vBytes = new byte[(mHex.Length + 1) / 2];
                for (int i = 0; i < mHex.Length; i += 2)
                    if (!byte.TryParse(mHex.Substring(i, Math.Min(2, mHex.Length - i)), System.Globalization.NumberStyles.HexNumber, null, out vBytes[i / 2]))
                        vBytes[i / 2] = 0;//end for

                char[] tempchar = new char[vBytes.Length];
                for (int i = 0; i < vBytes.Length; i++)
                {
                    tempchar[i] = (char)vBytes[i];
                }
                return new string(tempchar);
            }
            catch (Exception ee)
            {
                MessageBox.Show(ee.Message);
                mRet = mHex;
            }
            return mRet;
        }
        #endregion


        #region 方法

        public bool IsUsed()
        {
            return chkIndex.IsChecked == true;
        }

        public void SetUsed(bool bUsed)
        {
            chkIndex.IsChecked = bUsed;
        }

        /// <summary>
        /// 设置串口波特率
        /// </summary>
        /// <param name="baudrate">波特率</param>
        public void SetBaudrate(String baudrate)
        {
            m_Baudrate = baudrate;
        }
        // 设置串口校验位
        public void SetEvCheck(String check)
        {
            m_EvCheck = check;
        }

        // 获取串口校验位
        public String GetEvCheck()
        {
            // Only the exact strings "Odd" and "Even" map to "2" and "3"; anything else, including
            // null, gives "0".
            if (m_EvCheck == "Odd")
                return "2";
            else if (m_EvCheck == "Even")
                return "3";
            else
                return "0";
        }
        // 设置使用16进制显示还是ASCII码显示控制码内容
        // bHexShow:true时16进制显示控制码内容
        // bHexShow:false使用ASCII码显示控制码
        public void SetDisplay(bool bHexShow)
        {
            // Text is converted only for RS232 and only when the mode changes; IR text stays as
            // typed. The mode is recorded even when the box is empty, so later typing is read in
            // the new mode.
            if (txtCode.Text.Length > 0)
            {
                if (m_HexShow == bHexShow)
                {
                }
                else if (this.m_CurKeySet.CommProtal == Torbetor.Common.ControlType.RS232)
                {
                    if (bHexShow)
                    {
                        txtCode.Text = StrToHex(txtCode.Text);
                    }
                    else
                    {
                        txtCode.Text = HexToStr(txtCode.Text);
                    }
                }
            }
            m_HexShow = bHexShow;
        }

        #endregion
        #region 构造函数,字段

        public KeyFunction(Torbetor.Model.KeySetItem keyItem,
            int keyName,
            int keyIndex)
        {
            InitializeComponent();
            m_KeyName = keyName;
            m_KeyIndex = keyIndex;

            m_CurKeySet = new Torbetor.Model.KeySetItem(keyItem);
            if (m_CurKeySet.CommProtal == Torbetor.Common.ControlType.RS232)
            {
                // RS232 keys hide the learn button and widen the code box.
                butLearn.Visibility = System.Windows.Visibility.Hidden;
                txtCode.Width = 300;
            }

            // The function list loads only when device type, brand and model are all non-empty.
            if (m_CurKeySet.DeviceType.Length > 0 && m_CurKeySet.BrandName.Length > 0 && m_CurKeySet.ModelName.Length > 0)
                comFunction.ItemsSource = App.m_Database.GetFunctionCollection(m_CurKeySet.DeviceType, m_CurKeySet.BrandName, m_CurKeySet.ModelName, m_CurKeySet.CommProtal, false, m_CurKeySet.CommProtal == Torbetor.Common.ControlType.RS232);
            comFunction.SelectedIndex = 0;
        }
        #endregion
        #region 方法

        /// <summary>
        /// An unchecked key always counts as ready. A checked key needs a function other than
        /// "Select" and a code: RS232 needs text that is not a lone control character such as a
        /// single "\r", IR needs more than 16 characters, and any other protocol is never ready.
        /// </summary>
        public bool IsReady()
        {
            if (chkIndex.IsChecked == true)
            {
                if (comFunction.Text != "Select")
                {
                    if (m_CurKeySet.CommProtal == Torbetor.Common.ControlType.RS232)
                    {
                        if (txtCode.Text.Length > 0)
                        {
                            if (txtCode.Text.Length == 1)
                            {
                                if (Char.IsControl(txtCode.Text, 0))
                                {
                                    return false;
                                }
                            }
                            return true;
                        }
                    }
                    else if (m_CurKeySet.CommProtal == Torbetor.Common.ControlType.IR)
                    {
                        if (txtCode.Text.Length > 16)
                        {
                            return true;
                        }
                    }
                    
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取控制码项
        /// </summary>
        /// <returns>控制码项</returns>
        public Torbetor.Model.KeySetItem GetValue()
        {
            m_CurKeySet.IsUsed = chkIndex.IsChecked == true;
            m_CurKeySet.FunctionType = comFunction.Text;
            string controlCode = txtCode.Text;
            // In hex view, "0x" prefixes are dropped and every non-hex character becomes a space,
            // so "0x1A,0x2B" becomes "1A,2B" and then "1A 2B".
            if (m_HexShow)
            {
                string s = txtCode.Text;
                int i = 0;
                s = s.Replace("0x", "");
                char[] temp = s.ToCharArray();
                int size = temp.Length;
                while (i < size)
                {
                    if (temp[i] > '9' || temp[i] < '0')
                        if (temp[i] > 'F' || temp[i] < 'A')
                            if (temp[i] > 'f' || temp[i] < 'a') temp[i] = ' ';
                    i++;
                }
                controlCode = new string(temp);
            } if (this.m_CurKeySet.CommProtal == Torbetor.Common.ControlType.RS232)
            {
                // RS232 codes are always stored as hex pairs: hex view normalizes the cleaned text
                // ("1a 2b" becomes "1A 2B"), and text view converts the raw box text ("AB" becomes
                // "41 42"). IR codes keep the cleaned or raw text.
                controlCode = m_HexShow ? HexShowString(controlCode).ToUpper() : StrToHex(txtCode.Text);
            }
            m_CurKeySet.ControlCode = controlCode;
            m_CurKeySet.IsUserDefined = true;
            // For example, baud "9600" with m_EvCheck "Odd" gives "9600,2,1,8".
            m_CurKeySet.SerialPortCfg = string.Format("{0},{1},1,8", m_Baudrate, GetEvCheck());
            return m_CurKeySet;
        }
        /// <summary>
        /// 刷新当前界面所选项
        /// </summary>
        /// <param name="keySet">需要刷新的控制码项</param>
        public void RefreshFunction(Torbetor.Model.KeySetItem keySet)
        {
            // Replaces the working item and reloads the list. A checked key then selects entry 0,
            // and an unchecked key clears the selection.
            m_CurKeySet = new Torbetor.Model.KeySetItem(keySet);
            if (m_CurKeySet.DeviceType.Length > 0 && m_CurKeySet.BrandName.Length > 0 && m_CurKeySet.ModelName.Length > 0)
                comFunction.ItemsSource = App.m_Database.GetFunctionCollection(m_CurKeySet.DeviceType, m_CurKeySet.BrandName, m_CurKeySet.ModelName, m_CurKeySet.CommProtal, false, m_CurKeySet.CommProtal == Torbetor.Common.ControlType.RS232);
            if (chkIndex.IsChecked == true)
            {
                comFunction.SelectedIndex = 0;
            }
            else
            {
                comFunction.SelectedIndex = -1;
            }
        }

        private void comFunction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                this.m_CurKeySet.FunctionType = e.AddedItems[0].ToString();
                // Choosing entry 0 records the function name but leaves the code box unchanged.
                if (comFunction.SelectedIndex > 0)
                {
                    Torbetor.Model.KeySetItem keyItem = App.m_Database.GetKeySetItem(m_CurKeySet);
                    if (m_CurKeySet.CommProtal == Torbetor.Common.ControlType.RS232 && keyItem != null)
                    {
                        // Codes not marked user-defined are plain text, converted to hex for hex
                        // view. User-defined codes are treated as the hex pairs GetValue produces
                        // and are converted back to text for text view.
                        if (!keyItem.IsUserDefined)
                        {
                            txtCode.Text = m_HexShow ? StrToHex(keyItem.ControlCode) : keyItem.ControlCode;
                        }
                        else
                        {
                            txtCode.Text = m_HexShow ? keyItem.ControlCode : HexToStr(keyItem.ControlCode);
                        }
                    }
                    else
                    {
                        txtCode.Text = App.m_Database.GetControlCode(m_CurKeySet);
                    }
                }
            }
        }

        private void butLearn_Click(object sender, RoutedEventArgs e)
        {
            // Waits until the learning window closes, then takes whatever it left in m_LearnCode.
            MessageWnd msgWnd = new MessageWnd(m_KeyName, m_KeyIndex);
            msgWnd.ShowDialog();
            txtCode.Text = msgWnd.m_LearnCode;
        }


        #endregion
        #region 事件

        private void chkIndex_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void txtCode_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // In RS232 text view, the Return key appends a carriage return character to the code.
            if (this.m_CurKeySet.CommProtal == Torbetor.Common.ControlType.RS232 && !m_HexShow)
            {
                if (e.Key == Key.Return)
                {
                    txtCode.Text += '\r';
                }
            }
        }
        #endregion
    }
}
