/*
 * Sends hand-typed hex bytes to a serial port chosen from the ports found at creation, using
 * 115200 baud, 8 data bits, no parity and one stop bit. Each send opens the port and closes it
 * again, so the port is not held between sends. The grid shows the current key sets. Closing only
 * hides the window, so the same instance can be shown again.
 */
using System;
using System.IO.Ports;
using Torbetor.Common;

namespace Torbetor
{
    public partial class DebugWindow : System.Windows.Window
    {

        SerialPort m_Serial = new SerialPort();

        public DebugWindow()
        {

            this.InitializeComponent();

            // Insert code required on object creation below this point.
            cmbCom.ItemsSource = SerialPort.GetPortNames();
            cmbCom.SelectedIndex = 0; //default select first com

            try
            {
                // With no ports, the list is empty and SelectedItem is null, so this throws and
                // the message below is shown.
                m_Serial.PortName = cmbCom.SelectedItem.ToString();
            }
            catch (Exception e)
            {
                m_Serial.Close();
                System.Windows.MessageBox.Show("Currently there is no serial port can be used！Please connect usb to serial converter!");
            }
            m_Serial.BaudRate = 115200;
            m_Serial.Parity = Parity.None;
            m_Serial.DataBits = 8;
            m_Serial.StopBits = StopBits.One;

            dgKeySets.ItemsSource = ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets;

        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Visibility = System.Windows.Visibility.Hidden;
            // Cancelling the close keeps the instance alive for later Show calls.
            e.Cancel = true;
        }

        private static byte[] HexStringToByteArray(string s)
        {
            // Spaces are removed first, so "0A 1B" gives {0x0A, 0x1B}. An odd length or a non-hex
            // pair throws, and butSend_Click reports it.
            s = s.Replace(" ", "");
            byte[] buffer = new byte[s.Length / 2];
            for (int i = 0; i < s.Length; i += 2)
                buffer[i / 2] = Convert.ToByte(s.Substring(i, 2), 16);
            return buffer;
        }

        private void butSend_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The port opens before parsing, so the finally block also closes it when the text
                // is invalid.
                m_Serial.Open();
                byte[] bytes = HexStringToByteArray(txtSendMessage.Text);
                m_Serial.Write(bytes, 0, bytes.Length);       //转换为16进制发送

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                m_Serial.Close();
            }

        }

        private void cmbCom_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The name can change freely because the port is closed outside a send.
            m_Serial.PortName = cmbCom.SelectedItem.ToString();
        }
    }
}
