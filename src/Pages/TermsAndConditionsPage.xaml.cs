using System;
using System.IO;
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Galdelin.Valroren.Pro.Core.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndConditionsPage : BasePage<TermsAndConditionsViewModel>
    {
        /// <summary>
        /// Set before the download starts, so a failed download is never retried for this page
        /// instance; a new page instance is needed to try again.
        /// </summary>
        private bool isTandCDownloaded;
        public TermsAndConditionsPage(bool mustAcceptBeforeContinue = false)
        {
            InitializeComponent();
            SetMustAcceptBeforeContinue(mustAcceptBeforeContinue);
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (Device.RuntimePlatform == "Android")
            {
                MainGrid.Margin = SetSafeAreaTop(new Thickness(0));   
            }

            // Runs the download on the main thread, which the page's properties need; OnAppearing
            // returns at its first wait. The page's busy state is cleared however it ends.
            Device.InvokeOnMainThreadAsync(async () =>
            {
                try
                {
                    await DownloadFile();
                }
                catch (Exception ex)
                {
                    App.Logger.LogException("TermsAndConditionsPage.DownloadFile", ex);
                }
                finally
                {
                    IsBusy = false;
                }
            });
        }

        public void SetMustAcceptBeforeContinue(bool mustAcceptBeforeContinue)
        {
            ViewModel.MustAcceptBeforeContinue = mustAcceptBeforeContinue;
        }

        private async Task DownloadFile()
        {
            if (isTandCDownloaded)
                return;
            // Flagged before the first await so a second OnAppearing during the download returns
            // early instead of downloading twice.
            isTandCDownloaded = true;

            // Ensure we know which company tenant we are looking at
            if (App.AppViewModel.Company == null)
                await App.AppViewModel.LoadCompany();
            
            var directory = FileSystem.CacheDirectory;
            // Fixed name in the cache directory, so each download overwrites the previous copy.
            var fileName = "tandc.pdf";
            var filePath = Path.Combine(directory, fileName);
            
            // IsBusy is set on the page, and OnAppearing clears it once this returns. The view
            // model's busy state is cleared through ViewModel.SetIsBusy; the early returns below
            // leave that unchanged.
            IsBusy = true;
            var data = await FileHelper.DownloadFile(App.AppViewModel.Company.TandCUrl);
            if (data == null)
            {
                App.Logger.Log(LogType.Warning, "TermsAndConditionsPage.DownloadFile", "Unable to download:"+App.AppViewModel.Company.TandCUrl);
                return;
            }
            File.WriteAllBytes(filePath, data);
            if (!File.Exists(filePath))
            {
                App.Logger.Log(LogType.Warning, "TermsAndConditionsPage.DownloadFile", "File does not exist:"+filePath);
                return;
            }
            PdfWebView1.FilePath = filePath;
            ViewModel.SetIsBusy(false);
        }
    }
}
