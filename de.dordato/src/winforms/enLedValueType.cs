/*
 * Enum choosing whether a value is a bit or an integer.
 */
namespace de.dordato.winforms
{
    public enum enLedValueType {
        Bit,
        Integer
    }
}
