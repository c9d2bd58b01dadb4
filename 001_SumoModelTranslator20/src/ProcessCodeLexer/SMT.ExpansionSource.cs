using System;
using System.Collections.Generic;
using System.Linq;
using ProcessCodeReader;
using ProcessCodeReader.Constants;
using Utl;
using static ProcessCodeReader.SourceCodeExtension;

namespace ProcessCodeLexer
{
	/// <summary>
	/// A provider of code segments with quick look up to expand "model wildcare" syntax.
	/// </summary>
	public class ExpansionSource
	{
		// variables
		private readonly Dictionary<string, SourceCode> models = new Dictionary<string, SourceCode>();
		/// <summary>
		/// Keys are "modelId/sheetName" from CreateKey, and a cached sheet is never refreshed.
		/// </summary>
		private readonly GroupedList<SumoCode> modelSheetCache = new GroupedList<SumoCode>();
		private readonly GroupedList<SumoCode> expansionCache = new GroupedList<SumoCode>();
		private readonly Dictionary<string, string> modelPatterns = new Dictionary<string, string>();

		/// <summary>
		/// Constructor
		/// </summary>
		public ExpansionSource()
		{
		}

		/// <summary>
		/// Gets the number of models in this source.
		/// </summary>
		public int Count => models.Count;

		/// <summary>
		/// The number of times a sheet was found in the cache.
		/// </summary>
		public int CacheHits { get; private set; }

		public IEnumerable<string> ModelIds => models.Keys;

		public IEnumerable<string> ModelNames => models.Values.Select(m=>m.Name);

		/// <summary>
		/// Registers a new model under a given key.
		/// </summary>
		/// <param name="modelId">The key</param>
		/// <param name="model">A model instance</param>
		public void Add(string modelId, SourceCode model)
		{
			// Throws on a duplicate modelId, before any pattern is stored.
			models.Add(modelId, model);

			var builder = SumoStringBuilderCache.Acquire(16);
			// Matches an optional chain of "name.." prefixes and then the literal model id as
			// groups 3 to 6 (model id, sheet, column, array index), which the *FromMatch helpers
			// read.
			builder.Append(@"([a-zA-Z][\w]*\.\.)+".WrapIn('(', ')'));
			builder.Append("*");
			// The id is put into the regex unescaped, so regex metacharacters in an id change what
			// the pattern matches.
			builder.Append(modelId.WrapIn('(', ')'));
			builder.Append(@"\.(\w+[\w\s]*)\.(\w+|\[\w*[\+|\-]*\])(\[[\w\s\.\+|\-|\*|/]*\])*");
			modelPatterns.Add(modelId, builder.GetStringAndRelease());
		}

		/// <summary>
		/// Gets a <see cref="SourceCode"/> instance with a given key.
		/// </summary>
		/// <param name="modelId"></param>
		/// <returns>The requested instance if present, else returns null.</returns>
		public SourceCode Get(string modelId)
		{
			if (String.IsNullOrEmpty(modelId)) throw new GUIFriendlyException(Messages.MissingModelInfo, "@ERROR_SMT_MISSINGMODELINFO", ExceptionSource.ProcessCode);
			return models.TryGetValue(modelId, out var mdl) ? mdl : null;
		}

		public SourceCode GetByName(string modelName)
		{
			if (String.IsNullOrEmpty(modelName)) throw new GUIFriendlyException(Messages.MissingModelInfo, "@ERROR_SMT_MISSINGMODELINFO", ExceptionSource.ProcessCode);
			// Spaces are changed to underscores before the compare, so "My model" finds a model
			// named "My_model".
			modelName = modelName.Replace(" ", "_");
			return models.FirstOrDefault(m => m.Value.Name == modelName).Value;
		}

		/// <summary>
		/// Gets the first available model.
		/// </summary>
		/// <returns></returns>
		public SourceCode Get()
		{
			var source = models.FirstOrDefault();
			// With no models registered this returns a new SourceCode built from an empty string,
			// not null.
			if (source.Key == null) return new SourceCode("");

			return source.Value;
		}

		/// <summary>
		/// Registers a new expanded model under a given named expansion.
		/// </summary>
		/// <param name="name">The Symbol in the code to be expanded</param>
		/// <param name="modelName">The model name</param>
		/// <param name="codeLines">The expanded lines with similar name and model</param>
		public void AddExpansion(string name, string modelName, IEnumerable<SumoCode> codeLines)
		{
			string key = CreateKey(name, modelName);
			expansionCache.AddRange(key, codeLines);
		}

		public List<SumoCode> GetExpansion(string name, string modelName)
		{
			string key = CreateKey(name, modelName);
			var sheet = expansionCache.GetRange(key) ?? Empty<SumoCode>.Elements;
			// Callers receive clones, so changing the lines does not change the cache.
			return sheet.Select(cl => cl.Clone()).ToList();
		}

		/// <summary>
		/// General method to extract model pattern by id.
		/// </summary>
		/// <param name="modelId"></param>
		/// <returns></returns>
		public string GetModelPattern(string modelId)
		{
			if (modelPatterns.TryGetValue(modelId, out string pattern)) return pattern;
			return null;
		}

		/// <summary>
		/// Parts are joined with "/", so parts that contain "/" can give the same key for different
		/// inputs.
		/// </summary>
		public static string CreateKey(params string[] parts)
		{
			return String.Join("/", parts);
		}

		/// <summary>
		/// Gets the <see cref="SumoCode"/> collection belonging under the given sheet name from the model with the given id.
		/// </summary>
		/// <param name="modelId"></param>
		/// <param name="sheetName"></param>
		/// <returns></returns>
		public IList<SumoCode> GetCodeLines(string modelId, string sheetName)
		{
			if (string.IsNullOrEmpty(modelId)) return Empty<SumoCode>.Elements;

			string key = CreateKey(modelId, sheetName);
			var sheet = modelSheetCache.GetRange(key);
			// Returns the cached list itself, not a copy, so a caller that changes it changes
			// every later result.
			if (null != sheet) { CacheHits++; return sheet; }

			SourceCode model = Get(modelId);
			// An unknown model id is not cached and is looked up again on every call.
			if (model == null) return Empty<SumoCode>.Elements;
			sheet = model.GetCode(sheetName);
			modelSheetCache.AddRange(key, sheet);
			return sheet;
		}

		/// <summary>
		/// Retrieves all state variables from a given model.
		/// </summary>
		/// <param name="modelId"></param>
		/// <returns></returns>
		public ISet<string> GetStateVariables(string modelId)
		{
			return new HashSet<string>(GetCodeLines(modelId, "Components").Select(sv => sv.GetProperty(ColumnName.Symbol)));
		}

		public Dictionary<string, List<SumoCode>> GetFunctions()
		{
			var query = new CodeQueryFilter();
			query.SetProperty("$name", null);
			var nameToCodeLines = new Dictionary<string, List<SumoCode>>();
			foreach (var model in models.Values)
			{
				// Models that share a name are merged under one key.
				if (!nameToCodeLines.ContainsKey(model.Name)) nameToCodeLines[model.Name] = new List<SumoCode>();
				nameToCodeLines[model.Name].AddRange(model.GetLightFilteredCode<SumoCode>("Functions", query, NotEqual));
			}
			return nameToCodeLines;
		}
	}
}
