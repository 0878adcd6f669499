/*
 * A bindable text entry tied to one translation ID. It asks its parent wrapper for the translation
 * on construction and again on every LanguageChanged, and records whether the text was found. Text
 * returns the translation when it was found and otherwise a fallback built from the ID and
 * DefaultText, and the other text properties decorate Text. After a language change,
 * PropertyChanged is raised with an empty name so bindings refresh every property.
 */
using System.ComponentModel;

namespace MELTAZA.ELNOREN.Data
{
    /// <summary>
    /// Carries no data; raising the event only signals that the current language changed.
    /// </summary>
    public class TranslationLanguageChangedEventHandlerArgs
    {
        public TranslationLanguageChangedEventHandlerArgs()
        {
            
        }
    }

    public class TextItem : INotifyPropertyChanged, ITextItem
    {
		#region Fields (3) 

        private TranslationsBindableWrapper parentWrapper;
        private string text;

		#endregion Fields 

		#region Events (1) 

        #region INotifyPropertyChanged Members

        /// <summary>Occurs when a property value changes.</summary>	
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

		#endregion Events 

		#region Methods (2)

        public TextItem(TranslationsBindableWrapper parentWrapper, int translationID)
        {
            this.parentWrapper = parentWrapper;
            this.TranslationID = translationID;

            bool textItemFound = false;

            if (parentWrapper != null)
            {
                // Subscribing here keeps this item referenced by the wrapper's event and refreshed
                // on every language change. With a null wrapper nothing is looked up,
                // TextItemFound stays false and Text shows the fallback.
                parentWrapper.LanguageChanged += new TranslationLanguageChangedEventHandler(parentWrapper_LanguageChanged);
                this.Text = this.parentWrapper.GetTranslation(TranslationID, out textItemFound);
            }

            TextItemFound = textItemFound;
        }

        protected bool TextItemFound { get; set; }

        private void parentWrapper_LanguageChanged(object sender, TranslationLanguageChangedEventHandlerArgs args)
        {
            bool textItemFound = false;
            this.Text = parentWrapper.GetTranslation(TranslationID, out textItemFound);
            TextItemFound = textItemFound;

            // An empty property name tells bindings that all properties changed, which covers Text
            // and every derived form at once.
            OnPropertyChanged("");
        }

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

   		#endregion Methods 

		#region Properties (7) 

		// Public Properties (6) 

        public string Text
        {
            get
            {
                // Fallback example: ID 42 with DefaultText "Save" and no translation gives
                // "?42:Save". A value assigned to Text is held but not shown until a lookup
                // succeeds.
                if (TextItemFound)
                    return text;
                else
                    return "?" + TranslationID + ":" + DefaultText;
            }
            set
            {
                text = value;
            }
        }

        public override string ToString()
        {
            return Text;
        }

        public string TextWithFullStop
        {
            get
            {
                return Text + ".";
            }
        }

        public string TextWithQuestionMark
        {
            get
            {
                return Text + "?";
            }
        }

        public int TranslationID { get; private set; }

        public string DefaultText { get; set; }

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

        public string TextInParentheses
        {
            get
            {
                return "(" + Text + ")";
            }
        }

        public string TextWithoutAccessors
        {
            get
            {
                // Doubled marks survive as single characters and lone marks are dropped, so "_Open
                // && Close" becomes "Open & Close".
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

		#endregion Properties 
    }
}
