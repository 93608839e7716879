/*
 * Exposes a table's rows without storing them, building a new Row for each index access and each
 * enumeration step. The count is read from the table's RowsCount on every call, so the view
 * follows rows added to or removed from the table.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Evteria.DataTables
{
    public class Rows : IEnumerable<Row>
    {
        readonly Table m_ParentTable;

        public Rows(Table parentTable)
        {
            m_ParentTable = parentTable;
        }

        public Row this[int index]
        {
            get
            {
                if (index >= Count() || index < 0)
                {
                    throw new ArgumentOutOfRangeException("index", "'index' must be non-negative and less than the number of rows in table");
                }
                // A fresh Row is created on each access, so two reads of the same index return
                // distinct objects that refer to the same table position.
                Row row = new Row(m_ParentTable, index);
                return row;
            }
        }

        public int Count() { return m_ParentTable.RowsCount;}

        public IEnumerator<Row> GetEnumerator()
        {
            // Count() is re-read on every pass, so rows added or removed during enumeration change
            // how many rows are yielded.
            for (int i = 0; i < Count(); i++)
            {
                yield return new Row(m_ParentTable,i); 
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
