/*
 * Float column: stored values are converted with Convert.ToSingle, and the default value is 0.
 */
using System;

namespace Evteria.DataTables.Columns
{
    public class ColumnFloat : Column
    {
        public ColumnFloat(Table parentTable, int colIndex)
        {
            this.SetParentTable = parentTable;
            this.ColIndex = colIndex;
        }
        /// <summary>
        /// Any conversion failure, whatever its cause, is reported as a DataTablesExceptions with
        /// ValueTypeMisMatch.
        /// </summary>
        protected override object validate(object value)
        {
            try
            {
                return Convert.ToSingle(value);
            }
            catch
            {
                throw new DataTablesExceptions("The given value does not match the column type", DataTablesExceptions.DataTablesException.ValueTypeMisMatch);
            }
        }
        protected override object defaultValue()
        {
            return 0f;
        }
        /// <summary>
        /// Converts without that wrapping, so failures here surface as Convert's own exceptions.
        /// </summary>
        protected override object castedValue(object value)
        {
            return Convert.ToSingle(value);
        }
    }
}
