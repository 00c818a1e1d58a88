// Stand-in for the Windows certificate picker, X509Certificate2UI of System.Security.dll, whose Mono
// version throws NotImplementedException. A small modal dialog: the title and message it is given,
// the collection's certificates in a list, OK and Cancel. The pick comes back as a certificate that
// BinaryFormatter serializes in the shape .NET Framework writes, which Mono cannot do for its own.
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
    public enum X509SelectionFlag
    {
        SingleSelection
    }

    public static class X509Certificate2UI
    {
        public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates, string title, string message, X509SelectionFlag selectionFlag)
        {
            X509Certificate2Collection selected = new X509Certificate2Collection();
            using (Form dialog = new Form())
            {
                ListBox list = new ListBox { Dock = DockStyle.Fill };
                foreach (X509Certificate2 certificate in certificates)
                {
                    list.Items.Add(certificate.Subject + " (" + certificate.SerialNumber + ")");
                }
                if (list.Items.Count > 0)
                {
                    list.SelectedIndex = 0;
                }
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
                buttons.Controls.AddRange(new Control[] { cancel, ok });
                dialog.Controls.AddRange(new Control[] { list, buttons, new Label { Text = message, Dock = DockStyle.Top } });
                dialog.Text = title;
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                dialog.StartPosition = FormStartPosition.CenterScreen;
                if (dialog.ShowDialog() == DialogResult.OK && list.SelectedIndex >= 0)
                {
                    selected.Add(new SerializableCertificate(certificates[list.SelectedIndex]));
                }
            }
            return selected;
        }

        [Serializable]
        private class SerializableCertificate : X509Certificate2, ISerializable
        {
            public SerializableCertificate(X509Certificate2 certificate) : base(certificate)
            {
            }

            void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.SetType(typeof(X509Certificate2));
                info.AddValue("RawData", RawData);
            }
        }
    }
}
