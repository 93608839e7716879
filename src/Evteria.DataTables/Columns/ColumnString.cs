/*
 * Column for text. validate turns any value into its ToString form and rejects it with
 * StringIsTooLong when it is longer than MaxLength, reporting any other failure as
 * ValueTypeMisMatch. New cells default to an empty string, and castedValue converts without the
 * length check.
 */
namespace Evteria.DataTables.Columns
{
  public class ColumnString : Column
  {
    //--------------------------------------------------
    public int MaxLength
    {
      get;
      internal set;
    }

    //--------------------------------------------------
    public ColumnString(Table parentTable, int colIndex)
    {
      SetParentTable = parentTable;
      ColIndex = colIndex;
    }

    //--------------------------------------------------
    protected override object validate(object value)
    {
      try
      {
        string strVal = value.ToString();

        // MaxLength is 0 until it is set, and while it is 0 any non-empty value fails here.
        if (strVal.Length > MaxLength)
          throw new DataTablesExceptions("The given value is longer than the column max string length", DataTablesExceptions.DataTablesException.StringIsTooLong);

        return strVal;

      }
      catch (DataTablesExceptions)
      {
        // Rethrown as is, so the catch-all below does not turn the too-long error into a type
        // mismatch.
        throw;
      }
      catch
      {
        // Reached, for example, when value is null, since value.ToString() then throws.
        throw new DataTablesExceptions("The given value does not match the column type", DataTablesExceptions.DataTablesException.ValueTypeMisMatch);

      }
    }

    //--------------------------------------------------
    protected override object defaultValue()
    {
      return "";
    }

    //--------------------------------------------------
    protected override object castedValue(object value)
    {
      // Unlike validate, this applies no length check.
      return value.ToString();
    }
    //--------------------------------------------------
  }
}
