/*
 * Defines the translator contract. It covers loading and finding process units, reading and
 * expanding system and model code, registering models, global attributes and handlings, setting
 * the preprocessor and plantwide code, caching source code by file name, and writing the result as
 * XML. SerializeOptions chooses serialization behaviours as bit flags.
 */
using System;
using System.Collections.Generic;
using ProcessCodeReader;
using ProcessCodeLexer;
using Utl;

namespace ProcessCodeTranslator
{
    /// <summary>
    /// Values are distinct powers of two so options combine with |, e.g. Sort | Debug is 5.
    /// NoOptions is 0.
    /// </summary>
    [Flags]
    public enum SerializeOptions
    {
        NoOptions = 0,
        Sort = 1,
        Aliasing = 2,
        Debug = 4,
        EmitBlockCount = 8,
        EmitCoreLogging = 16,
    }
    public interface ITranslateProcessCode
    {
        #region XML-stylesheet generation control
        /// <summary>
        /// A readable and writable flag used to cancel XML generation.
        /// </summary>
        bool IsXmlGenerationCanceled { get; set; }
        #endregion

        void LoadProcessUnit(ProcessUnit pu);
        ProcessUnit CreateRoot(string name, string unitName,Action<ProcessUnit> processUnitSetup);
        ProcessUnit FindProcessUnit(string name);
        IList<SumoCode> GetSystemCode(string sheetName);
        IPreProcess GetPreprocessor();
        void SetPreprocessor(IPreProcess prep);
        ExpansionStatus ExpandSymbol(SumoCode codeLine, string modelId, string modelName, Rule rule, out IList<SumoCode> expansion);
        IList<SumoCode> ExpandProperties(SumoCode codeLine, string modelId, string modelName, Rule rule, HashSet<string> symbols);
        IList<SumoCode> GetModelCode(string modelName, string sheetName);
        IEnumerable<SumoCode> GetSystemCodeExpanded(string sheetName, string modelId, string model, IList<SumoCode> attributes, GroupedList<SumoCode> handlings);
        void AddModel(string modelId, string modelName);
        void AddModelWithCheck(string modelId, string modelName);
        void SetGlobalAttributes(IList<SumoCode> attributes);
        void SetGlobalHandlings(GroupedList<SumoCode> handlins);
        void SetPlantwideCode(string fileName);
        void SerializeToXml(string fileName, SerializeOptions optionCode, Dictionary<string, ISet<string>> controlCVARs);
        SourceCode GetSourceCode(string fileName);
        SourceCode PeekSourceCode(string fileName);
        void RemoveSourceCode(string fileName);
    }
}
