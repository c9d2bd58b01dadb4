/*
 * Extends the parent-tracking list with extra labels: a group tag, a code nesting identifier or a
 * parameter type. Each label starts as an empty string or Undef unless the constructor supplies
 * it, and the type is set only through its property.
 */
using System;
using System.Runtime.InteropServices;

using SumoModelTranslator20.Interfaces;

namespace SumoModelTranslator20
{
    [ComVisible(false)]
    public class ParentedInfoList<T> : ParentedList<T>, IGroupInfoProvider
    {
        public ParentedInfoList(INamespaceProvider namespaceProvider)
            : base(namespaceProvider)
        {
            GroupInfo = string.Empty;
        }
        public ParentedInfoList(INamespaceProvider namespaceProvider, string groupInfo)
            : base(namespaceProvider)
        {
            GroupInfo = groupInfo;
        }

        public string GroupInfo { get; set; }
    }

    [ComVisible(false)]
    public class ParentedIdInfoList<T> : ParentedInfoList<T>, ICodeNestingId
    {
        public ParentedIdInfoList(INamespaceProvider namespaceProvider)
            : base(namespaceProvider)
        {
            NestingId = string.Empty;
        }
        public ParentedIdInfoList(INamespaceProvider namespaceProvider, string nestingId)
            : base(namespaceProvider)
        {
            NestingId = nestingId;
        }

        public string NestingId { get; set; }
    }

    [ComVisible(false)]
    public class ParentedInfoTypeList<T> : ParentedInfoList<T>
    {
        public ParentedInfoTypeList(INamespaceProvider namespaceProvider)
            : base(namespaceProvider)
        {
            Type = ParameterType.Undef;
        }
        /// <summary>
        /// Sets the group tag after the base constructor runs, leaving Type as Undef for the caller
        /// to assign.
        /// </summary>
        public ParentedInfoTypeList(INamespaceProvider namespaceProvider, string groupInfo)
            : base(namespaceProvider)
        {
            Type = ParameterType.Undef;
            GroupInfo = groupInfo;
        }

        /// <summary>
        /// Parameters uses this to pick the inherit flag and the emission rules for the whole list.
        /// </summary>
        public ParameterType Type { get; set; }
    }
}
