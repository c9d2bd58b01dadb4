/*
 * Six comparison operators, Less through NotEqual, valued 0 to 5.
 */
namespace Sumo.Logic.Plants
{
    internal enum BinaryOperator
    {
        Less,
        LessOrEqual,
        Equal,
        GreaterOrEqual,
        Greater,
        NotEqual
    }
}
