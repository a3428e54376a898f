/*
 * WebView subclass that carries a file path as a two-way bindable property.
 */
using System;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Controls
{
    public class PdfWebView : WebView
    {
        public static readonly BindableProperty FilePathProperty = BindableProperty.Create(
            nameof(FilePath),
            typeof(string),
            typeof(PdfWebView),
            default(string),
            BindingMode.TwoWay);

        public string FilePath
        {
            get => (string)GetValue(FilePathProperty);
            // Nothing in this class reacts to FilePath; the setter only stores it and raises
            // PropertyChanged.
            set
            {
                if (string.Equals(FilePath, value, StringComparison.Ordinal)) return;
                SetValue(FilePathProperty, value);
                OnPropertyChanged(nameof(FilePath));
            }
        }
    }
}
