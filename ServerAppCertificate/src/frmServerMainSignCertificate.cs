using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using VGCACrypto.PDF;
using VGCACrypto;
using Newtonsoft.Json;
using iTextSharp.text.pdf;
using Microsoft.Owin.Hosting;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using ClientAppCertificate;

namespace ServerAppCertificate
{
    public partial class frmServerMain : Form
    {
        #region "Variable Global"
        /// <summary>
        /// The listener binds to this loopback address only, so the TCP service accepts connections
        /// from programs on the same machine and not from the network.
        /// </summary>
        private static IPAddress ipAd = IPAddress.Parse("127.0.0.1"); //use local m/c IP address, and use the same in the client

        /* Initializes the Listener */
        private TcpListener ServerListener = new TcpListener(ipAd, PortNumber);

        /* Initializes the TCPClient */
        private TcpClient clientSocket = null;
        /// <summary>
        /// PortNumber and ipAd are static, so they are set before the instance field ServerListener
        /// is built from them, even though PortNumber is declared below it; as instance fields they
        /// would give the listener port 0 or a null address.
        /// </summary>
        private static int PortNumber = 19284;
        /// <summary>
        /// The thread that runs StartServer. AutoStart and timerCheck_Tick build a new one when
        /// this is null, and AutoStart also does so when the old one is no longer alive;
        /// btnStop_Click leaves it in place and relies on isStop instead.
        /// </summary>
        private Thread ThreadingServer;
        /// <summary>
        /// Address for the OWIN app that StartServer starts with WebApp.Start&lt;Startup&gt;. It
        /// sits on port 19283, next to the raw TCP port 19284, and lives until StartServer's loop
        /// ends and disposes it.
        /// </summary>
        private const string baseAddress = "http://127.0.0.1:19283/";
        /// <summary>
        /// Set through the out parameter of Base64Decode for every non-empty request. It outlives
        /// the request, so when StartServer's catch block builds an error reply it answers in
        /// base64 JSON if the last request decoded as base64 and in plain text otherwise.
        /// </summary>
        bool isBase64 = false;
        /// <summary>
        /// Handle returned by WebApp.Start. Non-null means a StartServer run already owns the web
        /// host and the TCP loop, and any new StartServer call returns at once; it is cleared only
        /// after that loop ends.
        /// </summary>
        IDisposable _server = null;
        /// <summary>
        /// Three states: null before the form's first Load, false while the server should run, true
        /// after Stop. Load uses HasValue to run its start-up once, timerCheck_Tick does nothing
        /// while it is null, and StartServer's loop ends once it reads true.
        /// </summary>
        bool? isStop = null;
        /// <summary>
        /// Becomes true when a request carries a WebSocket handshake, so the next data on that
        /// connection is measured by the frame-length rule in IsWholeMessage, unmasked with
        /// DecodeMessage and answered in text frames. It is set back to false after each reply.
        /// </summary>
        bool isCallFromBrowser = false;
        /// <summary>
        /// Only the Exit menu item sets this. frmServerMain_FormClosing cancels every close while
        /// it is false and minimizes the form to the tray instead.
        /// </summary>
        bool isExit = false;
        #endregion

        /// <summary>
        /// Builds the designer controls, then prepares the worker so that btnStart_Click and
        /// btnStop_Click can cancel it; BackgroundWorker.CancelAsync throws
        /// InvalidOperationException when WorkerSupportsCancellation is false.
        /// </summary>
        public frmServerMain()
        {
            InitializeComponent();
            // With the cross-thread check off, AutoStart, run from the worker's DoWork on a pool
            // thread, and the server code can set lbStatus, the buttons and tableLayoutPanelMain
            // directly without WinForms throwing InvalidOperationException.
            Control.CheckForIllegalCrossThreadCalls = false;
            Control.CheckForIllegalCrossThreadCalls = false;
            Control.CheckForIllegalCrossThreadCalls = false;
            // btnStop_Click checks this flag before it cancels, disposes and drops the worker, so
            // without it Stop would only change the status text.
            this.bwAutoStart.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Puts the form in the tray, makes sure a server thread exists and has been started, and
        /// marks the server as running. It is called from the worker's DoWork at start-up and
        /// directly from btnStart_Click on the UI thread.
        /// </summary>
        private void AutoStart()
        {
            // Minimizing raises frmServerMain_Resize, which removes the taskbar button and shows
            // the tray balloon, so the form starts hidden in the tray.
            this.WindowState = FormWindowState.Minimized;
            // A thread is built in two cases: none exists yet, or the last one has ended. A Thread
            // object that has finished cannot be started again, so a fresh Thread over StartServer
            // takes its place.
            if (this.ThreadingServer == null)
            {
                this.ThreadingServer = new Thread(new ThreadStart(this.StartServer));
                // A background thread does not keep the process alive, so Application.Exit from
                // the tray menu can end the program even while server work is still waiting.
                this.ThreadingServer.IsBackground = true;
                this.ThreadingServer.Start();
            }
            else
            {
                if (!this.ThreadingServer.IsAlive)
                {
                    this.ThreadingServer = new Thread(new ThreadStart(this.StartServer));
                    this.ThreadingServer.IsBackground = true;
                    this.ThreadingServer.Start();
                }
            }

            // With isStop false, StartServer's loop keeps going and timerCheck_Tick builds a
            // thread whenever the field is empty.
            isStop = false;
            lbStatus.Text = "Server is started";
        }

        private void AutoStop()
        {
            try
            {
                if (this.ThreadingServer == null)
                {
                    this.btnStart.Enabled = true;
                    this.btnStop.Enabled = false;
                }
                else
                {
                    if (this.ThreadingServer.IsAlive)
                    {
                        this.ThreadingServer.Abort();
                        this.ThreadingServer = null;
                        this.btnStart.Enabled = true;
                        this.btnStop.Enabled = false;
                    }
                    else
                    {
                        this.ThreadingServer = null;
                        this.btnStart.Enabled = true;
                        this.btnStop.Enabled = false;
                    }
                }
            }
            catch (ThreadAbortException)
            {
                this.ThreadingServer.Abort();
                this.ThreadingServer = null;
                this.btnStart.Enabled = true;
                this.btnStop.Enabled = false;
            }

            isStop = true;
        }

        /// <summary>
        /// Runs on a pool thread when the worker starts. Unless a cancel is already pending it
        /// starts the server through AutoStart and then disables tableLayoutPanelMain, which greys
        /// out the whole form body until F10 enables it again. Any exception is swallowed, so a
        /// failed start leaves no trace here.
        /// </summary>
        private void bwAutoStart_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try
            {
                // CancellationPending is only true if CancelAsync ran before DoWork got this far;
                // e.Cancel then marks the run as cancelled and nothing is started.
                if (bwAutoStart.CancellationPending)
                {
                    e.Cancel = true;
                }
                else
                {
                    if (!bwAutoStart.IsBusy)
                    {
                        bwAutoStart.RunWorkerAsync();
                        AutoStart();
                    }
                    else
                    {
                        AutoStart();
                    }
                    // tableLayoutPanelMain holds mainPanel with the status label and both buttons,
                    // so disabling it blocks Start and Stop; setF10Key is the toggle that turns it
                    // back on.
                    tableLayoutPanelMain.Enabled = false;
                }
            }
            catch
            {
            }

        }

        private void bwAutoStart_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {

        }

        private void bwAutoStart_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {

        }

        /// <summary>
        /// Handles the first Load only. It starts the worker, whose DoWork calls AutoStart, then
        /// starts the watchdog timer and sets the buttons to the running state, possibly before the
        /// worker has started the server thread.
        /// </summary>
        private void frmServerMain_Load(object sender, EventArgs e)
        {
            // The start-up runs once: Mono raises Load again when ShowInTaskbar recreates the window.
            if (isStop.HasValue)
            {
                return;
            }
            // RunWorkerAsync throws InvalidOperationException on a worker that is already busy, so
            // the call is guarded.
            if (!this.bwAutoStart.IsBusy)
            {
                this.bwAutoStart.RunWorkerAsync();
            }

            // The designer sets a 1000 ms interval, so timerCheck_Tick checks the server thread
            // once a second from here on.
            this.timerCheck.Start();
            this.btnStart.Enabled = false;
            this.btnStop.Enabled = true;
            // Setting isStop here, not only in AutoStart, makes the guard at the top of this
            // handler skip any later Load and lets the timer act even if the worker has not run
            // yet.
            isStop = false;
        }

        /// <summary>
        /// Restarts the server from the UI thread. The old worker is cancelled, disposed and
        /// replaced by a new one that has only DoWork wired and is not run here; AutoStart is
        /// called directly instead, and the timer and buttons go back to the running state.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            isStop = false;
            // The worker is null after btnStop_Click, so this check keeps the cancel-and-dispose
            // step from throwing when Start follows a Stop.
            if (this.bwAutoStart != null)
            {
                if (this.bwAutoStart.WorkerSupportsCancellation)
                {
                    this.bwAutoStart.CancelAsync();
                    this.bwAutoStart.Dispose();
                    this.bwAutoStart = null;
                }
            }
            // Either the old worker was just dropped or Stop dropped it earlier, so a fresh worker
            // is built on each click while cancellation is supported.
            if (this.bwAutoStart == null)
            {
                this.bwAutoStart = new System.ComponentModel.BackgroundWorker();
                this.bwAutoStart.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bwAutoStart_DoWork);
                Control.CheckForIllegalCrossThreadCalls = false;
                Control.CheckForIllegalCrossThreadCalls = false;
                Control.CheckForIllegalCrossThreadCalls = false;
                this.bwAutoStart.WorkerSupportsCancellation = true;
            }
            this.AutoStart();
            this.timerCheck.Start();
            this.btnStart.Enabled = false;
            this.btnStop.Enabled = true;
        }

        /// <summary>
        /// Marks the server as stopped: the worker is cancelled and dropped, isStop goes true and
        /// the timer stops so nothing builds a new thread. The running server code is not
        /// interrupted; StartServer reads isStop only at the top of its loop.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            try
            {
                if (bwAutoStart.WorkerSupportsCancellation)
                {
                    this.bwAutoStart.CancelAsync();
                    this.bwAutoStart.Dispose();
                    this.bwAutoStart = null;
                    this.btnStart.Enabled = true;
                    this.btnStop.Enabled = false;
                    isStop = true;
                    this.timerCheck.Stop();
                }
                lbStatus.Text = "Server is stopped";
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Target of the Action&lt;string&gt; that StartServer passes to Invoke, so status text
        /// from the server code is written to lbStatus on the UI thread.
        /// </summary>
        private void THREAD_MOD(string textline)
        {
            if (!string.IsNullOrEmpty(lbStatus.Text.ToString().Trim()))
            {
                lbStatus.Text = textline;
            }
            else
            {
                lbStatus.Text = textline;
            }
        }

        /// <summary>
        /// Unmasks one browser-to-server WebSocket frame into UTF-8 text. A length code of 126
        /// means a two-byte extended length, so the mask key starts at byte 4; 127 means an
        /// eight-byte length, so it starts at byte 10; smaller codes leave it at byte 2. The
        /// payload runs from just after the four key bytes to the end of the buffer, so the caller
        /// must pass exactly one frame.
        /// </summary>
        private string DecodeMessage(byte[] bytes)
        {
            byte secondByte = bytes[1];
            // The mask bit (128) is cleared so only the length code remains. Example: a masked
            // five-byte frame has byte 1 equal to 133; 133 & 127 is 5, the key is at bytes 2 to 5
            // and the payload starts at byte 6.
            int dataLength = secondByte & 127;
            int indexFirstMask = 2;
            if (dataLength == 126)
                indexFirstMask = 4;
            else if (dataLength == 127)
                indexFirstMask = 10;

            IEnumerable<byte> keys = bytes.Skip(indexFirstMask).Take(4);
            int indexFirstDataByte = indexFirstMask + 4;

            byte[] decoded = new byte[bytes.Length - indexFirstDataByte];
            for (int i = indexFirstDataByte, j = 0; i < bytes.Length; i++, j++)
            {
                // Each payload byte is XORed with key byte j % 4, cycling through the four mask
                // bytes in order; the first payload byte uses key byte 0, the fifth uses key byte
                // 0 again.
                decoded[j] = (byte)(bytes[i] ^ keys.ElementAt(j % 4));
            }

            return Encoding.UTF8.GetString(decoded, 0, decoded.Length);
        }

        /// <summary>
        /// Whether the bytes read so far hold a whole message: a browser's masked frame up to the length in its
        /// header, a WebSocket handshake up to its blank line, any other request up to its "$".
        /// </summary>
        private bool IsWholeMessage(byte[] bytes)
        {
            if (isCallFromBrowser)
            {
                // The low seven bits of byte 1 are the length code; a one-byte buffer counts as
                // code 0 and is then too short, so reading goes on.
                int lengthCode = bytes.Length > 1 ? bytes[1] & 127 : 0;
                int indexFirstMask = lengthCode == 126 ? 4 : lengthCode == 127 ? 10 : 2;
                // The header and the four mask bytes must all be present before the length can be
                // read; until then the message counts as unfinished.
                if (bytes.Length < indexFirstMask + 4)
                {
                    return false;
                }
                // Codes below 126 are the payload length itself and the loop below does not run;
                // for 126 and 127 the extended length is read big-endian from byte 2 on. Example:
                // bytes 1 to 3 equal to 254, 1 and 44 give code 126 and length 1 * 256 + 44 = 300,
                // so the frame is whole once 4 + 4 + 300 = 308 bytes are in.
                long dataLength = lengthCode < 126 ? lengthCode : 0;
                for (int i = 2; i < indexFirstMask; i++)
                {
                    dataLength = (dataLength << 8) | bytes[i];
                }
                return bytes.Length >= indexFirstMask + 4 + dataLength;
            }
            // For plain clients and for the handshake, the last four bytes, or all of a shorter
            // buffer, are compared with a blank line; Math.Max and Math.Min keep the range inside
            // a buffer shorter than four bytes.
            string end = Encoding.UTF8.GetString(bytes, Math.Max(0, bytes.Length - 4), Math.Min(bytes.Length, 4));
            // A "$" anywhere ends a plain request, and "\r\n\r\n" ends the HTTP handshake; text
            // with neither keeps the reader waiting through MoreComesWithin.
            return Array.IndexOf(bytes, (byte)'$') >= 0 || end == "\r\n\r\n";
        }

        /// <summary>
        /// Whether more of a message comes on the socket within the given time; a message that is not whole
        /// yet is read on while it does.
        /// </summary>
        private static bool MoreComesWithin(Socket socket, int milliseconds)
        {
            // The deadline is fixed once, and each pass waits only for the time still left, so the
            // total wait stays near the given milliseconds however often Poll comes back early.
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            for (TimeSpan left = end - DateTime.Now; left > TimeSpan.Zero; left = end - DateTime.Now)
            {
                // Poll takes microseconds, hence the factor 1000: with 1000 ms left it waits up to
                // 1,000,000 µs. SelectRead also reports true when the peer has closed, and the
                // following Read then returns 0, which ends the caller's read loop.
                if (socket.Poll((int)left.TotalMilliseconds * 1000, SelectMode.SelectRead))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds one unmasked server-to-client WebSocket text frame around the UTF-8 bytes of the
        /// message. Byte 0 is 129, the final-fragment bit (128) plus the text opcode (1), so every
        /// call makes a complete message of its own.
        /// </summary>
        private static byte[] EncodeMessageToSend(string message)
        {
            byte[] response;
            byte[] bytesRaw = Encoding.UTF8.GetBytes(message);
            byte[] frame = new byte[10];

            int indexStartRawData = -1;
            int length = bytesRaw.Length;

            frame[0] = (byte)129;
            // Up to 125 bytes fit in the length byte itself, giving a two-byte header. Example:
            // "OK$" is 3 bytes, so the frame is 129, 3, then the 3 data bytes.
            if (length <= 125)
            {
                frame[1] = (byte)length;
                indexStartRawData = 2;
            }
            else if (length >= 126 && length <= 65535)
            {
                // From 126 to 65535 bytes, byte 1 holds 126 and bytes 2 and 3 hold the length
                // big-endian. Example: 300 bytes gives 126, 1, 44 and a four-byte header, 304
                // bytes in all. StartServer's 60000-character chunks of base64 text, which is
                // ASCII, land in this branch.
                frame[1] = (byte)126;
                frame[2] = (byte)((length >> 8) & 255);
                frame[3] = (byte)(length & 255);
                indexStartRawData = 4;
            }
            else
            {
                frame[1] = (byte)127;
                frame[2] = (byte)((length >> 24) & 255);
                frame[3] = (byte)((length >> 16) & 255);
                frame[4] = (byte)((length >> 8) & 255);
                frame[5] = (byte)(length & 255);
                frame[6] = (byte)((length >> 24) & 255);
                frame[7] = (byte)((length >> 16) & 255);
                frame[8] = (byte)((length >> 8) & 255);
                frame[9] = (byte)(length & 255);

                indexStartRawData = 10;
            }

            // The response is header plus payload; the two loops below copy the header bytes and
            // then the data bytes, in that order, into one array.
            response = new byte[indexStartRawData + length];

            int i, reponseIdx = 0;

            //Add the frame bytes to the reponse
            for (i = 0; i < indexStartRawData; i++)
            {
                response[reponseIdx] = frame[i];
                reponseIdx++;
            }

            //Add the data bytes to the response
            for (i = 0; i < length; i++)
            {
                response[reponseIdx] = bytesRaw[i];
                reponseIdx++;
            }

            return response;
        }

        /// <summary>
        ///  Đọc tin nhắn
        /// </summary>
        public static string GetDecodedData(byte[] buffer)
        {
            // Byte 1 is taken as mask bit plus length code, so b - 128 is the length code for
            // masked frames, which is what browsers send. The XOR loop below unmasks the caller's
            // buffer in place, so the buffer no longer holds the masked bytes afterwards.
            byte b = buffer[1];
            int dataLength = 0;
            int totalLength = 0;
            int keyIndex = 0;

            if (b - 128 <= 125)
            {
                dataLength = b - 128;
                keyIndex = 2;
                totalLength = dataLength + 6;
            }

            if (b - 128 == 126)
            {
                // For code 126 the two length bytes are swapped before BitConverter, since the
                // frame stores them big-endian and BitConverter reads in machine order, which is
                // little-endian on x86 and x64. Example: bytes 2 and 3 of 1 and 44 become {44, 1},
                // read as 300.
                dataLength = BitConverter.ToUInt16(new byte[] { buffer[3], buffer[2] }, 0);
                keyIndex = 4;
                totalLength = dataLength + 8;
            }

            if (b - 128 == 127)
            {
                // The eight length bytes are reversed the same way, and the 64-bit value is
                // narrowed to int for the data length.
                dataLength = (int)BitConverter.ToInt64(new byte[] { buffer[9], buffer[8], buffer[7], buffer[6], buffer[5], buffer[4], buffer[3], buffer[2] }, 0);
                keyIndex = 10;
                totalLength = dataLength + 14;
            }

            // The four mask bytes follow the length field, and the payload starts right after
            // them.
            byte[] key = new byte[] { buffer[keyIndex], buffer[keyIndex + 1], buffer[keyIndex + 2], buffer[keyIndex + 3] };

            int dataIndex = keyIndex + 4;
            int count = 0;
            for (int i = dataIndex; i < buffer.Length; i++)
            {
                buffer[i] = (byte)(buffer[i] ^ key[count % 4]);
                count++;
            }

            // Only dataLength bytes from dataIndex are returned as text, even though the loop
            // unmasked everything to the end of the buffer.
            return System.Text.Encoding.UTF8.GetString(buffer, dataIndex, dataLength);
        }

        /// <summary>
        /// Gửi tin nhắn
        /// </summary>
        public static byte[] GetFrameFromString(string Message, EOpcodeType Opcode = EOpcodeType.Text)
        {
            byte[] response;
            // The length fields below count bytes of Encoding.Default's output, so the header
            // matches whatever that encoding produces for the message.
            byte[] bytesRaw = Encoding.Default.GetBytes(Message);
            byte[] frame = new byte[10];

            int indexStartRawData = -1;
            int length = bytesRaw.Length;

            // Byte 0 is the final-fragment bit plus the opcode: Text gives 129, Binary 130, Ping
            // 137.
            frame[0] = (byte)(128 + (int)Opcode);
            if (length <= 125)
            {
                frame[1] = (byte)length;
                indexStartRawData = 2;
            }
            else if (length >= 126 && length <= 65535)
            {
                frame[1] = (byte)126;
                frame[2] = (byte)((length >> 8) & 255);
                frame[3] = (byte)(length & 255);
                indexStartRawData = 4;
            }
            else
            {
                // Past 65535 bytes, byte 1 is 127, the upper four bytes of the eight-byte length
                // are zero and the int length goes big-endian into bytes 6 to 9. Example: 70000
                // bytes gives 0, 0, 0, 0, 0, 1, 17, 112, since 65536 + 17 * 256 + 112 = 70000.
                frame[1] = (byte)127;
                frame[2] = 0;
                frame[3] = 0;
                frame[4] = 0;
                frame[5] = 0;
                frame[6] = (byte)((length >> 24) & 255);
                frame[7] = (byte)((length >> 16) & 255);
                frame[8] = (byte)((length >> 8) & 255);
                frame[9] = (byte)(length & 255);

                indexStartRawData = 10;
            }

            response = new byte[indexStartRawData + length];

            int i, reponseIdx = 0;

            //Add the frame bytes to the reponse
            for (i = 0; i < indexStartRawData; i++)
            {
                response[reponseIdx] = frame[i];
                reponseIdx++;
            }

            //Add the data bytes to the response
            for (i = 0; i < length; i++)
            {
                response[reponseIdx] = bytesRaw[i];
                reponseIdx++;
            }

            return response;
        }

        /// <summary>
        /// Hàm xử lý json chuyển từ string sang result func
        /// </summary>
        private ResultFunc DeserializeObjectResultFunc(string jsoninput, out string strOut)
        {
            try
            {
                // strOut is "OK" only when Newtonsoft parses without throwing; otherwise it
                // carries the exception message and the result is null, and StartServer tests
                // strOut before it touches the object.
                ResultFunc objectResult = JsonConvert.DeserializeObject<ResultFunc>(jsoninput);
                strOut = "OK";
                return objectResult;
            }
            catch (Exception e)
            {
                strOut = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Hàm xử lý json chuyển từ string sang sign object
        /// </summary>
        private SignObject DeserializeObjectSignObject(string jsoninput, out string strOut)
        {
            try
            {
                // Same pattern as DeserializeObjectResultFunc: the caller tests strOut for "OK",
                // so a parse failure never reaches the object's members.
                SignObject objectSign = JsonConvert.DeserializeObject<SignObject>(jsoninput);
                strOut = "OK";
                return objectSign;
            }
            catch (Exception e)
            {
                strOut = e.Message;
                return null;
            }
        }

        /// <summary>
        /// Hàm chạy server
        /// </summary>
        private async void StartServer()
        {
            // StartServer is async void and is started on a plain Thread, so that thread ends at
            // the first await below and the rest runs on pool threads. ThreadingServer therefore
            // stops being alive while the loop still runs, and this check on _server is what keeps
            // a later call from opening a second web host and listener.
            if (_server != null)
            {
                return;
            }
            // WebApp.Start is run on a pool thread and awaited; the handle it returns is kept so
            // the web host can be disposed when the loop ends.
            _server = await Task.Run(() => WebApp.Start<Startup>(baseAddress));
            isCallFromBrowser = false;
            // Invoke with this delegate runs THREAD_MOD on the UI thread and waits for it, so each
            // status update below is shown before the server goes on.
            Action<string> DelegateTeste_ModifyText = new Action<string>(THREAD_MOD);
            ServerListener.Start();
            this.Invoke(DelegateTeste_ModifyText, new object[] { "Server waiting connections!" });
            // AcceptTcpClient blocks until one client connects; the loop below serves only this
            // socket, and a new one is accepted only in the catch block.
            clientSocket = ServerListener.AcceptTcpClient();
            this.Invoke(DelegateTeste_ModifyText, new object[] { "Server ready!" });
            string strOut = "";
            bool isStart = true;
            while (isStart)
            {
                // isStop is read only here. When it is true the flag ends the loop after the
                // current pass, so one more pass still runs, which waits for a request or, after a
                // closed connection, for a new client, before the web host is disposed.
                if (isStop == true)
                {
                    isStart = false;
                }
                try
                {
                    // GetStream returns the connection's stream, and throws once the client socket
                    // has been closed, as it is after each reply, which sends control to the catch
                    // block.
                    NetworkStream networkStream = clientSocket.GetStream();
                    byte[] bytesFrom = null;
                    int bufferSize;
                    // Reads in 1024-byte pieces and appends them. The loop goes on while more
                    // bytes are already buffered, or while the last read got data, the message is
                    // not yet whole by IsWholeMessage and more arrives within one second. Example:
                    // a 3000-byte request ending in "$" that arrives at once is read as 1024, 1024
                    // and 952 bytes. A closed peer makes Read return 0, which ends the loop.
                    do
                    {
                        byte[] bytesRead = new byte[1024];
                        bufferSize = networkStream.Read(bytesRead, 0, bytesRead.Length);
                        if (bytesFrom == null)
                        {
                            bytesFrom = bytesRead.Take(bufferSize).ToArray();
                        }
                        else
                        {
                            bytesFrom = bytesFrom.Concat(bytesRead.Take(bufferSize)).ToArray();
                        }
                    } while (networkStream.DataAvailable || (bufferSize > 0 && !IsWholeMessage(bytesFrom) && MoreComesWithin(clientSocket.Client, 1000)));

                    // Decoding the raw bytes as UTF-8 suits the handshake and plain clients; a
                    // browser frame is still masked here and is decoded again by DecodeMessage
                    // below.
                    string dataFromClient = Encoding.UTF8.GetString(bytesFrom);
                    string encodedReturn = string.Empty;

                    string regexWebSocket = "Sec-WebSocket-Key";
                    // Any request that mentions the Sec-WebSocket-Key header, in any letter case,
                    // is taken as the opening handshake of a browser connection.
                    if (Regex.IsMatch(dataFromClient, regexWebSocket, RegexOptions.IgnoreCase))
                    {
                        isCallFromBrowser = true;
                        // "(.*)" stops at the line feed but keeps the "\r" before it, which Trim
                        // removes, so the key is exactly the header value.
                        string swk = Regex.Match(dataFromClient, "Sec-WebSocket-Key: (.*)").Groups[1].Value.Trim();
                        // The accept value is the base64 of the SHA-1 of the client key followed
                        // by the fixed GUID that the WebSocket handshake defines; a browser drops
                        // the connection if the value does not match.
                        string swka = swk + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
                        byte[] swkaSha1 = System.Security.Cryptography.SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(swka));
                        string swkaSha1Base64 = Convert.ToBase64String(swkaSha1);
                        byte[] response = Encoding.UTF8.GetBytes("HTTP/1.1 101 Switching Protocols\r\nConnection: Upgrade\r\nUpgrade: websocket\r\nSec-WebSocket-Accept: " + swkaSha1Base64 + "\r\n\r\n");

                        // Only the 101 answer is written for a handshake; there is no reply frame
                        // and the connection stays open, so the next pass reads the browser's
                        // first frame.
                        networkStream.Write(response, 0, response.Length);

                    }
                    else
                    {
                        if (isCallFromBrowser)
                        {
                            // The frame is unmasked and cut at the first "$", so the terminator
                            // and anything after it are dropped.
                            dataFromClient = DecodeMessage(bytesFrom);
                            if (dataFromClient.Contains("$")) dataFromClient = dataFromClient.Substring(0, dataFromClient.IndexOf("$"));
                            // A frame may carry ResultFunc JSON instead of the request itself. A
                            // plain base64 request is not JSON, fails to parse here, and is kept
                            // as it is.
                            ResultFunc objectResult = this.DeserializeObjectResultFunc(dataFromClient, out strOut);
                            if (strOut.Equals("OK"))
                            {
                                if (objectResult.Result.Equals("OK"))
                                {
                                    // When Result is "OK" and Description passes File.Exists, the
                                    // request text is read from that name inside TMP;
                                    // BuildPathInFolder throws for a name that leaves TMP, which
                                    // routes the request to the catch block.
                                    if (File.Exists(objectResult.Description))
                                    {
                                        dataFromClient = File.ReadAllText(BuildPathInFolder(Directory.GetCurrentDirectory() + "\\TMP\\", objectResult.Description));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Example: "abc$" becomes "abc"; text with no "$" is used whole.
                            if (dataFromClient.Contains("$")) dataFromClient = dataFromClient.Substring(0, dataFromClient.IndexOf("$"));
                        }
                        // An empty request builds no reply, so encodedReturn stays empty: a
                        // browser then gets a frame with no payload, a plain client gets no bytes,
                        // and the connection is closed as after any other reply.
                        if (dataFromClient != null && dataFromClient != "")
                        {
                            CSEncryptDecrypt encryptDecrypt = new CSEncryptDecrypt();
                            // Base64Decode returns the decoded text and reports through isBase64
                            // whether the input was base64; the two kinds of request are answered
                            // differently below.
                            string jsonOutput = encryptDecrypt.Base64Decode(dataFromClient, out this.isBase64);
                            if (isBase64)
                            {
                                SignObject sign = this.DeserializeObjectSignObject(jsonOutput, out strOut);

                                // When the JSON does not parse as a SignObject, no case runs and
                                // the reply stays empty.
                                if (strOut.Equals("OK"))
                                {
                                    // StatusSend is compared exactly, letter case included, so a
                                    // client must send these names as written, including
                                    // "GETCERITIFICATE".
                                    switch (sign.StatusSend)
                                    {
                                        // The status line is updated first because GetCertificate
                                        // opens a certificate picker and waits for the user.
                                        case "GETCERITIFICATE":
                                            this.Invoke(DelegateTeste_ModifyText, new object[] { "Please wait --> Getting certificate..." });
                                            // Task.Run unwraps the Task<ResultObject> from the
                                            // async GetCertificate, so awaiting it yields the
                                            // ResultObject itself; the picker runs on a pool
                                            // thread while this method waits.
                                            ResultObject taskWait = await Task.Run(() => GetCertificate());
                                            if (!taskWait.Result.Equals("OK"))
                                            {
                                                // On failure the file, image and certificate fields
                                                // are cleared, Result becomes "ERROR" and the text
                                                // from GetCertificate becomes the Description.
                                                sign.FileSignEncode = null;
                                                sign.ImageSignatureEncode = null;
                                                sign.CertificateObjectEncode = null;
                                                sign.Result = "ERROR";
                                                sign.Description = taskWait.Result;
                                                string jsonReturn = JsonConvert.SerializeObject(sign);
                                                // Every reply is the base64 of the JSON with "$"
                                                // appended, the terminator that both kinds of client
                                                // look for.
                                                encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                break;
                                            }
                                            else
                                            {
                                                // On success only the certificate and Result are
                                                // filled in; the other fields of the request go back
                                                // as they were received.
                                                sign.CertificateObjectEncode = taskWait.CertificateObjectEncode;
                                                sign.Result = taskWait.Result;
                                                string jsonReturn = JsonConvert.SerializeObject(sign);
                                                encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                break;
                                            }
                                        case "SIGNPDF":
                                            // Working files go under TMP in the current directory,
                                            // which is created on first use; DeleteFileInFolder
                                            // prunes it when the case ends.
                                            string DirConvert = Directory.GetCurrentDirectory() + "\\TMP\\";
                                            if (!Directory.Exists(DirConvert))
                                            {
                                                Directory.CreateDirectory(DirConvert);
                                            }
                                            this.Invoke(DelegateTeste_ModifyText, new object[] { "Please wait --> Signing..." });
                                            // GetAndSignCertificate asks the user to pick a
                                            // certificate and fails unless it matches the
                                            // requested SerialNumber, or no serial was given.
                                            taskWait = await Task.Run(() => GetAndSignCertificate(sign.SerialNumber));
                                            if (!taskWait.Result.Equals("OK"))
                                            {
                                                sign.FileSignEncode = null;
                                                sign.ImageSignatureEncode = null;
                                                sign.CertificateObjectEncode = null;
                                                sign.Result = "ERROR";
                                                sign.Description = taskWait.Result;
                                                string jsonReturn = JsonConvert.SerializeObject(sign);
                                                encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                // On a certificate failure the working folder is
                                                // still pruned before leaving the case, as it is on
                                                // the success path.
                                                DeleteFileInFolder(DirConvert);
                                                break;
                                            }
                                            else
                                            {
                                                sign.CertificateObjectEncode = taskWait.CertificateObjectEncode;
                                                // The request's own Result field must be "OK" for
                                                // the file to be signed; any other value sends the
                                                // request back with only the certificate added.
                                                if (sign.Result.Equals("OK"))
                                                {
                                                    string FileSignPath = "";
                                                    string FileTMPPath = "";
                                                    string FileSignedPath = "";

                                                    // A new GUID prefixes the three working names, so
                                                    // requests for the same Filename do not collide in
                                                    // TMP. Example: Filename "report" and Extension
                                                    // "pdf" give "<guid>-report.pdf" for the received
                                                    // file, "<guid>-report.TMP.pdf" for the copy being
                                                    // signed and "<guid>-report.Signed.pdf" for the
                                                    // result. BuildPathInFolder throws if Filename or
                                                    // Extension would lead outside TMP.
                                                    string randomguid = Guid.NewGuid().ToString();
                                                    FileSignPath = BuildPathInFolder(DirConvert, randomguid + "-" + sign.Filename + "." + sign.Extension);
                                                    FileTMPPath = BuildPathInFolder(DirConvert, randomguid + "-" + sign.Filename + ".TMP." + sign.Extension);
                                                    FileSignedPath = BuildPathInFolder(DirConvert, randomguid + "-" + sign.Filename + ".Signed." + sign.Extension);

                                                    // The received PDF is base64-decoded and written
                                                    // under the first working name; a decode failure
                                                    // records "ERROR" and the decoder's Description on
                                                    // the request.
                                                    ResultFunc DecodeString = encryptDecrypt.DecodeStringFromString(sign.FileSignEncode);
                                                    if (DecodeString.Result.Equals("OK"))
                                                    {
                                                        File.WriteAllBytes(FileSignPath, DecodeString.DecodeByte);
                                                    }
                                                    else
                                                    {
                                                        sign.Result = "ERROR";
                                                        sign.Description = DecodeString.Description;
                                                    }

                                                    DecodeString = encryptDecrypt.DecodeStringFromString(sign.FileSignEncode);
                                                    if (DecodeString.Result.Equals("OK"))
                                                    {
                                                        File.WriteAllBytes(FileSignPath, DecodeString.DecodeByte);
                                                    }
                                                    else
                                                    {
                                                        sign.Result = "ERROR";
                                                        sign.Description = DecodeString.Description;
                                                    }
                                                    // The VGCACrypto key is chosen in order: the key
                                                    // sent in the request, then the text of
                                                    // VGCACryptoKey.txt in the current directory when
                                                    // the file exists and is not empty, then a fixed key
                                                    // string.
                                                    if (!string.IsNullOrEmpty(sign.VGCACryptoKey))
                                                    {
                                                        VGCACrypto.Authorization.SetKey(sign.VGCACryptoKey);
                                                    }
                                                    else
                                                    {
                                                        string VGCACryptoFile = Directory.GetCurrentDirectory() + "\\VGCACryptoKey.txt";
                                                        if (File.Exists(VGCACryptoFile))
                                                        {
                                                            sign.VGCACryptoKey = File.ReadAllText(VGCACryptoFile);
                                                            if (!string.IsNullOrEmpty(sign.VGCACryptoKey))
                                                            {
                                                                VGCACrypto.Authorization.SetKey(sign.VGCACryptoKey);
                                                            }
                                                            else
                                                            {
                                                                VGCACrypto.Authorization.SetKey("YOUR_VGCACRYPTO_LICENSE_KEY");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            VGCACrypto.Authorization.SetKey("YOUR_VGCACRYPTO_LICENSE_KEY");
                                                        }
                                                    }

                                                    PDFTools pDF = new PDFTools();
                                                    int count = 0;
                                                    // GetListPagePointFounds returns, per page, the
                                                    // points where TextToFind occurs, and each point
                                                    // gets one signature below. With no points nothing
                                                    // is signed and the reply asks for the marker text
                                                    // to be added to the PDF.
                                                    var listPagePointFounds = await Task.Run(() => pDF.GetListPagePointFounds(FileSignPath, sign.TextToFind));
                                                    if (listPagePointFounds.PagePointFounds.Count() > 0)
                                                    {
                                                        // The marker text is removed from the document, and
                                                        // the resulting bytes are written to the TMP copy
                                                        // once the signature image decodes, so the signed
                                                        // output no longer contains the marker.
                                                        var returnDelete = pDF.DeleteTextFromListPagePointFounds(FileSignPath, listPagePointFounds, sign.TextToFind);
                                                        Image image;
                                                        ResultFunc DecodeStringImageSign = encryptDecrypt.DecodeStringFromString(sign.ImageSignatureEncode);
                                                        if (DecodeStringImageSign.Result.Equals("OK"))
                                                        {
                                                            // The signature picture comes from base64
                                                            // ImageSignatureEncode and is drawn at every point.
                                                            using (MemoryStream ms = new MemoryStream(DecodeStringImageSign.DecodeByte))
                                                            {
                                                                image = new Bitmap(ms);
                                                            }

                                                            File.WriteAllBytes(FileTMPPath, returnDelete);

                                                            // Signatures are added one at a time: PdfSigner
                                                            // reads the TMP copy and writes the Signed file, and
                                                            // after every signature but the last the Signed file
                                                            // is copied back over the TMP copy, so the next
                                                            // signature goes on top of the earlier ones; after
                                                            // the last the TMP copy is deleted. Example: pages
                                                            // with one and two points sign page 1 point 1, copy,
                                                            // page 2 point 1, copy, page 2 point 2, delete,
                                                            // leaving count 3.
                                                            int pageCount = listPagePointFounds.PagePointFounds.Count;
                                                            int pointCount = 0;
                                                            for (int i = 0; i < pageCount; i++)
                                                            {
                                                                pointCount = listPagePointFounds.PagePointFounds[i].Points.Count();
                                                                for (int j = 0; j < pointCount; j++)
                                                                {
                                                                    // A new PdfSigner is built for every signature, each
                                                                    // over the current TMP copy; Location, TsaUrl and
                                                                    // the picture come straight from the request, and
                                                                    // the graphic rendering mode shows only the picture.
                                                                    PdfSigner pdf = new PdfSigner(FileTMPPath, FileSignedPath, taskWait.Certificate);
                                                                    pdf.Location = sign.Location;
                                                                    pdf.SignatureAppearance = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                                                                    pdf.SignatureImage = image;
                                                                    pdf.TsaUrl = sign.TsaUrl;
                                                                    // The point coordinates are truncated to int and
                                                                    // used unchanged as the position of the picture,
                                                                    // which is ImageSignWidth by ImageSignHeight.
                                                                    int X = (int)listPagePointFounds.PagePointFounds[i].Points[j].X;
                                                                    int Y = (int)listPagePointFounds.PagePointFounds[i].Points[j].Y;
                                                                    int page = listPagePointFounds.PagePointFounds[i].Page;
                                                                    pdf.Sign(page, X, Y, sign.ImageSignWidth, sign.ImageSignHeight, 0);
                                                                    count++;

                                                                    if (i != (pageCount - 1))
                                                                    {
                                                                        File.Copy(FileSignedPath, FileTMPPath, true);
                                                                    }
                                                                    else
                                                                    {
                                                                        if (j != (pointCount - 1))
                                                                        {
                                                                            File.Copy(FileSignedPath, FileTMPPath, true);
                                                                        }
                                                                        else
                                                                        {
                                                                            File.Delete(FileTMPPath);
                                                                        }
                                                                    }
                                                                }
                                                            }


                                                            // Kiểm tra, nếu ký thành công thì convert sang array base64 để gửi về máy chủ Ký Số 
                                                            if (count > 0)
                                                            {
                                                                // count above 0 means at least one signature was
                                                                // made; the Signed file is read back and
                                                                // base64-encoded into FileSignedEncode with a
                                                                // success Description.
                                                                byte[] byteFileSigned = File.ReadAllBytes(FileSignedPath);

                                                                ResultFunc EncodeStringFileSigned = encryptDecrypt.EncodeStringFromByte(byteFileSigned);
                                                                if (EncodeStringFileSigned.Result.Equals("OK"))
                                                                {
                                                                    sign.Result = "OK";
                                                                    sign.Description = "Đã ký thành công";
                                                                    sign.FileSignedEncode = EncodeStringFileSigned.EncodeString;
                                                                }
                                                                else
                                                                {
                                                                    sign.Result = "ERROR";
                                                                    sign.Description = EncodeStringFileSigned.Description;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                sign.Result = "ERROR";
                                                                sign.Description = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf " + sign.TextToFind;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            sign.Result = "ERROR";
                                                            sign.Description = DecodeStringImageSign.Description;
                                                        }

                                                    }
                                                    else
                                                    {
                                                        sign.Result = "ERROR";
                                                        sign.Description = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf " + sign.TextToFind;
                                                    }
                                                    // The received PDF and picture are cleared before
                                                    // serializing, so the reply carries the signed file
                                                    // and certificate without echoing the inputs.
                                                    sign.FileSignEncode = null;
                                                    sign.ImageSignatureEncode = null;

                                                    string jsonReturn = JsonConvert.SerializeObject(sign);
                                                    encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                }
                                                else
                                                {
                                                    // The request's Result was not "OK": it goes back as
                                                    // received apart from the added certificate.
                                                    string jsonReturn = JsonConvert.SerializeObject(sign);
                                                    encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                }
                                                // DeleteFileInFolder removes only files last written
                                                // more than one day before today, so the files from
                                                // this request stay in TMP for now.
                                                DeleteFileInFolder(DirConvert);
                                                break;
                                            }
                                        case "SIGNPDFTRUONGPHONG":
                                            // Same steps as SIGNPDF up to the marker search, but
                                            // the marker text is not removed and the received file
                                            // itself is signed in place.
                                            string DirConvert1 = Directory.GetCurrentDirectory() + "\\TMP\\";
                                            if (!Directory.Exists(DirConvert1))
                                            {
                                                Directory.CreateDirectory(DirConvert1);
                                            }
                                            this.Invoke(DelegateTeste_ModifyText, new object[] { "Please wait --> Signing..." });
                                            taskWait = await Task.Run(() => GetAndSignCertificate(sign.SerialNumber));
                                            if (!taskWait.Result.Equals("OK"))
                                            {
                                                sign.FileSignEncode = null;
                                                sign.ImageSignatureEncode = null;
                                                sign.CertificateObjectEncode = null;
                                                sign.Result = "ERROR";
                                                sign.Description = taskWait.Result;
                                                string jsonReturn = JsonConvert.SerializeObject(sign);
                                                encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                DeleteFileInFolder(DirConvert1);
                                                break;
                                            }
                                            else
                                            {
                                                sign.CertificateObjectEncode = taskWait.CertificateObjectEncode;
                                                if (sign.Result.Equals("OK"))
                                                {
                                                    string FileSignPath = "";
                                                    string FileTMPPath = "";
                                                    string FileSignedPath = "";

                                                    string randomguid = Guid.NewGuid().ToString();
                                                    FileSignPath = BuildPathInFolder(DirConvert1, randomguid + "-" + sign.Filename + "." + sign.Extension);
                                                    FileTMPPath = BuildPathInFolder(DirConvert1, randomguid + "-" + sign.Filename + ".TMP." + sign.Extension);
                                                    FileSignedPath = BuildPathInFolder(DirConvert1, randomguid + "-" + sign.Filename + ".Signed." + sign.Extension);

                                                    ResultFunc DecodeString = encryptDecrypt.DecodeStringFromString(sign.FileSignEncode);
                                                    if (DecodeString.Result.Equals("OK"))
                                                    {
                                                        File.WriteAllBytes(FileSignPath, DecodeString.DecodeByte);
                                                    }
                                                    else
                                                    {
                                                        sign.Result = "ERROR";
                                                        sign.Description = DecodeString.Description;
                                                    }

                                                    DecodeString = encryptDecrypt.DecodeStringFromString(sign.FileSignEncode);
                                                    if (DecodeString.Result.Equals("OK"))
                                                    {
                                                        File.WriteAllBytes(FileSignPath, DecodeString.DecodeByte);
                                                    }
                                                    else
                                                    {
                                                        sign.Result = "ERROR";
                                                        sign.Description = DecodeString.Description;
                                                    }
                                                    if (!string.IsNullOrEmpty(sign.VGCACryptoKey))
                                                    {
                                                        VGCACrypto.Authorization.SetKey(sign.VGCACryptoKey);
                                                    }
                                                    else
                                                    {
                                                        string VGCACryptoFile = Directory.GetCurrentDirectory() + "\\VGCACryptoKey.txt";
                                                        if (File.Exists(VGCACryptoFile))
                                                        {
                                                            sign.VGCACryptoKey = File.ReadAllText(VGCACryptoFile);
                                                            if (!string.IsNullOrEmpty(sign.VGCACryptoKey))
                                                            {
                                                                VGCACrypto.Authorization.SetKey(sign.VGCACryptoKey);
                                                            }
                                                            else
                                                            {
                                                                VGCACrypto.Authorization.SetKey("YOUR_VGCACRYPTO_LICENSE_KEY");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            VGCACrypto.Authorization.SetKey("YOUR_VGCACRYPTO_LICENSE_KEY");
                                                        }
                                                    }

                                                    PDFTools pDF = new PDFTools();
                                                    int count = 0;
                                                    // The first search uses the marker text from the
                                                    // request; only when it finds nothing does the
                                                    // fallback below search for ConstantPDF.TextToFind.
                                                    var listPagePointFounds = await Task.Run(() => pDF.GetListPagePointFounds(FileSignPath, sign.TextToFind));
                                                    if (listPagePointFounds.PagePointFounds.Count() > 0)
                                                    {
                                                        FileTMPPath = FileSignPath;
                                                        Image image;
                                                        ResultFunc DecodeStringImageSign = encryptDecrypt.DecodeStringFromString(sign.ImageSignatureEncode);
                                                        if (DecodeStringImageSign.Result.Equals("OK"))
                                                        {
                                                            using (MemoryStream ms = new MemoryStream(DecodeStringImageSign.DecodeByte))
                                                            {
                                                                image = new Bitmap(ms);
                                                            }

                                                            int pageCount = listPagePointFounds.PagePointFounds.Count;
                                                            int pointCount = 0;
                                                            // Here the loop reads from the received file and
                                                            // copies each Signed result back over it, deleting
                                                            // it after the last signature, so the received file
                                                            // plays the part that the TMP copy plays in SIGNPDF.
                                                            for (int i = 0; i < pageCount; i++)
                                                            {
                                                                pointCount = listPagePointFounds.PagePointFounds[i].Points.Count();
                                                                for (int j = 0; j < pointCount; j++)
                                                                {
                                                                    PdfSigner pdf = new PdfSigner(FileSignPath, FileSignedPath, taskWait.Certificate);
                                                                    pdf.Location = sign.Location;
                                                                    pdf.SignatureAppearance = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                                                                    pdf.SignatureImage = image;
                                                                    pdf.TsaUrl = sign.TsaUrl;
                                                                    int X = (int)listPagePointFounds.PagePointFounds[i].Points[j].X;
                                                                    int Y = (int)listPagePointFounds.PagePointFounds[i].Points[j].Y;
                                                                    // Each signature is moved 10 units right of its
                                                                    // marker point. Example: a marker at X 120 gives X
                                                                    // 130.
                                                                    X += 10;
                                                                    int page = listPagePointFounds.PagePointFounds[i].Page;
                                                                    pdf.Sign(page, X, Y, sign.ImageSignWidth, sign.ImageSignHeight, 0);
                                                                    count++;

                                                                    if (i != (pageCount - 1))
                                                                    {
                                                                        File.Copy(FileSignedPath, FileSignPath, true);
                                                                    }
                                                                    else
                                                                    {
                                                                        if (j != (pointCount - 1))
                                                                        {
                                                                            File.Copy(FileSignedPath, FileSignPath, true);
                                                                        }
                                                                        else
                                                                        {
                                                                            File.Delete(FileSignPath);
                                                                        }
                                                                    }
                                                                }
                                                            }


                                                            // Kiểm tra, nếu ký thành công thì convert sang array base64 để gửi về máy chủ Ký Số 
                                                            if (count > 0)
                                                            {
                                                                byte[] byteFileSigned = File.ReadAllBytes(FileSignedPath);

                                                                ResultFunc EncodeStringFileSigned = encryptDecrypt.EncodeStringFromByte(byteFileSigned);
                                                                if (EncodeStringFileSigned.Result.Equals("OK"))
                                                                {
                                                                    sign.Result = "OK";
                                                                    sign.Description = "Đã ký thành công";
                                                                    sign.FileSignedEncode = EncodeStringFileSigned.EncodeString;
                                                                }
                                                                else
                                                                {
                                                                    sign.Result = "ERROR";
                                                                    sign.Description = EncodeStringFileSigned.Description;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                sign.Result = "ERROR";
                                                                sign.Description = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf " + sign.TextToFind;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            sign.Result = "ERROR";
                                                            sign.Description = DecodeStringImageSign.Description;
                                                        }

                                                    }
                                                    else
                                                    {
                                                        // When the request's marker is absent, the PDF is
                                                        // searched again for ConstantPDF.TextToFind, and
                                                        // signatures go at those points after the band shift
                                                        // below.
                                                        listPagePointFounds = await Task.Run(() => pDF.GetListPagePointFounds(FileSignPath, ConstantPDF.TextToFind));
                                                        if (listPagePointFounds.PagePointFounds.Count() > 0)
                                                        {
                                                            FileTMPPath = FileSignPath;
                                                            Image image;
                                                            ResultFunc DecodeStringImageSign = encryptDecrypt.DecodeStringFromString(sign.ImageSignatureEncode);
                                                            if (DecodeStringImageSign.Result.Equals("OK"))
                                                            {
                                                                using (MemoryStream ms = new MemoryStream(DecodeStringImageSign.DecodeByte))
                                                                {
                                                                    image = new Bitmap(ms);
                                                                }

                                                                int pageCount = listPagePointFounds.PagePointFounds.Count;
                                                                int pointCount = 0;
                                                                for (int i = 0; i < pageCount; i++)
                                                                {
                                                                    pointCount = listPagePointFounds.PagePointFounds[i].Points.Count();
                                                                    for (int j = 0; j < pointCount; j++)
                                                                    {
                                                                        PdfSigner pdf = new PdfSigner(FileSignPath, FileSignedPath, taskWait.Certificate);
                                                                        pdf.Location = sign.Location;
                                                                        pdf.SignatureAppearance = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                                                                        pdf.SignatureImage = image;
                                                                        pdf.TsaUrl = sign.TsaUrl;
                                                                        int X = (int)listPagePointFounds.PagePointFounds[i].Points[j].X;
                                                                        int Y = (int)listPagePointFounds.PagePointFounds[i].Points[j].Y;
                                                                        // The fallback shifts X left by an amount that grows
                                                                        // with X: above 500 by 350, above 400 by 300, above
                                                                        // 300 by 250, above 200 by 150, above 100 by 50,
                                                                        // otherwise by 10. Example: X 450 becomes 150, X 520
                                                                        // becomes 170, X 80 becomes 70.
                                                                        if (X > 500)
                                                                        {
                                                                            X -= 350;
                                                                        }
                                                                        else if (X > 400)
                                                                        {
                                                                            X -= 300;
                                                                        }
                                                                        else if (X > 300)
                                                                        {
                                                                            X -= 250;
                                                                        }
                                                                        else if (X > 200)
                                                                        {
                                                                            X -= 150;
                                                                        }
                                                                        else if (X > 100)
                                                                        {
                                                                            X -= 50;
                                                                        }
                                                                        else
                                                                        {
                                                                            X -= 10;
                                                                        }
                                                                        int page = listPagePointFounds.PagePointFounds[i].Page;
                                                                        pdf.Sign(page, X, Y, sign.ImageSignWidth, sign.ImageSignHeight, 0);
                                                                        count++;

                                                                        if (i != (pageCount - 1))
                                                                        {
                                                                            File.Copy(FileSignedPath, FileSignPath, true);
                                                                        }
                                                                        else
                                                                        {
                                                                            if (j != (pointCount - 1))
                                                                            {
                                                                                File.Copy(FileSignedPath, FileSignPath, true);
                                                                            }
                                                                            else
                                                                            {
                                                                                File.Delete(FileSignPath);
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                if (count > 0)
                                                                {
                                                                    byte[] byteFileSigned = File.ReadAllBytes(FileSignedPath);

                                                                    ResultFunc EncodeStringFileSigned = encryptDecrypt.EncodeStringFromByte(byteFileSigned);
                                                                    if (EncodeStringFileSigned.Result.Equals("OK"))
                                                                    {
                                                                        sign.Result = "OK";
                                                                        sign.Description = "Đã ký thành công";
                                                                        sign.FileSignedEncode = EncodeStringFileSigned.EncodeString;
                                                                    }
                                                                    else
                                                                    {
                                                                        sign.Result = "ERROR";
                                                                        sign.Description = EncodeStringFileSigned.Description;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    sign.Result = "ERROR";
                                                                    sign.Description = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf " + sign.TextToFind;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                sign.Result = "ERROR";
                                                                sign.Description = DecodeStringImageSign.Description;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            sign.Result = "ERROR";
                                                            // The error in this branch names
                                                            // ConstantPDF.TextToFind, the last marker that was
                                                            // searched for.
                                                            sign.Description = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf " + ConstantPDF.TextToFind;
                                                        }
                                                    }
                                                    sign.FileSignEncode = null;
                                                    sign.ImageSignatureEncode = null;

                                                    string jsonReturn = JsonConvert.SerializeObject(sign);
                                                    encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                }
                                                else
                                                {
                                                    string jsonReturn = JsonConvert.SerializeObject(sign);
                                                    encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                }
                                                // Whatever the outcome above, TMP is pruned of files
                                                // more than a day old before the reply is sent.
                                                DeleteFileInFolder(DirConvert1);
                                                break;
                                            }
                                        case "SIGNPDFFLASHED":
                                            // Same flow as SIGNPDFTRUONGPHONG, with the received
                                            // file signed in place and the fallback to
                                            // ConstantPDF.TextToFind with its band shift, but
                                            // every signature is also moved into a grid cell
                                            // picked by CountFileFlashed.
                                            string DirConvertFlashed = Directory.GetCurrentDirectory() + "\\TMP\\";
                                            if (!Directory.Exists(DirConvertFlashed))
                                            {
                                                Directory.CreateDirectory(DirConvertFlashed);
                                            }
                                            this.Invoke(DelegateTeste_ModifyText, new object[] { "Please wait --> Signing..." });
                                            taskWait = await Task.Run(() => GetAndSignCertificate(sign.SerialNumber));
                                            if (!taskWait.Result.Equals("OK"))
                                            {
                                                sign.FileSignEncode = null;
                                                sign.ImageSignatureEncode = null;
                                                sign.CertificateObjectEncode = null;
                                                sign.Result = "ERROR";
                                                sign.Description = taskWait.Result;
                                                string jsonReturn = JsonConvert.SerializeObject(sign);
                                                encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                DeleteFileInFolder(DirConvertFlashed);
                                                break;
                                            }
                                            else
                                            {
                                                sign.CertificateObjectEncode = taskWait.CertificateObjectEncode;
                                                if (sign.Result.Equals("OK"))
                                                {
                                                    string FileSignPath = "";
                                                    string FileTMPPath = "";
                                                    string FileSignedPath = "";

                                                    string randomguid = Guid.NewGuid().ToString();
                                                    FileSignPath = BuildPathInFolder(DirConvertFlashed, randomguid + "-" + sign.Filename + "." + sign.Extension);
                                                    FileTMPPath = BuildPathInFolder(DirConvertFlashed, randomguid + "-" + sign.Filename + ".TMP." + sign.Extension);
                                                    FileSignedPath = BuildPathInFolder(DirConvertFlashed, randomguid + "-" + sign.Filename + ".Signed." + sign.Extension);

                                                    ResultFunc DecodeString = encryptDecrypt.DecodeStringFromString(sign.FileSignEncode);
                                                    if (DecodeString.Result.Equals("OK"))
                                                    {
                                                        File.WriteAllBytes(FileSignPath, DecodeString.DecodeByte);
                                                    }
                                                    else
                                                    {
                                                        sign.Result = "ERROR";
                                                        sign.Description = DecodeString.Description;
                                                    }

                                                    DecodeString = encryptDecrypt.DecodeStringFromString(sign.FileSignEncode);
                                                    if (DecodeString.Result.Equals("OK"))
                                                    {
                                                        File.WriteAllBytes(FileSignPath, DecodeString.DecodeByte);
                                                    }
                                                    else
                                                    {
                                                        sign.Result = "ERROR";
                                                        sign.Description = DecodeString.Description;
                                                    }
                                                    if (!string.IsNullOrEmpty(sign.VGCACryptoKey))
                                                    {
                                                        VGCACrypto.Authorization.SetKey(sign.VGCACryptoKey);
                                                    }
                                                    else
                                                    {
                                                        string VGCACryptoFile = Directory.GetCurrentDirectory() + "\\VGCACryptoKey.txt";
                                                        if (File.Exists(VGCACryptoFile))
                                                        {
                                                            sign.VGCACryptoKey = File.ReadAllText(VGCACryptoFile);
                                                            if (!string.IsNullOrEmpty(sign.VGCACryptoKey))
                                                            {
                                                                VGCACrypto.Authorization.SetKey(sign.VGCACryptoKey);
                                                            }
                                                            else
                                                            {
                                                                VGCACrypto.Authorization.SetKey("YOUR_VGCACRYPTO_LICENSE_KEY");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            VGCACrypto.Authorization.SetKey("YOUR_VGCACRYPTO_LICENSE_KEY");
                                                        }
                                                    }

                                                    PDFTools pDF = new PDFTools();
                                                    var returnPagePointFound = await Task.Run(() => pDF.GetListPagePointFounds(FileSignPath, sign.TextToFind));
                                                    if (returnPagePointFound.PagePointFounds.Count() > 0)
                                                    {
                                                        // FileTMPPath is pointed at the received file, so
                                                        // the loop below reads and overwrites the received
                                                        // file and deletes it after the last signature.
                                                        FileTMPPath = FileSignPath;
                                                        Image image;
                                                        ResultFunc DecodeStringImageSign = encryptDecrypt.DecodeStringFromString(sign.ImageSignatureEncode);
                                                        if (DecodeStringImageSign.Result.Equals("OK"))
                                                        {
                                                            using (MemoryStream ms = new MemoryStream(DecodeStringImageSign.DecodeByte))
                                                            {
                                                                image = new Bitmap(ms);
                                                            }

                                                            int pageCount = returnPagePointFound.PagePointFounds.Count;
                                                            int pointCount = 0;
                                                            int count = 0;
                                                            // CountFileFlashed is split into rows of five: the
                                                            // quotient is the row and the remainder plus one is
                                                            // the column. Example: 7 gives row 1 and column 3; 0
                                                            // gives row 0 and column 1.
                                                            int intergeNum = sign.CountFileFlashed / 5;
                                                            int surplusNum = sign.CountFileFlashed % 5;
                                                            surplusNum += 1;

                                                            for (int i = 0; i < pageCount; i++)
                                                            {
                                                                pointCount = returnPagePointFound.PagePointFounds[i].Points.Count();
                                                                for (int j = 0; j < pointCount; j++)
                                                                {
                                                                    // Since FileTMPPath names the received file, each
                                                                    // PdfSigner here reads the received file as updated
                                                                    // by the previous signature and writes the Signed
                                                                    // name.
                                                                    PdfSigner pdf = new PdfSigner(FileTMPPath, FileSignedPath, taskWait.Certificate);
                                                                    pdf.Location = sign.Location;
                                                                    pdf.SignatureAppearance = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                                                                    pdf.SignatureImage = image;
                                                                    pdf.TsaUrl = sign.TsaUrl;
                                                                    // Each column moves the picture one width plus 10 to
                                                                    // the right, and each row lowers Y by one height
                                                                    // plus 5. Example: width 100, height 50 and
                                                                    // CountFileFlashed 7 give X + 330 and Y - 55.
                                                                    int X = (int)returnPagePointFound.PagePointFounds[i].Points[j].X + surplusNum * (sign.ImageSignWidth + 10);
                                                                    int Y = (int)returnPagePointFound.PagePointFounds[i].Points[j].Y - (intergeNum == 0 ? 0 : intergeNum * (sign.ImageSignHeight + 5));
                                                                    int page = returnPagePointFound.PagePointFounds[i].Page;
                                                                    pdf.Sign(page, X, Y, sign.ImageSignWidth, sign.ImageSignHeight, 0);
                                                                    count++;

                                                                    if (i != (pageCount - 1))
                                                                    {
                                                                        File.Copy(FileSignedPath, FileTMPPath, true);
                                                                    }
                                                                    else
                                                                    {
                                                                        if (j != (pointCount - 1))
                                                                        {
                                                                            File.Copy(FileSignedPath, FileTMPPath, true);
                                                                        }
                                                                        else
                                                                        {
                                                                            File.Delete(FileTMPPath);
                                                                        }
                                                                    }
                                                                }
                                                            }


                                                            // Kiểm tra, nếu ký thành công thì convert sang array base64 để gửi về máy chủ Ký Số 
                                                            if (count > 0)
                                                            {
                                                                byte[] byteFileSigned = File.ReadAllBytes(FileSignedPath);

                                                                ResultFunc EncodeStringFileSigned = encryptDecrypt.EncodeStringFromByte(byteFileSigned);
                                                                if (EncodeStringFileSigned.Result.Equals("OK"))
                                                                {
                                                                    sign.Result = "OK";
                                                                    sign.Description = "Đã ký thành công";
                                                                    sign.FileSignedEncode = EncodeStringFileSigned.EncodeString;
                                                                }
                                                                else
                                                                {
                                                                    sign.Result = "ERROR";
                                                                    sign.Description = EncodeStringFileSigned.Description;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                sign.Result = "ERROR";
                                                                sign.Description = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf " + sign.TextToFind;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            sign.Result = "ERROR";
                                                            sign.Description = DecodeStringImageSign.Description;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        returnPagePointFound = await Task.Run(() => pDF.GetListPagePointFounds(FileSignPath, ConstantPDF.TextToFind));
                                                        if (returnPagePointFound.PagePointFounds.Count() > 0)
                                                        {
                                                            FileTMPPath = FileSignPath;
                                                            Image image;
                                                            ResultFunc DecodeStringImageSign = encryptDecrypt.DecodeStringFromString(sign.ImageSignatureEncode);
                                                            if (DecodeStringImageSign.Result.Equals("OK"))
                                                            {
                                                                using (MemoryStream ms = new MemoryStream(DecodeStringImageSign.DecodeByte))
                                                                {
                                                                    image = new Bitmap(ms);
                                                                }

                                                                int pageCount = returnPagePointFound.PagePointFounds.Count;
                                                                int pointCount = 0;
                                                                int count = 0;
                                                                int intergeNum = sign.CountFileFlashed / 5;
                                                                int surplusNum = sign.CountFileFlashed % 5;
                                                                surplusNum += 1;

                                                                for (int i = 0; i < pageCount; i++)
                                                                {
                                                                    pointCount = returnPagePointFound.PagePointFounds[i].Points.Count();
                                                                    for (int j = 0; j < pointCount; j++)
                                                                    {
                                                                        PdfSigner pdf = new PdfSigner(FileTMPPath, FileSignedPath, taskWait.Certificate);
                                                                        pdf.Location = sign.Location;
                                                                        pdf.SignatureAppearance = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                                                                        pdf.SignatureImage = image;
                                                                        pdf.TsaUrl = sign.TsaUrl;
                                                                        int X = (int)returnPagePointFound.PagePointFounds[i].Points[j].X;
                                                                        int Y = (int)returnPagePointFound.PagePointFounds[i].Points[j].Y;
                                                                        if (X > 500)
                                                                        {
                                                                            X -= 350;
                                                                        }
                                                                        else if (X > 400)
                                                                        {
                                                                            X -= 300;
                                                                        }
                                                                        else if (X > 300)
                                                                        {
                                                                            X -= 250;
                                                                        }
                                                                        else if (X > 200)
                                                                        {
                                                                            X -= 150;
                                                                        }
                                                                        else if (X > 100)
                                                                        {
                                                                            X -= 50;
                                                                        }
                                                                        else
                                                                        {
                                                                            X -= 10;
                                                                        }
                                                                        // The grid shift is added after the band shift.
                                                                        // Example: X 450 becomes 150 by the band, then 480
                                                                        // with width 100 and CountFileFlashed 7.
                                                                        X += surplusNum * (sign.ImageSignWidth + 10);
                                                                        Y -= (intergeNum == 0 ? 0 : intergeNum * (sign.ImageSignHeight + 5));
                                                                        int page = returnPagePointFound.PagePointFounds[i].Page;
                                                                        pdf.Sign(page, X, Y, sign.ImageSignWidth, sign.ImageSignHeight, 0);
                                                                        count++;

                                                                        if (i != (pageCount - 1))
                                                                        {
                                                                            File.Copy(FileSignedPath, FileTMPPath, true);
                                                                        }
                                                                        else
                                                                        {
                                                                            if (j != (pointCount - 1))
                                                                            {
                                                                                File.Copy(FileSignedPath, FileTMPPath, true);
                                                                            }
                                                                            else
                                                                            {
                                                                                File.Delete(FileTMPPath);
                                                                            }
                                                                        }
                                                                    }
                                                                }


                                                                // Kiểm tra, nếu ký thành công thì convert sang array base64 để gửi về máy chủ Ký Số 
                                                                if (count > 0)
                                                                {
                                                                    byte[] byteFileSigned = File.ReadAllBytes(FileSignedPath);

                                                                    ResultFunc EncodeStringFileSigned = encryptDecrypt.EncodeStringFromByte(byteFileSigned);
                                                                    if (EncodeStringFileSigned.Result.Equals("OK"))
                                                                    {
                                                                        sign.Result = "OK";
                                                                        sign.Description = "Đã ký thành công";
                                                                        sign.FileSignedEncode = EncodeStringFileSigned.EncodeString;
                                                                    }
                                                                    else
                                                                    {
                                                                        sign.Result = "ERROR";
                                                                        sign.Description = EncodeStringFileSigned.Description;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    sign.Result = "ERROR";
                                                                    sign.Description = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf " + sign.TextToFind;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                sign.Result = "ERROR";
                                                                sign.Description = DecodeStringImageSign.Description;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            sign.Result = "ERROR";
                                                            sign.Description = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf " + ConstantPDF.TextToFind;
                                                        }
                                                    }

                                                    sign.FileSignEncode = null;
                                                    sign.ImageSignatureEncode = null;

                                                    string jsonReturn = JsonConvert.SerializeObject(sign);
                                                    encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                }
                                                else
                                                {
                                                    string jsonReturn = JsonConvert.SerializeObject(sign);
                                                    encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                }
                                                DeleteFileInFolder(DirConvertFlashed);
                                                break;
                                            }
                                        case "SIGNPDFLANHDAO":
                                            // Produces two signed copies of one document at the
                                            // same marker points: one from a copy with the marker
                                            // text removed, sent as FileSignedLDEncode, and one
                                            // from the received file as is, sent as
                                            // FileSignedEncode.
                                            string DirConvertLanhDao = Directory.GetCurrentDirectory() + "\\TMP\\";
                                            if (!Directory.Exists(DirConvertLanhDao))
                                            {
                                                Directory.CreateDirectory(DirConvertLanhDao);
                                            }
                                            this.Invoke(DelegateTeste_ModifyText, new object[] { "Please wait --> Signing..." });
                                            taskWait = await Task.Run(() => GetAndSignCertificate(sign.SerialNumber));
                                            if (!taskWait.Result.Equals("OK"))
                                            {
                                                sign.FileSignEncode = null;
                                                sign.ImageSignatureEncode = null;
                                                sign.CertificateObjectEncode = null;
                                                sign.Result = "ERROR";
                                                sign.Description = taskWait.Result;
                                                string jsonReturn = JsonConvert.SerializeObject(sign);
                                                encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                DeleteFileInFolder(DirConvertLanhDao);
                                                break;
                                            }
                                            else
                                            {
                                                sign.CertificateObjectEncode = taskWait.CertificateObjectEncode;
                                                if (sign.Result.Equals("OK"))
                                                {
                                                    string FileSignPath = "";
                                                    string FileTMPPath = "";
                                                    string FileSignedPath = "";
                                                    string FileSignedLDPath = "";

                                                    string randomguid = Guid.NewGuid().ToString();
                                                    FileSignPath = BuildPathInFolder(DirConvertLanhDao, randomguid + "-" + sign.Filename + "." + sign.Extension);
                                                    FileTMPPath = BuildPathInFolder(DirConvertLanhDao, randomguid + "-" + sign.Filename + ".TMP." + sign.Extension);
                                                    FileSignedPath = BuildPathInFolder(DirConvertLanhDao, randomguid + "-" + sign.Filename + ".Signed." + sign.Extension);
                                                    // The fourth name holds the copy signed from the
                                                    // marker-free file; its full local path is also sent
                                                    // back in FileSignedLDPath.
                                                    FileSignedLDPath = BuildPathInFolder(DirConvertLanhDao, randomguid + "-" + sign.Filename + ".SignedLD." + sign.Extension);

                                                    ResultFunc DecodeString = encryptDecrypt.DecodeStringFromString(sign.FileSignEncode);
                                                    if (DecodeString.Result.Equals("OK"))
                                                    {
                                                        File.WriteAllBytes(FileSignPath, DecodeString.DecodeByte);
                                                    }
                                                    else
                                                    {
                                                        sign.Result = "ERROR";
                                                        sign.Description = DecodeString.Description;
                                                    }

                                                    DecodeString = encryptDecrypt.DecodeStringFromString(sign.FileSignEncode);
                                                    if (DecodeString.Result.Equals("OK"))
                                                    {
                                                        File.WriteAllBytes(FileSignPath, DecodeString.DecodeByte);
                                                    }
                                                    else
                                                    {
                                                        sign.Result = "ERROR";
                                                        sign.Description = DecodeString.Description;
                                                    }
                                                    if (!string.IsNullOrEmpty(sign.VGCACryptoKey))
                                                    {
                                                        VGCACrypto.Authorization.SetKey(sign.VGCACryptoKey);
                                                    }
                                                    else
                                                    {
                                                        string VGCACryptoFile = Directory.GetCurrentDirectory() + "\\VGCACryptoKey.txt";
                                                        if (File.Exists(VGCACryptoFile))
                                                        {
                                                            sign.VGCACryptoKey = File.ReadAllText(VGCACryptoFile);
                                                            if (!string.IsNullOrEmpty(sign.VGCACryptoKey))
                                                            {
                                                                VGCACrypto.Authorization.SetKey(sign.VGCACryptoKey);
                                                            }
                                                            else
                                                            {
                                                                VGCACrypto.Authorization.SetKey("YOUR_VGCACRYPTO_LICENSE_KEY");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            VGCACrypto.Authorization.SetKey("YOUR_VGCACRYPTO_LICENSE_KEY");
                                                        }
                                                    }

                                                    PDFTools pDF = new PDFTools();
                                                    // FindAndDeleteAllTextFromPDF reads the received
                                                    // file, gives the TMP name the marker-free version
                                                    // that the first pass signs, and returns the points
                                                    // found with a Result; a Result other than "OK"
                                                    // becomes the error Description.
                                                    var ListPagePointFound = await Task.Run(() => pDF.FindAndDeleteAllTextFromPDF(FileSignPath, FileTMPPath, sign.TextToFind));

                                                    if (ListPagePointFound.Result == "OK")
                                                    {
                                                        sign.FileSignedLDPath = FileSignedLDPath;
                                                        // Kiểm tra, có tồn tại điểm cần ký, thì thực hiện copy file và thêm chữ ký lãnh đạo
                                                        int count = 0;
                                                        if (ListPagePointFound.PagePointFounds.Count() > 0)
                                                        {
                                                            ResultFunc DecodeStringImageSign = encryptDecrypt.DecodeStringFromString(sign.ImageSignatureEncode);
                                                            if (DecodeStringImageSign.Result.Equals("OK"))
                                                            {
                                                                Image image;
                                                                using (MemoryStream ms = new MemoryStream(DecodeStringImageSign.DecodeByte))
                                                                {
                                                                    image = new Bitmap(ms);
                                                                }

                                                                int pageCount = ListPagePointFound.PagePointFounds.Count;
                                                                int pointCount = 0;
                                                                for (int i = 0; i < pageCount; i++)
                                                                {
                                                                    pointCount = ListPagePointFound.PagePointFounds[i].Points.Count();
                                                                    for (int j = 0; j < pointCount; j++)
                                                                    {
                                                                        // Only points whose own TextToFind equals the
                                                                        // request's are signed; points found for other texts
                                                                        // are skipped, though their indexes still drive the
                                                                        // copy-back checks.
                                                                        if (ListPagePointFound.PagePointFounds[i].Points[j].TextToFind == sign.TextToFind)
                                                                        {
                                                                            // First pass: the marker-free TMP copy is signed
                                                                            // into the SignedLD file, copying it back between
                                                                            // signatures as in SIGNPDF.
                                                                            PdfSigner pdf = new PdfSigner(FileTMPPath, FileSignedLDPath, taskWait.Certificate);
                                                                            pdf.Location = sign.Location;
                                                                            pdf.SignatureAppearance = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                                                                            pdf.SignatureImage = image;
                                                                            pdf.TsaUrl = sign.TsaUrl;
                                                                            int X = (int)ListPagePointFound.PagePointFounds[i].Points[j].X;
                                                                            int Y = (int)ListPagePointFound.PagePointFounds[i].Points[j].Y;
                                                                            int page = ListPagePointFound.PagePointFounds[i].Page;
                                                                            pdf.Sign(page, X, Y, sign.ImageSignWidth, sign.ImageSignHeight, 0);
                                                                            count++;

                                                                            if (i != (pageCount - 1))
                                                                            {
                                                                                File.Copy(FileSignedLDPath, FileTMPPath, true);
                                                                            }
                                                                            else
                                                                            {
                                                                                if (j != (pointCount - 1))
                                                                                {
                                                                                    File.Copy(FileSignedLDPath, FileTMPPath, true);
                                                                                }
                                                                                else
                                                                                {
                                                                                    File.Delete(FileTMPPath);
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                // Kiểm tra, nếu ký thành công thì convert sang array base64 để gửi về máy chủ Ký Số 
                                                                if (count > 0)
                                                                {
                                                                    // The first pass's output goes into
                                                                    // FileSignedLDEncode; FileSignedEncode is filled by
                                                                    // the second pass.
                                                                    byte[] byteFileSigned = File.ReadAllBytes(FileSignedLDPath);

                                                                    ResultFunc EncodeStringFileSigned = encryptDecrypt.EncodeStringFromByte(byteFileSigned);
                                                                    if (EncodeStringFileSigned.Result.Equals("OK"))
                                                                    {
                                                                        sign.Result = "OK";
                                                                        sign.Description = "Đã ký thành công";
                                                                        sign.FileSignedLDEncode = EncodeStringFileSigned.EncodeString;
                                                                    }
                                                                    else
                                                                    {
                                                                        sign.Result = "ERROR";
                                                                        sign.Description = EncodeStringFileSigned.Description;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    sign.Result = "ERROR";
                                                                    sign.Description = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf " + sign.TextToFind;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                sign.Result = "ERROR";
                                                                sign.Description = DecodeStringImageSign.Description;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            sign.Result = "ERROR";
                                                            sign.Description = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf " + sign.TextToFind;
                                                        }

                                                        // count is reset so the second pass is judged on its
                                                        // own; its Result and Description replace those of
                                                        // the first pass, so the reply's Result reflects the
                                                        // second pass.
                                                        count = 0;
                                                        // Kiểm tra, có tồn tại điểm cần ký, thì thực hiện ký lại trên file gốc
                                                        if (ListPagePointFound.PagePointFounds.Count() > 0)
                                                        {
                                                            // Second pass: the received file, marker text
                                                            // included, takes the place of the TMP copy, is
                                                            // signed into the Signed file and is deleted after
                                                            // the last point.
                                                            FileTMPPath = FileSignPath;
                                                            ResultFunc DecodeStringImageSign = encryptDecrypt.DecodeStringFromString(sign.ImageSignatureEncode);
                                                            if (DecodeStringImageSign.Result.Equals("OK"))
                                                            {
                                                                Image image;
                                                                using (MemoryStream ms = new MemoryStream(DecodeStringImageSign.DecodeByte))
                                                                {
                                                                    image = new Bitmap(ms);
                                                                }

                                                                int pageCount = ListPagePointFound.PagePointFounds.Count;
                                                                int pointCount = 0;
                                                                for (int i = 0; i < pageCount; i++)
                                                                {
                                                                    pointCount = ListPagePointFound.PagePointFounds[i].Points.Count();
                                                                    for (int j = 0; j < pointCount; j++)
                                                                    {
                                                                        if (ListPagePointFound.PagePointFounds[i].Points[j].TextToFind == sign.TextToFind)
                                                                        {
                                                                            PdfSigner pdf = new PdfSigner(FileTMPPath, FileSignedPath, taskWait.Certificate);
                                                                            pdf.Location = sign.Location;
                                                                            pdf.SignatureAppearance = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                                                                            pdf.SignatureImage = image;
                                                                            pdf.TsaUrl = sign.TsaUrl;
                                                                            int X = (int)ListPagePointFound.PagePointFounds[i].Points[j].X;
                                                                            int Y = (int)ListPagePointFound.PagePointFounds[i].Points[j].Y;
                                                                            int page = ListPagePointFound.PagePointFounds[i].Page;
                                                                            pdf.Sign(page, X, Y, sign.ImageSignWidth, sign.ImageSignHeight, 0);
                                                                            count++;

                                                                            if (i != (pageCount - 1))
                                                                            {
                                                                                File.Copy(FileSignedPath, FileTMPPath, true);
                                                                            }
                                                                            else
                                                                            {
                                                                                if (j != (pointCount - 1))
                                                                                {
                                                                                    File.Copy(FileSignedPath, FileTMPPath, true);
                                                                                }
                                                                                else
                                                                                {
                                                                                    File.Delete(FileTMPPath);
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }

                                                                if (count > 0)
                                                                {
                                                                    // This is the copy signed from the received file
                                                                    // with its marker text still present.
                                                                    byte[] byteFileSigned = File.ReadAllBytes(FileSignedPath);
                                                                    ResultFunc EncodeStringFileSigned = encryptDecrypt.EncodeStringFromByte(byteFileSigned);
                                                                    if (EncodeStringFileSigned.Result.Equals("OK"))
                                                                    {
                                                                        sign.Result = "OK";
                                                                        sign.Description = "Đã ký thành công";
                                                                        sign.FileSignedEncode = EncodeStringFileSigned.EncodeString;
                                                                    }
                                                                    else
                                                                    {
                                                                        sign.Result = "ERROR";
                                                                        sign.Description = EncodeStringFileSigned.Description;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    sign.Result = "ERROR";
                                                                    sign.Description = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf " + sign.TextToFind;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                sign.Result = "ERROR";
                                                                sign.Description = DecodeStringImageSign.Description;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            sign.Result = "ERROR";
                                                            sign.Description = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf " + sign.TextToFind;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        sign.Result = "ERROR";
                                                        sign.Description = ListPagePointFound.Result;
                                                    }
                                                    sign.FileSignEncode = null;
                                                    sign.ImageSignatureEncode = null;

                                                    string jsonReturn = JsonConvert.SerializeObject(sign);
                                                    encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                }
                                                else
                                                {
                                                    string jsonReturn = JsonConvert.SerializeObject(sign);
                                                    encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                }
                                                DeleteFileInFolder(DirConvertLanhDao);
                                                break;
                                            }
                                        case "SIGNPDFVANTHU":
                                            // Same as SIGNPDF, with the marker removed and the TMP
                                            // copy signed point by point, except that the picture
                                            // is sized by ImageSealWidth and ImageSealHeight and
                                            // its position is pulled back from the marker by
                                            // percentages of the signature size.
                                            string DirConvertVanThu = Directory.GetCurrentDirectory() + "\\TMP\\";
                                            if (!Directory.Exists(DirConvertVanThu))
                                            {
                                                Directory.CreateDirectory(DirConvertVanThu);
                                            }
                                            this.Invoke(DelegateTeste_ModifyText, new object[] { "Please wait --> Signing..." });
                                            taskWait = await Task.Run(() => GetAndSignCertificate(sign.SerialNumber));
                                            if (!taskWait.Result.Equals("OK"))
                                            {
                                                sign.FileSignEncode = null;
                                                sign.ImageSignatureEncode = null;
                                                sign.CertificateObjectEncode = null;
                                                sign.Result = "ERROR";
                                                sign.Description = taskWait.Result;
                                                string jsonReturn = JsonConvert.SerializeObject(sign);
                                                encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                DeleteFileInFolder(DirConvertVanThu);
                                                break;
                                            }
                                            else
                                            {
                                                sign.CertificateObjectEncode = taskWait.CertificateObjectEncode;
                                                if (sign.Result.Equals("OK"))
                                                {
                                                    string FileSignPath = "";
                                                    string FileTMPPath = "";
                                                    string FileSignedPath = "";

                                                    string randomguid = Guid.NewGuid().ToString();
                                                    FileSignPath = BuildPathInFolder(DirConvertVanThu, randomguid + "-" + sign.Filename + "." + sign.Extension);
                                                    FileTMPPath = BuildPathInFolder(DirConvertVanThu, randomguid + "-" + sign.Filename + ".TMP." + sign.Extension);
                                                    FileSignedPath = BuildPathInFolder(DirConvertVanThu, randomguid + "-" + sign.Filename + ".Signed." + sign.Extension);

                                                    ResultFunc DecodeString = encryptDecrypt.DecodeStringFromString(sign.FileSignEncode);
                                                    if (DecodeString.Result.Equals("OK"))
                                                    {
                                                        File.WriteAllBytes(FileSignPath, DecodeString.DecodeByte);
                                                    }
                                                    else
                                                    {
                                                        sign.Result = "ERROR";
                                                        sign.Description = DecodeString.Description;
                                                    }

                                                    DecodeString = encryptDecrypt.DecodeStringFromString(sign.FileSignEncode);
                                                    if (DecodeString.Result.Equals("OK"))
                                                    {
                                                        File.WriteAllBytes(FileSignPath, DecodeString.DecodeByte);
                                                    }
                                                    else
                                                    {
                                                        sign.Result = "ERROR";
                                                        sign.Description = DecodeString.Description;
                                                    }
                                                    if (!string.IsNullOrEmpty(sign.VGCACryptoKey))
                                                    {
                                                        VGCACrypto.Authorization.SetKey(sign.VGCACryptoKey);
                                                    }
                                                    else
                                                    {
                                                        string VGCACryptoFile = Directory.GetCurrentDirectory() + "\\VGCACryptoKey.txt";
                                                        if (File.Exists(VGCACryptoFile))
                                                        {
                                                            sign.VGCACryptoKey = File.ReadAllText(VGCACryptoFile);
                                                            if (!string.IsNullOrEmpty(sign.VGCACryptoKey))
                                                            {
                                                                VGCACrypto.Authorization.SetKey(sign.VGCACryptoKey);
                                                            }
                                                            else
                                                            {
                                                                VGCACrypto.Authorization.SetKey("YOUR_VGCACRYPTO_LICENSE_KEY");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            VGCACrypto.Authorization.SetKey("YOUR_VGCACRYPTO_LICENSE_KEY");
                                                        }
                                                    }

                                                    PDFTools pDF = new PDFTools();
                                                    int count = 0;

                                                    var returnPagePointFound = await Task.Run(() => pDF.GetListPagePointFounds(FileSignPath, sign.TextToFind));
                                                    if (returnPagePointFound.PagePointFounds.Count() > 0)
                                                    {
                                                        var returnDelete = pDF.DeleteTextFromListPagePointFounds(FileSignPath, returnPagePointFound, sign.TextToFind);
                                                        Image image;
                                                        ResultFunc DecodeStringImageSign = encryptDecrypt.DecodeStringFromString(sign.ImageSignatureEncode);
                                                        if (DecodeStringImageSign.Result.Equals("OK"))
                                                        {
                                                            using (MemoryStream ms = new MemoryStream(DecodeStringImageSign.DecodeByte))
                                                            {
                                                                image = new Bitmap(ms);
                                                            }

                                                            File.WriteAllBytes(FileTMPPath, returnDelete);

                                                            int pageCount = returnPagePointFound.PagePointFounds.Count;
                                                            int pointCount = 0;
                                                            for (int i = 0; i < pageCount; i++)
                                                            {
                                                                pointCount = returnPagePointFound.PagePointFounds[i].Points.Count();
                                                                for (int j = 0; j < pointCount; j++)
                                                                {
                                                                    PdfSigner pdf = new PdfSigner(FileTMPPath, FileSignedPath, taskWait.Certificate);
                                                                    pdf.Location = sign.Location;
                                                                    pdf.SignatureAppearance = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                                                                    pdf.SignatureImage = image;
                                                                    pdf.TsaUrl = sign.TsaUrl;
                                                                    int X = (int)returnPagePointFound.PagePointFounds[i].Points[j].X;
                                                                    int Y = (int)returnPagePointFound.PagePointFounds[i].Points[j].Y;
                                                                    // X moves left by ImageSubPercentSignWidth percent
                                                                    // of ImageSignWidth, or by 70 percent when that
                                                                    // field is 0; integer division rounds down. Example:
                                                                    // width 150 with 0 gives 150 * 70 / 100 = 105; width
                                                                    // 200 with 25 gives 50.
                                                                    if (sign.ImageSubPercentSignWidth != 0)
                                                                    {
                                                                        X -= (sign.ImageSignWidth * sign.ImageSubPercentSignWidth / 100);
                                                                    }
                                                                    else
                                                                    {
                                                                        X -= (sign.ImageSignWidth * 70 / 100);
                                                                    }
                                                                    // Y moves only when ImageSubPercentSignHeight is not
                                                                    // 0. Example: height 100 with 30 lowers Y by 30.
                                                                    if (sign.ImageSubPercentSignHeight != 0)
                                                                    {
                                                                        Y -= (sign.ImageSignHeight * sign.ImageSubPercentSignHeight / 100);
                                                                    }
                                                                    int page = returnPagePointFound.PagePointFounds[i].Page;
                                                                    // The offsets are worked out from the signature
                                                                    // size, but the box drawn uses the seal size.
                                                                    pdf.Sign(page, X, Y, sign.ImageSealWidth, sign.ImageSealHeight, 0);
                                                                    count++;

                                                                    if (i != (pageCount - 1))
                                                                    {
                                                                        File.Copy(FileSignedPath, FileTMPPath, true);
                                                                    }
                                                                    else
                                                                    {
                                                                        if (j != (pointCount - 1))
                                                                        {
                                                                            File.Copy(FileSignedPath, FileTMPPath, true);
                                                                        }
                                                                        else
                                                                        {
                                                                            File.Delete(FileTMPPath);
                                                                        }
                                                                    }
                                                                }
                                                            }


                                                            // Kiểm tra, nếu ký thành công thì convert sang array base64 để gửi về máy chủ Ký Số 
                                                            if (count > 0)
                                                            {
                                                                byte[] byteFileSigned = File.ReadAllBytes(FileSignedPath);

                                                                ResultFunc EncodeStringFileSigned = encryptDecrypt.EncodeStringFromByte(byteFileSigned);
                                                                if (EncodeStringFileSigned.Result.Equals("OK"))
                                                                {
                                                                    sign.Result = "OK";
                                                                    sign.Description = "Đã ký thành công";
                                                                    sign.FileSignedEncode = EncodeStringFileSigned.EncodeString;
                                                                }
                                                                else
                                                                {
                                                                    sign.Result = "ERROR";
                                                                    sign.Description = EncodeStringFileSigned.Description;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                sign.Result = "ERROR";
                                                                sign.Description = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf " + sign.TextToFind;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            sign.Result = "ERROR";
                                                            sign.Description = DecodeStringImageSign.Description;
                                                        }

                                                    }
                                                    else
                                                    {
                                                        sign.Result = "ERROR";
                                                        sign.Description = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf " + sign.TextToFind;
                                                    }
                                                    sign.FileSignEncode = null;
                                                    sign.ImageSignatureEncode = null;

                                                    string jsonReturn = JsonConvert.SerializeObject(sign);
                                                    encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                }
                                                else
                                                {
                                                    string jsonReturn = JsonConvert.SerializeObject(sign);
                                                    encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                }
                                                DeleteFileInFolder(DirConvertVanThu);
                                                break;
                                            }
                                        case "SIGNPDFVANTHUVACAPSO":
                                            // Fills in the document's number, symbol and date,
                                            // then signs as in SIGNPDFVANTHU. With
                                            // listPagePointFounds in the request the insert points
                                            // come from there; without it each value replaces its
                                            // own placeholder text found in the PDF.
                                            string CurrentDirSoVanThu = Directory.GetCurrentDirectory() + "\\TMP\\";
                                            if (!Directory.Exists(CurrentDirSoVanThu))
                                            {
                                                Directory.CreateDirectory(CurrentDirSoVanThu);
                                            }
                                            this.Invoke(DelegateTeste_ModifyText, new object[] { "Please wait --> Signing..." });
                                            taskWait = await Task.Run(() => GetAndSignCertificate(sign.SerialNumber));
                                            if (!taskWait.Result.Equals("OK"))
                                            {
                                                sign.FileSignEncode = null;
                                                sign.ImageSignatureEncode = null;
                                                sign.CertificateObjectEncode = null;
                                                sign.Result = "ERROR";
                                                sign.Description = taskWait.Result;
                                                string jsonReturn = JsonConvert.SerializeObject(sign);
                                                encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                DeleteFileInFolder(CurrentDirSoVanThu);
                                                break;
                                            }
                                            else
                                            {
                                                sign.CertificateObjectEncode = taskWait.CertificateObjectEncode;
                                                if (sign.Result.Equals("OK"))
                                                {
                                                    string FileSignPath = "";
                                                    string FileTMPPath = "";
                                                    string FileSignedPath = "";

                                                    string randomguid = Guid.NewGuid().ToString();
                                                    FileSignPath = BuildPathInFolder(CurrentDirSoVanThu, randomguid + "-" + sign.Filename + "." + sign.Extension);
                                                    FileTMPPath = BuildPathInFolder(CurrentDirSoVanThu, randomguid + "-" + sign.Filename + ".TMP." + sign.Extension);
                                                    FileSignedPath = BuildPathInFolder(CurrentDirSoVanThu, randomguid + "-" + sign.Filename + ".Signed." + sign.Extension);

                                                    ResultFunc DecodeString = encryptDecrypt.DecodeStringFromString(sign.FileSignEncode);
                                                    if (DecodeString.Result.Equals("OK"))
                                                    {
                                                        File.WriteAllBytes(FileSignPath, DecodeString.DecodeByte);
                                                    }
                                                    else
                                                    {
                                                        sign.Result = "ERROR";
                                                        sign.Description = DecodeString.Description;
                                                    }

                                                    DecodeString = encryptDecrypt.DecodeStringFromString(sign.FileSignEncode);
                                                    if (DecodeString.Result.Equals("OK"))
                                                    {
                                                        File.WriteAllBytes(FileSignPath, DecodeString.DecodeByte);
                                                    }
                                                    else
                                                    {
                                                        sign.Result = "ERROR";
                                                        sign.Description = DecodeString.Description;
                                                    }
                                                    if (!string.IsNullOrEmpty(sign.VGCACryptoKey))
                                                    {
                                                        VGCACrypto.Authorization.SetKey(sign.VGCACryptoKey);
                                                    }
                                                    else
                                                    {
                                                        string VGCACryptoFile = Directory.GetCurrentDirectory() + "\\VGCACryptoKey.txt";
                                                        if (File.Exists(VGCACryptoFile))
                                                        {
                                                            sign.VGCACryptoKey = File.ReadAllText(VGCACryptoFile);
                                                            if (!string.IsNullOrEmpty(sign.VGCACryptoKey))
                                                            {
                                                                VGCACrypto.Authorization.SetKey(sign.VGCACryptoKey);
                                                            }
                                                            else
                                                            {
                                                                VGCACrypto.Authorization.SetKey("YOUR_VGCACRYPTO_LICENSE_KEY");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            VGCACrypto.Authorization.SetKey("YOUR_VGCACRYPTO_LICENSE_KEY");
                                                        }
                                                    }

                                                    PDFTools pDF = new PDFTools();

                                                    // listPagePointFounds is a JSON string of pages and
                                                    // points sent by the client; a non-empty value
                                                    // chooses the first mode.
                                                    if (!string.IsNullOrEmpty(sign.listPagePointFounds))
                                                    {
                                                        // Errors in this mode, bad JSON included, are caught
                                                        // here and become the reply's "ERROR" Description,
                                                        // so they do not reach StartServer's catch block.
                                                        try
                                                        {
                                                            DateTime signdate;
                                                            int count = 0;
                                                            // SignDate must be exactly dd/MM/yyyy; anything else
                                                            // ends this mode with a date-format error and no
                                                            // signing.
                                                            if (DateTime.TryParseExact(sign.SignDate, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out signdate))
                                                            {
                                                                // InsertAllTextFromPDF reads the received file and
                                                                // fills the TMP copy that is signed below with No,
                                                                // Symbol, day, month, year and the full date.
                                                                // Day.ToString() has no leading zero, so a day of 5
                                                                // is written "5" while the full date keeps "05".
                                                                var listPagePointFounds = JsonConvert.DeserializeObject<ListPagePointFounds>(sign.listPagePointFounds);
                                                                //Đã ký số rồi, giờ tiến hành hiển thị lên File
                                                                string strInsertOut = await Task.Run(() => pDF.InsertAllTextFromPDF(FileSignPath, FileTMPPath, listPagePointFounds, sign.No, sign.Symbol,
                                                                                                                                  signdate.Date.Day.ToString(), signdate.Date.Month.ToString(), signdate.Date.Year.ToString(), signdate.ToString("dd/MM/yyyy"),
                                                                                                                                  ConstantPDF.TextToFind));
                                                                // Only an "OK" from the insert leads to signing; any
                                                                // other text is passed back as the Description.
                                                                if (strInsertOut.Equals("OK"))
                                                                {
                                                                    ResultFunc DecodeStringImageSign = encryptDecrypt.DecodeStringFromString(sign.ImageSignatureEncode);
                                                                    if (DecodeStringImageSign.Result.Equals("OK"))
                                                                    {
                                                                        Image image;
                                                                        using (MemoryStream ms = new MemoryStream(DecodeStringImageSign.DecodeByte))
                                                                        {
                                                                            image = new Bitmap(ms);
                                                                        }

                                                                        // Kiểm tra, có tồn tại điểm cần ký, thì thực hiện copy file và thêm chữ ký số
                                                                        foreach (var items in listPagePointFounds.PagePointFounds)
                                                                        {
                                                                            foreach (var point in items.Points)
                                                                            {
                                                                                // Only points tagged with the request's TextToFind
                                                                                // are signed, with the same percentage offsets and
                                                                                // seal size as SIGNPDFVANTHU.
                                                                                if (point.TextToFind == sign.TextToFind)
                                                                                {
                                                                                    PdfSigner pdf = new PdfSigner(FileTMPPath, FileSignedPath, taskWait.Certificate);
                                                                                    pdf.Location = sign.Location;
                                                                                    pdf.SignatureAppearance = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                                                                                    pdf.SignatureImage = image;
                                                                                    pdf.TsaUrl = sign.TsaUrl;
                                                                                    int X = (int)point.X;
                                                                                    int Y = (int)point.Y;
                                                                                    if (sign.ImageSubPercentSignWidth != 0)
                                                                                    {
                                                                                        X -= (sign.ImageSignWidth * sign.ImageSubPercentSignWidth / 100);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        X -= (sign.ImageSignWidth * 70 / 100);
                                                                                    }
                                                                                    if (sign.ImageSubPercentSignHeight != 0)
                                                                                    {
                                                                                        Y -= (sign.ImageSignHeight * sign.ImageSubPercentSignHeight / 100);
                                                                                    }
                                                                                    int page = items.Page;
                                                                                    pdf.Sign(page, X, Y, sign.ImageSealWidth, sign.ImageSealHeight, 0);
                                                                                    count++;
                                                                                    // The Signed file is copied back over the TMP copy
                                                                                    // after every signature, including the last, so each
                                                                                    // signature builds on the previous one and the TMP
                                                                                    // copy is kept.
                                                                                    File.Copy(FileSignedPath, FileTMPPath, true);
                                                                                }
                                                                            }
                                                                        }

                                                                        // Kiểm tra, nếu ký thành công thì convert sang array base64 để gửi về máy chủ Ký Số 
                                                                        if (count > 0)
                                                                        {
                                                                            // count covers only the tagged points, so a list
                                                                            // with none of them gives the marker error even
                                                                            // though the text was inserted.
                                                                            byte[] byteFileSigned = File.ReadAllBytes(FileSignedPath);

                                                                            ResultFunc EncodeStringFileSigned = encryptDecrypt.EncodeStringFromByte(byteFileSigned);
                                                                            if (EncodeStringFileSigned.Result.Equals("OK"))
                                                                            {
                                                                                sign.Result = "OK";
                                                                                sign.Description = "Đã ký thành công";
                                                                                sign.FileSignedEncode = EncodeStringFileSigned.EncodeString;
                                                                            }
                                                                            else
                                                                            {
                                                                                sign.Result = "ERROR";
                                                                                sign.Description = EncodeStringFileSigned.Description;
                                                                            }
                                                                        }
                                                                        else
                                                                        {
                                                                            sign.Result = "ERROR";
                                                                            sign.Description = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf " + sign.TextToFind;
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        sign.Result = "ERROR";
                                                                        sign.Description = DecodeStringImageSign.Description;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    sign.Result = "ERROR";
                                                                    sign.Description = strInsertOut;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                sign.Result = "ERROR";
                                                                sign.Description = "Không đúng định dạng ngày tháng dd/MM/yyyy";
                                                            }
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            sign.Result = "ERROR";
                                                            sign.Description = ex.Message;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Second mode: each value that is present replaces
                                                        // its placeholder, ConstantPDF.TextSo for No and
                                                        // TextKyHieu for Symbol, writing to the TMP copy,
                                                        // which is then copied back over the received file
                                                        // so the next insert starts from the updated
                                                        // document. The insert results are not checked.
                                                        if (!string.IsNullOrEmpty(sign.No))
                                                        {
                                                            string strInsertOut = await Task.Run(() => pDF.FindAndInsertTextFromPDF(FileSignPath, FileTMPPath, ConstantPDF.TextSo, sign.No));
                                                            await Task.Run(() => File.Copy(FileTMPPath, FileSignPath, true));
                                                        }

                                                        if (!string.IsNullOrEmpty(sign.Symbol))
                                                        {
                                                            string strInsertOut = await Task.Run(() => pDF.FindAndInsertTextFromPDF(FileSignPath, FileTMPPath, ConstantPDF.TextKyHieu, sign.Symbol));
                                                            await Task.Run(() => File.Copy(FileTMPPath, FileSignPath, true));
                                                        }

                                                        // The full date, day, month and year go into their
                                                        // own placeholders in that order, each followed by
                                                        // the copy back. A date that does not parse, or an
                                                        // error in these steps, is passed over and signing
                                                        // goes on without it.
                                                        if (!string.IsNullOrEmpty(sign.SignDate))
                                                        {
                                                            try
                                                            {
                                                                DateTime signdate;
                                                                if (DateTime.TryParseExact(sign.SignDate, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out signdate))
                                                                {
                                                                    string strInsertOut = await Task.Run(() => pDF.FindAndInsertTextFromPDF(FileSignPath, FileTMPPath, ConstantPDF.TextNgayThangNam, sign.SignDate));
                                                                    await Task.Run(() => File.Copy(FileTMPPath, FileSignPath, true));
                                                                    strInsertOut = await Task.Run(() => pDF.FindAndInsertTextFromPDF(FileSignPath, FileTMPPath, ConstantPDF.TextNgay, signdate.Date.Day.ToString()));
                                                                    await Task.Run(() => File.Copy(FileTMPPath, FileSignPath, true));
                                                                    strInsertOut = await Task.Run(() => pDF.FindAndInsertTextFromPDF(FileSignPath, FileTMPPath, ConstantPDF.TextThang, signdate.Date.Month.ToString()));
                                                                    await Task.Run(() => File.Copy(FileTMPPath, FileSignPath, true));
                                                                    strInsertOut = await Task.Run(() => pDF.FindAndInsertTextFromPDF(FileSignPath, FileTMPPath, ConstantPDF.TextNam, signdate.Date.Year.ToString()));
                                                                    await Task.Run(() => File.Copy(FileTMPPath, FileSignPath, true));
                                                                }
                                                            }
                                                            catch
                                                            {

                                                            }
                                                        }

                                                        // Kiểm tra, có tồn tại điểm cần ký, thì thực hiện copy file và thêm chữ ký số
                                                        int count = 0;
                                                        // After the inserts, the marker search, marker
                                                        // removal and signing run as in SIGNPDFVANTHU on the
                                                        // updated received file.
                                                        var returnPagePointFound = await Task.Run(() => pDF.GetListPagePointFounds(FileSignPath, sign.TextToFind));
                                                        if (returnPagePointFound.PagePointFounds.Count() > 0)
                                                        {
                                                            var returnDelete = pDF.DeleteTextFromListPagePointFounds(FileSignPath, returnPagePointFound, sign.TextToFind);
                                                            Image image;
                                                            ResultFunc DecodeStringImageSign = encryptDecrypt.DecodeStringFromString(sign.ImageSignatureEncode);
                                                            if (DecodeStringImageSign.Result.Equals("OK"))
                                                            {
                                                                using (MemoryStream ms = new MemoryStream(DecodeStringImageSign.DecodeByte))
                                                                {
                                                                    image = new Bitmap(ms);
                                                                }

                                                                File.WriteAllBytes(FileTMPPath, returnDelete);

                                                                int pageCount = returnPagePointFound.PagePointFounds.Count;
                                                                int pointCount = 0;
                                                                for (int i = 0; i < pageCount; i++)
                                                                {
                                                                    pointCount = returnPagePointFound.PagePointFounds[i].Points.Count();
                                                                    for (int j = 0; j < pointCount; j++)
                                                                    {
                                                                        PdfSigner pdf = new PdfSigner(FileTMPPath, FileSignedPath, taskWait.Certificate);
                                                                        pdf.Location = sign.Location;
                                                                        pdf.SignatureAppearance = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                                                                        pdf.SignatureImage = image;
                                                                        pdf.TsaUrl = sign.TsaUrl;
                                                                        int X = (int)returnPagePointFound.PagePointFounds[i].Points[j].X;
                                                                        int Y = (int)returnPagePointFound.PagePointFounds[i].Points[j].Y;
                                                                        if (sign.ImageSubPercentSignWidth != 0)
                                                                        {
                                                                            X -= (sign.ImageSignWidth * sign.ImageSubPercentSignWidth / 100);
                                                                        }
                                                                        else
                                                                        {
                                                                            X -= (sign.ImageSignWidth * 70 / 100);
                                                                        }
                                                                        if (sign.ImageSubPercentSignHeight != 0)
                                                                        {
                                                                            Y -= (sign.ImageSignHeight * sign.ImageSubPercentSignHeight / 100);
                                                                        }
                                                                        int page = returnPagePointFound.PagePointFounds[i].Page;
                                                                        pdf.Sign(page, X, Y, sign.ImageSealWidth, sign.ImageSealHeight, 0);
                                                                        count++;

                                                                        if (i != (pageCount - 1))
                                                                        {
                                                                            File.Copy(FileSignedPath, FileTMPPath, true);
                                                                        }
                                                                        else
                                                                        {
                                                                            if (j != (pointCount - 1))
                                                                            {
                                                                                File.Copy(FileSignedPath, FileTMPPath, true);
                                                                            }
                                                                            else
                                                                            {
                                                                                File.Delete(FileTMPPath);
                                                                            }
                                                                        }
                                                                    }
                                                                }


                                                                // Kiểm tra, nếu ký thành công thì convert sang array base64 để gửi về máy chủ Ký Số 
                                                                if (count > 0)
                                                                {
                                                                    byte[] byteFileSigned = File.ReadAllBytes(FileSignedPath);

                                                                    ResultFunc EncodeStringFileSigned = encryptDecrypt.EncodeStringFromByte(byteFileSigned);
                                                                    if (EncodeStringFileSigned.Result.Equals("OK"))
                                                                    {
                                                                        sign.Result = "OK";
                                                                        sign.Description = "Đã ký thành công";
                                                                        sign.FileSignedEncode = EncodeStringFileSigned.EncodeString;
                                                                    }
                                                                    else
                                                                    {
                                                                        sign.Result = "ERROR";
                                                                        sign.Description = EncodeStringFileSigned.Description;
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    sign.Result = "ERROR";
                                                                    sign.Description = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf " + sign.TextToFind;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                sign.Result = "ERROR";
                                                                sign.Description = DecodeStringImageSign.Description;
                                                            }

                                                        }
                                                        else
                                                        {
                                                            sign.Result = "ERROR";
                                                            sign.Description = "Vui lòng xác định vị trí đặt chữ ký số bằng việc thêm chuỗi sau vào file pdf " + sign.TextToFind;
                                                        }
                                                    }

                                                    sign.FileSignEncode = null;
                                                    sign.ImageSignatureEncode = null;

                                                    string jsonReturn = JsonConvert.SerializeObject(sign);
                                                    encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                }
                                                else
                                                {
                                                    string jsonReturn = JsonConvert.SerializeObject(sign);
                                                    encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                                                }
                                                DeleteFileInFolder(CurrentDirSoVanThu);
                                                break;
                                            }
                                        default:
                                            // An unknown StatusSend still gets a JSON reply, with
                                            // the payload fields cleared, Result "ERROR" and
                                            // Description "Received!".
                                            sign.FileSignEncode = null;
                                            sign.ImageSignatureEncode = null;
                                            sign.CertificateObjectEncode = null;
                                            sign.Result = "ERROR";
                                            sign.Description = "Received!";
                                            string jsonReturnError = JsonConvert.SerializeObject(sign);
                                            encodedReturn = encryptDecrypt.Base64Encode(jsonReturnError) + "$";
                                            break;
                                    }
                                    sign = null;
                                }
                            }
                            else
                            {
                                // A request that is not base64 is plain text: exactly
                                // "GETCERITIFICATE" returns the encoded certificate, or the error
                                // text, as plain text ending in "$"; anything else gets
                                // "Received!$".
                                if (dataFromClient.Equals("GETCERITIFICATE"))
                                {
                                    this.Invoke(DelegateTeste_ModifyText, new object[] { "Please wait --> Getting certificate..." });
                                    ResultObject taskWait = await Task.Run(() => GetCertificate());
                                    if (!taskWait.Result.Equals("OK"))
                                    {
                                        encodedReturn = taskWait.Result + "$";
                                    }
                                    else
                                    {
                                        encodedReturn = taskWait.CertificateObjectEncode + "$";
                                    }
                                }
                                else
                                {
                                    encodedReturn = "Received!$";
                                }
                            }

                            encryptDecrypt = null;
                        }
                        Byte[] sendBytes;
                        // Browser replies are cut into pieces of at most 60000 characters, each
                        // sent as its own final text frame, so the page receives several messages
                        // and joins them up to the closing "$". Example: 130000 characters go out
                        // as 60000, 60000 and 10000.
                        if (isCallFromBrowser)
                        {
                            while (true)
                            {
                                int encodedReturnLength = encodedReturn.Length;
                                int LengthLimitSend = 60000;
                                if (encodedReturnLength <= LengthLimitSend)
                                {
                                    sendBytes = EncodeMessageToSend(encodedReturn);
                                    networkStream.Write(sendBytes, 0, sendBytes.Length);
                                    networkStream.Flush();
                                    break;
                                }
                                else
                                {
                                    string encodedReturnSplitToSend = encodedReturn.Substring(0, LengthLimitSend);
                                    encodedReturn = encodedReturn.Substring(LengthLimitSend);
                                    encodedReturnLength = encodedReturn.Length;

                                    sendBytes = EncodeMessageToSend(encodedReturnSplitToSend);
                                    networkStream.Write(sendBytes, 0, sendBytes.Length);
                                    networkStream.Flush();
                                }
                            }
                        }
                        else
                        {
                            // Plain clients get the UTF-8 bytes with no framing; the "$" at the
                            // end marks where the reply stops.
                            sendBytes = Encoding.UTF8.GetBytes(encodedReturn);
                            networkStream.Write(sendBytes, 0, sendBytes.Length);
                            networkStream.Flush();
                        }


                        // After a reply the listener stops and the stream is closed, which also
                        // closes the client socket; the next pass then fails in GetStream and the
                        // catch block starts the listener again and waits for a new client, so
                        // each connection carries one request after any handshake.
                        this.ServerListener.Stop();
                        networkStream.Close();
                        GC.Collect();

                        // Each new connection starts as a plain client until it sends a handshake.
                        isCallFromBrowser = false;
                    }
                    bytesFrom = null;
                }
                catch (Exception ex)
                {
                    // Log.txt in the current directory is rewritten with the message each time, so
                    // it holds only the latest error.
                    File.WriteAllText(Directory.GetCurrentDirectory() + "\\Log.txt", ex.Message);
                    // A client that is still connected gets an error reply in the form it expects:
                    // base64 SignObject JSON if the last request decoded as base64, the plain
                    // message otherwise, both ending in "$" and framed as in the normal path.
                    if (clientSocket.Connected)
                    {
                        NetworkStream networkStream = clientSocket.GetStream();
                        string encodedReturn;
                        if (isBase64)
                        {
                            SignObject sign = new SignObject();
                            // The error reply is a fresh SignObject, so none of the request's
                            // fields come back, only Result "ERROR" and the exception message.
                            sign.FileSignEncode = null;
                            sign.ImageSignatureEncode = null;
                            sign.CertificateObjectEncode = null;
                            sign.Result = "ERROR";
                            sign.Description = ex.Message;
                            string jsonReturn = JsonConvert.SerializeObject(sign);
                            CSEncryptDecrypt encryptDecrypt = new CSEncryptDecrypt();
                            encodedReturn = encryptDecrypt.Base64Encode(jsonReturn) + "$";
                        }
                        else
                        {
                            encodedReturn = ex.Message + "$";
                        }

                        Byte[] sendBytes;
                        if (isCallFromBrowser)
                        {
                            while (true)
                            {
                                int encodedReturnLength = encodedReturn.Length;
                                int LengthLimitSend = 60000;
                                if (encodedReturnLength <= LengthLimitSend)
                                {
                                    sendBytes = EncodeMessageToSend(encodedReturn);
                                    networkStream.Write(sendBytes, 0, sendBytes.Length);
                                    networkStream.Flush();
                                    break;
                                }
                                else
                                {
                                    string encodedReturnSplitToSend = encodedReturn.Substring(0, LengthLimitSend);
                                    encodedReturn = encodedReturn.Substring(LengthLimitSend);
                                    encodedReturnLength = encodedReturn.Length;

                                    sendBytes = EncodeMessageToSend(encodedReturnSplitToSend);
                                    networkStream.Write(sendBytes, 0, sendBytes.Length);
                                    networkStream.Flush();
                                }
                            }
                        }
                        else
                        {
                            sendBytes = Encoding.UTF8.GetBytes(encodedReturn);
                            networkStream.Write(sendBytes, 0, sendBytes.Length);
                            networkStream.Flush();
                        }

                        networkStream.Close();
                        GC.Collect();

                        isCallFromBrowser = false;
                    }
                    // The status line shows the exception message until the listener is back and
                    // waiting for a new client.
                    this.Invoke(DelegateTeste_ModifyText, new object[] { ex.Message });
                    this.ServerListener.Stop();
                    // The old client is closed before the listener starts again; AcceptTcpClient
                    // then blocks this pool thread until a new client connects, and the loop
                    // resumes with it.
                    this.clientSocket.Close();
                    this.ServerListener.Start();
                    this.Invoke(DelegateTeste_ModifyText, new object[] { "Server waiting connections!" });
                    this.clientSocket = ServerListener.AcceptTcpClient();
                    this.Invoke(DelegateTeste_ModifyText, new object[] { "Server ready!" });
                }
            }
            // Reached only after isStop ends the loop; clearing _server lets a later StartServer
            // call host the web app and listen again.
            _server.Dispose();
            _server = null;
        }

        /// <summary>
        /// Joins a file name to a folder and refuses any result outside it. The folder is made
        /// absolute and given a trailing separator, so a sibling such as "TMP2" cannot pass the
        /// prefix test for "TMP".
        /// </summary>
        private static string BuildPathInFolder(string dir, string fileName)
        {
            string folder = Path.GetFullPath(dir);
            if (!folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                folder += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(folder, fileName));
            // Rejected cases: a name with ".." that climbs out, a rooted name, which Path.Combine
            // returns unchanged, and an empty name, which resolves to the folder itself. Example:
            // with a folder ending in TMP, "..\x.pdf" resolves beside TMP and throws
            // UnauthorizedAccessException. The prefix test ignores letter case.
            if (!fullPath.StartsWith(folder, StringComparison.OrdinalIgnoreCase) || fullPath.Length == folder.Length)
            {
                throw new UnauthorizedAccessException("Invalid file name: " + fileName);
            }
            return fullPath;
        }

        /// <summary>
        /// Lets the user pick one certificate from the current user's personal store and returns it
        /// serialized with BinaryFormatter and encoded by EncodeStringFromByte. It is async with no
        /// await, so it runs start to finish on the calling thread, here a pool thread from
        /// Task.Run.
        /// </summary>
        private async Task<ResultObject> GetCertificate()
        {
            ResultObject result = new ResultObject();
            try
            {
                X509Certificate2Collection keyStore = new X509Certificate2Collection();
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                keyStore.AddRange(store.Certificates);
                store.Close();
                // SelectFromCollection shows a modal picker; when the user cancels, the returned
                // collection is empty and [0] throws ArgumentOutOfRangeException, which the catch
                // turns into a prompt to choose a certificate.
                X509Certificate2 cert = X509Certificate2UI.SelectFromCollection(keyStore, "Chọn chứng thư số ký", "Chứng thư số ký", X509SelectionFlag.SingleSelection)[0];

                byte[] byteResult = SerializeToByteArray(cert);
                CSEncryptDecrypt encryptDecrypt = new CSEncryptDecrypt();
                ResultFunc EncodeString = encryptDecrypt.EncodeStringFromByte(byteResult);

                result.CertificateObjectEncode = EncodeString.EncodeString;
                GC.Collect();
                result.Result = "OK";
                return result;
            }
            catch (Exception ex)
            {
                result.CertificateObjectEncode = null;
                // The cancel case is recognized by the upper-cased message containing "INDEX WAS
                // OUT OF RANGE"; any other exception passes its message through as Result.
                if (ex.Message.ToUpper().Contains("INDEX WAS OUT OF RANGE"))
                {
                    result.Result = "Vui lòng chọn chứng thư số";
                }
                else
                {
                    result.Result = ex.Message;
                }

                return result;
            }
        }

        /// <summary>
        /// Same picker as GetCertificate, but it also returns the X509Certificate2 itself for
        /// PdfSigner and checks it against the serial the request expects; it only selects and
        /// checks, and the signing is done by the callers.
        /// </summary>
        private async Task<ResultObject> GetAndSignCertificate(string serialnumber)
        {
            ResultObject result = new ResultObject();
            try
            {
                X509Certificate2Collection keyStore = new X509Certificate2Collection();
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                keyStore.AddRange(store.Certificates);
                store.Close();
                X509Certificate2 cert = X509Certificate2UI.SelectFromCollection(keyStore, "Chọn chứng thư số ký", "Chứng thư số ký", X509SelectionFlag.SingleSelection)[0];

                // An empty serial accepts any choice; otherwise the serials are compared without
                // regard to letter case. Example: "0a1b" matches a certificate whose SerialNumber
                // is "0A1B".
                if (string.IsNullOrEmpty(serialnumber) || cert.SerialNumber.ToUpper().Equals(serialnumber.ToUpper()))
                {
                    result.Certificate = cert;
                    byte[] byteResult = SerializeToByteArray(cert);
                    CSEncryptDecrypt encryptDecrypt = new CSEncryptDecrypt();
                    ResultFunc EncodeString = encryptDecrypt.EncodeStringFromByte(byteResult);
                    result.CertificateObjectEncode = EncodeString.EncodeString;
                    encryptDecrypt = null;
                    GC.Collect();
                    result.Result = "OK";
                }
                else
                {
                    // A wrong choice returns a message asking for the certificate set up in the
                    // account, with no certificate attached, and the callers send it back as an
                    // "ERROR" Description.
                    result.CertificateObjectEncode = null;
                    result.Result = "Vui lòng chọn đúng chứng thư số đã thiết lập trong tài khoản.";
                }

                return result;
            }
            catch (Exception ex)
            {
                result.Certificate = null;
                if (ex.Message.ToUpper().Contains("INDEX WAS OUT OF RANGE"))
                {
                    result.Result = "Vui lòng chọn chứng thư số";
                }
                else
                {
                    result.Result = ex.Message;
                }
                return result;
            }
        }

        /// <summary>
        /// BinaryFormatter handles only types marked serializable; a null input gives null rather
        /// than an exception.
        /// </summary>
        public byte[] SerializeToByteArray(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The bytes are written into the stream and it is rewound to 0 before reading, since
        /// BinaryFormatter reads from the current position; the cast throws InvalidCastException
        /// when the stored object is not a T, and null input gives null.
        /// </summary>
        public T Deserialize<T>(byte[] byteArray) where T : class
        {
            if (byteArray == null)
            {
                return null;
            }
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                ms.Write(byteArray, 0, byteArray.Length);
                ms.Seek(0, SeekOrigin.Begin);
                return (T)bf.Deserialize(ms);
            }
        }


        /// <summary>
        /// Xóa file trước ngày hiện tại
        /// </summary>
        private void DeleteFileInFolder(string dir)
        {
            try
            {
                // Only dates are compared: a file written yesterday is 1 day old and kept, one
                // written two days ago is deleted. Only files directly in the folder are checked,
                // and the first error, such as a file still in use, ends the sweep silently.
                var folder = new DirectoryInfo(dir);

                FileInfo[] fileInfos = folder.GetFiles();                               // Lấy danh sách các file theo phương thức định nghĩa
                foreach (FileInfo file in fileInfos)                                    // for từng file một
                {
                    TimeSpan FolderAge = DateTime.Now.Date - file.LastWriteTime.Date;   // Tính thời gian chênh lệch giữa thời điểm hiện tại và thời điểm có hiệu lực của file
                    if (FolderAge.Days > 1)                                             // Nếu file đó có thời gian có thời gian lớn hơn khoảng thời gian định nghĩa
                    {
                        file.Delete();                                                  // Xóa file đó đi
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Watchdog run every second once started. It does nothing before the first Load, while
        /// isStop is null, and when the server should run and the thread field is empty it builds
        /// and starts a new server thread; exceptions are swallowed.
        /// </summary>
        private void timerCheck_Tick(object sender, EventArgs e)
        {
            try
            {
                if (!isStop.HasValue)
                {
                    return;
                }
                if (isStop == false)
                {
                    if (this.ThreadingServer == null)
                    {
                        this.ThreadingServer = new Thread(new ThreadStart(this.StartServer));
                        this.ThreadingServer.IsBackground = true;
                        this.ThreadingServer.Start();
                    }
                    else
                    {
                        if (!this.ThreadingServer.IsAlive)
                        {
                            this.ThreadingServer.Start();
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Brings the form back from the tray: normal window state first, then the taskbar button;
        /// a failure is appended to a log under LogError named after this handler.
        /// </summary>
        private void restoreToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (WindowState != FormWindowState.Normal) this.WindowState = FormWindowState.Normal;

                if (ShowInTaskbar != true) this.ShowInTaskbar = true;
            }
            catch (Exception Ex)
            {
                // WriteErrorLog opens its file with StreamWriter, which throws when LogError is
                // missing, so the folder is created first.
                if (!Directory.Exists(Directory.GetCurrentDirectory() + "\\LogError"))
                    Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\LogError");
                WriteErrorLog(DateTime.Now + " --> " + Ex.Message + "\n", DateTime.Now.ToString("ddMMyyyy"), "restoreToolStripMenuItem_Click");
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // isExit must be set before Application.Exit, which raises FormClosing; otherwise that
            // handler would cancel the close and only minimize.
            this.isExit = true;
            Application.Exit();
        }

        private void WriteErrorLog(string line, string date, string process)
        {
            // The file name is the process name plus ".Error", or just "Error" when no process is
            // given, followed by the date text. Example: process "UpdateProcess_Resize" with a
            // ddMMyyyy date gives LogError\UpdateProcess_Resize.Error followed by that date and
            // ".txt", one file per handler per day.
            string OutputLogFolder = Directory.GetCurrentDirectory() + "\\LogError\\" + (String.IsNullOrEmpty(process) ? "Error" : process + ".Error") + date + ".txt";
            // The writer appends, so every error of the same handler on the same day lands in the
            // same file.
            using (StreamWriter sw = new StreamWriter(OutputLogFolder, true))
            {
                sw.Write(line);
                sw.Close();
            }
        }

        /// <summary>
        /// When minimized, the taskbar button is removed and the tray icon shows its balloon with a
        /// 1000 ms timeout, so a minimized form lives only in the tray.
        /// </summary>
        private void frmServerMain_Resize(object sender, EventArgs e)
        {
            try
            {
                if (this.WindowState == FormWindowState.Minimized)
                {
                    if (this.ShowInTaskbar == true) ShowInTaskbar = false;

                    // show
                    notifyIconServerCertificate.Visible = true;
                    notifyIconServerCertificate.ShowBalloonTip(1000);
                }
            }
            catch (Exception Ex)
            {
                if (!Directory.Exists(Directory.GetCurrentDirectory() + "\\LogError"))
                    Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\LogError");
                WriteErrorLog(DateTime.Now + " --> " + Ex.Message + "\n", DateTime.Now.ToString("ddMMyyyy"), "UpdateProcess_Resize");
            }
        }

        /// <summary>
        /// Same restore steps as the Restore menu item, run by double-clicking the tray icon;
        /// errors go to a log named after this handler.
        /// </summary>
        private void notifyIconServerCertificate_DoubleClick(object sender, EventArgs e)
        {
            try
            {
                if (WindowState != FormWindowState.Normal) this.WindowState = FormWindowState.Normal;

                if (ShowInTaskbar != true) this.ShowInTaskbar = true;
            }
            catch (Exception Ex)
            {
                if (!Directory.Exists(Directory.GetCurrentDirectory() + "\\LogError"))
                    Directory.CreateDirectory(Directory.GetCurrentDirectory() + "\\LogError");
                WriteErrorLog(DateTime.Now + " --> " + Ex.Message + "\n", DateTime.Now.ToString("ddMMyyyy"), "notifyIcon_UpdateProcess_DoubleClick");
            }
        }

        /// <summary>
        /// Closing the window is turned into minimizing to the tray unless Exit set isExit, so the
        /// server goes on running.
        /// </summary>
        private void frmServerMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!isExit)
            {
                e.Cancel = true;
                WindowState = FormWindowState.Minimized;
            }
        }

        /// <summary>
        /// F10 switches tableLayoutPanelMain on and off, undoing the disable done in
        /// bwAutoStart_DoWork.
        /// </summary>
        private void frmServerMain_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F10)
            {
                setF10Key();
            }
        }
        /// <summary>
        /// Flips Enabled on the panel that holds every visible control, so one call disables the
        /// form body and the next enables it.
        /// </summary>
        public void setF10Key()
        {
            if (tableLayoutPanelMain.Enabled)
            {
                tableLayoutPanelMain.Enabled = false;
            }
            else
            {
                tableLayoutPanelMain.Enabled = true;
            }
        }

        /// <summary>
        /// WebSocket opcodes for GetFrameFromString, which adds 128 for the final-fragment bit.
        /// Example: Text gives 129, Ping 137, Pong 138.
        /// </summary>
        public enum EOpcodeType : int
        {
            Fragment = 0,
            Text = 1,
            Binary = 2,
            ClosedConnection = 8,
            Ping = 9,
            Pong = 10,
        }
    }
}
