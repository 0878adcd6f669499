/*
 * Adapts Translations for data binding. It owns one Translations instance and hands out one cached
 * TextItem per translation ID. ChangeLanguage sets the inner language and raises LanguageChanged,
 * so that each handed-out item fetches its text again. If the text database cannot be opened, the
 * error is logged and the inner handler stays null, after which lookups report failure and the
 * language queries return empty strings or null. Items stay in the list for the wrapper's
 * lifetime.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MELTAZA.ELNOREN.Tools;

namespace MELTAZA.ELNOREN.Data
{
    public class TranslationsBindableWrapper : ITranslationsBindableWrapper
    {
        private Translations translations;

        private List<TextItem> boundTextItems;
        private string currentLanguage;

        public TranslationsBindableWrapper(string textDatName)
            : this(textDatName, "English")
        {
        }

        public TranslationsBindableWrapper(string textDatName, string defaultLanguage)
        {
            if (!Path.IsPathRooted(textDatName))
            {
                // A relative name is resolved against the folder of the assembly returned by
                // GetCallingAssembly.
                textDatName = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location), textDatName);
            }

            try
            {
                translations = new Translations(textDatName, defaultLanguage);

                OBLogger.WriteOBLog("Translation Handling", "Loading text database: " + textDatName, -1);
            }
            catch (Exception e)
            {
                // Construction does not fail because of the text database; the exception is only
                // logged.
                OBLogger.WriteOBLog("Translation Handling Error", "Error loading text database " + textDatName + ": " + e.Message, 2);
            }

            this.currentLanguage = defaultLanguage;
            boundTextItems = new List<TextItem>();
        }

        public event TranslationLanguageChangedEventHandler LanguageChanged;

        public Translations InnerTranslationsHandler
        {
            get { return translations; }
        }

        #region TranslationsBindableWrapper Members

        public ITextItem this[int translationID]
        {
            get
            {
                // Linear search by ID, so every caller asking for the same ID shares one item and
                // its refreshes.
                TextItem item = boundTextItems.FirstOrDefault(t => t.TranslationID == translationID);
                
                if (item == null)
                {
                    item = new TextItem(this, translationID);
                    boundTextItems.Add(item);
                }
                
                return item;
            }
        }

        public ITextItem this[int translationID, string defaultText]
        {
            get
            {
                TextItem item = boundTextItems.FirstOrDefault(t => t.TranslationID == translationID);

                if (item == null)
                {
                    item = new TextItem(this, translationID);
                    boundTextItems.Add(item);
                    // The default only applies when the item is created: this[5, "Open"] then
                    // this[5, "Close"] both yield DefaultText "Open", and after a plain this[5]
                    // first it stays null. Setting it after the constructor still works because
                    // Text builds its fallback when read.
                    item.DefaultText = defaultText;
                }

                return item;
            }
        }

        public string GetTranslation(int translationID, out bool success)
        {
            // The int ID widens to the long overload, which returns raw "?" or "#" markers;
            // TextItem ignores that text when success is false.
            if (translations != null)
                return translations.GetTranslation(translationID, out success);
            else
            {
                success = false;
                return "";
            }
        }

        public string GetCurrentLanguageISO()
        {
            if (translations != null) return translations.CurrentLanguageISO;
            else return "";
        }

        public string GetCurrentLanguage()
        {
            if (translations != null) return translations.CurrentLanguage;
            else return "";
        }

        public string[] GetAvailableLanguages()
        {
            if (translations != null)
            {
                return translations.GetAvailableLanguages();
            }
            else
            {
                return null;
            }
        }

        #endregion

        public void ChangeLanguage(string language)
        {
            if (translations == null) return;
            // A case-sensitive match with the stored language skips the change and raises no
            // event. Because the field starts as the constructor's language, asking for that
            // language again does nothing.
            if (language == this.currentLanguage) return;

            this.currentLanguage = language;

            // "internal" and "external" use of this class would set this value 
            // separately when using GetAvailableLanguages. However, there was
            // much confusion so decided to manage here as well
            translations.CurrentLanguage = language;

            OnLanguageChanged(new TranslationLanguageChangedEventHandlerArgs());
        }

        protected virtual void OnLanguageChanged(TranslationLanguageChangedEventHandlerArgs eventArgs)
        {
            // Copied to a local so the null check and the call use the same delegate.
            var handler = LanguageChanged;
            if (handler != null)
            {
                handler(this, eventArgs);
            }
        }
    }
}
