/*
 * Builds the main window in code: a bordered panel draws the tank through a Wanna object and hosts
 * the movable Wozek carriage, and a column of controls to its right connects the drive bus and
 * shows the shared DriveController.IC in a property grid. The panel and the carriage take their
 * sizes from the Wanna's pixel dimensions, so the Wanna must exist before that layout is computed.
 * The connect button scans the typed port, starts polling and refreshes the grid, and the database
 * button asks DBTools for a connection.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using VelocimetrADV.DataBase;
using VelocimetrADV.Drive;

namespace VelocimetrADV
{
    /// <summary>
    /// Main window: the tank with its carriage, the connection to the drives and their properties.
    /// </summary>
    public class MainForm : Form
    {
        Panel panelWanna = new Panel();
        Wanna wanna;
        Wozek wozek = new Wozek("wozek1");
        TextBox textBoxPort = new TextBox();
        Label labelNapedy = new Label();
        PropertyGrid propertyGrid = new PropertyGrid();

        public MainForm()
        {
            this.Text = "VelocimetrADV";

            // The Wanna draws through the panel's Graphics and sizes itself from it, so it is
            // built before the panel size and carriage limits below are set.
            wanna = new Wanna(panelWanna.CreateGraphics());
            panelWanna.Location = new Point(10, 10);
            // Room beyond the tank for the lower right label.
            panelWanna.Size = new Size(wanna.Width_PIX + 100, wanna.Height_PIX + 40);
            panelWanna.BorderStyle = BorderStyle.FixedSingle;
            panelWanna.Paint += new PaintEventHandler(wanna._Paint);
            panelWanna.Controls.Add(wozek);
            // The carriage limits equal the tank's pixel size, so it cannot be dragged outside the
            // drawn tank; it starts centred horizontally near the top.
            wozek.MaxPosX = wanna.Width_PIX;
            wozek.MaxPosY = wanna.Height_PIX;
            wozek.Left = wanna.Width_PIX / 2;
            wozek.Top = 30;

            // The other controls form a column starting 10 pixels right of the panel.
            int x = panelWanna.Right + 10;
            Label labelPort = new Label();
            labelPort.Text = "Port:";
            labelPort.SetBounds(x, 14, 40, 20);
            textBoxPort.SetBounds(x + 40, 10, 160, 20);
            Button buttonPolacz = new Button();
            buttonPolacz.Text = "Połącz";
            buttonPolacz.SetBounds(x + 210, 8, 90, 25);
            buttonPolacz.Click += new EventHandler(buttonPolacz_Click);
            labelNapedy.SetBounds(x, 40, 300, 20);
            Button buttonBaza = new Button();
            buttonBaza.Text = "Baza danych";
            buttonBaza.SetBounds(x, 62, 120, 25);
            buttonBaza.Click += new EventHandler(buttonBaza_Click);
            // With top 95 and height Height − 85, the grid's bottom is Height + 10, which lines up
            // with the panel's bottom edge, since the panel starts at y = 10.
            propertyGrid.SetBounds(x, 95, 300, panelWanna.Height - 85);
            propertyGrid.SelectedObject = DriveController.IC;

            this.Controls.AddRange(new Control[] { panelWanna, labelPort, textBoxPort, buttonPolacz, labelNapedy, buttonBaza, propertyGrid });
            this.ClientSize = new Size(x + 310, panelWanna.Bottom + 10);
        }

        void buttonPolacz_Click(object sender, EventArgs e)
        {
            // InitModbus returns how many drives answered; polling starts only after the scan, and
            // Refresh makes the grid show the controller's new drive list.
            int found = DriveController.IC.InitModbus(textBoxPort.Text);
            DriveController.IC.StartThread();
            labelNapedy.Text = "Znalezione napędy: " + found;
            propertyGrid.Refresh();
        }

        void buttonBaza_Click(object sender, EventArgs e)
        {
            DBTools.Instance.GetDBConnection(false);
        }
    }
}
