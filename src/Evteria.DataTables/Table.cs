/*
 * Mirrors one PLC data table on the PC and moves rectangular blocks of its cells to and from the
 * controller. Cells live in a flat, row-major store, so flat index i maps to row i / column count
 * and column i % column count. Columns fall into two memory areas by PartOfProject. RAM columns
 * are addressed from 0, after the RAM sizes of earlier tables. Part-of-project columns are
 * addressed from 28, after the earlier tables' part-of-project sizes. Read fetches both areas and
 * decodes them with FillCellsFromBinaryData; Write encodes RAM columns with
 * GetBinaryDataFromCells; Update groups changed cells into blocks and passes each to Write. Each
 * ranged operation raises the parent's ReadWriteActionsCounter, under a lock on the parent, for as
 * long as it runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Evteria.DataTables.Collections;
using Evteria.DataTables.Columns;
using Evteria.ComDriver.Messages.DataRequest;

namespace Evteria.DataTables
{
    /// <summary>
    /// This class represents a table in DataTables terms of view
    /// </summary>
    public class Table
    {
        /// <summary>
        /// Columns in table order; SizeOfCols and the address arithmetic index it by position, so
        /// the order of the columns fixes the byte layout of each row.
        /// </summary>
        private Collections.DataTablesCollections<string, Columns.Column> m_Columns = new Collections.DataTablesCollections<string, Columns.Column>();
        /// <summary>
        /// Flat row-major store of every cell; RowsCount, the index checks and Update all derive a
        /// row and a column from a position in it.
        /// </summary>
        private Cells m_Cells;
        /// <summary>
        /// Name of the table as set in GFUN.
        /// </summary>
        public string Name { get; internal set; }
        /// <summary>
        /// Key of the table as set in GFUN
        /// </summary>
        public int Key { get; internal set; }

        /// <summary>
        /// Collection object of the table's columns
        /// </summary>
        public Evteria.DataTables.Collections.DataTablesCollections<string, Columns.Column> Columns { get { return m_Columns; } }
        /// <summary>
        /// Rows are the cell count divided by the column count, rounded up, so a partly filled last
        /// row still counts: 10 cells over 3 columns gives ((10 - 1) / 3) + 1 = 4, and 9 cells
        /// gives 3.
        /// </summary>
        internal int RowsCount
        {
            get
            {
                // A table with no columns reports no rows, which also avoids a division by zero.
                if (m_Cells.ColsCount == 0)
                {
                    return 0;
                }
                else
                {
                    return ((m_Cells.Count() - 1) / m_Cells.ColsCount) + 1;
                }
            }
        }

        private DataTables m_ParentDataTablesObject;
        private Rows m_Rows;

        internal DataTables ParentDataTablesObject { get { return m_ParentDataTablesObject; } }
        /// <summary>
        /// Get a Rows object. The returned object contains all the rows in our table hiarchical way.
        /// </summary>
        public Rows Rows
        {
            get { return m_Rows; }
        }

        /// <summary>
        /// Get a Cells object. The returned object contains all the cells in our table hiarchical way.
        /// </summary>
        public Cells Cells { get { return m_Cells; } }

        /// <summary>
        /// C'tor of Table object. 
        /// </summary>
        /// <param name="parentDataTables">DataTables object that contains this table</param>
        public Table(DataTables parentDataTables)
        {
            // The parent DataTables supplies the PLC connection, the table order used for
            // addressing, the structure check and the shared action counter.
            m_ParentDataTablesObject = parentDataTables;
            m_Rows = new Rows(this);
            m_Cells = new Cells(this);
        }

        /// <summary>
        /// <see cref="Read(int, int, int, int)"/>
        /// </summary>
        public void Read()
        {
            if (m_ParentDataTablesObject.Plc == null)
            {
                throw new DataTablesExceptions("Operation is not valid for tables taken from a file, since a PLC connection is not present. Please set a PLC.", DataTablesExceptions.DataTablesException.OperantionNotValid);
            }
            // The whole table is rows 0..RowsCount-1 and columns 0..Count-1. A table with no
            // columns gives -1 bounds, which the ranged overload rejects as out of range.
            Read(0, 0, RowsCount - 1, Columns.Count() - 1);
        }

        /// <summary>
        /// <see cref="Write(int, int, int, int)"/>
        /// </summary>
        public void Write()
        {
            if (m_ParentDataTablesObject.Plc == null)
            {
                throw new DataTablesExceptions("Operation is not valid for tables taken from a file, since a PLC connection is not present. Please set a PLC.", DataTablesExceptions.DataTablesException.OperantionNotValid);
            }
            // Same whole-table bounds as Read; every cell in the table is written, whether or not
            // it changed.
            Write(0, 0, RowsCount - 1, Columns.Count() - 1);
        }

        /// <summary>
        /// <see cref="Update(int, int, int, int)"/>
        /// </summary>
        public void Update()
        {
            if (m_ParentDataTablesObject.Plc == null)
            {
                throw new DataTablesExceptions("Operation is not valid for tables taken from a file, since a PLC connection is not present. Please set a PLC.", DataTablesExceptions.DataTablesException.OperantionNotValid);
            }
            // Same whole-table bounds; only cells flagged ValueChanged lead to writes.
            Update(0, 0, RowsCount - 1, Columns.Count() - 1);
        }

        /// <summary>
        /// This method reads a rectangle from the connected PLC and save it to the table's cells in the PC's side.
        /// </summary>
        /// <param name="row1">First row</param>
        /// <param name="col1">First column</param>
        /// <param name="row2">Last row. 'row2' must be equal or larger than row1</param>
        /// <param name="col2">Last column. 'col2' must be equal or larger than col1</param>
        public void Read(int row1, int col1, int row2, int col2)
        {
            // The counter is raised under a lock on the parent and lowered in the finally block,
            // so it returns to its prior value even when validation or the PLC call throws.
            lock (m_ParentDataTablesObject)
            {
                m_ParentDataTablesObject.ReadWriteActionsCounter++;
            }
            try
            {
                if (m_ParentDataTablesObject.Plc == null)
                {
                    throw new DataTablesExceptions("Operation is not valid for tables taken from a file, since a PLC connection is not present. Please set a PLC.", DataTablesExceptions.DataTablesException.OperantionNotValid);
                }
                // Unless IgnoreStructure is set, the PC-side layout must match the PLC's CRC
                // before anything is read. Every address below is computed from PC-side column
                // sizes.
                if (!m_ParentDataTablesObject.IgnoreStructure && !m_ParentDataTablesObject.IsPcTablesCrcMatchesCrcOnPlc())
                {
                    throw new DataTablesExceptions("The DataTables structure on the PC is different from the structure on the PLC", DataTablesExceptions.DataTablesException.PcPlcTablesStructureMismatch);
                }
                // Each corner is checked for a valid column and for a flat index inside the cell
                // store, so a corner in a partly filled last row is rejected when that cell does
                // not exist.
                checkColIndexValidify(col1, "col1");
                checkRowIndexValidify(row1, col1, "row1");
                checkColIndexValidify(col2, "col2");
                checkRowIndexValidify(row2, col2, "row2");
                if (row1 > row2)
                {
                    throw new ArgumentOutOfRangeException("row2", "'row2' must be equal or larger than row1");
                }
                if (col1 > col2)
                {
                    throw new ArgumentOutOfRangeException("col2", "'col2' must be equal or larger than col1");
                }
                // The table's position within the parent decides where its data starts in both
                // memory areas.
                int tableIndex = m_ParentDataTablesObject.GetTableIndex(this);
                // RAM columns are read and decoded first, with partOfProjectCells false; an empty
                // reply leaves the cells untouched.
                byte[] ramCellsRectangleBinData = ReadRamCellsRectangle(tableIndex, row1, col1, row2, col2);
                if (ramCellsRectangleBinData.Length > 0)
                {
                    FillCellsFromBinaryData(ramCellsRectangleBinData, row1, col1, row2, col2, false, false);
                }
                // Part-of-project columns come from a separate area. This call returns an empty
                // array when the column range holds none, and decoding is then skipped.
                byte[] partOfProjectCellsRectangleBinData = ReadPartOfProjectCellsRectangle(tableIndex, row1, col1, row2, col2);
                if (partOfProjectCellsRectangleBinData.Length > 0)
                {
                    FillCellsFromBinaryData(partOfProjectCellsRectangleBinData, row1, col1, row2, col2, true, false);
                }
            }
            finally
            {
                lock (m_ParentDataTablesObject)
                {
                    m_ParentDataTablesObject.ReadWriteActionsCounter--;
                }
            }
        }
        /// <summary>
        /// This method writes a rectangle from the table's cells to the connected PLC.
        /// </summary>
        /// <param name="row1">First row</param>
        /// <param name="col1">First column</param>
        /// <param name="row2">Last row. 'row2' must be equal or larger than row1</param>
        /// <param name="col2">Last column. 'col2' must be equal or larger than col1</param>
        public void Write(int row1, int col1, int row2, int col2)
        {
            // Same counter bracketing as Read, so nested calls from Update raise the counter a
            // second time while Update still holds its own increment.
            lock (m_ParentDataTablesObject)
            {
                m_ParentDataTablesObject.ReadWriteActionsCounter++;
            }
            try
            {
                if (m_ParentDataTablesObject.Plc == null)
                {
                    throw new DataTablesExceptions("Operation is not valid for tables taken from a file, since a PLC connection is not present. Please set a PLC.", DataTablesExceptions.DataTablesException.OperantionNotValid);
                }
                if (!m_ParentDataTablesObject.IgnoreStructure && !m_ParentDataTablesObject.IsPcTablesCrcMatchesCrcOnPlc())
                {
                    throw new DataTablesExceptions("The DataTables structure on the PC is different from the structure on the PLC", DataTablesExceptions.DataTablesException.PcPlcTablesStructureMismatch);
                }
                checkColIndexValidify(col1, "col1");
                checkRowIndexValidify(row1, col1, "row1");
                checkColIndexValidify(col2, "col2");
                checkRowIndexValidify(row2, col2, "row2");
                if (row1 > row2)
                {
                    throw new ArgumentOutOfRangeException("row2", "'row2' must be equal or larger than row1");
                }
                if (col1 > col2)
                {
                    throw new ArgumentOutOfRangeException("col2", "'col2' must be equal or larger than col1");
                }
                // Only RAM columns are encoded (partOfProjectCells false, property not ignored).
                // Rows follow one another with no gap, which matches the stride and per-row length
                // sent in the request.
                byte[] writeBuffer = GetBinaryDataFromCells(row1, col1, row2, col2, false, false);
                int startAddress = 0;
                // The start address sums the RAM sizes of every earlier table, then adds whole
                // rows and the RAM columns left of col1. Example: earlier tables 40 bytes, row
                // size 6, row1 2 and 2 bytes of columns before col1 give 40 + 12 + 2 = 54.
                for (int i = 0, tableIndex = m_ParentDataTablesObject.GetTableIndex(this); i < tableIndex; i++)
                {
                    startAddress += m_ParentDataTablesObject.Tables[i].Size(false);
                }
                // rowSizeWrite is the distance between rows on the PLC; numberOfBytesToWriteInRow
                // is the part of each row that gets replaced.
                int rowSizeWrite = SizeOfCols(0, Columns.Count() - 1, false);
                int numberOfBytesToWriteInRow = SizeOfCols(col1, col2, false);
                // The encoded buffer must be exactly bytes-per-row times the row count; on a
                // mismatch the method throws before anything is sent.
                if (writeBuffer.Length != numberOfBytesToWriteInRow * (row2 - row1 + 1))
                {
                    throw new DataTablesExceptions("The size of the data to write to PLC is not equal to the expected size", DataTablesExceptions.DataTablesException.UnexpectedError);
                }
                startAddress += rowSizeWrite * row1;
                // For col1 0 this is SizeOfCols(0, -1), which adds 0.
                startAddress += SizeOfCols(0, col1 - 1, false);

                // The request carries the row stride and per-row length so the PLC can place each
                // row's slice; the counts are cast to the request's ushort and uint fields.
                WriteDataTables writeDataTablesRequest = new WriteDataTables() { NumberOfBytesToWriteInRow = (ushort)numberOfBytesToWriteInRow, NumberOfRowsToWrite = (ushort)(row2 - row1 + 1), RowSizeInBytes = (uint)rowSizeWrite, StartAddress = (uint)startAddress, Values = writeBuffer.ToList(), SubCommand = m_ParentDataTablesObject.SubCommand };
                Evteria.ComDriver.Messages.DataRequest.ReadWriteRequest[] reqs = { writeDataTablesRequest };
                m_ParentDataTablesObject.Plc.ReadWrite(ref reqs);
                // Once the PLC call returns, every cell in the rectangle is marked unchanged,
                // including part-of-project cells that were not encoded. Update relies on this to
                // make progress.
                for (int row = row1; row <= row2; row++)
                {
                    CellsCollection<Cell> rowCells = Rows[row].Cells;
                    for (int col = col1; col <= col2; col++)
                    {
                        rowCells[col].ValueChanged = false;
                    }
                }
            }
            finally
            {
                lock (m_ParentDataTablesObject)
                {
                    m_ParentDataTablesObject.ReadWriteActionsCounter--;
                }
            }
        }
        /// <summary>
        /// This method updates rectangles from the table's cells to the connected PLC. The difference between 'Update' and 'Write' is that 'Upadte' doesn't write together all the cells in the given rectangle region.
        /// Update checkes which cells has changed in this rectangle, and write only the ones that has been changed. This saves time and CP memory.
        /// Note that, 'Update' will wirte a larger region in some cases in order to minimize the number of write actions.
        /// </summary>
        /// <param name="row1">First row</param>
        /// <param name="col1">First column</param>
        /// <param name="row2">Last row. 'row2' must be equal or larger than row1</param>
        /// <param name="col2">Last column. 'col2' must be equal or larger than col1</param>
        public void Update(int row1, int col1, int row2, int col2)
        {
            lock (m_ParentDataTablesObject)
            {
                m_ParentDataTablesObject.ReadWriteActionsCounter++;
            }
            try
            {
                if (m_ParentDataTablesObject.Plc == null)
                {
                    throw new DataTablesExceptions("Operation is not valid for tables taken from a file, since a PLC connection is not present. Please set a PLC.", DataTablesExceptions.DataTablesException.OperantionNotValid);
                }
                if (!m_ParentDataTablesObject.IgnoreStructure && !m_ParentDataTablesObject.IsPcTablesCrcMatchesCrcOnPlc())
                {
                    throw new DataTablesExceptions("The DataTables structure on the PC is different from the structure on the PLC", DataTablesExceptions.DataTablesException.PcPlcTablesStructureMismatch);
                }
                checkColIndexValidify(col1, "col1");
                checkRowIndexValidify(row1, col1, "row1");
                checkColIndexValidify(col2, "col2");
                checkRowIndexValidify(row2, col2, "row2");
                if (row1 > row2)
                {
                    throw new ArgumentOutOfRangeException("row2", "'row2' must be equal or larger than row1");
                }
                if (col1 > col2)
                {
                    throw new ArgumentOutOfRangeException("col2", "'col2' must be equal or larger than col1");
                }
                // A cell qualifies when it is flagged as changed and both its row and its column
                // fall inside the requested rectangle. RowIndex and ColumnIndex each run an
                // IndexOf over all cells.
                Func<Cell, bool> isChangedInRectangle = cell => cell.ValueChanged && cell.RowIndex >= row1 && cell.RowIndex <= row2 && cell.ColumnIndex >= col1 && cell.ColumnIndex <= col2;
                // The query is lazy: Count() and First() each scan the cells again, so flags
                // cleared by Write are seen on the next check.
                IEnumerable<Cell> cellsIEnumerable = m_Cells.Where(isChangedInRectangle);
                // Each pass writes one block; the loop ends once no changed cell remains in the
                // rectangle.
                while (cellsIEnumerable.Count() > 0)
                {
                    // The first changed cell in row-major order anchors the block. Its flat index
                    // gives the row and column: for example, index 9 with 4 columns is row 2,
                    // column 1.
                    int firstChangedCellIndex = Cells.IndexOf(cellsIEnumerable.First());
                    int cellCol = firstChangedCellIndex % Columns.Count();
                    int cellRow = firstChangedCellIndex / Columns.Count();
                    // Bit 0 of canGrow means the block may still widen, and bit 1 that it may
                    // still deepen; the value 3 sets both.
                    DataTables.ByteBits canGrow = new DataTables.ByteBits(3);
                    int r2 = cellRow;
                    int c2 = cellCol;
                    // Widening and deepening take turns until neither can continue, so the block
                    // stays a rectangle whose top-left corner is the anchor cell.
                    while (canGrow[0] || canGrow[1])
                    {
                        if (canGrow[0])
                        {
                            // Part-of-project columns join the block without their cells being
                            // checked. Write encodes no bytes for them, so they only widen the
                            // span.
                            while (c2 < col2 && Columns[c2 + 1].PartOfProject)
                            {
                                c2++;
                            }
                            // The next column joins only if each of its cells, from the anchor row
                            // down to r2, is changed. One unchanged cell stops widening for the
                            // rest of this block. Columns[...].Cells is indexed by row here.
                            if (c2 < col2)
                            {
                                bool isColChanged = true;
                                CellsCollection<Cell> colCells = Columns[c2 + 1].Cells;
                                for (int r = cellRow; r <= r2; r++)
                                {
                                    Cell tmpCell = colCells[r];
                                    if (!tmpCell.ValueChanged)
                                    {
                                        isColChanged = false;
                                        break;
                                    }
                                }
                                if (isColChanged)
                                {
                                    c2++;
                                }
                                else
                                {
                                    canGrow[0] = false;
                                }
                            }
                            else
                            {
                                canGrow[0] = false;
                            }
                        }
                        if (canGrow[1])
                        {
                            // The next row joins when each of its cells across the current width
                            // is either changed or in a part-of-project column. Rows[...].Cells is
                            // indexed by column.
                            if (r2 < row2)
                            {
                                bool isRowValid = true;
                                CellsCollection<Cell> rowCells = Rows[r2 + 1].Cells;
                                for (int c = cellCol; c <= c2; c++)
                                {
                                    Cell tmpCell = rowCells[c];
                                    if (!tmpCell.ParentCol.PartOfProject && !tmpCell.ValueChanged)
                                    {
                                        isRowValid = false;
                                        break;
                                    }
                                }
                                if (isRowValid)
                                {
                                    r2++;
                                }
                                else
                                {
                                    canGrow[1] = false;
                                }
                            }
                            else
                            {
                                canGrow[1] = false;
                            }
                        }
                    }
                    // Write clears the flag of each cell in the block, so the next scan anchors on
                    // a changed cell outside it.
                    Write(cellRow, cellCol, r2, c2);
                    cellsIEnumerable = m_Cells.Where(isChangedInRectangle);
                }
            }
            finally
            {
                lock (m_ParentDataTablesObject)
                {
                    m_ParentDataTablesObject.ReadWriteActionsCounter--;
                }
            }
        }

        /// <summary>
        /// Give us the cell associated PLC address to write or read.
        /// </summary>
        /// <param name="row">interested row</param>
        /// <param name="col">interested column</param>
        /// <param name="isPartOfProject">return true if partOfProject, else return false</param>
        public int GetCellAddress(int row, int col, out bool isPartOfProject)
        {
            // PartOfProject is taken from the cell's column, so a whole column shares one memory
            // area.
            isPartOfProject = Cells[row, col].PartOfProject;
            if (isPartOfProject == true)
            {
                return getPartOfProjectCellAddress(row, col);
            }
            return getRamCellAddress(row, col);
        }
        /// <summary>
        /// RAM address: RAM sizes of earlier tables, plus whole rows of RAM columns, plus the RAM
        /// columns left of col. Example with columns of 2, 4 (part of project) and 4 bytes, row 1,
        /// col 2: the row size is 6, so the address is 6 + 2 = 8 past the earlier tables.
        /// </summary>
        internal int getRamCellAddress(int row, int col)
        {
            int address = 0;
            int tableIndex = m_ParentDataTablesObject.GetTableIndex(this);
            for (int i = 0; i < tableIndex; i++)
            {
                address += m_ParentDataTablesObject.Tables[i].Size(false);
            }
            Table thisTable = m_ParentDataTablesObject.Tables[tableIndex];
            int rowSize = thisTable.SizeOfCols(0, thisTable.Columns.Count() - 1, false);
            address += rowSize * row;
            address += SizeOfCols(0, col - 1, false);
            return address;
        }
        /// <summary>
        /// Same scheme for the part-of-project area, counting only part-of-project columns and
        /// starting from 28, the same base that ReadPartOfProjectCellsRectangle uses.
        /// </summary>
        internal int getPartOfProjectCellAddress(int row, int col)
        {
            int address = 28;
            int tableIndex = m_ParentDataTablesObject.GetTableIndex(this);
            for (int i = 0; i < tableIndex; i++)
            {
                address += m_ParentDataTablesObject.Tables[i].Size(true);
            }
            Table thisTable = m_ParentDataTablesObject.Tables[tableIndex];
            int rowSize = thisTable.SizeOfCols(0, thisTable.Columns.Count() - 1, true);
            address += rowSize * row;
            address += SizeOfCols(0, col - 1, true);
            return address;
        }
        /// <summary>
        /// Bytes the table occupies in one area: the summed sizes of matching columns times
        /// RowsCount, so a partly filled last row is counted in full.
        /// </summary>
        internal int Size(bool partOfProject)
        {
            int size = 0;
            foreach (Column column in m_Columns)
            {
                if (column.PartOfProject == partOfProject)
                {
                    size += column.Size();
                }
            }
            return size * RowsCount;
        }
        /// <summary>
        /// Column range is inclusive; an empty range such as (0, -1) yields 0. Columns from the
        /// other area add nothing, so a non-empty range can still have size 0.
        /// </summary>
        internal int SizeOfCols(int col1, int col2, bool partOfProject)
        {
            int size = 0;
            for (int c = col1; c <= col2; c++)
            {
                Column tmpCol = m_Columns[c];
                if (tmpCol.PartOfProject == partOfProject)
                {
                    size += tmpCol.Size();
                }

            }
            return size;
        }
        /// <summary>
        /// Decodes binData into the fields of the rectangle, walking rows, then cells, then fields,
        /// in the same order GetBinaryDataFromCells writes them. Cells from the other area are
        /// skipped without consuming bytes, unless ignorePartOfProjectProperty is set. dataIndex is
        /// the current byte, and byteBitsCounter is the next bit to use when booleans share a byte.
        /// </summary>
        internal void FillCellsFromBinaryData(byte[] binData, int row1, int col1, int row2, int col2, bool partOfProjectCells, bool ignorePartOfProjectProperty)
        {
            int dataIndex = 0;
            int byteBitsCounter = 0;
            CellsCollection<CellsCollection<Cell>> selCells = Cells[row1, col1, row2, col2];
            foreach (CellsCollection<Cell> cellsRow in selCells)
            {
                foreach (Cell cell in cellsRow)
                {
                    // A new cell never shares a byte with the previous cell's booleans: a partly
                    // used byte is stepped over before decoding continues.
                    if (byteBitsCounter != 0)
                    {
                        byteBitsCounter = 0;
                        dataIndex++;
                    }
                    if (cell.ParentCol.PartOfProject == partOfProjectCells || ignorePartOfProjectProperty == true)
                    {
                        foreach (Field field in cell.Fields)
                        {
                            // The encoding is chosen by the column type, so all fields of one cell
                            // decode the same way.
                            switch (field.ParentCell.ParentCol.Type)
                            {
                                case FieldType.AddressOfMI:
                                case FieldType.AddressOfML:
                                case FieldType.AddressOfSI:
                                case FieldType.AddressOfSL:
                                case FieldType.AddressOfMB:
                                case FieldType.AddressOfInput:
                                case FieldType.AddressOfOutput:
                                case FieldType.AddressOfDW:
                                case FieldType.AddressOfSDW:
                                case FieldType.AddressOfTimer:
                                case FieldType.AddressOfXB:
                                case FieldType.AddressOfXI:
                                case FieldType.AddressOfXL:
                                case FieldType.AddressOfXDW:
                                    // Each non-boolean type first steps past a partly used boolean
                                    // byte in this way.
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                        dataIndex++;
                                    }
                                    // Address types are stored as 16-bit signed values in
                                    // BitConverter's machine byte order and widened to long.
                                    field.ValueInternal = (long)BitConverter.ToInt16(binData, dataIndex);
                                    dataIndex += 2;
                                    break;
                                case FieldType.Boolean:
                                    // The bit at byteBitsCounter in the current byte is taken;
                                    // after bit 7 the counter wraps to 0 and decoding moves to the
                                    // next byte. Ten boolean fields in one cell use two bytes:
                                    // bits 0-7 of the first and bits 0-1 of the second.
                                    DataTables.ByteBits valueByte = new DataTables.ByteBits(binData[dataIndex]);
                                    field.ValueInternal = valueByte[byteBitsCounter];
                                    byteBitsCounter = (byteBitsCounter + 1) % 8;
                                    if (byteBitsCounter == 0)
                                    {
                                        dataIndex++;
                                    }
                                    break;
                                case FieldType.Byte:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                        dataIndex++;
                                    }
                                    field.ValueInternal = (long)binData[dataIndex];
                                    dataIndex++;
                                    break;
                                case FieldType.Float:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                        dataIndex++;
                                    }
                                    // The two 16-bit halves are swapped before conversion: data
                                    // bytes d0 d1 d2 d3 become float bytes d2 d3 d0 d1. This
                                    // undoes the swap made on the write side.
                                    byte[] floatDataByte = new byte[4];
                                    Array.Copy(binData, dataIndex, floatDataByte, 2, 2);
                                    Array.Copy(binData, dataIndex + 2, floatDataByte, 0, 2);
                                    field.ValueInternal = BitConverter.ToSingle(floatDataByte, 0);
                                    dataIndex += 4;
                                    break;
                                case FieldType.Int16:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                        dataIndex++;
                                    }
                                    field.ValueInternal = (long)BitConverter.ToInt16(binData, dataIndex);
                                    dataIndex += 2;
                                    break;
                                case FieldType.Int32:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                        dataIndex++;
                                    }
                                    field.ValueInternal = (long)BitConverter.ToInt32(binData, dataIndex);
                                    dataIndex += 4;
                                    break;
                                case FieldType.String:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                        dataIndex++;
                                    }
                                    // String fields take MaxLength bytes. The text ends at the
                                    // first NUL, and text for which Bidi.GetStringHebrewProps
                                    // reports Hebrew passes through Bidi.ConvertHebString, as on
                                    // the write side.
                                    Columns.ColumnString colString = field.ParentCell.ParentCol as Columns.ColumnString;
                                    byte[] stringDataByte = new byte[colString.MaxLength];
                                    Array.Copy(binData, dataIndex, stringDataByte, 0, stringDataByte.Length);
                                    string stringFromPlc = System.Text.Encoding.Default.GetString(stringDataByte);
                                    int delStartIndex = stringFromPlc.IndexOf('\0');
                                    if (delStartIndex >= 0)
                                    {
                                        stringFromPlc = stringFromPlc.Remove(delStartIndex);
                                    }
                                    if (Bidi.GetStringHebrewProps(stringFromPlc) != Bidi.enHebrewProps.eHP_NoHebrew)
                                    {
                                        stringFromPlc = Bidi.ConvertHebString(stringFromPlc);
                                    }
                                    field.ValueInternal = stringFromPlc;
                                    // The full MaxLength is consumed whatever the text length, so
                                    // later fields stay aligned.
                                    dataIndex += colString.MaxLength;
                                    break;
                                case FieldType.Timer:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                        dataIndex++;
                                    }
                                    // A timer spans 12 bytes; only the unsigned 32-bit value at
                                    // offset 2 is kept.
                                    long timerVal = BitConverter.ToUInt32(binData, dataIndex + 2);
                                    field.ValueInternal = timerVal;
                                    dataIndex += 12;
                                    break;
                                case FieldType.UInt16:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                        dataIndex++;
                                    }
                                    field.ValueInternal = (long)BitConverter.ToUInt16(binData, dataIndex);
                                    dataIndex += 2;
                                    break;
                                case FieldType.UInt32:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                        dataIndex++;
                                    }
                                    field.ValueInternal = (long)BitConverter.ToUInt32(binData, dataIndex);
                                    dataIndex += 4;
                                    break;
                                // Other types consume no bytes; they only close a partly used
                                // boolean byte.
                                default:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                        dataIndex++;
                                    }
                                    break;
                            }

                        }
                    }
                }
            }
        }
        /// <summary>
        /// This function takes all the fields in a given rectangle and returns an array of all their values, in right order
        /// </summary>
        /// <param name="row1">First row</param>
        /// <param name="col1">First col</param>
        /// <param name="row2">Last row. row2 must be greater than row1</param>
        /// <param name="col2">Last col. col2 must be greater than col1</param>
        /// <param name="partOfProjectCells">If true, will take cells that their column is part of prject.</param>
        /// <param name="ignorePartOfProjectProperty">If true, the value of the column's 'PartOfProject' property column will be ignored</param>
        /// <returns></returns>
        public byte[] GetBinaryDataFromCells(int row1, int col1, int row2, int col2, bool partOfProjectCells, bool ignorePartOfProjectProperty)
        {
            // Counterpart of FillCellsFromBinaryData, appending each selected field's bytes to a
            // growing list. Nothing needs to be skipped for a partly used boolean byte, because
            // resetting byteBitsCounter makes the next boolean append a fresh byte.
            int byteBitsCounter = 0;
            List<byte> rawData = new List<byte>();
            CellsCollection<CellsCollection<Cell>> selCells = Cells[row1, col1, row2, col2];
            foreach (CellsCollection<Cell> cellsRow in selCells)
            {
                foreach (Cell cell in cellsRow)
                {
                    if (byteBitsCounter != 0)
                    {
                        byteBitsCounter = 0;
                    }
                    if (cell.ParentCol.PartOfProject == partOfProjectCells || ignorePartOfProjectProperty == true)
                    {
                        foreach (Field field in cell.Fields)
                        {
                            switch (field.ParentCell.ParentCol.Type)
                            {
                                case FieldType.AddressOfMI:
                                case FieldType.AddressOfML:
                                case FieldType.AddressOfSI:
                                case FieldType.AddressOfSL:
                                case FieldType.AddressOfMB:
                                case FieldType.AddressOfInput:
                                case FieldType.AddressOfOutput:
                                case FieldType.AddressOfDW:
                                case FieldType.AddressOfSDW:
                                case FieldType.AddressOfTimer:
                                case FieldType.AddressOfXB:
                                case FieldType.AddressOfXI:
                                case FieldType.AddressOfXL:
                                case FieldType.AddressOfXDW:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                    }
                                    rawData.AddRange(BitConverter.GetBytes(Convert.ToInt16(field.Value)));
                                    break;
                                case FieldType.Boolean:
                                    // The first boolean after a reset appends a new byte holding
                                    // its value in bit 0; later ones set their bit in that last
                                    // byte. A ninth boolean wraps the counter to 0 and so starts
                                    // another byte.
                                    if (byteBitsCounter == 0)
                                    {
                                        byte currentByte = 0;
                                        if ((bool)field.Value)
                                        {
                                            currentByte = 1;
                                        }
                                        rawData.Add(currentByte);
                                    }
                                    else
                                    {
                                        byte currentByte = rawData[rawData.Count - 1];
                                        DataTables.ByteBits byteBits = new DataTables.ByteBits(currentByte);
                                        byteBits[byteBitsCounter] = (bool)field.Value;
                                        rawData[rawData.Count - 1] = byteBits.Value;
                                    }
                                    byteBitsCounter = (byteBitsCounter + 1) % 8;
                                    break;
                                case FieldType.Byte:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                    }
                                    rawData.Add(Convert.ToByte(field.Value));
                                    break;
                                case FieldType.Float:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                    }
                                    // Float halves are swapped: GetBytes output b0 b1 b2 b3 is
                                    // sent as b2 b3 b0 b1.
                                    byte[] floatDataByte = BitConverter.GetBytes(Convert.ToSingle(field.Value));
                                    rawData.AddRange(new byte[] { floatDataByte[2], floatDataByte[3], floatDataByte[0], floatDataByte[1] });
                                    break;
                                case FieldType.Int16:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                    }
                                    rawData.AddRange(BitConverter.GetBytes(Convert.ToInt16(field.Value)));
                                    break;
                                case FieldType.Int32:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                    }
                                    rawData.AddRange(BitConverter.GetBytes(Convert.ToInt32(field.Value)));
                                    break;
                                case FieldType.String:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                    }
                                    // Text longer than MaxLength is cut before any Bidi
                                    // conversion, then padded with NULs to MaxLength characters
                                    // before encoding.
                                    Columns.ColumnString colString = field.ParentCell.ParentCol as Columns.ColumnString;
                                    string stringOnPlc = (string)field.Value;
                                    if (stringOnPlc.Length > colString.MaxLength)
                                    {
                                        stringOnPlc = stringOnPlc.Substring(0, colString.MaxLength);
                                    }
                                    if (Bidi.GetStringHebrewProps(stringOnPlc) != Bidi.enHebrewProps.eHP_NoHebrew)
                                    {
                                        stringOnPlc = Bidi.ConvertHebString(stringOnPlc);
                                    }
                                    stringOnPlc = stringOnPlc.PadRight(colString.MaxLength, '\0');
                                    rawData.AddRange(System.Text.Encoding.Default.GetBytes(stringOnPlc));
                                    break;
                                case FieldType.Timer:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                    }
                                    // Timers are written as 2 zero bytes, the 32-bit value and 6
                                    // zero bytes, 12 in all, matching the layout Read expects.
                                    rawData.AddRange(new byte[2]);
                                    rawData.AddRange(BitConverter.GetBytes(Convert.ToUInt32(field.Value)));
                                    rawData.AddRange(new byte[6]);
                                    break;
                                case FieldType.UInt16:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                    }
                                    rawData.AddRange(BitConverter.GetBytes(Convert.ToUInt16(field.Value)));
                                    break;
                                case FieldType.UInt32:
                                    if (byteBitsCounter != 0)
                                    {
                                        byteBitsCounter = 0;
                                    }
                                    rawData.AddRange(BitConverter.GetBytes(Convert.ToUInt32(field.Value)));
                                    break;
                            }

                        }
                    }
                }
            }
            // Field types with no case here add no bytes, and Write compares the resulting length
            // against the column sizes.
            return rawData.ToArray();
        }
        /// <summary>
        /// Reads the RAM slice of the rectangle in one request. The start address is computed as in
        /// getRamCellAddress, the row stride is the full RAM row, and the bytes per row cover
        /// columns col1..col2. Each boxed reply value is cast to a byte.
        /// </summary>
        internal byte[] ReadRamCellsRectangle(int tableIndex, int row1, int col1, int row2, int col2)
        {
            int startAddress = 0;
            for (int i = 0; i < tableIndex; i++)
            {
                startAddress += m_ParentDataTablesObject.Tables[i].Size(false);
            }
            Table thisTable = m_ParentDataTablesObject.Tables[tableIndex];
            int rowSizeRead = thisTable.SizeOfCols(0, thisTable.Columns.Count() - 1, false);
            int numberOfBytesToReadInRow = thisTable.SizeOfCols(col1, col2, false);
            startAddress += rowSizeRead * row1;
            startAddress += SizeOfCols(0, col1 - 1, false);

            ReadDataTables readDataTablesRequest = new ReadDataTables() { NumberOfBytesToReadInRow = (ushort)numberOfBytesToReadInRow, NumberOfRowsToRead = (ushort)(row2 - row1 + 1), PartOfProject = false, RowSizeInBytes = (uint)rowSizeRead, StartAddress = (uint)startAddress, SubCommand = m_ParentDataTablesObject.SubCommand };
            Evteria.ComDriver.Messages.DataRequest.ReadWriteRequest[] reqs = { readDataTablesRequest };
            m_ParentDataTablesObject.Plc.ReadWrite(ref reqs);
            object[] tmpResponseVal = (object[])readDataTablesRequest.ResponseValues;
            byte[] binDataFromPlc = new byte[tmpResponseVal.Length];
            for (int i = 0; i < binDataFromPlc.Length; i++)
            {
                binDataFromPlc[i] = (byte)tmpResponseVal[i];
            }
            return binDataFromPlc;
        }
        internal byte[] ReadPartOfProjectCellsRectangle(int tableIndex, int row1, int col1, int row2, int col2)
        {

            // Part-of-project data is fetched as whole rows, starting at row1's first byte in this
            // area; the column slice is cut out afterwards.
            int startAddress = 28;
            for (int i = 0; i < tableIndex; i++)
            {
                startAddress += m_ParentDataTablesObject.Tables[i].Size(true);
            }
            Table thisTable = m_ParentDataTablesObject.Tables[tableIndex];
            int rowSizeRead = thisTable.SizeOfCols(0, thisTable.Columns.Count() - 1, true);
            int numberOfBytesToReadInRow = thisTable.SizeOfCols(col1, col2, true);
            // With no part-of-project column in range there is nothing to read, and Read then
            // skips decoding.
            if (numberOfBytesToReadInRow == 0)
            {
                return new byte[0];
            }
            startAddress += rowSizeRead * row1;
            // ElementsCount covers complete rows: a row size of 8 over rows 1..2 asks for 16
            // bytes.
            BinaryRequest plcRequest = new BinaryRequest() { Address = startAddress, CommandCode = BinaryRequest.BinaryCommands.UploadBlock, ElementsCount = rowSizeRead * ((row2 - row1 + 1)), ChunkSizeAlignment = 2 };
            {
                ReadWriteRequest[] requestsList = { plcRequest };
                m_ParentDataTablesObject.Plc.ReadWrite(ref requestsList);
            }
            byte[] ansData = new byte[numberOfBytesToReadInRow * (row2 - row1 + 1)];
            // When the range covers every part-of-project byte of a row, the upload already has
            // the right shape and is returned unchanged.
            if (numberOfBytesToReadInRow == rowSizeRead)
            {
                return plcRequest.IncomingBuffer;
            }
            else
            {
                // Otherwise each row's slice is copied from its offset in the upload. With row
                // size 8, 3 bytes wanted and colOffset 2, rows 1..2 copy upload[2..4] to [0..2]
                // and upload[10..12] to [3..5].
                int colOffset = SizeOfCols(0, col1 - 1, true);
                for (int i = row1; i <= row2; i++)
                {
                    Array.Copy(plcRequest.IncomingBuffer, (i - row1) * rowSizeRead + colOffset, ansData, (i - row1) * numberOfBytesToReadInRow, numberOfBytesToReadInRow);
                }
                return ansData;
            }
        }
        private void checkColIndexValidify(int col, string name)
        {
            // A column index must lie in 0..Count-1.
            if (col >= this.Columns.Count() || col < 0)
            {
                throw new ArgumentOutOfRangeException(name, "'col' must be non-negative and less than the number of columns in table");
            }
        }
        private void checkRowIndexValidify(int row, int col, string name)
        {
            // A row is valid for a given column only if its flat index names an existing cell.
            // With 3 columns and 8 cells, row 2 column 1 (index 7) passes, and row 2 column 2
            // (index 8) fails.
            int index = row * this.Columns.Count() + col;
            if ((index >= m_Cells.Count()) || (index < 0))
            {
                throw new ArgumentOutOfRangeException(name, "'row' must be non-negative and less than the number of rows in table");
            }
        }
    }
}
