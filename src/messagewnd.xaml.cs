/*
 * Modal window that runs one IR learning attempt after its content has rendered. A thread-pool
 * timer calls the static callback once; the callback reads a code through the serial protocol and,
 * running off the UI thread, does all window work through Dispatcher.Invoke. A code of at least
 * 512 characters goes into m_LearnCode and the window closes. Otherwise the window closes with
 * DialogResult false and a learn-failed window opens.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using System.Windows.Threading;
using System.Threading;
using Torbetor.Protocol;

namespace Torbetor
{
    public partial class MessageWnd : Window
    {
        #region 委托

        private delegate void SerialError(string errCode);
        #endregion
        #region 属性,字段

        public string m_LearnCode { get; set; }
        /// <summary>
        /// Kept so the callback can dispose it; a due time of 0 and an infinite period make it fire
        /// once.
        /// </summary>
        private Timer m_Timer { get; set; }
        #endregion
        #region 方法

        public static void TimerCallbackFunction(Object obj)
        {
            MessageWnd wnd = obj as MessageWnd;
            if (null == wnd)
            {
                return;
            }

            try
            {
                wnd.m_Timer.Dispose();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message + "w_Timer Error");
            }
            if (Torbetor.Protocol.SerialProtocol.IsSerialPortOk)
            {
                Action action = null;
                // Only a result of 512 or more characters counts as learned. Shorter results, and
                // an unusable serial port, go to the failure path below.
                string learned = SerialProtocol.LearnIRCode();
                //Learn code found
                if (learned.Length >= 512)
                {
                    //Learned ok
                    action = new Action(delegate
                    {
                        try
                        {
                            wnd.m_LearnCode = learned;
                            wnd.m_Timer.Dispose();
                            wnd.Close();
                        }
                        catch (Exception ex)
                        { }
                    });
                    // Invoke blocks until the UI thread has stored the code and closed the window.
                    wnd.Dispatcher.Invoke(DispatcherPriority.Normal, action);
                    return;
                }
            } 
            wnd.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    try
                    {
                        if (wnd.DialogResult == false)//if user cancelled ,return;
                            return;


                        //Show learn failed window
                        wnd.DialogResult = false;
                        wnd.Close();
                        LearnFailedWnd learnFailed = new LearnFailedWnd();
                        learnFailed.ShowDialog();
                    }                    
                    catch (Exception ex)
                    { }
                }
            )); 
        }
        #endregion
        #region 构造函数,字段

        public MessageWnd( 
            int keyName = 0,
            int keyIndex = 4)
        {
            InitializeComponent();
        }
        #endregion
        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        // While the learning is runing
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Start the timer once to run the learning and check whether it is successful
            m_Timer = new Timer(new TimerCallback(TimerCallbackFunction), this,0,Timeout.Infinite);
        }
    }
}
