/*
 * A translations source that looks nothing up. Each indexer call builds a fresh DummyTextItem
 * whose Text shows the ID behind a tilde, and lookups always report failure. Language queries
 * return null or empty, and ChangeLanguage does nothing, so LanguageChanged is never raised.
 */
namespace MELTAZA.ELNOREN.Data
{
    public class DummyTranslationsBindableWrapper : ITranslationsBindableWrapper
    {
        #region ITranslationsBindableWrapper Members

        public event TranslationLanguageChangedEventHandler LanguageChanged;

        public ITextItem this[int translationID]
        {
            get
            {
                return new DummyTextItem()
                {
                    TranslationID = translationID,
                    Text = "~" + translationID.ToString()
                };
            }
        }

        public ITextItem this[int translationID, string defaultText]
        {
            get
            {
                // Each call returns a new item with no caching by ID; ID 7 with default "Open"
                // yields Text "~7:Open".
                return new DummyTextItem()
                {
                    TranslationID = translationID,
                    DefaultText = defaultText,
                    Text = "~" + translationID.ToString() + ":" + defaultText
                };
            }
        }

        public void ChangeLanguage(string language)
        {
        }

        public string GetTranslation(int translationID, out bool success)
        {
            success = false;
            return null;
        }

        public string[] GetAvailableLanguages()
        {
            return null;
        }

        public string GetCurrentLanguageISO()
        {
            return string.Empty;
        }

        public string GetCurrentLanguage()
        {
            return string.Empty;
        }

        #endregion
    }
}
