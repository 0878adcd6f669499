/*
 * Holds a plain Text value with no translation lookup and builds the same derived forms as the
 * translated item: suffixed with dots, colon, question mark or full stop, wrapped in parentheses,
 * or stripped of access-key marks. PropertyChanged is declared but never raised, so bindings see a
 * Text change only when they read it again.
 */
namespace MELTAZA.ELNOREN.Data
{
    public class DummyTextItem : ITextItem
    {
        #region ITextItem Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string Text
        {
            get;
            set;
        }

        public string TextWithDots
        {
            get
            {
                return Text + "...";
            }
        }

        public string TextWithColon
        {
            get
            {
                return Text + ":";
            }
        }

        public string TextWithQuestionMark
        {
            get
            {
                return Text + "?";
            }
        }

        public string TextInParentheses
        {
            get
            {
                return "(" + Text + ")";
            }
        }

        public string TextWithFullStop
        {
            get
            {
                return Text + ".";
            }
        }

        public string TextWithoutAccessors
        {
            get
            {
                // Doubled marks are parked in placeholders so the single-mark removal skips them,
                // then restored as one literal character: "Save && _Exit" becomes "Save & Exit"
                // and "A__B" becomes "A_B".
                string ret = Text;
                ret = ret.Replace("&&", "#DOUBLEAMP#");
                ret = ret.Replace("__", "#DOUBLEUNDERLINE#");
                ret = ret.Replace("&", "");
                ret = ret.Replace("_", "");
                ret = ret.Replace("#DOUBLEAMP#", "&");
                ret = ret.Replace("#DOUBLEUNDERLINE#", "_");
                return ret;
            }
        }


        public int TranslationID
        {
            get;
            set;
        }

        public string DefaultText
        {
            get;
            set;
        }

        #endregion
    }
}
