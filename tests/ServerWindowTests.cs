/*
 * Tests that drive the shared running server window from outside it, marshalling each action onto
 * the form's UI thread through its synchronization context. Reflection reaches the protected key
 * handler, the tray icon's double-click handler and the private tray fields. Status strings on the
 * fixture are polled with WaitFor, because the window updates them asynchronously. The tests also
 * run the form's byte-array serialization and the console example against that same server.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ClientAppCertificate;
using Newtonsoft.Json;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The window's jobs, the form's serialization helpers and the client example, on the same
    /// running server. The window is driven on its own UI thread, as a user's input would be.
    /// </summary>
    public partial class ServerTests
    {
        private void OnUi(Action action)
        {
            // Send blocks until the delegate has run on the UI thread, so the assertion after each
            // OnUi call sees the finished effect.
            server.UiContext.Send(state => action(), null);
        }

        private void PressF10()
        {
            // OnKeyUp is protected on Control, so invoking it through reflection raises the form's
            // KeyUp handling as a real F10 release would.
            MethodInfo onKeyUp = typeof(Control).GetMethod("OnKeyUp", BindingFlags.Instance | BindingFlags.NonPublic);
            OnUi(() => onKeyUp.Invoke(server.Form, new object[] { new KeyEventArgs(Keys.F10) }));
        }

        [Fact]
        public void StatusFollowsTheServer()
        {
            Assert.Equal(ServerFixture.Waiting, server.Status);
            using (TcpClient client = server.Connect())
            {
                // The status changes only once the server has accepted the connection, so the
                // write below goes to a live session.
                ServerFixture.WaitFor(() => server.Status == "Server ready!");
                client.GetStream().Write(new byte[] { (byte)'h', (byte)'i', (byte)'!' }, 0, 3);
                // ReadByte returns an int, so the expected character is cast to int for the
                // comparison.
                Assert.Equal((int)'R', client.GetStream().ReadByte());
            }
            ServerFixture.WaitFor(() => server.Status == ServerFixture.Waiting);
        }

        [Fact]
        public void F10TogglesThePanelThatHoldsStartAndStop()
        {
            Control panel = server.Control("tableLayoutPanelMain");
            // Waiting for the disabled state first means two presses must end where they began.
            ServerFixture.WaitFor(() => !panel.Enabled);

            PressF10();
            Assert.True(panel.Enabled);

            PressF10();
            Assert.False(panel.Enabled);
        }

        [Fact]
        public void StopThenStartBringsTheServerBack()
        {
            PressF10();
            OnUi(() => ((Button)server.Control("btnStop")).PerformClick());
            Assert.Equal("Server is stopped", server.Status);
            Assert.Equal("Received!$", server.Send("hello", waitForListener: false));
            // Start is pressed only after the listener has released port 19283, so the restarted
            // server can bind it again.
            ServerFixture.WaitFor(() => PortIsFree(19283));

            OnUi(() => ((Button)server.Control("btnStart")).PerformClick());
            PressF10();

            Assert.Equal("Received!$", server.Send("hello"));
        }

        private static bool PortIsFree(int port)
        {
            // A loopback probe that binds succeeds only when nothing else holds the port.
            TcpListener probe = new TcpListener(System.Net.IPAddress.Loopback, port);
            try
            {
                probe.Start();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
            finally
            {
                // The probe is stopped on both paths, so checking does not itself keep the port
                // occupied.
                probe.Stop();
            }
        }

        [Fact]
        public void ClosingMinimizesToTheTrayAndRestoreOrDoubleClickBringsItBack()
        {
            BindingFlags field = BindingFlags.Instance | BindingFlags.NonPublic;
            // The tray menu and icon are private fields, so they are read by name through
            // reflection.
            ContextMenuStrip trayMenu = (ContextMenuStrip)server.Form.GetType().GetField("contextMenuStripServerCertificate", field).GetValue(server.Form);
            NotifyIcon trayIcon = (NotifyIcon)server.Form.GetType().GetField("notifyIconServerCertificate", field).GetValue(server.Form);

            OnUi(() => server.Form.Close());
            ServerFixture.WaitFor(() => server.Form.WindowState == FormWindowState.Minimized);
            // Close leaves the form minimized rather than disposed.
            Assert.False(server.Form.IsDisposed);

            OnUi(() => trayMenu.Items[0].PerformClick());
            ServerFixture.WaitFor(() => server.Form.WindowState == FormWindowState.Normal && server.Form.ShowInTaskbar);
            // Rechecking after a second catches any later change that would minimize the window
            // again.
            Thread.Sleep(1000);
            Assert.Equal(FormWindowState.Normal, server.Form.WindowState);

            OnUi(() => server.Form.Close());
            ServerFixture.WaitFor(() => server.Form.WindowState == FormWindowState.Minimized);
            OnUi(() => typeof(NotifyIcon).GetMethod("OnDoubleClick", field).Invoke(trayIcon, new object[] { EventArgs.Empty }));
            ServerFixture.WaitFor(() => server.Form.WindowState == FormWindowState.Normal);
            Assert.Equal(ServerFixture.Waiting, server.Status);
        }

        [Fact]
        public void SerializeToByteArrayThenDeserializeGivesTheObjectBack()
        {
            SignObject sign = new SignObject { StatusSend = "SIGNPDF", ImageSignWidth = 120, listPagePointFounds = "[]" };

            SignObject back = server.Form.Deserialize<SignObject>(server.Form.SerializeToByteArray(sign));

            // Comparing JSON text checks every serialized property by value instead of by
            // reference.
            Assert.Equal(JsonConvert.SerializeObject(sign), JsonConvert.SerializeObject(back));
        }

        [Fact]
        public async Task ExampleSendsOneRequestAndPrintsTheReply()
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured so the printed reply can be checked exactly, and the
            // finally block restores it for later tests.
            Console.SetOut(output);
            try
            {
                // Main runs on a background task because it waits for the server's reply while the
                // test answers the picker.
                Task<int> run = Task.Run(() => SignRequestExample.Program.Main(new[] { "Sample.pdf", "Signature.png", "SIGNPDF", "[sig]", server.Certificate.SerialNumber }));
                server.AnswerPicker("OK");
                Assert.Equal(2, await run);
            }
            finally
            {
                Console.SetOut(console);
            }
            ServerFixture.WaitFor(() => server.Status == ServerFixture.Waiting);

            Assert.Equal("Result: ERROR" + Environment.NewLine + "Description: " + PlaceSignature + "[sig]" + Environment.NewLine, output.ToString());
        }
    }
}
