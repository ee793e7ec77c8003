// Stand-in for a point in the text of a source file (EnvDTE.TextPoint and EnvDTE.EditPoint), at a
// character offset into the file that a FileCodeModel read: it reads the text up to another point
// and inserts text, which the code model writes back to the file. Called members only; the rest
// throw NotImplementedException.
using System;

namespace VisualStudio.Stubs
{
    public class EditPoint : EnvDTE.EditPoint
    {
        private readonly FileCodeModel model;
        private int offset;

        public EditPoint(FileCodeModel model, int offset)
        {
            this.model = model;
            this.offset = offset;
        }

        /// <summary>
        /// One-based like Visual Studio's, so a point at index 0 gives 1. It counts a CRLF line end
        /// as two characters, where Visual Studio counts each line break as one, so in a CRLF file
        /// the value grows by one for each earlier line.
        /// </summary>
        public int AbsoluteCharOffset => offset + 1;

        public EnvDTE.EditPoint CreateEditPoint() => new EditPoint(model, offset);

        // The text between this point and another point (or a number of characters).
        public string GetText(object PointOrCount)
        {
            // Only another point of this stub is taken as a point. Any other TextPoint goes to
            // Convert.ToInt32 and fails, where Visual Studio accepts any TextPoint. A count runs
            // from here and stops at the end of the text: at offset 10 in a 12-character text, a
            // count of 5 gives the last 2 characters. A negative count reads backwards.
            int other = PointOrCount is EditPoint p ? p.offset : offset + Convert.ToInt32(PointOrCount);
            int from = Math.Min(offset, other), to = Math.Min(Math.Max(offset, other), model.Text.Length);
            return model.Text.Substring(from, to - from);
        }

        // Inserts text here; the point moves past it.
        public void Insert(string Text)
        {
            model.Insert(offset, Text);
            offset += Text.Length;
        }

        // Visual Studio re-indents the range; the stand-in leaves the text as inserted.
        public void SmartFormat(EnvDTE.TextPoint Point)
        {
        }

        // Not called by the product: the real Visual Studio object would answer these.
        global::EnvDTE.DTE global::EnvDTE.EditPoint.DTE { get { throw new NotImplementedException(); } }
        global::EnvDTE.TextDocument global::EnvDTE.EditPoint.Parent { get { throw new NotImplementedException(); } }
        global::System.Int32 global::EnvDTE.EditPoint.Line { get { throw new NotImplementedException(); } }
        global::System.Int32 global::EnvDTE.EditPoint.LineCharOffset { get { throw new NotImplementedException(); } }
        global::System.Int32 global::EnvDTE.EditPoint.DisplayColumn { get { throw new NotImplementedException(); } }
        global::System.Boolean global::EnvDTE.EditPoint.AtEndOfDocument { get { throw new NotImplementedException(); } }
        global::System.Boolean global::EnvDTE.EditPoint.AtStartOfDocument { get { throw new NotImplementedException(); } }
        global::System.Boolean global::EnvDTE.EditPoint.AtEndOfLine { get { throw new NotImplementedException(); } }
        global::System.Boolean global::EnvDTE.EditPoint.AtStartOfLine { get { throw new NotImplementedException(); } }
        global::System.Int32 global::EnvDTE.EditPoint.LineLength { get { throw new NotImplementedException(); } }
        global::System.Boolean global::EnvDTE.EditPoint.EqualTo(global::EnvDTE.TextPoint Point) { throw new NotImplementedException(); }
        global::System.Boolean global::EnvDTE.EditPoint.LessThan(global::EnvDTE.TextPoint Point) { throw new NotImplementedException(); }
        global::System.Boolean global::EnvDTE.EditPoint.GreaterThan(global::EnvDTE.TextPoint Point) { throw new NotImplementedException(); }
        global::System.Boolean global::EnvDTE.EditPoint.TryToShow(global::EnvDTE.vsPaneShowHow How, global::System.Object PointOrCount) { throw new NotImplementedException(); }
        global::EnvDTE.CodeElement global::EnvDTE.EditPoint.get_CodeElement(global::EnvDTE.vsCMElement Scope) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.CharLeft(global::System.Int32 Count) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.CharRight(global::System.Int32 Count) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.EndOfLine() { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.StartOfLine() { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.EndOfDocument() { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.StartOfDocument() { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.WordLeft(global::System.Int32 Count) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.WordRight(global::System.Int32 Count) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.LineUp(global::System.Int32 Count) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.LineDown(global::System.Int32 Count) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.MoveToPoint(global::EnvDTE.TextPoint Point) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.MoveToLineAndOffset(global::System.Int32 Line, global::System.Int32 Offset) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.MoveToAbsoluteOffset(global::System.Int32 Offset) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.SetBookmark() { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.ClearBookmark() { throw new NotImplementedException(); }
        global::System.Boolean global::EnvDTE.EditPoint.NextBookmark() { throw new NotImplementedException(); }
        global::System.Boolean global::EnvDTE.EditPoint.PreviousBookmark() { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.PadToColumn(global::System.Int32 Column) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.InsertFromFile(global::System.String File) { throw new NotImplementedException(); }
        global::System.String global::EnvDTE.EditPoint.GetLines(global::System.Int32 Start, global::System.Int32 ExclusiveEnd) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.Copy(global::System.Object PointOrCount, global::System.Boolean Append) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.Cut(global::System.Object PointOrCount, global::System.Boolean Append) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.Delete(global::System.Object PointOrCount) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.Paste() { throw new NotImplementedException(); }
        global::System.Boolean global::EnvDTE.EditPoint.ReadOnly(global::System.Object PointOrCount) { throw new NotImplementedException(); }
        global::System.Boolean global::EnvDTE.EditPoint.FindPattern(global::System.String Pattern, global::System.Int32 vsFindOptionsValue, ref global::EnvDTE.EditPoint EndPoint, ref global::EnvDTE.TextRanges Tags) { throw new NotImplementedException(); }
        global::System.Boolean global::EnvDTE.EditPoint.ReplacePattern(global::EnvDTE.TextPoint Point, global::System.String Pattern, global::System.String Replace, global::System.Int32 vsFindOptionsValue, ref global::EnvDTE.TextRanges Tags) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.Indent(global::EnvDTE.TextPoint Point, global::System.Int32 Count) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.Unindent(global::EnvDTE.TextPoint Point, global::System.Int32 Count) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.OutlineSection(global::System.Object PointOrCount) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.ReplaceText(global::System.Object PointOrCount, global::System.String Text, global::System.Int32 Flags) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.ChangeCase(global::System.Object PointOrCount, global::EnvDTE.vsCaseOptions How) { throw new NotImplementedException(); }
        void global::EnvDTE.EditPoint.DeleteWhitespace(global::EnvDTE.vsWhitespaceOptions Direction) { throw new NotImplementedException(); }
        global::EnvDTE.DTE global::EnvDTE.TextPoint.DTE { get { throw new NotImplementedException(); } }
        global::EnvDTE.TextDocument global::EnvDTE.TextPoint.Parent { get { throw new NotImplementedException(); } }
        global::System.Int32 global::EnvDTE.TextPoint.Line { get { throw new NotImplementedException(); } }
        global::System.Int32 global::EnvDTE.TextPoint.LineCharOffset { get { throw new NotImplementedException(); } }
        global::System.Int32 global::EnvDTE.TextPoint.DisplayColumn { get { throw new NotImplementedException(); } }
        global::System.Boolean global::EnvDTE.TextPoint.AtEndOfDocument { get { throw new NotImplementedException(); } }
        global::System.Boolean global::EnvDTE.TextPoint.AtStartOfDocument { get { throw new NotImplementedException(); } }
        global::System.Boolean global::EnvDTE.TextPoint.AtEndOfLine { get { throw new NotImplementedException(); } }
        global::System.Boolean global::EnvDTE.TextPoint.AtStartOfLine { get { throw new NotImplementedException(); } }
        global::System.Int32 global::EnvDTE.TextPoint.LineLength { get { throw new NotImplementedException(); } }
        global::System.Boolean global::EnvDTE.TextPoint.EqualTo(global::EnvDTE.TextPoint Point) { throw new NotImplementedException(); }
        global::System.Boolean global::EnvDTE.TextPoint.LessThan(global::EnvDTE.TextPoint Point) { throw new NotImplementedException(); }
        global::System.Boolean global::EnvDTE.TextPoint.GreaterThan(global::EnvDTE.TextPoint Point) { throw new NotImplementedException(); }
        global::System.Boolean global::EnvDTE.TextPoint.TryToShow(global::EnvDTE.vsPaneShowHow How, global::System.Object PointOrCount) { throw new NotImplementedException(); }
        global::EnvDTE.CodeElement global::EnvDTE.TextPoint.get_CodeElement(global::EnvDTE.vsCMElement Scope) { throw new NotImplementedException(); }
    }
}
