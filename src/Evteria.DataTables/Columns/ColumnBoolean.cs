/*
 * Column for boolean values. validate converts any input with Convert.ToBoolean and turns a
 * conversion failure into a ValueTypeMisMatch error. defaultValue gives false. castedValue
 * converts without that wrapping, so its failures surface as the framework's own conversion
 * exceptions.
 */
using System;

namespace Evteria.DataTables.Columns
{
    public class ColumnBoolean : Column
    {
        public ColumnBoolean(Table parentTable, int colIndex)
        {
            SetParentTable = parentTable;
            ColIndex = colIndex;
        }

        protected override object validate(object value)
        {
            try
            {
                // Accepts strings such as "True" or "false", and any nonzero number counts as
                // true; a null input gives false.
                return Convert.ToBoolean(value);
            }
            catch
            {
                throw new DataTablesExceptions("The given value does not match the column type",
                    DataTablesExceptions.DataTablesException.ValueTypeMisMatch);
            }
        }

        protected override object defaultValue()
        {
            return false;
        }

        protected override object castedValue(object value)
        {
            return Convert.ToBoolean(value);
        }
    }
}
