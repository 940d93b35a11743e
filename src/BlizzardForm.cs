/*
 * The window hands itself to BlizzardSystem and starts the server from settings.ini beside the
 * executable, and closing it ends the server. Log text and the user count can come from any thread
 * and are passed to the window's thread with BeginInvoke.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Blizzard.Environments;

namespace Blizzard
{
    /// <summary>
    /// The server's control window: the log, the command box, the connected users and the Alerts
    /// and Licence Management windows. Loading it starts the server and closing it ends it.
    /// </summary>
    public partial class BlizzardForm : Form
    {
        public BlizzardForm()
        {
            InitializeComponent();
        }

        private void BlizzardForm_Load(object sender, EventArgs e)
        {
            // Set before InitServer so that the messages written while the server starts reach the
            // log.
            BlizzardSystem.Form = this;
            try
            {
                BlizzardSystem.InitServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.ini"));
            }
            catch (Exception Exception)
            {
                // A failed start leaves the window open with the error in the log.
                BlizzardSystem.WriteLine("Error al iniciar el servidor: " + Exception.ToString());
            }
        }

        private void BlizzardForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            BlizzardSystem.EndServer();
            // Cleared after the end, so later BlizzardSystem.WriteLine calls write only to the
            // console.
            BlizzardSystem.Form = null;
        }

        /// <summary>
        /// Appends text to the log. Safe to call from any thread.
        /// </summary>
        internal void Write(string Text)
        {
            // Text that arrives after the window is gone is dropped.
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                // BeginInvoke queues the call and returns at once, so the writing thread does not
                // wait for the window.
                BeginInvoke(new Action<string>(Write), Text);
                return;
            }
            Log.AppendText(Text);
        }

        internal void WriteLine(string Line)
        {
            Write(Line + Environment.NewLine);
        }

        internal void UpdateUsersConnected(int Count)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<int>(UpdateUsersConnected), Count);
                return;
            }
            UsersConnected.Text = "Usuarios conectados: " + Count;
        }

        private void Command_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Enter)
                return;
            new CommandProcessor().ProcessCommand(this, Command.Text);
            Command.Clear();
            // The Enter key is not passed on to the text box.
            e.SuppressKeyPress = true;
        }

        private void OpenAlerts_Click(object sender, EventArgs e)
        {
            new Alerts().Show();
        }

        private void OpenLicences_Click(object sender, EventArgs e)
        {
            new Manage_Licences().Show();
        }
    }
}
