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
        protected override object validate(object value)
        {
            try
            {
                float retVal = Convert.ToSingle(value);
                return retVal;
            }
            catch
            {
                throw new DataTablesExceptions("The given value does not match the column type", DataTablesExceptions.DataTablesException.ValueTypeMisMatch);
            }
        }
        protected override object defaultValue()
        {
            float defVal = 0;
            return defVal;
        }
        protected override object castedValue(object value)
        {
            float castVal = Convert.ToSingle(value);
            return castVal;
        }
    }
}
