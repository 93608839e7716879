/*
 * Holds one value of a Cell; the parent cell's column checks it and supplies its default through
 * IValidator. Construction seeds the value with the column default. The public Value setter
 * validates, stores the converted result and marks the cell changed. ValueInternal only casts and
 * clears that flag, so values set through it do not count as edits. IsValidValue runs the same
 * validation without storing anything.
 */
using System;

namespace Evteria.DataTables
{
    public class Field
    {
        object m_Value = null;
        readonly Cell m_ParentCell = null;
        readonly int m_FieldIndex;

        public Field(Cell parentCell, int fieldIndex)
        {
            m_ParentCell = parentCell;
            m_FieldIndex = fieldIndex;
            
                // A null parent cell throws NullReferenceException here, before the validator
                // check runs.
                IValidator validator = ParentCell.ParentCol;
                if (validator != null)
                {
                    m_Value = validator.DefaultValue();
                }
                else
                {
                    throw new DataTablesExceptions("Value Validator appears to be null",
                        DataTablesExceptions.DataTablesException.UnexpectedError);
                }
            
        }

        internal Cell ParentCell
        {
            get { return m_ParentCell; }
        }

        public object Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                IValidator validator = ParentCell.ParentCol;
                if (validator != null)
                {
                    // The validator's result is stored, not the raw input: for a timer column, the
                    // string "5" is stored as 5u.
                    m_Value = validator.Validate(value);
                    // Reached only after Validate succeeds; a rejected value leaves both the
                    // stored value and the changed flag untouched.
                    ParentCell.ValueChanged = true;
                }
                else
                {
                    throw new DataTablesExceptions("Value Validator appears to be null",
                        DataTablesExceptions.DataTablesException.UnexpectedError);
                }
            }
        }

        public object DefaultValue
        {
            get
            {
                IValidator validator = ParentCell.ParentCol;
                return validator.DefaultValue();
            }
        }

        public bool IsValidValue(object value, out string reason)
        {
            try
            {
                IValidator validator = ParentCell.ParentCol;
                validator.Validate(value);
                reason = "";
                return true;
            }
            catch (Exception ex)
            {
                // The exception text becomes the reason, for example "The given value does not
                // match the column type" from a failed column conversion.
                reason = ex.Message;
                return false;
            }
        }

        //this function is for internal use only
        internal object ValueInternal
        {
            set
            {
                IValidator validator = ParentCell.ParentCol;
                // For the column types shown, CastedValue passes conversion errors through
                // unwrapped, not as DataTablesExceptions.
                m_Value = validator.CastedValue(value);
                ParentCell.ValueChanged = false;  
            }
        }

        public String Description
        {
            get
            {
                return ParentCell.ParentCol.GetFieldDescription(m_FieldIndex);
            }
        }
    }
}
