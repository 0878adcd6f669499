/*
 * Exposes a Translations dependency property whose metadata default is a
 * DummyTranslationsBindableWrapper. The constructor sets a fresh wrapper as each instance's local
 * value, so instances do not share the default one.
 */
using System.Windows;
using MELTAZA.ELNOREN.Data;

namespace MELTAZA.ELNOREN.Tools
{
    public class DummyTranslationsContext : DependencyObject
    {
        public static readonly DependencyProperty TranslationsProperty =
            DependencyProperty.Register("Translations", typeof(ITranslationsBindableWrapper), typeof(DummyTranslationsContext), new FrameworkPropertyMetadata(new DummyTranslationsBindableWrapper()));

        public ITranslationsBindableWrapper Translations
        {
            get { return (ITranslationsBindableWrapper)GetValue(TranslationsProperty); }
            set { SetValue(TranslationsProperty, value); }
        }

        public DummyTranslationsContext()
        {
            Translations = new DummyTranslationsBindableWrapper();
        }
    }
}
