/*
 * Runs a splash animation started from the constructor, then hands control to App to move on to
 * login or PIN.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Splash : BasePage
	{
		public Splash ()
		{
			InitializeComponent ();

            // Not awaited: the constructor returns while the animation still runs.
            Continue();
        }

        async void Continue()
        {
            try
            {
                await Logo.FadeTo(1, 500, Easing.SinIn);
                await BackgroundGrid.FadeTo(0, 1000, Easing.SinIn);
                await Task.Delay(350);
                await Logo.FadeTo(0, 300, Easing.SinIn);
            }
            catch(Exception ex)
            {
                App.Logger.LogException(nameof(Splash), ex, "");
            }
            finally
            {
                // In finally, so navigation happens even when an animation throws.
                App.Instance.ContinueToLoginOrPin(false);
            }
        }
    }
}
