/*
 * Public option sets: how much of a table to read, which file format to use, how numbers are
 * shown, and the data type of a field.
 */
using System;

namespace Evteria.DataTables
{
  public enum DataTablesReadOptions
  {
    StructureOnly,
    StructureAndValues
  }
  //
  public enum FileType
  {
    FDT,
    UDT,
    XML
  }
  //
  public enum FormatView
  {
    NotDefined,
    Decimal,
    HexDecimal,
    Binary
  }
  //
  public enum FieldType
  {
    NotDefined,
    Boolean,
    Int16,
    Int32,
    UInt32,
    Byte,
    String,
    AddressOfMI,
    AddressOfML,
    AddressOfSI,
    AddressOfSL,
    AddressOfMB,
    AddressOfInput,
    AddressOfOutput,
    AddressOfDW,
    AddressOfSDW,
    AddressOfTimer,
    UInt16,
    Timer,
    Float,
    AddressOfXB,
    AddressOfXI,
    AddressOfXL,
    AddressOfXDW
  }
  //
}
