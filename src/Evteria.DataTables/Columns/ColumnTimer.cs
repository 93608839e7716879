/*
 * Column for timer counts stored as uint. validate converts with Convert.ToUInt32 and reports a
 * failure as ValueTypeMisMatch, defaultValue gives zero, and castedValue converts without wrapping
 * its errors.
 */
using System;

namespace Evteria.DataTables.Columns
{
    public class ColumnTimer : Column
    {
        public ColumnTimer(Table parentTable, int colIndex)
        {
            SetParentTable = parentTable;
            ColIndex = colIndex;
        }

        protected override object validate(object value)
        {
            try
            {
                // Negative numbers, numbers above uint.MaxValue and non-numeric strings fail here.
                // Null gives 0, and fractional values are rounded rather than rejected.
                return Convert.ToUInt32(value);
            }
            catch
            {
                throw new DataTablesExceptions("The given value does not match the column type",
                    DataTablesExceptions.DataTablesException.ValueTypeMisMatch);
            }
        }

        protected override object defaultValue()
        {
            return 0u;
        }

        protected override object castedValue(object value)
        {
            return Convert.ToUInt32(value);
        }
    }
}
