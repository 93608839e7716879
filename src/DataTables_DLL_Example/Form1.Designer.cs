namespace Data_Tables_DLL_Example
{
    partial class Form1
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.tablesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.readStructureFromPLCToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.readStructureValuesFromPLCToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openUDTFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToUDTFileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ReadRange = new System.Windows.Forms.ToolStripButton();
            this.WriteRange = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.ReadTable = new System.Windows.Forms.ToolStripButton();
            this.WriteTable = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.UpdateTable = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.listTables = new System.Windows.Forms.ListBox();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.menuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tablesToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(1109, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // tablesToolStripMenuItem
            // 
            this.tablesToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.readStructureFromPLCToolStripMenuItem,
            this.readStructureValuesFromPLCToolStripMenuItem,
            this.openUDTFileToolStripMenuItem,
            this.saveToUDTFileToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem});
            this.tablesToolStripMenuItem.Name = "tablesToolStripMenuItem";
            this.tablesToolStripMenuItem.Size = new System.Drawing.Size(50, 20);
            this.tablesToolStripMenuItem.Text = "Tables";
            // 
            // readStructureFromPLCToolStripMenuItem
            // 
            this.readStructureFromPLCToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("readStructureFromPLCToolStripMenuItem.Image")));
            this.readStructureFromPLCToolStripMenuItem.Name = "readStructureFromPLCToolStripMenuItem";
            this.readStructureFromPLCToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.readStructureFromPLCToolStripMenuItem.Text = "Read structure from PLC";
            this.readStructureFromPLCToolStripMenuItem.Click += new System.EventHandler(this.readStructureFromPLCToolStripMenuItem_Click);
            // 
            // readStructureValuesFromPLCToolStripMenuItem
            // 
            this.readStructureValuesFromPLCToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("readStructureValuesFromPLCToolStripMenuItem.Image")));
            this.readStructureValuesFromPLCToolStripMenuItem.Name = "readStructureValuesFromPLCToolStripMenuItem";
            this.readStructureValuesFromPLCToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.readStructureValuesFromPLCToolStripMenuItem.Text = "Read structure && values from PLC";
            this.readStructureValuesFromPLCToolStripMenuItem.Click += new System.EventHandler(this.readStructureValuesFromPLCToolStripMenuItem_Click);
            // 
            // openUDTFileToolStripMenuItem
            // 
            this.openUDTFileToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("openUDTFileToolStripMenuItem.Image")));
            this.openUDTFileToolStripMenuItem.Name = "openUDTFileToolStripMenuItem";
            this.openUDTFileToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.openUDTFileToolStripMenuItem.Text = "Load from file (FDT, UDT, XML)";
            this.openUDTFileToolStripMenuItem.Click += new System.EventHandler(this.openUDTFileToolStripMenuItem_Click);
            // 
            // saveToUDTFileToolStripMenuItem
            // 
            this.saveToUDTFileToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("saveToUDTFileToolStripMenuItem.Image")));
            this.saveToUDTFileToolStripMenuItem.Name = "saveToUDTFileToolStripMenuItem";
            this.saveToUDTFileToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.saveToUDTFileToolStripMenuItem.Text = "Save to file (FDT, UDT, XML)";
            this.saveToUDTFileToolStripMenuItem.Click += new System.EventHandler(this.saveToUDTFileToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(233, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("exitToolStripMenuItem.Image")));
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(236, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // ReadRange
            // 
            this.ReadRange.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.ReadRange.Image = ((System.Drawing.Image)(resources.GetObject("ReadRange.Image")));
            this.ReadRange.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ReadRange.Name = "ReadRange";
            this.ReadRange.Size = new System.Drawing.Size(23, 22);
            this.ReadRange.Text = "Read Range - Reads the selected region";
            this.ReadRange.Click += new System.EventHandler(this.ReadRange_Click);
            // 
            // WriteRange
            // 
            this.WriteRange.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.WriteRange.Image = ((System.Drawing.Image)(resources.GetObject("WriteRange.Image")));
            this.WriteRange.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.WriteRange.Name = "WriteRange";
            this.WriteRange.Size = new System.Drawing.Size(23, 22);
            this.WriteRange.Text = "Write Range - Writes the selected region";
            this.WriteRange.Click += new System.EventHandler(this.WriteRange_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // ReadTable
            // 
            this.ReadTable.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.ReadTable.Image = ((System.Drawing.Image)(resources.GetObject("ReadTable.Image")));
            this.ReadTable.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.ReadTable.Name = "ReadTable";
            this.ReadTable.Size = new System.Drawing.Size(23, 22);
            this.ReadTable.Text = "Read Table - Reads the whole table";
            this.ReadTable.Click += new System.EventHandler(this.ReadTable_Click);
            // 
            // WriteTable
            // 
            this.WriteTable.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.WriteTable.Image = ((System.Drawing.Image)(resources.GetObject("WriteTable.Image")));
            this.WriteTable.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.WriteTable.Name = "WriteTable";
            this.WriteTable.Size = new System.Drawing.Size(23, 22);
            this.WriteTable.Text = "Write Table - Writes the whole table";
            this.WriteTable.Click += new System.EventHandler(this.WriteTable_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // UpdateTable
            // 
            this.UpdateTable.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.UpdateTable.Image = ((System.Drawing.Image)(resources.GetObject("UpdateTable.Image")));
            this.UpdateTable.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.UpdateTable.Name = "UpdateTable";
            this.UpdateTable.Size = new System.Drawing.Size(23, 22);
            this.UpdateTable.Text = "Update Table - Writes only changed cells";
            this.UpdateTable.Click += new System.EventHandler(this.UpdateTable_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ReadRange,
            this.WriteRange,
            this.toolStripSeparator3,
            this.ReadTable,
            this.WriteTable,
            this.toolStripSeparator2,
            this.UpdateTable});
            this.toolStrip1.Location = new System.Drawing.Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1109, 25);
            this.toolStrip1.TabIndex = 2;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 49);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.listTables);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.dataGridView1);
            this.splitContainer1.Size = new System.Drawing.Size(1109, 666);
            this.splitContainer1.SplitterDistance = 226;
            this.splitContainer1.TabIndex = 3;
            // 
            // listTables
            // 
            this.listTables.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listTables.Location = new System.Drawing.Point(0, 0);
            this.listTables.Name = "listTables";
            this.listTables.Size = new System.Drawing.Size(226, 654);
            this.listTables.TabIndex = 0;
            this.listTables.SelectedIndexChanged += new System.EventHandler(this.listTables_SelectedIndexChanged);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.AllowUserToResizeColumns = false;
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dataGridView1.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView1.Location = new System.Drawing.Point(0, 0);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.Size = new System.Drawing.Size(879, 666);
            this.dataGridView1.TabIndex = 0;
            this.dataGridView1.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellDoubleClick);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1109, 715);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form1";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem tablesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem readStructureFromPLCToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem readStructureValuesFromPLCToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem openUDTFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveToUDTFileToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton ReadRange;
        private System.Windows.Forms.ToolStripButton WriteRange;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton ReadTable;
        private System.Windows.Forms.ToolStripButton WriteTable;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton UpdateTable;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.ListBox listTables;
        private System.Windows.Forms.DataGridView dataGridView1;
    }
}
