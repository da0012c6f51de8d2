/*
 * Enum of shapes, from circle to arrow, plus a custom one.
 */
namespace de.dordato.winforms
{
    public enum enLedShape {
        Circle,
        Rectangle1,
        Rectangle2,
        Square,
        Triangle1,
        Triangle2,
        Arrow,
        Custom
    }
}
