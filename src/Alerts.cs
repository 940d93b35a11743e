/*
 * Lets an operator broadcast the AlertContent text to online users. The constructor fills the
 * Options box and a label-to-number map in step, and the click handler turns the chosen label into
 * the number it passes to SendAlert, skipping users at or below the rank cutoff.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Blizzard.HabboHotel.Users;

namespace Blizzard
{
    public partial class Alerts : Form
    {
        /// <summary>
        /// Static, so every Alerts instance shares it, and each new instance's constructor replaces
        /// it with a fresh map.
        /// </summary>
        static Dictionary<string, int> RegisterAlerts;
       
        public Alerts()
        {
            RegisterAlerts = new Dictionary<string, int>();
            InitializeComponent();

            Options.Items.Add("Alerta a Salas");
            RegisterAlerts.Add("Alerta a Salas", 0);

            Options.Items.Add("Alerta Larga");
            RegisterAlerts.Add("Alerta Larga", 1);

            Options.Items.Add("Alerta Normal");
            RegisterAlerts.Add("Alerta Normal", 2);

            Options.Items.Add("Alerta MOD");
            RegisterAlerts.Add("Alerta MOD", 3);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            if (Options.SelectedItem == null)
                return;

            // Only users with a rank above this value receive the alert: 0 lets ranks 1 and up
            // through, 3 lets ranks 4 and up through.
            int Range = 0;
            if (OnlyStaff.Checked)
                Range = 3;

            foreach (KeyValuePair<int, Habbo> OnlineUser in StaticGame.VirtualUser) 
            {
                Habbo Habbo = OnlineUser.Value;

                if (Habbo.Rank > Range)
                {
                    string AlertMessage = "Alerta General: ";
                    if (OnlyStaff.Checked)
                        AlertMessage += "(Solo Staffs)";

                    AlertMessage += "\n\n" + AlertContent.Text;
                    Habbo.SendAlert(AlertMessage, RegisterAlerts[Options.SelectedItem.ToString()]);
                }
            }
        }
    }
}
