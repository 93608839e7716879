/*
 * Holds every cell of a parent Table in one flat list laid out row by row, and maps (row, col) to
 * row * column count + col. The column count is read from the table on each access. One indexer
 * returns a single cell and another returns a rectangular block as per-row collections, and both
 * throw ArgumentOutOfRangeException on bad indices. Cells are only appended, and enumeration
 * yields them in storage order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evteria.DataTables.Collections;

namespace Evteria.DataTables
{
  public class Cells : IEnumerable<Cell>
  {

    //--------------------------------------------------
    private Table m_ParentTable;
    /// <summary>
    /// Row-major storage, so the order of Add calls fixes each cell's row and column.
    /// </summary>
    private List<Cell> m_Cells = new List<Cell>();

    //--------------------------------------------------
    public Cells(Table parentTable)
    {
      m_ParentTable = parentTable;
    }

    //--------------------------------------------------
    internal Table ParentTable 
    {
      get
      {
        return m_ParentTable;
      }
    }

    //--------------------------------------------------
    internal int ColsCount
    {
      get
      {
        // Read from the parent table on every call, so indexing follows the current column count.
        return m_ParentTable.Columns.Count();
      }
    }
    
    //--------------------------------------------------
    internal int IndexOf(Cell cell)
    {
      return m_Cells.IndexOf(cell);

    }
    
    //--------------------------------------------------
    public Cell this[int row, int col]
    {
      get
      {
        checkColIndexValidify(col, "col");
        checkRowIndexValidify(row, col, "row");

        // Example: with 3 columns, row 2 col 1 maps to 2 * 3 + 1 = 7.
        int cellIndex = row * ColsCount + col;
        return m_Cells[cellIndex];
      }
    }
    
    //--------------------------------------------------
    public CellsCollection<CellsCollection<Cell>> this[int row1, int col1, int row2, int col2]
    {
      get
      {
        CellsCollection<CellsCollection<Cell>> cells = new CellsCollection<CellsCollection<Cell>>();

        //Check if the rows and cols are valid
        checkColIndexValidify(col1, "col1");
        // Each corner's column is checked before its row, because the row check depends on a valid
        // column.
        checkRowIndexValidify(row1, col1, "row1");
        checkColIndexValidify(col2, "col2");
        checkRowIndexValidify(row2, col2, "row2");

        if (row1 > row2)
          throw new ArgumentOutOfRangeException("row2", "'row2' must be equal or larger than row1");

        if (col1 > col2)
          throw new ArgumentOutOfRangeException("col2", "'col2' must be equal or larger than col1");


        // Each row contributes one contiguous slice from col1 to col2. With 3 columns, rows 1..2
        // and cols 0..1 take indices 3,4 and then 6,7.
        for (int r = row1; r <= row2; r++)
        {
          int cellIndex = r * ColsCount + col1;
          List<Cell> cellsRange = m_Cells.GetRange(cellIndex, col2 - col1 + 1);

          CellsCollection<Cell> cellsColl = new CellsCollection<Cell>();

          foreach (Cell newCell in cellsRange)
            cellsColl.Add(newCell);

          cells.Add(cellsColl);
        }

        return cells;
      }
    }

    //--------------------------------------------------
    private void checkColIndexValidify(int col, string name)
    {
      // With zero columns, every col is rejected.
      if ((col >= ColsCount) || (col < 0))
          throw new ArgumentOutOfRangeException(name, "'col' must be non-negative and less than the number of columns in table");
    }
    
    //--------------------------------------------------
    private void checkRowIndexValidify(int row, int col, string name)
    {
      // The row is validated through the flat index, so it passes whenever that cell exists. With
      // 3 columns and 7 cells, row 2 col 0 (index 6) passes but row 2 col 1 (index 7) throws.
      int cellIndex = row * ColsCount + col;
      if ((cellIndex >= m_Cells.Count) || (cellIndex < 0))
        throw new ArgumentOutOfRangeException(name, "'row' must be non-negative and less than the number of rows in table");
    }

    //--------------------------------------------------
    internal void Add(Cell cell)
    {
      m_Cells.Add(cell);
    }

    //--------------------------------------------------
    public int Count()
    {
      return m_Cells.Count();
    }

    //--------------------------------------------------
    public IEnumerator<Cell> GetEnumerator()
    {
      foreach (Cell cell in m_Cells)
        yield return cell;
    }

    //--------------------------------------------------
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    
  }
}
