/*
 * A lightweight view of one table row that stores only its parent table and index. Each read of
 * Cells builds a fresh one-row range across all columns, so it shows the table as it is at that
 * moment.
 */
using System;
using System.Linq;
using Evteria.DataTables.Collections;

namespace Evteria.DataTables
{
  public class Row
  {
    //--------------------------------------------------
    private int m_RowIndex;
    private Table m_ParentTable;

    //--------------------------------------------------
    public Row(Table parentTable, int rowIndex)
    {
      m_ParentTable = parentTable;
      m_RowIndex = rowIndex;

    }

    //--------------------------------------------------
    public CellsCollection<Cell> Cells
    {
      get
      {
        // [0] picks the only row of the range. An out-of-range row, or a table with zero columns
        // (last column -1), makes the Cells indexer throw.
        return m_ParentTable.Cells[m_RowIndex, 0, m_RowIndex, (m_ParentTable.Columns.Count() - 1)][0];
      }
    }
  }
}
