/*
 * Turns spreadsheet cells of one sheet into SumoTable objects. GetCellsGroupByTables marks every
 * row holding a table key as a column header row and sends each cell to that table's group. The
 * row just above each header, and rows before the first header, go to a shared invalid group that
 * later supplies name, type and info cells. ParseCore then narrows each group to its contiguous
 * columns and sets the header properties and the Advanced flag. It builds one code line per data
 * row, trims trailing rows by table type, and runs sheet-specific validation for the Code and
 * Parameters sheets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using XlIRApi;

namespace ProcessCodeReader
{
	internal static class SourceCodeParserImp
	{
		internal static IEnumerable<SumoTable> Parse(this ProcessUnitCellCatalog cellCatalog, IPreProcess preProcessor, string sheetName, bool includeBalancing)
		{
			// Only the slice of RawCells that the sheet catalog gives for this sheet is parsed,
			// taken by its Start offset and Count.
			CatalogInfo info = cellCatalog.SheetCatalog[sheetName];
			IEnumerable<ISumoCell> sheetCells = cellCatalog.RawCells.Skip(info.Start).Take(info.Count);

			ISumoCell advancedCell = null;
			// The Language sheet has no Advanced marker and is grouped as a single table, so
			// advancedCell stays null and SetAdvanced leaves its table unflagged.
			bool isLanguageSheet = sheetName == "Language";
			if (!isLanguageSheet) {
				advancedCell = sheetCells.FirstOrDefault(c => c.Value == AdvancedMarker);
			}

			var groupedCells = GetCellsGroupByTables(sheetCells, isLanguageSheet);

			return ParseCore(groupedCells, preProcessor, sheetName, advancedCell, includeBalancing);
		}

		internal static IEnumerable<SumoTable> Parse(this IEnumerable<ISumoCell> cells, IPreProcess preProcessor, string sheetName, bool includeBalancing)
		{

			ISumoCell advancedCell = null;
			bool isLanguageSheet = sheetName == "Language";
			if (!isLanguageSheet) {
				advancedCell = cells.FirstOrDefault(c => c.Value == AdvancedMarker);
			}

			var groupedCells = GetCellsGroupByTables(cells, isLanguageSheet);

			return ParseCore(groupedCells, preProcessor, sheetName, advancedCell, includeBalancing);
		}
		/// <summary>
		/// Expects the dictionary produced by GetCellsGroupByTables: the InvalidKey entry must
		/// exist, and every other key is a column header row.
		/// </summary>
		internal static IEnumerable<SumoTable> ParseCore(Dictionary<int, IList<ISumoCell>> groupedCells, IPreProcess preProcessor, string sheetName, ISumoCell advancedCell, bool includeBalancing)
		{
			List<SumoTable> tables = new List<SumoTable>();

			// Invalid cells are taken out before the loop so that only real table groups are
			// iterated, but they are still passed to each table to supply its name row.
			IList<ISumoCell> invalidCells = groupedCells[InvalidKey];
			groupedCells.Remove(InvalidKey);

			// A header group can be empty when two header rows are adjacent: the upper one is the
			// row just above the next header, so to_key sends its cells to the invalid group.
			var remainingCells = groupedCells.Where(kvp => kvp.Value.Count == 0).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			if (remainingCells.Any()) {
				var ex = new Utl.GUIFriendlyException("Invalid table.", "@ERROR_SMT_INVALIDTABLE", Utl.ExceptionSource.ProcessCode);
				ex.Data[Utl.ExDataKey.Sheet] = sheetName;
				ex.Data[Utl.ExDataKey.Row] = string.Join(",", remainingCells.Keys);
				throw ex;
			}

			foreach (int row in groupedCells.Keys) {
				SumoTable newTable = new SumoTable();

				var trimResult = TrimTableColumns(groupedCells[row], invalidCells);
				newTable.SetTableHeaderFrom(row, trimResult.Item1, trimResult.Item2);
				newTable.SetAdvanced(row, advancedCell);

				// Both branches build the same code lines; only the filter differs, and passing
				// null keeps lines whose Handling contains Balancing.
				if (includeBalancing) {
					newTable.SetCodeLines(
						TrimTableRows(newTable, row, ToTableCodeLines(trimResult.Item1, preProcessor)), null);
				}
				else {
					newTable.SetCodeLines(
						TrimTableRows(newTable, row, ToTableCodeLines(trimResult.Item1, preProcessor)),
							cl => !(cl.GetProperty("Handling") ?? "").Contains("Balancing"));
				}

				tables.Add(newTable);
			}

			// The checks run on the completed list because duplicate names can only be detected
			// across all tables of the sheet.
			if (sheetName == "Code") {
				ValidateCode(tables);
			}
			else if (sheetName == "Parameters") {
				ValidateParameters(tables);
			}

			return tables;
		}

		internal static SumoTable ParseTable(this IEnumerable<ISumoCell> cells, IPreProcess preProcessor)
		{
			// Unlike Parse, this handles one table: the first cell whose value is a table key sets
			// the header row, and everything from that row down is taken as the table.
			var tablekeyCell = cells.FirstOrDefault(c => TableKeys.Contains(c.Value.TrimIfOperator()));

			if (tablekeyCell == null) {
				return new SumoTable();
			}

			int headerRow = tablekeyCell.Row; // The row of table header;
			var nameHeaders = cells.Where(c => c.Row == headerRow - 1).ToList(); // The row prior to headerRow is a place of table name, type and info; 
			var tableCells = cells.Where(c => c.Row >= headerRow).ToList(); // All the calls on and after table header are considered as table cells;

			SumoTable table = new SumoTable(); // new Table to store parsed info from table cells;
			var trimResult = TrimTableColumns(tableCells, nameHeaders);
			table.SetTableHeaderFrom(headerRow, trimResult.Item1, trimResult.Item2); // Parse and set table name, type and info in the new table;
			var tableCodeLines = ToTableCodeLines(trimResult.Item1, preProcessor); // Parse remaining table cells (i.e. data body) into table code lines;
			// This path always drops balancing lines; it has no includeBalancing switch.
			table.SetCodeLines(TrimTableRows(table, headerRow, tableCodeLines), // Set table code from table cells except balancing lines
				cl => !(cl.GetProperty("Handling") ?? "").Contains("Balancing"));

			return table;
		}

		private static void ValidateEmptyTableHeaders(List<SumoTable> tables)
		{
			// A table gets no $name when SetTableHeaderFrom finds no cells in the row above its
			// header, so this catches tables without a name row.
			if (tables.Any(t => string.IsNullOrWhiteSpace(t.Header.GetProperty("$name")))) {
				throw new Utl.GUIFriendlyException(Messages.InvalidTableHeader, "@ERROR_SMT_EMPTYTABLENAME", Utl.ExceptionSource.ProcessCode);
			}
		}

		private static void ValidateCode(List<SumoTable> tables)
		{
			ValidateEmptyTableHeaders(tables);

			var headers = tables.Select(t => new { Type = t.Header.GetProperty("$type"), Name = t.Header.GetProperty("$name") }).ToList();
			var invalidTypes = headers.Where(th => {
				// A missing or empty $type is accepted; only a type that is set but not in the
				// list below is reported.
				if (string.IsNullOrEmpty(th.Type)) { return false; }
				switch (th.Type) {
					case "Empty": return false;
					case "Instance": return false;
					case "Attribute": return false;
					case "AttributeGroup": return false;
					case "Model": return false;
					case "Handling": return false;
					case "Port": return false;
					case "Array": return false;
					case "if block": return false;
					case "C++ Code": return false;
					case "Equilibrium matrix": return false;
					case "Labeled array": return false;
					case "Internal connection": return false;
					case "External connection": return false;
					case "Newton-Raphson": return false;
					case "Unsorted": return false;
					case "SolverConfiguration": return false;
					case "Partial if block": return false;
					default: return true;
				}
			}).Select(th => th.Type).ToList();

			if (invalidTypes.Any()) {
				var ex = new Utl.GUIFriendlyException("Invalid table type(s): ", "@ERROR_SMT_INVALIDTABLETYPE", Utl.ExceptionSource.ProcessCode);
				ex.Data[Utl.ExDataKey.Items] = "[" + string.Join("|", invalidTypes) + "]";
				throw ex;
			}

			// Tables named the same are only allowed when every table in the group is a Partial if
			// block; the error reports the number of duplicate groups and the names from the first
			// failing group.
			var duplicates = headers.GroupBy(th => th.Name).Where(group => group.Count() > 1).ToList();
			// Check all are partialIfBlock. If not, throw error.
			foreach (var duplicate in duplicates) {
				if (duplicate.Any()) {
					if (!duplicate.All(g => g.Type == "Partial if block")) {
						var ex = new Utl.GUIFriendlyException(Messages.DuplicateTableHeaderError, "@ERROR_SMT_DUPLICATETABLEHEADERS", Utl.ExceptionSource.ProcessCode);
						ex.Data[Utl.ExDataKey.Count] = duplicates.Count;
						ex.Data[Utl.ExDataKey.Items] = "[" + string.Join("|", duplicate.Select(g => g.Name)) + "]";
						throw ex;
					}
				}
			}
		}

		private static void ValidateParameters(List<SumoTable> tables)
		{
			ValidateEmptyTableHeaders(tables);

			// Names are grouped without regard to type, so any repeated $name on the Parameters
			// sheet fails, and the error lists each repeated name once.
			var duplicates = tables.Select(t => t.Header.GetProperty("$name"))
				.ToList()
				.GroupBy(tn => tn)
				.Select(g => new { Name = g.Key, Count = g.Count() });

			if (duplicates.Any(d => d.Count > 1)) {
				var ex = new Utl.GUIFriendlyException(Messages.DuplicateTableHeaderError, "@ERROR_SMT_DUPLICATETABLEHEADERS", Utl.ExceptionSource.ProcessCode);
				ex.Data[Utl.ExDataKey.Count] = duplicates.Count(d => d.Count > 1);
				ex.Data[Utl.ExDataKey.Items] = string.Join(", ", duplicates.Where(d => d.Count > 1).Select(d => d.Name));
				throw ex;
			}
		}
		private static void SetAdvanced(this SumoTable table, int headerRow, ISumoCell advancedCell)
		{
			// No advancedCell means the sheet is Language
			// If current data is above Advanced cell than ignore it.
			if (advancedCell == null || headerRow < advancedCell.Row) {
				return;
			}
			table.Header.SetProperty("$adv", "1");
		}

		private static Tuple<List<ISumoCell>, List<ISumoCell>> TrimTableColumns(IEnumerable<ISumoCell> tableCells,
			IList<ISumoCell> invalidCells)
		{
			// valid table cells should continue with no gap.
			List<ISumoCell> headers = GetColumnHeaderCells(tableCells).ToList();
			// First throws if no header cell is a table key or "j", so every group reaching here
			// must have a key column.
			int keyColumn = headers.First(c => TableKeys.Contains(c.Value.TrimIfOperator()) || c.Value == "j").Col;
			var headerCols = headers.Where(c => c.Col >= keyColumn).Select(c => c.Col).ToList();
			var allCols = Enumerable.Range(1, headers.Max(c => c.Col)).ToList();
			// The first column to the right of the key column with no header cell ends the table.
			// Example: headers at columns 2, 3, 4 and 6 with key column 2 give range 1..6, missing
			// columns 1 and 5, so the gap is 5 and columns 2 to 4 are kept.
			int gapColumn = allCols.Except(headerCols).Where(col => col > keyColumn).FirstOrDefault();
			// Zero means there is no gap, so the table runs through the last header column.
			if (gapColumn == 0) {
				gapColumn = headerCols.Last() + 1;
			}
			List<ISumoCell> trimmedTableCells = tableCells.Where(c => c.Col >= keyColumn && c.Col < gapColumn).ToList();
			// Invalid cells are cut to the same columns so that only name, type and info cells
			// above this table's columns are considered.
			List<ISumoCell> trimmedInvalidCells = invalidCells.Where(c => c.Col >= keyColumn && c.Col < gapColumn).ToList();
			return Tuple.Create(trimmedTableCells, trimmedInvalidCells);
		}

		internal static string TrimIfOperator(this string source)
		{
			// Any value beginning with "Operator", such as "Operator 2", is treated as the plain
			// Operator key.
			return source.StartsWith("Operator") ? "Operator" : source;
		}

		private static IEnumerable<SumoCode> TrimTableRows(SumoTable table, int columnHeaderRow, IEnumerable<SumoCode> codeLines)
		{
			// Check if a table is empty
			if (CheckEmptyTable(columnHeaderRow, codeLines)) {
                return Utl.Empty<SumoCode>.Elements;
			}

			// ** Trim rows after the empty one **
			// for IoTable, do not trim
			if (codeLines.First().PropertyNames.Contains("Models")) {
				return codeLines.Where(cl => !string.IsNullOrEmpty(cl.GetProperty("Models"))).TakeContinuousRows();
			}

			switch (table.Header.GetProperty("$type")) {
				case "Array":
					return TrimArrayRows(codeLines);
				case "C++ Code":
					return TrimCppRows(codeLines);
				default:
					// Default tables end at the first line whose key columns are all empty; a line
					// with no key columns at all also counts as empty, because All is true on an
					// empty set.
					return codeLines.TakeWhile(cl => !IsEmptyKey(cl)).TakeContinuousRows();
			}
		}

		private static bool CheckEmptyTable(int columnHeaderRow, IEnumerable<SumoCode> codeLines)
		{
			if (codeLines.FirstOrDefault() == null) {
				return true; // An empty table
			}
			else {
				// Example: with column headers on row 4, a first code line on row 6 means row 5
				// was blank, and the table is treated as empty.
				if (int.Parse(codeLines.FirstOrDefault().GetProperty("$row")) != columnHeaderRow + 1) {
					return true;
				}
				return false;
			}
		}

		private static bool IsEmptyKey(SumoCode codeLine)
		{
			var keys = from pn in codeLine.PropertyNames
					   where TableKeys.Contains(pn.TrimIfOperator())
					   select pn;
			return keys.All(key => string.IsNullOrEmpty(codeLine.GetProperty(key)));
		}

		// Take the first table and then continuous rows after that table
		// Some table rows can be continuous in some sheet
		private static IEnumerable<SumoCode> TakeContinuousRows(this IEnumerable<SumoCode> codeLines)
		{
			if (!codeLines.Any()) {
				return codeLines;
			}

			List<SumoCode> continuousRows = new List<SumoCode>();
			// Starting one below the first row lets the first line always pass the check. Rows 5,
			// 6 and 8 yield 5 and 6, since 8 does not follow 6.
			int prevRow = int.Parse(codeLines.First().GetProperty("$row")) - 1;

			// A row number can be missing because ToTableCodeLines only makes lines for rows that
			// have cells in the table's columns, so a gap marks a blank row.
			foreach (SumoCode codeLine in codeLines) {
				int currentRow = int.Parse(codeLine.GetProperty("$row"));
				if (currentRow != prevRow + 1) {
					break;
				}
				prevRow = currentRow;
				continuousRows.Add(codeLine);
			}

			return continuousRows;
		}

		// Take code lines until the last line with symbol but without rule
		private static IEnumerable<SumoCode> TrimArrayRows(IEnumerable<SumoCode> codeLines)
		{
			if (!codeLines.Any()) {
				return codeLines;
			}

			List<SumoCode> arrayRows = new List<SumoCode>();
			// Starts at the first row itself, so the first line passes and each following line
			// must be at most one row below the previous one.
			int prevRow = int.Parse(codeLines.First().GetProperty("$row"));

			// Take non-skipped rows
			// -> loop until we find the skipped row
			foreach (SumoCode codeLine in codeLines) {
				var currentRow = int.Parse(codeLine.GetProperty("$row"));
				if (currentRow > prevRow + 1) {
					break;
				}
				arrayRows.Add(codeLine);
				prevRow = currentRow;
			}

			if (arrayRows.Count == 0) {
				return arrayRows;
			}

			SumoCode lastCodeLine = arrayRows.Last();
			string symbol = lastCodeLine.GetProperty("Symbol");
			string rule = lastCodeLine.GetProperty("Rule");
			// The last kept line must have a Symbol and a Rule that contains text inside square
			// brackets, such as "[1..3]"; otherwise the whole table is rejected with that line's
			// row.
			if (!string.IsNullOrEmpty(symbol) && RegexArrayRule.IsMatch(rule)) {
				return arrayRows;
			}
			else {
				var ex = new Utl.GUIFriendlyException("Missing array rule", "@ERROR_SMT_MISSINGARRAYRULE", Utl.ExceptionSource.ProcessCode);
				ex.Data[Utl.ExDataKey.Row] = lastCodeLine.GetProperty("$row");
				throw ex;
			}
		}

		private static IEnumerable<SumoCode> TrimCppRows(IEnumerable<SumoCode> codeLines)
		{
			SumoCode firstLine = codeLines.FirstOrDefault();
			if (firstLine == null) {
                return Utl.Empty<SumoCode>.Elements;
			}

			// Only the first line is checked, since every line of one table has the same columns.
			if (!firstLine.PropertyNames.Contains("Expression")) {
				var ex = new Utl.GUIFriendlyException("C++ table should have Expression column", "@ERROR_SMT_CPPEXPRESSIONMISSING", Utl.ExceptionSource.ProcessCode);
				ex.Data[Utl.ExDataKey.Row] = firstLine.GetProperty("$row");
				throw ex;
			}

			// Take all the code lines until we meet an empty Expression
			// The code lines that are not taken should be discarded
			return codeLines.TakeWhile(cl => !string.IsNullOrEmpty(cl.GetProperty("Expression"))).TakeContinuousRows();
		}

		private static void SetTableHeaderFrom(this SumoTable table, int columnHeaderRow,
			IEnumerable<ISumoCell> tableCells, IEnumerable<ISumoCell> invalidCells)
		{
			// Exception condition: there's no name header cell.

			List<ISumoCell> nameHeaderCells =
				invalidCells.Where(cell => cell.Row == columnHeaderRow - 1).ToList();
			// Without cells in the row above the header, the table keeps no $name, $type or $info.
			if (!nameHeaderCells.Any()) {
				return;
			}

			List<ISumoCell> columnHeaderCells =
				tableCells.Where(cell => cell.Row == columnHeaderRow).ToList();

			// Look for basic table name
			ISumoCell nameColumnCell =
				columnHeaderCells.FirstOrDefault(cell => NameColumns.Contains(cell.Value));
			// With no recognised name column, the name row is used only when it holds exactly one
			// cell; with several cells the table stays unnamed.
			if (nameColumnCell == null) {
				if (nameHeaderCells.Count == 1) {
					table.Header.SetProperty("$name", nameHeaderCells[0].Value);
				}
				return;
			}

			ISumoCell nameHeaderCell =
				nameHeaderCells.FirstOrDefault(cell => cell.Col == nameColumnCell.Col);
			// A name column whose cell in the row above is empty is an error rather than an
			// unnamed table.
			if (nameHeaderCell == null) {
				var ex = new Utl.GUIFriendlyException(Messages.NameError, "@ERROR_SMT_NAMEERROR", Utl.ExceptionSource.ProcessCode);
				ex.Data[Utl.ExDataKey.Row] = nameColumnCell.Row.ToString();
				ex.Data[Utl.ExDataKey.Column] = nameColumnCell.Col.ToString();
				throw ex;
			}

			table.Header.SetProperty("$name", nameHeaderCell.Value);

			// Check additional info only when there's a basic table name
			ISumoCell additionalInfoCell =
				nameHeaderCells.FirstOrDefault(cell => cell.Col > nameHeaderCell.Col); // Right of the name cell
			if (additionalInfoCell != null) {
				table.Header.SetProperty("$info", additionalInfoCell.Value);
			}

			// Check whether a table is if block or not
			ISumoCell tableTypeCell =
				nameHeaderCells.FirstOrDefault(cell => cell.Col < nameHeaderCell.Col); // Left of the name cell
			if (tableTypeCell != null) {
				table.Header.SetProperty("$type", tableTypeCell.Value);
			}
		}

		private static IEnumerable<SumoCode> ToTableCodeLines(IList<ISumoCell> tableCells, IPreProcess preProcessor)
		{
			if (!tableCells.Any()) {
                return Utl.Empty<SumoCode>.Elements;
			}

			// The header cells come from the first cell's row, which after TrimTableColumns is the
			// column header row; each remaining row forms one code line.
			IEnumerable<ISumoCell> columnHeaderCells = GetColumnHeaderCells(tableCells);
			// The query is deferred, so each enumeration by TrimTableRows and its helpers builds
			// new SumoCode objects from the cells.
			return tableCells
				.Except(columnHeaderCells)
				.GroupBy(cell => cell.Row)
				.Select(lineGroups => ToSumoCode(lineGroups.Key, lineGroups, columnHeaderCells, preProcessor));
		}

		private static IEnumerable<ISumoCell> GetColumnHeaderCells(IEnumerable<ISumoCell> tableCells)
		{
			// Callers pass a non-empty sequence; with no cells, firstCell is null and reading its
			// Row would throw.
			ISumoCell firstCell = tableCells.FirstOrDefault();
			int columnHeaderRow = firstCell.Row;
			return tableCells.Where(cell => cell.Row == columnHeaderRow);
		}

		private static SumoCode ToSumoCode(int row,
			IEnumerable<ISumoCell> lineCells, IEnumerable<ISumoCell> columnHeaderCells, IPreProcess preProcessor)
		{
			// Exception condition: None
			// May contain only row cell if there's no valid line cell

			SumoCode codeLine = new SumoCode();
			codeLine.SetProperty("$row", row.ToString());

			// Every header column becomes a property, so a row missing a cell in some column still
			// gets that property with an empty string.
			foreach (ISumoCell hc in columnHeaderCells) {
				ISumoCell lc = lineCells.FirstOrDefault(c => c.Col == hc.Col);
				CheckWhiteSpace(lc);
				CheckWhiteSpace(hc);
				// The header cell's value is the property name, so code lines are read by column
				// titles such as Symbol, Rule or Expression.
				codeLine.SetProperty(hc.Value, lc == null ? "" : lc.Value);
			}
			if (codeLine.PropertyNames.Contains("Symbol")) {
				// Only the Symbol column is rewritten here, by a new DefaultPreProcessor.
				codeLine.SetProperty("Symbol", new DefaultPreProcessor().Replace(codeLine.GetProperty("Symbol")));
			}
			return codeLine;
		}

		private static bool NeedColumnPreProcess(string columnName)
		{
			return false;
		}

		/// <summary>
		/// Matches any text containing a bracketed part with at least one character, such as "[n]";
		/// "[]" does not match.
		/// </summary>
		private static readonly Regex RegexArrayRule = new Regex(@"\[.+\]", RegexOptions.Compiled);

		/// <summary>
		/// A row with any of these values, after TrimIfOperator, is a column header row.
		/// </summary>
		internal static readonly HashSet<string> TableKeys =
			new HashSet<string> {
				"Operator", "Condition", "Inputs", "Human", "Unit component",
				"Symbol", ProcessCodeReader.Constants.ColumnName.English, ProcessCodeReader.Constants.ColumnName.VariableType
			};

		private static readonly HashSet<string> NameColumns = new HashSet<string> { "Name", "Outputs", "Unit name", "Label" };

		private static readonly HashSet<string> PreProcessedColumns =
			new HashSet<string>() { "Symbol", "Expression", "Default", "Rule" };

		/// <summary>
		/// Used as the dictionary key for cells outside any table body; it cannot clash with a
		/// header row key.
		/// </summary>
		internal const int InvalidKey = -1;
		public const string AdvancedMarker = "Advanced";

		private static void CheckWhiteSpace(ISumoCell source)
		{
			// Null cells and cells with at least one visible character pass; an empty string also
			// throws, since it has no non-whitespace character.
			if (source == null || source.Value.ToCharArray().Any(c => !char.IsWhiteSpace(c))) {
				return;
			}

			var ex = new Utl.GUIFriendlyException("Cell containing only white space", "@ERROR_SMT_WHITESPACECELL", Utl.ExceptionSource.Sumo);
			ex.Data[Utl.ExDataKey.Column] = source.Col;
			ex.Data[Utl.ExDataKey.Row] = source.Row;
			throw ex;
		}

		internal static Dictionary<int, IList<ISumoCell>> GetCellsGroupByTables(IEnumerable<ISumoCell> cells,
			bool onlyOneTable)
		{
			var tables = new HashSet<int>(); // the row numbers those containing table key columns(HEADERS).
			foreach (var cell in cells) {
				string val = cell.Value.TrimIfOperator();
				if (TableKeys.Contains(val)) {
					tables.Add(cell.Row);
					// For a single-table sheet only the first key cell counts, so later rows that
					// happen to hold key values stay in that table's body.
					if (onlyOneTable) {
						break;
					}
				}
			}

			// Make cell container dictionary
			Dictionary<int, IList<ISumoCell>> groupedCells = tables.ToDictionary(k => k, v => (IList<ISumoCell>)new List<ISumoCell>());
			groupedCells[InvalidKey] = new List<ISumoCell>();

			// key to container (groupIndex)
			var keys = tables.ToArray();
			// Maps a row to its table. With keys 3 and 10: row 2 goes to InvalidKey as it is above
			// the first header, rows 3 to 8 go to 3, row 9 goes to InvalidKey as the name row of
			// the next table, and row 10 and below go to 10. It treats keys as ascending row
			// numbers.
			int to_key(int row)
			{
				if (!keys.Any() || row < keys.First()) { return InvalidKey; }
				for (int i = 0; i < keys.Length - 1; i++) {
					if (row == keys[i + 1] - 1) { return InvalidKey; }
					if (row >= keys[i] && row < keys[i + 1]) { return keys[i]; }
				}
				return keys.Last();
			}

			int prevRow = -1;
			int groupIndex = -1;
			foreach (var cell in cells) {
				// The key is recomputed only when the row changes, so cells of one row are
				// expected to arrive together.
				if (prevRow != cell.Row) {
					prevRow = cell.Row;
					groupIndex = to_key(prevRow); // key
				}
				groupedCells[groupIndex].Add(cell);
			}

			return groupedCells;
		}
	}
}
