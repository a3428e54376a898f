using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.Behaviors {
	public class BorderEffectHelper {
		public static BorderEffect? GetBorderEffect(BindableObject obj) {
			return (BorderEffect?)obj.GetValue(BorderEffectProperty);
		}

		public static void SetBorderEffect(BindableObject obj, BorderEffect value) {
			obj.SetValue(BorderEffectProperty, value);
		}

		public static readonly BindableProperty BorderEffectProperty =
			BindableProperty.CreateAttached("BorderEffect", typeof(BorderEffect), typeof(BorderEffectHelper), default(BorderEffect), propertyChanged: OnBorderEffectChanged);

		/// <summary>
		/// Only visual elements take effects. The previous effect is removed, so a new value
		/// replaces it and clearing the value removes the border.
		/// </summary>
		private static void OnBorderEffectChanged(BindableObject bindable, object oldValue, object newValue) {
			if (!(bindable is VisualElement view)) return;
			if (oldValue != null) view.Effects.Remove((BorderEffect)oldValue);
			if (newValue == null) return;

			view.Effects.Add((BorderEffect)newValue);
		}
	}
}
