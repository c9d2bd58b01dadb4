/*
 * Collects project errors in a list that callers read directly. AddError wraps each set of
 * arguments in a BasicError, and Clear empties the list.
 */
namespace Sumo.Logic.Projects
{
    using System.Collections.Generic;
    internal class BasicProjectErrorManager
    {
        List<BasicError> _errorsList = new List<BasicError>();

        public List<BasicError> ErrorsList
        {
            get { return _errorsList; }
        }

        public void AddError(BasicErrorTypes type, string error, string suggestion, int priority)
        {
            _errorsList.Add(new BasicError(type, error, suggestion, priority));
        }

        public void Clear()
        {
            _errorsList.Clear();
        }
    }
}
