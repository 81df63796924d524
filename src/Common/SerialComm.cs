/*
 * Wraps one SerialPort for talking to a device at 115200 baud, 8 data bits, no parity and one stop
 * bit. The constructor configures the port and calls TryOpen, which opens each available port in
 * turn and keeps the first one whose Connect handshake gets an ok reply. After that, sends go
 * through one of three paths. SendData writes, optionally waits, and polls ReadStringData for an
 * ok reply with retries. SendDataValue only writes. SendBinaryData writes and then compares the
 * byte count returned by ReadData. m_LoopModel switches most paths to a text mode that writes
 * frames as hex lines and answers reads with fixed results.
 */
using System;
using System.Linq;

using System.IO.Ports;
using System.IO;
using System.Windows;


namespace Torbetor.Common
{
    public class SerialComm : IDisposable
    {
        #region Field

        /// <summary>
        /// Port owned by this instance and released in Dispose. While it is closed, sends return
        /// false, ReadStringData returns an empty string and ReadData returns null.
        /// </summary>
        SerialPort m_Serial;

        /// <summary>
        /// Set by the first Dispose call so that later calls do nothing.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Used both as the number of ReadExisting polls in ReadStringData and as the starting
        /// attempt bound in SendData.
        /// </summary>
        public int m_RetryTimes = 5;
        /// <summary>
        /// Milliseconds SendData waits before reading a reply and between attempts. The wait
        /// applies only when bSleep is set or IsReadMode is false.
        /// </summary>
        public int m_DelayTimes = 1500;

        /// <summary>
        /// When true, TryOpen uses COM1 directly, sends write hex text lines instead of raw bytes,
        /// and reads return fixed results. The constructor's scan runs while this is still false,
        /// so setting it afterwards does not change the initial open.
        /// </summary>
        public bool m_LoopModel = false;

        #endregion

        #region Constructor

        public SerialComm()
        {
            m_Serial = new SerialPort();
            m_Serial.BaudRate = 115200;
            m_Serial.Parity = Parity.None;
            m_Serial.DataBits = 8;
            m_Serial.StopBits = StopBits.One;
            // Reads and writes that wait longer than 500 ms throw TimeoutException. ReadData
            // relies on this to end its byte loop once the device stops sending.
            m_Serial.ReadTimeout = 500;
            m_Serial.WriteTimeout = 500;
            // One-megabyte buffers let large replies accumulate between polls.
            m_Serial.WriteBufferSize = 1024 * 1024;
            m_Serial.ReadBufferSize = 1024 * 1024;

            // Set before TryOpen so that the handshake Connect sends through SendData skips the
            // m_DelayTimes waits.
            IsReadMode = true;
            // Opening happens here, so construction can take one handshake round per available
            // port. Check IsOpen afterwards to learn whether any device answered.
            TryOpen();
        }

        #endregion

        #region Methods

        #region Public
        /// <summary>
        /// send binary data to reader
        /// </summary>
        public bool SendBinaryData(byte[] data,string commet)
        {
            if (m_Serial.IsOpen)
            {
                if (m_Serial.IsOpen)
                {
                    System.Diagnostics.Debug.WriteLine("\r\n" + commet + "\r\n");
                    System.Diagnostics.Debug.WriteLine(BitConverter.ToString(data).Replace("-", " "));

                    for (int i = 0; i < 1; i++)
                    {
                       
                        if (m_LoopModel)
                        {
                            // Loop mode writes the comment and the bytes as space-separated hex
                            // text, then counts an ok reply as success.
                            m_Serial.WriteLine("\n" + commet);
                            m_Serial.WriteLine(BitConverter.ToString(data).Replace("-", " "));
                            String hex = ReadStringData();
                            if (hex.Contains("ok"))
                                return true;
                        }
                        else
                        {
                            try
                            {
                                m_Serial.Write(data, 0, data.Length);
                                // The 100 ms pause gives the device time to answer before ReadData
                                // drains the input.
                                System.Threading.Thread.Sleep(100);

                                byte[] datas = ReadData(0).ToArray();

                                // Success means the device returned exactly as many bytes as were
                                // sent: for example, 9 sent and 9 read returns true. A different
                                // nonzero count returns false, and zero bytes also ends at the
                                // final false.
                                if (datas.Length == data.Length)
                                {
                                    return true;
                                }
                                else if(datas.Length>0)
                                {
                                    return false;
                                }
        
                            }
                            catch (ArgumentNullException ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message);
                            }
                            catch (InvalidOperationException ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message);
                            }
                            catch (ArgumentOutOfRangeException ex)
                            {
                                System.Windows.Forms.MessageBox.Show(ex.Message);
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Debug.WriteLine(ex.Message);
                            }

                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// whether if serial is open
        /// </summary>
        public bool IsOpen()
        {
            return m_Serial.IsOpen;
        }

        /// <summary>
        /// auto try to open serial
        /// </summary>
        public bool TryOpen()
        {
            // Does nothing and returns false when the port is already open.
            if (!m_Serial.IsOpen)
            {
                if (m_LoopModel)
                {
                    m_Serial.ReadTimeout = 0;
                    m_Serial.PortName = "COM1";
                    // Unlike the scan below, an exception from opening COM1 is not caught here and
                    // reaches the caller.
                    m_Serial.Open();

                    if(Connect())
                    return true;
                }
                else
                {
                    // Ports are tried in the order GetPortNames returns them.
                    String[] ports = SerialPort.GetPortNames();

                    foreach (var port in ports)
                    {
                        try
                        {
                            m_Serial.PortName = port;
                            m_Serial.Open();
                            // A port that fails the handshake, or throws while opening or
                            // handshaking, is closed before the next name is tried, because
                            // PortName cannot be set on an open port.
                            if (Connect())
                                return true;
                            else
                                m_Serial.Close();
                        }
                        catch (Exception)
                        {
                            m_Serial.Close();
                        }
                    }
                }
            }
            // False when the port was already open or when no port acknowledged the handshake.
            return false;
        }

        /// <summary>
        /// close serial
        /// </summary>
        public void Close()
        {
            if (m_Serial.IsOpen)
            {
                // Pending bytes in both directions are dropped before closing.
                m_Serial.DiscardOutBuffer();
                m_Serial.DiscardInBuffer();
                m_Serial.Close();
            }
        }       
        
        /// <summary>
        /// connect to reader and init communication
        /// </summary>
        public bool Connect()
        {
            if (m_Serial.IsOpen)
            {
                // This handshake frame is sent with SendData's default checking, so success
                // requires an ok text reply within the retry limit.
                Byte[] handShake = new Byte[] { 0xAA, 0x03, 0x00, 0x18, 0x01, 0x01, 0x01, 0xFE, 0x1F };

                 return SendData(handShake, "HandShark");
            }
            else
                return false;
        }
        #endregion

        /// <summary>
        /// Removes spaces and parses each pair of characters as one base-16 byte: "AA 03" becomes
        /// "AA03" and then {0xAA, 0x03}. An odd digit count makes the last Substring throw
        /// ArgumentOutOfRangeException, and a non-hex pair makes Convert.ToByte throw
        /// FormatException.
        /// </summary>
        private static byte[] HexStringToByteArray(string s)
        {
            s = s.Replace(" ", "");
            byte[] buffer = new byte[s.Length/2];
            for (int i = 0;i < s.Length;i += 2)
                buffer[i/2] = Convert.ToByte(s.Substring(i,2),16);
            return buffer;
        }

        /// <summary>
        /// read binary data
        /// </summary>
        public MemoryStream ReadData(int emuType = 0)
        {
            // Returns null, not an empty stream, when the port is closed.
            if (!m_Serial.IsOpen)
                return null;


            if (m_LoopModel)
            {
               // In loop mode the port is not read, and the returned bytes come from this constant
               // hex text.
               String hex = "AA 23 03 2E 00 01 01 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 69 00 16 00 40 19 01 00 A0 8C 41 00 04 00 00 E2 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 D0 34 80 11 D0 34 80 11 D0 34 80 11 D0 34 80 11 A8 11 80 11 A8 11 80 11 D0 34 80 11 D0 34 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 A8 11 80 11 D0 34 80 11 D0 34 80 11 D0 34 80 11 D0 34 80 11 D0 34 80 11 D0 34 80 11 D0 34 80 11 D0 34 80 11 A8 11 FF FF 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 20 20";

               using (MemoryStream tmp = new MemoryStream(HexStringToByteArray(hex)))
               {
                   return tmp;
               }

            }
            else
            {



                // Bytes are collected one at a time until ReadByte gives -1 or throws. With
                // ReadTimeout at 500, the usual end is a TimeoutException after 500 ms with no new
                // data.
                using (MemoryStream strBuilder = new MemoryStream())
                {
                    int nRet = default(int);

                    int debugTotalCount = 0;

                    do
                    {
                        try
                        {
                            nRet = m_Serial.ReadByte();
                            if (nRet != -1)
                            {
                                debugTotalCount++;
                                strBuilder.WriteByte((byte)nRet);
                            }
                        }
                        catch (ArgumentNullException ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.Message);
                        }
                        catch (InvalidOperationException ex)
                        {
                            nRet = -1;
                            System.Windows.Forms.MessageBox.Show(ex.Message);
                        }
                        catch (ArgumentOutOfRangeException ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.Message);
                        }
                        catch (Exception ex)
                        {
                            // Any other exception, including the timeout on an idle line, sets
                            // nRet to -1 and ends the loop. The two argument-exception handlers
                            // above leave nRet unchanged, so reading continues after them.
                            nRet = -1;
                            System.Diagnostics.Debug.WriteLine(ex.Message);
                        }

                    } while (nRet != -1);
                    System.Diagnostics.Debug.WriteLine(debugTotalCount);
                    System.Diagnostics.Debug.WriteLine(String.Format("Read {0} bytes Serial Data:", strBuilder.Length));
                    System.Diagnostics.Debug.WriteLine(BitConverter.ToString(strBuilder.ToArray()).Replace("-", " "));
                    // The stream's position is after the last byte, so its contents are reached
                    // with ToArray, as SendBinaryData does.
                    return strBuilder;
                }
            }
        }
        
        /// <summary>
        /// read string ,ascIIi
        /// </summary>
        public string ReadStringData()
        {
            if (m_Serial.IsOpen)
            {
                if (m_LoopModel)
                {
                    System.Threading.Thread.Sleep(100);
                    // Loop mode waits 100 ms and reports ok without reading, so every reply check
                    // in SendData and SendBinaryData passes on the first attempt.
                    return "ok";
                }
                else
                {
                    // Stays empty if every poll returns nothing or throws, so callers get an empty
                    // string rather than null.
                    String tmp = string.Empty;

                    // ReadExisting does not wait for data, so the loop polls up to m_RetryTimes
                    // times with 100 ms pauses; with the default of 5, an absent reply gives up
                    // after about 500 ms. The first nonempty chunk is returned even if more of the
                    // reply is still arriving.
                    for (int i = 0; i < m_RetryTimes; i++)
                    {
                        try
                        {
                            tmp = m_Serial.ReadExisting();

                        }
                        catch (ArgumentNullException ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.Message);
                        }
                        catch (InvalidOperationException ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.Message);
                        }
                        catch (ArgumentOutOfRangeException ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.Message);
                        }
                        catch (TimeoutException ex)
                        {
                            System.Diagnostics.Debug.WriteLine(ex.Message);
                        }

                        if (tmp.Length > 0)
                        {
                            break;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(100);
                        }

                    }
                    System.Diagnostics.Debug.WriteLine("Read String:" + tmp + "\r\n");
                    return tmp;
                }
            }
            else
                return string.Empty;

        }

        /// <summary>
        /// set serial data
        /// </summary>
        public bool SendDataValue(byte[] data,string commet)
        {
            try
            {
                // Writes without waiting for any reply and returns true once the write, or the two
                // hex lines in loop mode, completes. It returns false when the port is closed or
                // the write throws one of the handled exceptions; other exception types reach the
                // caller.
                if (m_Serial.IsOpen)
                {
                    System.Diagnostics.Debug.WriteLine("\r\n" + commet + "\r\n");
                    System.Diagnostics.Debug.WriteLine(BitConverter.ToString(data).Replace("-", " "));

                    if (m_LoopModel)
                    {
                        m_Serial.WriteLine("\n" + commet);
                        m_Serial.WriteLine(System.BitConverter.ToString(data).Replace("-", " "));
                        return true;
                    }
                    else
                    {
                        m_Serial.Write(data, 0, data.Length);
                        return true;
                    }
 
                }
            }
            catch (ArgumentNullException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            catch (InvalidOperationException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            catch (TimeoutException ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                return false;
            }
            return false;
        }

        /// <summary>
        /// set serial data
        /// </summary>
        public bool SendData(byte[] data,string commet,bool bCheck = true, bool bSleep = false)
        {

            if (m_Serial.IsOpen)
            {
                System.Diagnostics.Debug.WriteLine("\r\n"+commet+"\r\n");
                System.Diagnostics.Debug.WriteLine(BitConverter.ToString(data).Replace("-", " "));

                // Local copy of the attempt bound, lowered by each write timeout. With the default
                // of 5 and every write timing out, attempts run at i = 0, 1 and 2 while the bound
                // drops to 4, 3 and 2, so the loop stops after three attempts.
                int retryTimes = m_RetryTimes;
                for (int i = 0; i < retryTimes; i++)
                {
                    
                    if (m_LoopModel)
                    {
                        
                        // Because ReadStringData answers ok in loop mode, this branch returns true
                        // on the first attempt.
                        m_Serial.WriteLine("\n" + commet);
                        m_Serial.WriteLine(System.BitConverter.ToString(data).Replace("-", " "));
                        String hex = ReadStringData();
                        if (hex.Contains("ok"))
                            return true;
                    }
                    else
                    {
                        try
                        {
                            m_Serial.Write(data, 0, data.Length);
                            // With bCheck false, the first write that completes returns true
                            // without looking for a reply.
                            if (!bCheck)
                                return true;

                            // The wait before reading, the 1000 ms wait after an ok, and the wait
                            // between attempts all apply only when bSleep is true or IsReadMode is
                            // false.
                            if (bSleep || !IsReadMode)
                                System.Threading.Thread.Sleep(m_DelayTimes);

                            String hex = ReadStringData();
                            // Success is any reply containing the text ok. A reply without it, or
                            // an empty one, leads to another attempt.
                            if (hex.Contains("ok"))
                            {
                                if (bSleep || !IsReadMode)
                                    System.Threading.Thread.Sleep(1000);

                                return true;
                            }
                            
                        }
                        catch (TimeoutException)
                        {
                            // ReadStringData handles its own timeouts, so a TimeoutException here
                            // comes from Write.
                            retryTimes--;
                        }
                        catch (ArgumentNullException ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.Message);
                        }
                        catch (InvalidOperationException ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.Message);
                        }
                        catch (ArgumentOutOfRangeException ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.Message);
                        }
                    }
                    if (bSleep || !IsReadMode)
                        System.Threading.Thread.Sleep(m_DelayTimes);
                }
            }
            // False when the port is closed or no attempt produced an ok reply.
            return false;
        }

        #endregion

        #region IDisposable
        /// <summary>
        /// Managed cleanup runs only when disposing is true, as it is from Dispose(). The disposed
        /// flag makes repeated calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    if (m_Serial.IsOpen)
                    {
                        m_Serial.DiscardInBuffer();
                        m_Serial.DiscardOutBuffer();
                        m_Serial.Close();
                    }

                    // The SerialPort is disposed even when it was never opened.
                    m_Serial.Dispose();
                }
                disposed = true;
            }
        }
        #endregion

        private bool m_bReadMode;
        /// <summary>
        /// When false, SendData adds the m_DelayTimes and 1000 ms waits. The constructor sets it to
        /// true.
        /// </summary>
        public bool IsReadMode
        {
            get { return m_bReadMode; }
            set { m_bReadMode = value; }
        }

        #region IDisposable 成员

        /// <summary>
        /// Closes and releases the port, then suppresses finalization for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
