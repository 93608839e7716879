/*
 * Defines table columns that check, default and convert cell values and report their packed
 * storage size in bytes. The abstract Column keeps a reference to its table, its column index and
 * per-field description strings, and subclasses set the table and index through write-only
 * setters. The Cells property reads both to gather the column's cells row by row. The explicit
 * IValidator methods block writes to read-only columns, project columns or read-only tables, then
 * hand off to the subclass's validate, defaultValue and castedValue. ColumnNumeric holds values as
 * 64-bit integers bounded by Min and Max.
 */
using System;
using System.Linq;
using Evteria.DataTables.Collections;

namespace Evteria.DataTables.Columns
{
    public abstract class Column : IValidator
    {
        /// <summary>
        /// Null until InitFieldsDescriptionsArray runs, so SetFieldDescription fails if called
        /// first.
        /// </summary>
        string[] m_FieldsDescriptions;
        Table m_ParentTable;
        int m_ColIndex;
        int m_FieldsCount;
        public FieldType Type { get; internal set; }
        public bool ReadOnly { get; internal set; }
        public string Name { get; internal set; }

        public bool PartOfProject { get;  internal set; }
        public int Key { get; internal set; }

        internal Table ParentTable {
            get { return m_ParentTable; }
        }

        protected Table SetParentTable {
            set { m_ParentTable = value; }
        }

        protected int ColIndex {
            set { m_ColIndex = value; }
        }

        public CellsCollection<Cell> Cells {
            get {
                // A fresh collection is built on every read, one entry per row of the parent
                // table, taken at this column's index; the parent table must already be set.
                CellsCollection<Cell> colCells = new CellsCollection<Cell>();
                for (int rowIndex = 0; rowIndex < m_ParentTable.RowsCount; rowIndex++) {
                    colCells.Add(m_ParentTable.Cells[rowIndex, m_ColIndex]);
                }
                return colCells;
            }
        }

        internal void InitFieldsDescriptionsArray(int fieldsCount) {
            m_FieldsDescriptions = new string[fieldsCount];
            m_FieldsCount = fieldsCount;
        }

        internal string GetFieldDescription(int fieldIndex) {
            // Any failure, such as an index outside the array or an array not yet created, yields
            // an empty string instead of an exception.
            try
            {
                return m_FieldsDescriptions[fieldIndex];
            }
            catch
            {
                return "";
            }
        }

        internal void SetFieldDescription(int fieldIndex, string description) {
            m_FieldsDescriptions[fieldIndex] = description;
        }

        /// <summary>
        /// Multiplies the bits per field by the field count, or by MaxLength for strings, and
        /// rounds up to whole bytes; for example 10 Boolean fields give 10 bits, which is 1 byte
        /// plus a remainder, so 2 bytes, and a string with MaxLength 5 gives 40 bits, so 5 bytes.
        /// </summary>
        internal int Size() {
            int size = 0;
            if (Type == FieldType.String) {
                // String-typed columns must be ColumnString instances, since MaxLength is read
                // through this cast.
                ColumnString col = this as ColumnString;
                size = GetFieldTypeSizeInBits(this.Type) * col.MaxLength;
            } else {
                size = GetFieldTypeSizeInBits(this.Type) * FieldsCount;
            }
            if (size % 8 == 0) {
                size /= 8;
            } else {
                size = size / 8 + 1;					//there is an additional byte for this column
            }
            return size;
        }

        public int FieldsCount {
            get { return m_FieldsCount; }
        }

        abstract protected object validate(object value);

        abstract protected object defaultValue();

        abstract protected object castedValue(object value);

        /// <summary>
        /// Width of one field in bits; any type not listed gives 0, which makes Size return 0.
        /// </summary>
        internal static int GetFieldTypeSizeInBits(FieldType fieldType) {
            switch (fieldType) {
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
					return 16;
                case FieldType.Boolean:
					return 1;
				case FieldType.Byte:
					return 8;
                case FieldType.Float:
					return 32;
                case FieldType.Int16:
					return 16;
                case FieldType.Int32:
					return 32;
				case FieldType.String:
					return 8;
                case FieldType.Timer:
					return 96;
                case FieldType.UInt16:
					return 16;
                case FieldType.UInt32:
					return 32;
                default:
					return 0;
			}
        }

        object IValidator.Validate(object value) {
            // DefaultValue and CastedValue below skip this check, so only Validate enforces
            // read-only state.
            if (this.ReadOnly || this.PartOfProject || ParentTable.ParentDataTablesObject.IsReadOnly)
            {
                throw new DataTablesExceptions("Value cannot be assigned to Field -- it is read only", DataTablesExceptions.DataTablesException.ValueIsReadOnly);
            }

            return this.validate(value);
        }

        object IValidator.DefaultValue() {
            return this.defaultValue();
        }

        object IValidator.CastedValue(object value) {
            return this.castedValue(value);
        }

    }

    public class ColumnNumeric : Column
    {
        public ColumnNumeric(Table parentTable, int colIndex) {
            this.SetParentTable = parentTable;
            this.ColIndex = colIndex;
        }

        public long Min { get;  internal set; }
        public long Max { get;  internal set; }
        public FormatView FormatView { get; internal set; }
        protected override object validate(object value) {
            try
            {
                // Failed conversions become ValueTypeMisMatch, while the range exception passes
                // through the first catch unchanged.
                long num = Convert.ToInt64(value);
                if (num > this.Max || num < this.Min)
                {
                    throw new DataTablesExceptions("The given value is out of the Min/Max range", DataTablesExceptions.DataTablesException.NumIsOutOfMinMaxRange);
                }

                return num;
            }
            catch (DataTablesExceptions)
            {
                throw;
            }
            catch
            {
                throw new DataTablesExceptions("The given value does not match the column type", DataTablesExceptions.DataTablesException.ValueTypeMisMatch);
            }
        }

        protected override object defaultValue() {
            // Zero is clamped into the Min..Max range, so Min 5 and Max 20 give 5, and Min -10 and
            // Max -3 give -3.
            long defaultValue = 0;
            if (defaultValue < this.Min) {
                defaultValue = this.Min;
            }
            if (defaultValue > this.Max) {
                defaultValue = this.Max;
            }
            return defaultValue;
        }

         protected override object castedValue(object value)
         {
             // No range or read-only check here, and conversion errors propagate as thrown by
             // Convert.
             return Convert.ToInt64(value);
        }
    }

}
