/*
 * Localized text reaches XAML through the shared Translator instance: TranslateExtension binds
 * each marked-up key one-way to the Translator indexer, which reads the string from AppResources.
 * Changing the culture and then calling Invalidate refreshes every such binding.
 */
using System;
using System.ComponentModel;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Localization
{
    public class Translator : INotifyPropertyChanged
    {
        public static Translator Instance { get; } = new Translator();
        private const string LanguageKey = "LanguageKey";

        public string this[string text]
        {
            get
            {
                // A null AppResources.Culture makes the lookup use the current UI culture, and an
                // unknown key yields null.
                return AppResources.ResourceManager.GetString(text, AppResources.Culture);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A null property name signals that all properties changed, so each bound indexer entry is
        /// read again.
        /// </summary>
        public void Invalidate() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
    }

    /// <summary>
    /// A XAML markup extension for providing localized strings
    /// </summary>
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Text { get; set; }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            var binding = new Binding();

            binding.Mode = BindingMode.OneWay;
            // Text "Accept" gives path "[Accept]", which calls the Translator indexer with
            // "Accept".
            binding.Path = "[" + Text + "]";
            binding.Source = Translator.Instance;

            return binding;
        }
    }

}
