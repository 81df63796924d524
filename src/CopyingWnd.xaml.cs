/*
 * Shows a modal progress window while SerialProtocol writes to the device over the serial port.
 * The constructor resets the shared counter SerialProtocol.m_iCountOfCode and starts a 50 ms
 * thread-pool timer. Each tick copies that counter onto the progress bar through the dispatcher.
 * The first tick, gated by iCount, runs the write and then closes the window, or shows CopyFailed
 * if the port is not usable. Later ticks arrive while the first is still blocked in the write, and
 * they keep the bar moving. Cancel calls SerialProtocol.ProtocolCancel, and Window_Closed disposes
 * the timer.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Torbetor.Protocol;
using System.Diagnostics;

namespace Torbetor
{
    /// <summary>
    /// Interaction logic for CopyingWnd.xaml
    /// </summary>
    public partial class CopyingWnd : Window
    {
        /// <summary>
        /// 串口状态更新委托
        /// </summary>
        /// <param name="errCode"></param>
        private delegate void SerialError(string errCode);


        /// <summary>
        /// 更新进度条委托
        /// </summary>
        /// <param name="dp"></param>
        /// <param name="value"></param>
        public delegate void UpdateProgressBarDelegate(DependencyProperty dp, object value);
        /// <summary>
        /// Bound to prgLoadPercent.SetValue at the end of the constructor, after the timer has
        /// started, so a tick that runs before that assignment sees null and skips its bar update.
        /// </summary>
        private UpdateProgressBarDelegate updatePbDelegate;
        
        /// <summary>
        /// Calls TimerCallbackFunction on thread-pool threads every 50 ms, starting at once, until
        /// Window_Closed disposes it.
        /// </summary>
        private Timer m_Timer { get; set; }

        private Timer m_ReadTimer { get; set; }

        /// <summary>
        /// Runs on a thread-pool thread, so all UI work goes through wnd.Dispatcher.Invoke; obj is
        /// the window passed as timer state.
        /// </summary>
        public void TimerCallbackFunction(object obj) 
        {
            CopyingWnd wnd = obj as CopyingWnd;
            if (wnd == null)
                return;

            try
            {
                //设置进度条
                UpdateTheProgerssBar(SerialProtocol.m_iCountOfCode);
                // The first tick raises iCount from 0 to 1 and goes on to the write, while later
                // ticks return here after only refreshing the bar. A bar update that throws skips
                // this gate, because the catch swallows it.
                if (iCount < 1)
                    iCount++;
                else
                    return;
            }
            catch (Exception)
            {
            }

            if (SerialProtocol.IsSerialPortOk)
            {
                // Blocks this timer thread for the whole write, and the window is closed only
                // after it returns.
                int iChecksum = SerialProtocol.WriteToDevice();

                wnd.Dispatcher.Invoke(
                     DispatcherPriority.Normal,
                        new Action(
                            delegate()
                            {
                                try
                                {
                                    wnd.Close(); 
                                }
                                catch (Exception)
                                {
                                }
                                
                            }
                        )
                    );
            }
            else
            {
                try
                {
                    wnd.Dispatcher.Invoke(
                        DispatcherPriority.Normal,
                        new Action(
                            delegate
                            {
                                try
                                {
                                    // A ShowDialog call that opened this window returns false.
                                    // CopyFailed is then shown modally from the UI thread.
                                    wnd.DialogResult = false;
                                    wnd.Close();

                                    CopyFailed dlg = new CopyFailed();
                                    dlg.ShowDialog();
                                }
                                catch (Exception ex)
                                {
                                    Debug.WriteLine(ex.Message);
                                }
                            }
                        )
                    );
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Refreshes the bar from the shared counter without touching the iCount gate; obj serves
        /// only as a non-null check.
        /// </summary>
        private void TimerCallbackProgress(object obj)
        {
            if (obj == null)
                return;

            UpdateTheProgerssBar(SerialProtocol.m_iCountOfCode);
        }

        /// <summary>
        /// 0 until the first tick takes the write path, then 1 for the rest of the window's life.
        /// </summary>
        int iCount = 0;
        public CopyingWnd()
        {
            InitializeComponent();

            // Reset before the timer starts, so the bar begins at zero rather than at a previous
            // run's count.
            SerialProtocol.m_iCountOfCode = 0;
            //初始化进度
            prgLoadPercent.Minimum = 0;
            // The bar shows full when SerialProtocol.m_iCountOfCode reaches 121.
            prgLoadPercent.Maximum = 121;
            prgLoadPercent.Value = 0;
            stackMsgProgress.Visibility = Visibility.Collapsed;

            //启动定时器
            m_Timer = new Timer(TimerCallbackFunction, this, 0, 50);

            //更新进度条
            updatePbDelegate = new UpdateProgressBarDelegate(prgLoadPercent.SetValue);
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            // Signals SerialProtocol to cancel before closing; the write itself runs on the timer
            // thread, not here.
            SerialProtocol.ProtocolCancel();
            this.DialogResult = false;
            this.Close();
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            try
            {
                this.DialogResult = false;
                // Disposing stops further ticks. Any exception in this block, including one from
                // setting DialogResult, is swallowed.
                m_Timer.Dispose();
            }
            catch (Exception)
            {
            }
        }

        public void UpdateTheProgerssBar(double iValue)
        {
            if (updatePbDelegate != null)
            {
                // Invoke is synchronous, so the calling thread waits until the UI thread, at
                // Background priority, runs prgLoadPercent.SetValue(RangeBase.ValueProperty,
                // iValue).
                this.Dispatcher.Invoke(
                    updatePbDelegate,
                    System.Windows.Threading.DispatcherPriority.Background,
                    new object[] { RangeBase.ValueProperty, iValue }
                );
            }
        }
    }
}
