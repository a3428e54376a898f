// Stand-in for the Xamarin.CommunityToolkit.Markup package: the fluent extension methods the app uses to
// build views in code. TabsControl calls .CenterExpandHorizontal().Height(32f) on a StackLayout and
// .FontSize(int).Margin(int, 0) on a Label, and CustomTabPage calls tabView.Bind(property, "path"). Each
// method really binds or sets, and returns its receiver with its own type, because the results are
// assigned back to StackLayout and Label.
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Xamarin.CommunityToolkit.Markup
{
    public static class BindableObjectExtensions
    {
        public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty targetProperty, string path = ".", BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null, string stringFormat = null, object source = null) where TBindable : BindableObject
        {
            bindable.SetBinding(targetProperty, new Binding(path, mode, converter, converterParameter, stringFormat, source));
            return bindable;
        }
    }

    public static class ElementExtensions
    {
        /// <summary>
        /// Every font element (Label, Button, Entry, Span, ...) shares one FontSize bindable property,
        /// which Label exposes publicly.
        /// </summary>
        public static TFontElement FontSize<TFontElement>(this TFontElement fontElement, double size) where TFontElement : Element, IFontElement
        {
            fontElement.SetValue(Label.FontSizeProperty, size);
            return fontElement;
        }
    }

    public static class ViewExtensions
    {
        public static TView CenterExpandHorizontal<TView>(this TView view) where TView : View
        {
            view.HorizontalOptions = LayoutOptions.CenterAndExpand;
            return view;
        }

        public static TView Margin<TView>(this TView view, double horizontal, double vertical) where TView : View
        {
            view.Margin = new Thickness(horizontal, vertical);
            return view;
        }
    }

    public static class VisualElementExtensions
    {
        public static TElement Height<TElement>(this TElement element, double request) where TElement : VisualElement
        {
            element.HeightRequest = request;
            return element;
        }
    }
}
