// Stand-in for Microsoft.Data.ConnectionUI, the data connection dialog of Visual Studio, which no
// package registry serves. It holds only what DBTools calls: a small dialog with the connection
// string in an editable text box, and a configuration that keeps the last string in a file.
using System;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.Data.ConnectionUI
{
    public class DataConnectionDialog : Form
    {
        private TextBox connectionStringBox = new TextBox();
        private Label titleLabel = new Label();

        public DataConnectionDialog()
        {
            Width = 620;
            Height = 150;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            titleLabel.SetBounds(10, 10, 590, 20);
            connectionStringBox.Name = "connectionString";
            connectionStringBox.SetBounds(10, 35, 590, 20);
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.SetBounds(430, 70, 80, 25);
            Button cancel = new Button { Text = "Anuluj", DialogResult = DialogResult.Cancel };
            cancel.SetBounds(520, 70, 80, 25);
            Controls.AddRange(new Control[] { titleLabel, connectionStringBox, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string Title
        {
            get { return titleLabel.Text; }
            set { titleLabel.Text = value; }
        }

        public string ConnectionString
        {
            get { return connectionStringBox.Text; }
            set { connectionStringBox.Text = value; }
        }

        public static DialogResult Show(DataConnectionDialog dialog)
        {
            return dialog.ShowDialog();
        }
    }

    /// <summary>
    /// Keeps the dialog's last connection string in a file in the given folder (null: the
    /// program's folder).
    /// </summary>
    public class DataConnectionConfiguration
    {
        private string file;

        public DataConnectionConfiguration(string path)
        {
            file = Path.Combine(path ?? AppDomain.CurrentDomain.BaseDirectory, "DataConnection.config");
        }

        public void LoadConfiguration(DataConnectionDialog dialog)
        {
            if (File.Exists(file))
                dialog.ConnectionString = File.ReadAllText(file);
        }

        public void SaveConfiguration(DataConnectionDialog dialog)
        {
            File.WriteAllText(file, dialog.ConnectionString);
        }
    }
}
