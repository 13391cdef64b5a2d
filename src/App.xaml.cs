/*
 * Makes WPF elements format by the current culture instead of their default language, then caches
 * three application resources in static members for code without resource access. Those members
 * stay null until OnStartup has run.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows.Documents;

namespace IDS.Blog2Csv
{
    public partial class App : Application
    {
        public static Brush GrayBrush;
        public static Brush LightGrayBrush;
        public static MainWindowData MainWindowData { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Bindings format numbers and dates by an element's Language, which is en-US by
            // default; under de-DE, for example, a decimal then shows with a comma.
            // OverrideMetadata may be called only once per type, so this must run once per
            // process.
            var culture = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
            FrameworkContentElement.LanguageProperty.OverrideMetadata(
                typeof(TextElement), new FrameworkPropertyMetadata(culture));
            FrameworkContentElement.LanguageProperty.OverrideMetadata(
                typeof(DefinitionBase), new FrameworkPropertyMetadata(culture));
            FrameworkContentElement.LanguageProperty.OverrideMetadata(
                typeof(FixedDocument), new FrameworkPropertyMetadata(culture));
            FrameworkContentElement.LanguageProperty.OverrideMetadata(
                typeof(FixedDocumentSequence), new FrameworkPropertyMetadata(culture));
            FrameworkContentElement.LanguageProperty.OverrideMetadata(
                typeof(FlowDocument), new FrameworkPropertyMetadata(culture));
            FrameworkContentElement.LanguageProperty.OverrideMetadata(
                typeof(TableColumn), new FrameworkPropertyMetadata(culture));
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement), new FrameworkPropertyMetadata(culture));
            base.OnStartup(e);
            // A missing key makes FindResource throw, and a resource of another type fails the
            // cast.
            App.MainWindowData = (MainWindowData)Current.FindResource("MainWindowData");
            App.GrayBrush = (Brush)Current.FindResource("GrayBrush");
            App.LightGrayBrush = (Brush)Current.FindResource("LightGrayBrush");
        }
    }
}
