using System;
using Evteria.DataTables.Collections;
using Evteria.DataTables.Columns;
namespace Evteria.DataTables
{
    /// <summary>
    /// This class represents a cell in DataTables terms of view
    /// </summary>
    public class Cell
    {
        private Column m_ParentCol;
        private CellsCollection<Field> m_Fields = new CellsCollection<Field>();

        internal Column ParentCol
        {
            get { return m_ParentCol; }
        }

        public Boolean ValueChanged { get; internal set; }

        /// <summary>
        /// C'tor of Cell object. 
        /// </summary>
        /// <param name="parentCol">Column object which the cell is related to</param>
        public Cell(Column parentCol)
        {
            m_ParentCol = parentCol;
        }
        /// <summary>
        /// Collection of the cell's fields
        /// <see cref="Field"/>
        /// </summary>
        public CellsCollection<Field> Fields { get { return m_Fields; } }
        /// <summary>
        /// True if the cell is read only. Can be only true if cell's column's 'Read only' is true.
        /// </summary>
        public Boolean ReadOnly
        {
            // Read-only state lives only on the column, so every cell in one column shares it.
            get { return m_ParentCol.ReadOnly; }
        }
        /// <summary>
        /// True if the cell is part of a the project. Can be only if cell's column's 'Part of project' is true.
        /// </summary>
        public Boolean PartOfProject
        {
            get { return m_ParentCol.PartOfProject; }
        }
        /// <summary>
        /// The index of the column that contains this cell in it's table
        /// </summary>
        public int ColumnIndex
        {
            get
            {
                // Cells is a flat row-major list, so a cell's position splits into row and column
                // by the column count; with 3 columns, position 7 gives column 1 and row 2.
                // IndexOf searches linearly on every read.
                int thisIndex = m_ParentCol.ParentTable.Cells.IndexOf(this);
                // With zero columns this throws DivideByZeroException, and a cell absent from
                // Cells has position -1, giving column -1.
                return (thisIndex % m_ParentCol.ParentTable.Columns.Count());
            }
        }
        /// <summary>
        /// The index of the row that contains this cell in it's table
        /// </summary>
        public int RowIndex
        {
            get
            {
                int thisIndex = m_ParentCol.ParentTable.Cells.IndexOf(this);
                // Same row-major rule as ColumnIndex; an absent cell's -1 truncates to row 0 when
                // there are two or more columns.
                return (thisIndex / m_ParentCol.ParentTable.Columns.Count());
            }
        }


    }
}
