/*
 * Serves as a parentless namespace provider: it reports one fixed namespace, has no containing
 * integrated model or process unit (both getters return null), and only stores Parent.
 */
using System;
using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20
{
    //naming convention maintained with past (like commonStrings.MODEL_NAME + Sumo__.qqq.cpp)
    internal class EmptyParentOld : INamespaceProvider
    {
        private readonly string nameSpace;
        internal const string DefaultNamespace = "Sumo__";

        public EmptyParentOld(string nameSpace = null)
        {
            // Null and empty input both fall back to DefaultNamespace, so GetNamespace never
            // returns an empty string.
            this.nameSpace = String.IsNullOrEmpty(nameSpace) ? DefaultNamespace : nameSpace;
        }

        public string GetNamespace()
        {
            return nameSpace;
        }

        public IntegratedModel GetContainerIntegratedModel()
        {
            return null;
        }

        public ProcessUnit GetContainerProcessUnit()
        {
            return null;
        }

        #region INonOwningParent Members

        public INamespaceProvider Parent { get; set; }


        #endregion
    }
}
