namespace CodeReportsClientGui
{
    using System;
    using System.Data;
    using System.Windows.Forms;

    using DalteNex.Data;
    using DalteNex.GuiUtil;

    /// <summary>
    /// A window that lists rows of the report database and deletes the ones the user checks.
    /// DeleteConfigurations, DeleteBaselines and DeleteLabels give the queries.
    /// </summary>
    public abstract class DeleteScreen : System.Windows.Forms.Form
    {
        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.ListView listViewRows;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.Panel panelButtons;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.Button buttonDelete;

        /// <summary>Native .NET GUI Control. </summary>
        private System.Windows.Forms.Button buttonClose;

        /// <summary>The query window's connection; it stays open when this window closes.</summary>
        protected DatabaseConnection _db;

        /// <summary>What the rows are, for the confirmation ("configurations").</summary>
        private string _what;

        /// <summary>
        /// Creates the window and lists the rows.
        /// </summary>
        /// <param name="db">The connection of the query window.</param>
        /// <param name="title">The window title.</param>
        /// <param name="what">What the rows are, in the plural.</param>
        protected DeleteScreen(DatabaseConnection db, string title, string what)
        {
            _db = db;
            _what = what;
            InitializeComponent();
            this.Text = title;
            FillList();
        }

        /// <summary>The query that lists the rows; its first column is the key passed to Delete.</summary>
        protected abstract string ListQuery { get; }

        /// <summary>
        /// Deletes the rows of one listed key.
        /// </summary>
        /// <param name="key">The first column of a checked row.</param>
        protected abstract void Delete(object key);

        /// <summary>
        /// Runs after the checked rows are deleted.
        /// </summary>
        protected virtual void AfterDelete()
        {
        }

        /// <summary>
        /// Runs a statement whose ? marks take the values as command parameters.
        /// </summary>
        /// <param name="sql">The statement.</param>
        /// <param name="values">One value for each ? mark.</param>
        protected void ExecuteStatement(string sql, params object[] values)
        {
            using (IDbCommand command = _db.ExecuteDataAdapter(sql, uint.MaxValue).SelectCommand)
            {
                foreach (object value in values)
                {
                    IDbDataParameter parameter = command.CreateParameter();
                    parameter.Value = value;
                    command.Parameters.Add(parameter);
                }

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Lists the rows of ListQuery, one column each.
        /// </summary>
        private void FillList()
        {
            listViewRows.Items.Clear();
            listViewRows.Columns.Clear();
            try
            {
                DataTable table = _db.ExecuteDataSet(ListQuery, uint.MaxValue).Tables[0];
                foreach (DataColumn column in table.Columns)
                {
                    listViewRows.Columns.Add(column.ColumnName, 140, HorizontalAlignment.Left);
                }

                foreach (DataRow row in table.Rows)
                {
                    ListViewItem item = new ListViewItem(row[0].ToString());
                    for (int i = 1; i < table.Columns.Count; i++)
                    {
                        item.SubItems.Add(row[i].ToString());
                    }

                    item.Tag = row[0];
                    listViewRows.Items.Add(item);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(this, "Had error reading the database:\n\n" + e.Message, "SQL Error");
            }
        }

        /// <summary>
        /// Event handler: The Delete button.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args are ignored.</param>
        private void buttonDelete_Click(object sender, System.EventArgs e)
        {
            if (listViewRows.CheckedItems.Count == 0 || DialogResult.Yes != MessageBox.Show(
                this,
                string.Format("Delete the {0} checked {1} from the database?\n\nThis cannot be undone.", listViewRows.CheckedItems.Count, _what),
                "Confirm Delete",
                MessageBoxButtons.YesNo))
            {
                return;
            }

            try
            {
                using (new WaitCursor())
                {
                    foreach (ListViewItem item in listViewRows.CheckedItems)
                    {
                        Delete(item.Tag);
                    }

                    AfterDelete();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Had error deleting:\n\n" + ex.Message, "SQL Error");
            }

            FillList();
        }

        /// <summary>
        /// Event handler: The Close button.
        /// </summary>
        /// <param name="sender">Source of the event.</param>
        /// <param name="e">Event args are ignored.</param>
        private void buttonClose_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lays out the list and the buttons.
        /// </summary>
        private void InitializeComponent()
        {
            this.listViewRows = new System.Windows.Forms.ListView();
            this.panelButtons = new System.Windows.Forms.Panel();
            this.buttonDelete = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.panelButtons.SuspendLayout();
            this.SuspendLayout();

            // 
            // listViewRows
            // 
            this.listViewRows.CheckBoxes = true;
            this.listViewRows.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewRows.FullRowSelect = true;
            this.listViewRows.Name = "listViewRows";
            this.listViewRows.TabIndex = 0;
            this.listViewRows.View = System.Windows.Forms.View.Details;

            // 
            // panelButtons
            // 
            this.panelButtons.Controls.Add(this.buttonDelete);
            this.panelButtons.Controls.Add(this.buttonClose);
            this.panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelButtons.Name = "panelButtons";
            this.panelButtons.Size = new System.Drawing.Size(520, 40);

            // 
            // buttonDelete
            // 
            this.buttonDelete.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.buttonDelete.Location = new System.Drawing.Point(352, 8);
            this.buttonDelete.Name = "buttonDelete";
            this.buttonDelete.Size = new System.Drawing.Size(72, 24);
            this.buttonDelete.TabIndex = 1;
            this.buttonDelete.Text = "&Delete";
            this.buttonDelete.Click += new System.EventHandler(this.buttonDelete_Click);

            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.buttonClose.Location = new System.Drawing.Point(440, 8);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(72, 24);
            this.buttonClose.TabIndex = 2;
            this.buttonClose.Text = "Close";
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);

            // 
            // DeleteScreen
            // 
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(520, 300);
            this.Controls.Add(this.listViewRows);
            this.Controls.Add(this.panelButtons);
            this.Name = "DeleteScreen";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.panelButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
