/*
 * Append-only text sink taking one string per call.
 */
namespace Sumo.Support.DataManipulation
{
    interface IStringBuilder
    {
        void Append(string str);
    }
}
