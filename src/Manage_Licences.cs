/*
 * When built, the form lays out its controls, reads every row of the serials table and lists each
 * row as a line showing its user, serial and licence type.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace Blizzard
{
    public partial class Manage_Licences : Form
    {
        public Manage_Licences()
        {
            InitializeComponent();
            // ReadDataRow yields one row, and its Table supplies all the rows of the result.
            DataRow MyRow = InternalSQL.ReadDataRow("SELECT * FROM serials");
            Licences.Items.Clear();
            foreach (DataRow Row in MyRow.Table.Rows)
            {
                // The (string) casts throw if user or serial is DBNull, while licensetype goes
                // through ToString.
                Licences.Items.Add("User: " + (string)Row["user"] + " [Serial: " + (string)Row["serial"] + ") [Type: " + Row["licensetype"].ToString() + "]");
            }
        }

        /// <summary>
        /// The designer wires this handler, but it is empty, so selecting an item does nothing.
        /// </summary>
        private void Licences_SelectedIndexChanged(object sender, EventArgs e)
        {

        }
    }
}
