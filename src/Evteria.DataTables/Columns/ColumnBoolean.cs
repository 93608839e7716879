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
                bool result = Convert.ToBoolean(value);
                return result;
            }
            catch
            {
                throw new DataTablesExceptions("The given value does not match the column type",
                    DataTablesExceptions.DataTablesException.ValueTypeMisMatch);
            }
        }

        protected override object defaultValue()
        {
            bool res = false;
            return res;
        }

        protected override object castedValue(object value)
        {
            bool result = Convert.ToBoolean(value);
            return result;
        }
    }
}
