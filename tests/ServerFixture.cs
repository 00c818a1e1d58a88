using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ServerAppCertificate;

namespace Security.Tests
{
    /// <summary>
    /// Runs the server's window as its Main does, on an STA thread of its own, with a test certificate in a
    /// CurrentUser My store of the test's own, and talks to it as a client would.
    /// </summary>
    public sealed class ServerFixture
    {
        public const string Waiting = "Server waiting connections!";
        public const string PickerTitle = "Chọn chứng thư số ký";

        public ServerFixture()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N")));
            Certificate = new X509Certificate2(File.ReadAllBytes("TestCertificate.pem"));
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(Certificate);
            store.Close();

            UiThread = new Thread(() =>
            {
                Form = new frmServerMain();
                UiContext = SynchronizationContext.Current;
                Application.Run(Form);
            });
            UiThread.SetApartmentState(ApartmentState.STA);
            UiThread.IsBackground = true;
            UiThread.Start();
            WaitFor(() => Form != null && Form.IsHandleCreated && Status == Waiting);
        }

        public X509Certificate2 Certificate { get; }
        public Thread UiThread { get; }
        public SynchronizationContext UiContext { get; private set; }
        public frmServerMain Form { get; private set; }
        public string Status => Control("lbStatus").Text;

        public Control Control(string name)
        {
            return Form.Controls.Find(name, true).Single();
        }

        public static T WaitFor<T>(Func<T> probe, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                T value = probe();
                if (!Equals(value, default(T)))
                {
                    return value;
                }
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("Nothing came within " + seconds + " s.");
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Connects, retrying while the server reopens its listener after a reply.
        /// </summary>
        public TcpClient Connect()
        {
            return WaitFor(() =>
            {
                TcpClient client = new TcpClient();
                try
                {
                    client.Connect("127.0.0.1", 19284);
                    return client;
                }
                catch (SocketException)
                {
                    client.Close();
                    return null;
                }
            });
        }

        /// <summary>
        /// Sends one raw request, in two halves with a pause between them when asked, and reads the reply
        /// up to its closing "$" (or until the server closes), then waits until the server listens again,
        /// unless told not to.
        /// </summary>
        public string Send(string request, bool waitForListener = true, int pauseHalfway = 0)
        {
            string reply = "";
            using (TcpClient client = Connect())
            {
                NetworkStream stream = client.GetStream();
                byte[] bytes = Encoding.UTF8.GetBytes(request);
                Write(stream, bytes, pauseHalfway);
                byte[] buffer = new byte[65536];
                int read;
                while (!reply.EndsWith("$") && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    reply += Encoding.UTF8.GetString(buffer, 0, read);
                }
            }
            if (waitForListener)
            {
                WaitFor(() => Status == Waiting);
            }
            return reply;
        }

        /// <summary>
        /// Writes the bytes, in two halves with a pause between them when asked.
        /// </summary>
        public static void Write(NetworkStream stream, byte[] bytes, int pauseHalfway)
        {
            int half = pauseHalfway > 0 ? bytes.Length / 2 : bytes.Length;
            stream.Write(bytes, 0, half);
            Thread.Sleep(pauseHalfway);
            stream.Write(bytes, half, bytes.Length - half);
        }

        /// <summary>
        /// Presses OK or Cancel on the certificate picker once it is shown.
        /// </summary>
        public void AnswerPicker(string button)
        {
            Form dialog = WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == PickerTitle && f.Visible && f.IsHandleCreated));
            dialog.Invoke(new Action(() => FindButton(dialog, button).PerformClick()));
            WaitFor(() => !Application.OpenForms.Cast<Form>().Contains(dialog));
        }

        private static Button FindButton(Control parent, string text)
        {
            foreach (Control child in parent.Controls)
            {
                Button found = child as Button;
                if (found != null && found.Text == text)
                {
                    return found;
                }
                found = FindButton(child, text);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
