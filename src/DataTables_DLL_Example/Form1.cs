/*
 * Loads a set of data tables either from a PLC over serial port COM1 or from an FDT, UDT or XML
 * file, lists the table names in a list box, and shows the selected table in a grid through an
 * intermediate System.Data.DataTable. The PLC connection in m_plc is created on first use and
 * shared by both read-from-PLC handlers; loading from a file or saving disconnects it and disables
 * the toolbar read/write buttons, since those act against the PLC. Selecting a table rebuilds the
 * grid's columns and rows, and the range, table and update buttons then refresh the shown text
 * through reloadCellsData. A cell with several fields is shown as their texts joined with ";".
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;

using Evteria.DataTables;
using Evteria.DataTables.Collections;
using Evteria.ComDriver;

using System.IO.Ports;
using System.IO;

namespace Data_Tables_DLL_Example
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Null until the first PLC read, and set back to null after each Disconnect, so the next
        /// PLC read builds a new serial channel.
        /// </summary>
        PLC m_plc = null;
        /// <summary>
        /// Replaced as a whole on each load from the PLC or from a file; the toolbar buttons stay
        /// disabled until a PLC load has set it.
        /// </summary>
        Evteria.DataTables.DataTables m_dataTables;
        /// <summary>
        /// Data source of the grid, rebuilt on every table selection; reloadCellsData and the
        /// double-click handler write cell strings into it by the same row and column indexes the
        /// table's cells use, so its column order must match table.Columns.
        /// </summary>
        DataTable m_DataTable;

        public Form1()
        {
            InitializeComponent();
            // Nothing is loaded yet, so the PLC actions and saving start disabled.
            ReadRange.Enabled = false;
            WriteRange.Enabled = false;
            ReadTable.Enabled = false;
            WriteTable.Enabled = false;
            UpdateTable.Enabled = false;

            saveToUDTFileToolStripMenuItem.Enabled = false;
        }

        private void readStructureFromPLCToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // An existing connection is reused; otherwise a serial channel on COM1 at 115200
                // baud, 8 data bits, no parity, 1 stop bit is opened and handed to the factory.
                if (m_plc == null)
                {
                    // Create a Serial object
                    Serial serialChannel = new Serial(SerialPortNames.COM1, BaudRate.baudRate115200, 3, 3000, DataBits.eight, Parity.None, StopBits.One);

                    // create an instance of PLC
                    m_plc = PLCFactory.GetPLC(serialChannel, 0x0);
                }

                // StructureOnly reads the table layout from the PLC without its values.
                m_dataTables = new Evteria.DataTables.DataTables(m_plc, DataTablesReadOptions.StructureOnly);

                // The old binding is dropped before the list is refilled; selecting the first
                // table in updateTablesListAndGrid then builds the new grid.
                dataGridView1.DataSource = null;
                updateTablesListAndGrid();

                // Reached only if the load succeeded; an exception skips these lines and leaves
                // the buttons as they were.
                ReadRange.Enabled = true;
                WriteRange.Enabled = true;
                ReadTable.Enabled = true;
                WriteTable.Enabled = true;
                UpdateTable.Enabled = true;
                saveToUDTFileToolStripMenuItem.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void readStructureValuesFromPLCToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (m_plc == null)
                {
                    // Create a Serial object
                    Serial serialChannel = new Serial(SerialPortNames.COM1, BaudRate.baudRate115200, 3, 3000, DataBits.eight, Parity.None, StopBits.One);

                    // create an instance of PLC
                    m_plc = PLCFactory.GetPLC(serialChannel, 0x0);
                }

                // StructureAndValues reads the layout and the current cell values in one step.
                m_dataTables = new Evteria.DataTables.DataTables(m_plc, DataTablesReadOptions.StructureAndValues);

                dataGridView1.DataSource = null;
                updateTablesListAndGrid();

                ReadRange.Enabled = true;
                WriteRange.Enabled = true;
                ReadTable.Enabled = true;
                WriteTable.Enabled = true;
                UpdateTable.Enabled = true;
                saveToUDTFileToolStripMenuItem.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void openUDTFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {

                // Tables loaded from a file are not tied to the PLC, so any open connection is
                // closed and forgotten first.
                if (m_plc != null)
                {
                    m_plc.Disconnect();
                    m_plc = null;
                }

                // Create OpenFileDialog
                OpenFileDialog openFileDialog = new OpenFileDialog();

                // Set title and file extension filters
                openFileDialog.Title = "Select a file to load Data Tables from";
                openFileDialog.Filter = "Data Tables Files (*.FDT, *.UDT, *.XML) | *.FDT;*.UDT;*.XML";

                // Display OpenFileDialog by calling ShowDialog method
                if (DialogResult.OK == openFileDialog.ShowDialog())
                {
                    // Create file object
                    FileInfo fi = new FileInfo(openFileDialog.FileName);
                    // The extension is compared in upper case, so ".udt" and ".UDT" both match; an
                    // unknown extension returns without touching the loaded tables, the list or
                    // the buttons.
                    switch (fi.Extension.ToUpper())
                    {
                        case ".FDT":
                            m_dataTables = new Evteria.DataTables.DataTables(openFileDialog.FileName, FileType.FDT);
                            break;


                        case ".UDT":
                            m_dataTables = new Evteria.DataTables.DataTables(openFileDialog.FileName, FileType.UDT);
                            break;


                        case ".XML":
                            m_dataTables = new Evteria.DataTables.DataTables(openFileDialog.FileName, FileType.XML);
                            break;

                        default:
                            MessageBox.Show("Unknown file format");
                            return;
                    }

                    updateTablesListAndGrid();

                }
                else
                    return;

                // Reached only after a file was loaded: the PLC actions are disabled because m_plc
                // is now null, while saving the loaded tables stays possible.
                ReadRange.Enabled = false;
                WriteRange.Enabled = false;
                ReadTable.Enabled = false;
                WriteTable.Enabled = false;
                UpdateTable.Enabled = false;
                saveToUDTFileToolStripMenuItem.Enabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void saveToUDTFileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Saving also drops the PLC connection and disables the PLC actions, so only a new
                // read from the PLC enables them again.
                if (m_plc != null)
                {
                    m_plc.Disconnect();
                    m_plc = null;
                    ReadRange.Enabled = false;
                    WriteRange.Enabled = false;
                    ReadTable.Enabled = false;
                    WriteTable.Enabled = false;
                    UpdateTable.Enabled = false;
                }

                // Create SaveFileDialog
                SaveFileDialog saveFileDialog = new SaveFileDialog();

                // Set title and file extension filters
                saveFileDialog.Title = "Select a file to save Data Tables to";
                saveFileDialog.Filter = "Data Tables Files (*.FDT, *.UDT, *.XML) | *.FDT;*.UDT;*.XML";


                // Display SaveFileDialog by calling ShowDialog method
                if (DialogResult.OK == saveFileDialog.ShowDialog())
                {
                    // Create file object
                    FileInfo fi = new FileInfo(saveFileDialog.FileName);
                    // The file format is chosen from the extension, as in loading; cancelling the
                    // dialog saves nothing.
                    switch (fi.Extension.ToUpper())
                    {
                        case ".FDT":
                            m_dataTables.Save(saveFileDialog.FileName, FileType.FDT);
                            break;

                        case ".UDT":
                            m_dataTables.Save(saveFileDialog.FileName, FileType.UDT);
                            break;

                        case ".XML":
                            m_dataTables.Save(saveFileDialog.FileName, FileType.XML);
                            break;

                        default:
                            MessageBox.Show("Unknown file format");
                            return;
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The PLC connection is closed before the application exits.
            if (m_plc != null)
            {
                m_plc.Disconnect();
                m_plc = null;
            }
            Application.Exit();
        }

        private void ReadRange_Click(object sender, EventArgs e)
        {
            try
            {
                if (listTables.Text != null)
                {
                    DataGridViewSelectedCellCollection cells = dataGridView1.SelectedCells;
                   
                    // The selection is widened to its bounding rectangle: minima start at the last
                    // index and maxima at -1 so any selected cell replaces them. Example: cells at
                    // (row 2, col 1), (4, 3) and (3, 0) give rows 2 to 4 and columns 0 to 3, so
                    // unselected cells inside that rectangle are read too.
                    int minRowIndex = dataGridView1.Rows.Count - 1;
                    int maxRowIndex = -1;
                    int minColIndex = dataGridView1.Columns.Count - 1;
                    int maxColIndex = -1;
            
                    foreach (DataGridViewCell cell in cells)
                    {
                        minRowIndex = Math.Min(cell.RowIndex, minRowIndex);
                        maxRowIndex = Math.Max(cell.RowIndex, maxRowIndex);
                        minColIndex = Math.Min(cell.ColumnIndex, minColIndex);
                        maxColIndex = Math.Max(cell.ColumnIndex, maxColIndex);
                    }
                    // Arguments go as first row, first column, last row, last column; the selected
                    // table's name is the key into Tables.
                    m_dataTables.Tables[listTables.Text].Read(minRowIndex, minColIndex, maxRowIndex, maxColIndex);

                    //reval cells data
                    reloadCellsData(m_dataTables.Tables[listTables.Text]);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void WriteRange_Click(object sender, EventArgs e)
        {
            try
            {
                if (listTables.Text != null)
                {
                    DataGridViewSelectedCellCollection cells = dataGridView1.SelectedCells;

                    // Same bounding-rectangle computation as ReadRange_Click.
                    int minRowIndex = dataGridView1.Rows.Count - 1;
                    int maxRowIndex = -1;
                    int minColIndex = dataGridView1.Columns.Count - 1;
                    int maxColIndex = -1;

                    foreach (DataGridViewCell cell in cells)
                    {
                        minRowIndex = Math.Min(cell.RowIndex, minRowIndex);
                        maxRowIndex = Math.Max(cell.RowIndex, maxRowIndex);
                        minColIndex = Math.Min(cell.ColumnIndex, minColIndex);
                        maxColIndex = Math.Max(cell.ColumnIndex, maxColIndex);
                    }
                    // Sends the rectangle's values to the PLC, then refreshes the grid text from
                    // the table.
                    m_dataTables.Tables[listTables.Text].Write(minRowIndex, minColIndex, maxRowIndex, maxColIndex);

                    //reval cells data
                    reloadCellsData(m_dataTables.Tables[listTables.Text]);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ReadTable_Click(object sender, EventArgs e)
        {
            try
            {
                // Reads every cell of the selected table, then redraws all of them.
                m_dataTables.Tables[listTables.Text].Read();

                //reval cells data
                reloadCellsData(m_dataTables.Tables[listTables.Text]);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void WriteTable_Click(object sender, EventArgs e)
        {
            try
            {
                // Writes every cell of the selected table to the PLC.
                m_dataTables.Tables[listTables.Text].Write();

                //reval cells data
                reloadCellsData(m_dataTables.Tables[listTables.Text]);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void UpdateTable_Click(object sender, EventArgs e)
        {
            try
            {
                // The toolbar text describes Update as writing only the cells that changed.
                m_dataTables.Tables[listTables.Text].Update();

                //reval cells data
                reloadCellsData(m_dataTables.Tables[listTables.Text]);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void updateTablesListAndGrid()
        {
            // After Clear no item is selected, so setting index 0 below raises
            // SelectedIndexChanged, which builds the grid; with no tables the list stays empty and
            // the grid is not rebuilt.
            listTables.Items.Clear();
            foreach (Table table in m_dataTables.Tables)
            {
                listTables.Items.Add(table.Name);
            }
             

            if (listTables.Items.Count > 0)
            {
                listTables.SelectedIndex = 0;
            }
        }

        private void listTables_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Building the grid can take a while, so a wait cursor is shown; the finally block
                // restores it even when an exception is shown.
                Cursor.Current = Cursors.WaitCursor;

                if (listTables.Text != null)
                {
                    // Get the selected table
                    Table table = m_dataTables.Tables[listTables.Text];

                    // Clear layout
                    dataGridView1.Columns.Clear();
                    // Old columns are removed before a new data source is bound, so columns of the
                    // previous table do not linger.
                    dataGridView1.Refresh();

                    // Align column header  text  to center
                    DataGridViewCellStyle headerStyle = dataGridView1.ColumnHeadersDefaultCellStyle;
                    headerStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;

                    // Create DataTable 
                    m_DataTable = new DataTable();

                    foreach (Evteria.DataTables.Columns.Column column in table.Columns)
                    {
                        // Header text carries type and flags: a column "Speed" of type Int32 that
                        // is part of the project and read only becomes "Speed (Int32, P, R)". Two
                        // columns producing the same header make DataTable.Columns.Add throw, and
                        // the catch shows the message.
                        string colName = column.Name + " (" + column.Type;
                        if (column.PartOfProject)
                            colName += ", P";
                        if (column.ReadOnly)
                            colName += ", R";
                        colName += ")";

                        m_DataTable.Columns.Add(colName);
                    }

                    // Binding creates the grid columns from m_DataTable, so they can be styled
                    // only after this line.
                    dataGridView1.DataSource = m_DataTable;

                    foreach (DataGridViewColumn col in dataGridView1.Columns)
                    {
                        // Sorting is turned off so grid row indexes stay equal to table row
                        // indexes, which the double-click handler relies on.
                        col.SortMode = DataGridViewColumnSortMode.NotSortable;
                        col.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                        col.AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
                    }

                    foreach (Row row in table.Rows)
                    {
                        CellsCollection<Cell> Cells = row.Cells;

                        // One string per cell: the first field always, then each further field
                        // after ";", so fields 5 and 7 give "5;7".
                        object[] rowValues = new object[Cells.Count()];
                        for (int colNo = 0; colNo < Cells.Count(); colNo++)
                        {
                            String strCellValue = getStringValueFromField(Cells[colNo].Fields[0], table,colNo);

                            for (int i = 1; i < Cells[colNo].Fields.Count(); ++i)
                            {
                                strCellValue = strCellValue + ";" + getStringValueFromField(Cells[colNo].Fields[i], table, colNo);
                            }
                            rowValues[colNo] = strCellValue;
                        }
                        m_DataTable.Rows.Add(rowValues);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        // Converts a specific field to its string representation
        private String getStringValueFromField(Field field, Table table, int colIndex)
        {
            // Formatting depends on the column's type, not the field: Boolean becomes "1" or "0",
            // Timer goes through FormatsConverter as a UInt32, and every other type uses ToString.
            Evteria.DataTables.Columns.Column column = table.Columns[colIndex];
            switch (column.Type)
            {
                case FieldType.Boolean:
                    if (Convert.ToBoolean(field.Value) == true)
                        return "1";
                    else
                        return "0";

                case FieldType.Int16:
                case FieldType.Int32:
                case FieldType.Float:
                case FieldType.UInt32:
                case FieldType.UInt16:
                    return field.Value.ToString();

                case FieldType.Byte:
                    return field.Value.ToString();

                case FieldType.String:
                    return field.Value.ToString();

                case FieldType.Timer:
                    return FormatsConverter.TimerValueToString(Convert.ToUInt32(field.Value));

                default:
                    return field.Value.ToString();
            }
        }

        // Reload all cells of the table
        private void reloadCellsData(Evteria.DataTables.Table table)
        {
            int row, col;
            // Walks table.Cells as a flat row-major sequence: with 4 columns, i = 9 gives row 2,
            // column 1. This assumes the cell count equals rows times columns and m_DataTable
            // holds the same rows.
            int colNum = table.Columns.Count();
            for (int i = 0; i < table.Cells.Count(); i++)
            {
                col = i % colNum;
                row = i / colNum;
                Cell cell = table.Cells[row, col];
                String strCellValue = getStringValueFromField(cell.Fields[0], table, col);
               
                for (int j = 1; j < cell.Fields.Count(); ++j)
                {
                    strCellValue = strCellValue + ";" + getStringValueFromField(cell.Fields[j], table, col);
                }
                // Assigning into the bound DataTable updates the grid without rebuilding it.
                m_DataTable.Rows[row][col] = strCellValue;
            }
                
        }

        private void dataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // The table is looked up first; a double-click on a header has index -1 and returns
            // here.
            Table table = m_dataTables.Tables[listTables.Text];
            if ((e.RowIndex < 0) || (e.ColumnIndex < 0))
                return;

            try
            {
                // Get the selected cell
                Cell cell = table.Cells[e.RowIndex, e.ColumnIndex];

                // Display DataTables cell value editor
                EditCell editCell = new EditCell();
                // The editor may change the cell, so its fields are formatted again afterwards.
                editCell.ShowCellValueEditor(cell, table);

                // Reload new value to DataGridView
                String strCellValue = getStringValueFromField(cell.Fields[0], table, cell.ColumnIndex);
                for (int j = 1; j < cell.Fields.Count(); ++j)
                {
                    strCellValue = strCellValue + ";" + getStringValueFromField(cell.Fields[j], table, cell.ColumnIndex);
                }
                // Only the edited cell is refreshed, at the cell's own row and column indexes.
                m_DataTable.Rows[cell.RowIndex][cell.ColumnIndex] = strCellValue;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }

  
}
