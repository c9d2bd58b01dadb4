/*
 * Display node kinds; Max follows InputOutput with value 10.
 */
namespace Sumo.Support.DataManipulation
{
    enum DisplayNodeType
    {
        MajorCategory,
        ProcUnit,
        Port,
        Pipe,
        MinorCategory,
        Table,
        Variable,
        Input, Output, InputOutput,
        Max
    }
}
