/*
 * Singleton text column for parameter comments, plus string extensions that word-wrap long
 * comments for tooltips. An unedited comment equals DefaultComment and is treated as a translation
 * key on display. The setter maps the translated text back to that key, so the default survives a
 * round trip through the editor. The WordWrap methods chain Wrap, ReadToEnd, ReadLines and
 * ReadWords, each feeding the next through a StringReader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.TableViews.ParameterDescriptors {
    class CommentDescriptor : DescriptorBase<TableViewParameter> {
        public static readonly CommentDescriptor Instance = new CommentDescriptor();

        private CommentDescriptor() {
            ColumnWidth = 100;
        }

        private static StringBuilder _sb = new StringBuilder();
        public override string Title {
            get {
                return "@TR_TABLEVIEW_HEADER_COMMENT";
            }
        }

        public override int AutoSizeColumnMinWidth {
            get {
                return 60;
            }
        }

        public override bool Editable {
            get {
                return true;
            }
        }

        public override bool Formatable {
            get {
                return false;
            }
        }

        public override bool CustomSort {
            get {
                return true;
            }
        }

        public override ColumnType ColumnType {
            get {
                return Interfaces.ColumnType.Text;
            }
        }

        /// <summary>
        /// Only the default comment is translated. A user-edited comment is shown exactly as typed.
        /// </summary>
        public override string GetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv) {
            if (parameter.Comment == parameter.DefaultComment)
                return LanguageSupport.Instance().TranslateEntryWithDefault(parameter.Comment, parameter.Comment);
            else
                return parameter.Comment;
        }

        public override SetEvent SetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv, string value) {
            // Typing the exact translated default stores the untranslated key again. That keeps
            // Highlighted false, and GetStringValue translates the text again on the next display.
            if (value == LanguageSupport.Instance().TranslateEntryWithDefault(parameter.DefaultComment, parameter.DefaultComment)) {
                //If written the translated default comment, add the "original" default comment
                parameter.Comment = parameter.DefaultComment;
            } else {
                parameter.Comment = value;
            }
            return SetEvent.Succeed;
        }


        /// <summary>
        /// Sorting uses the stored text, so an unedited row sorts by its translation key rather
        /// than by what is displayed.
        /// </summary>
        public override IComparable GetSortingValue(TableViewParameter parameter, IUnitConverter conv) {
            return parameter.Comment;
        }

        public override bool Highlighted(TableViewParameter parameter) {
            return parameter.DefaultComment != parameter.Comment;
        }

        public override bool Errorous(TableViewParameter parameter) {
            return parameter.Errorous;
        }

        public override bool Extendable(TableViewParameter parameter) {
            return false;
        }

        public override string GetToolTip(TableViewParameter parameter) {
            // Comments longer than 50 characters are wrapped into lines for the tooltip; shorter
            // ones are returned as they are.
            if (parameter.Comment.Length > 50) {
                return parameter.Comment.Wrap(50);
            } else {
                return parameter.Comment;
            }
        }
    }

    public static class WordWrap {
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Checking for null references would fail very badly")]
        public static string Wrap(this string text, int lineLength) {
            using (var sr = new StringReader(text)) {
                return sr.ReadToEnd(lineLength);
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1062:Validate arguments of public methods", Justification = "Checking for null references would fail very badly")]
        public static string ReadToEnd(this TextReader reader, int lineLength) {
            return string.Join(Environment.NewLine, reader.ReadLines(lineLength));
        }

        /// <summary>
        /// A word joins the current line while the buffer length plus the word length stays below
        /// lineLength, and the buffer includes trailing spaces. With lineLength 10, "abcd " (5) +
        /// "efgh" (4) = 9 joins. Then 10 + 2 for "ij" does not, so "abcd efgh" is yielded. Words
        /// are never split. If the first word is already lineLength or longer, an empty line is
        /// yielded before it.
        /// </summary>
        public static IEnumerable<string> ReadLines(this TextReader reader, int lineLength) {
            var sb = new StringBuilder();
            foreach (var word in reader.ReadWords()) {
                if (sb.Length + word.Length < lineLength) {
                    sb.Append(word + " ");
                } else {
                    yield return sb.ToString().Trim();
                    sb = new StringBuilder(word + " ");
                }
            }
            // This flushes the last partial line. An input with no words yields nothing, and the
            // joined result is then empty.
            if (sb.Length > 0)
                yield return sb.ToString().Trim();
        }

        /// <summary>
        /// Characters are gathered until whitespace or end of input. The following Read consumes
        /// the break character, and runs of whitespace produce empty buffers that are skipped.
        /// </summary>
        public static IEnumerable<string> ReadWords(this TextReader reader) {
            while (!reader.IsEof()) {
                var sb = new StringBuilder();
                while (!reader.IsBreak()) {
                    sb.Append(reader.Text());
                    reader.Read();
                }
                reader.Read();
                if (sb.Length > 0)
                    yield return sb.ToString();
            }
        }
        private static bool IsBreak(this TextReader reader) {
            return reader.IsEof() || reader.IsWhiteSpace();
        }
        private static bool IsWhiteSpace(this TextReader reader) {
            return string.IsNullOrWhiteSpace(reader.Text());
        }
        private static string Text(this TextReader reader) {
            // Peek returns -1 at the end, which is not a character, so callers check IsEof
            // first.
            return ((char)reader.Peek()).ToString();
        }

        private static bool IsEof(this TextReader reader) {
            return reader.Peek() == -1;
        }
    }
}
