/*
 * User control that lists the supported embedded cultures and applies the one the user picks. It
 * preselects the OS UI culture when that culture is supported, and otherwise the default culture.
 * The control binds to itself, and it raises LanguageChanged after each switch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Localization.Cultures;

namespace Installer
{
    public partial class LanguageControl : UserControl
    {
        public List<CultureInfo> CultureInfos { get; set; }
        public CultureInfo SelectedCulture { get; set; }

        public event Action<CultureInfo> LanguageChanged;

        public LanguageControl()
        {
            InitializeComponent();
            // Sorted by NativeName, so entries appear in each language's own spelling order.
            CultureInfos = EmbeddedLocalizationHandler.SupportedCultures.OrderBy(l => l.NativeName).ToList();
            var firstLanguage = CultureInfos.FirstOrDefault(c => c.Name == CultureInfo.CurrentUICulture.Name);
            SelectedCulture = firstLanguage ?? EmbeddedLocalizationHandler.DefaultCulture;
            // Binding to itself lets the XAML reach CultureInfos and SelectedCulture directly.
            DataContext = this;
        }

        private void Cultures_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The culture is changed before the event fires, so handlers already see the new
            // resources.
            EmbeddedLocalizationHandler.ChangeCulture(SelectedCulture);
            LanguageChanged?.Invoke(SelectedCulture);
        }
    }
}
