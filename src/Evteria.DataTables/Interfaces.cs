/*
 * Contract for validating a value, giving a default, and casting a value.
 */
namespace Evteria.DataTables
{
  interface IValidator
  {
    object Validate(object value);
    object DefaultValue();
    object CastedValue(object value);
  }
}
