/*
 * Holds one project error with its message, suggestion, type and priority, and defines the order
 * in which errors sort.
 */
namespace Sumo.Logic.Projects
{
    using System;
    internal class BasicError : IComparable
    {
        public BasicErrorTypes ErrorType { get; private set; }
        public string ErrorMessage { get; private set; }
        public string SuggestionMessage { get; private set; }
        public int Priority { get; private set; }

        public BasicError(BasicErrorTypes errorType, string errorMessage, string suggestionMessage, int priority)
        {
            this.ErrorType = errorType;
            this.ErrorMessage = errorMessage;
            this.SuggestionMessage = suggestionMessage;
            this.Priority = priority;
        }

        /// <summary>
        /// Compares the other error to this one, so sorting gives descending order by ErrorType and
        /// then by Priority. A null or non-BasicError argument compares as equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            BasicError error = obj as BasicError;
            if (error == null)
                return 0;

            int r = error.ErrorType.CompareTo(ErrorType);
            if (r == 0)
                return error.Priority.CompareTo(Priority);
            return r;
        }
    }
}
