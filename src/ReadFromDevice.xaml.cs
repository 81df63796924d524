/*
 * Shows a waiting window while program data is read from the serial device off the UI thread. The
 * constructor clears the current key sets and schedules and starts a one-shot timer whose callback
 * does the read. Back on the UI thread the callback closes the window. A result code of 1 opens a
 * NewProgram dialog; any other code clears the key sets and schedules again. A port that is not
 * ready shows a CopyFailed dialog instead.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Torbetor.Common;
using Torbetor.Protocol;

namespace Torbetor
{
	public partial class ReadFromDevice
	{
		/// <summary>
		/// One-shot timer that runs the device read on a thread-pool thread; it is created in the
		/// constructor and disposed by its own callback.
		/// </summary>
		private Timer m_Timer;

		/// <summary>
		/// 定时器处理函数
		/// </summary>
		/// <param name="obj"></param>
		public static void TimerCallbackFunction(Object obj)
		{
			var wnd = obj as ReadFromDevice;
			if (wnd == null) return;

		    try
		    {
		        // The timer fires once; it is disposed first. Disposal errors, such as a timer
		        // not yet assigned, are ignored.
		        wnd.m_Timer.Dispose();
		    }
		    catch (Exception)
		    {
		    }

		    if (SerialProtocol.IsSerialPortOk)
		    {
		        // Blocks this thread-pool thread until the read returns; only code 1 is treated as
		        // success below.
		        int iErrCode = SerialProtocol.ReadFromDevice();

		        // Window and dialog work must run on the UI thread, so it goes through the
		        // window's dispatcher, and Invoke waits until it is done.
		        wnd.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>{
		                                                                         wnd.Close();
		                                                                         if (iErrCode == 1)
		                                                                         {
		                                                                             var newProgram = new NewProgram();
		                                                                             if (ConstValue.g_mainWnd != null)
		                                                                                 newProgram.Owner = ConstValue.g_mainWnd;

		                                                                             newProgram.ShowDialog();
		                                                                         }
		                                                                         else
		                                                                         {
		                                                                             // After a failed read no partial key sets or
		                                                                             // schedules are left behind.
		                                                                             ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Clear();
		                                                                             ConstValue.CurrentLocator.Main.AppConfigs.Schedules.Schdules.Clear();
		                                                                         }
		                                                                     })); 
		    }
		    else
		    {
                wnd.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    
                    // If setting DialogResult throws, for example when the window was not opened
                    // with ShowDialog, the failure dialog is still shown from the catch.
                    try
                    {
                        wnd.DialogResult = false;
                        wnd.Close(); 
                        var cf = new CopyFailed();
                        cf.ShowDialog();
                    }
                    catch (Exception)
                    {
                        var cf = new CopyFailed();
                        cf.ShowDialog();
                    }
                }));
            }
		}

		public ReadFromDevice()
		{
			InitializeComponent();

            ConstValue.CurrentLocator.Main.AppConfigs.KeySets.CurKeySets.Clear();
            ConstValue.CurrentLocator.Main.AppConfigs.Schedules.Schdules.Clear();

			// A due time of 0 starts the read at once on a thread-pool thread, with this window as
			// the state; it does not fire again.
			m_Timer = new Timer(TimerCallbackFunction, this, 0, Timeout.Infinite);
		}

		private void butCancel_Click(object sender, RoutedEventArgs e)
		{
			SerialProtocol.ProtocolCancel();
            DialogResult = false;
			Close();
		}

        private delegate void SerialError(string errCode);
	}
}
