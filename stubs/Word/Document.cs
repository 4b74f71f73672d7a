// Stand-in for Microsoft Word's interop (Microsoft.Office.Interop.Word). Word is a host program
// and is not rebuilt: this holds only the members that the grammar check calls, and checks
// nothing. A document's text ends with a paragraph mark, as in Word, and CheckGrammar marks the
// document checked.
namespace Microsoft.Office.Interop.Word
{
    public class ApplicationClass
    {
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
    }

    public class DocumentClass
    {
        public Range Content { get; } = new Range();
        public bool ShowGrammaticalErrors { get; set; }
        public bool ShowSpellingErrors { get; set; }
        public bool GrammarChecked { get; private set; }

        public void CheckGrammar() { GrammarChecked = true; }

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
    }

    public class Range
    {
        private string mText = "";

        /// <summary>The text, with the paragraph mark ('\r') that ends a document.</summary>
        public string Text
        {
            get { return mText + "\r"; }
            set { mText = value ?? ""; }
        }

        public void Select() { }
    }
}
