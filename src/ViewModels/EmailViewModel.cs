/*
 * Collects an email address, checks it against a pattern, stores it through the app's data
 * service, and then moves on to the tab menu. Validation is lazy at first. A failed save turns on
 * validateWhileTyping, so every later edit to Email is checked again right away, and a save that
 * passes validation turns it off. The result is shown through IsInValidEmail and ValidationColor,
 * which switches between the normal border color and red.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Galdelin.Valroren.Pro.Core.Helpers;
using Xamarin.Forms;

namespace Galdelin.Valroren.Pro.Core.ViewModels
{
    public class EmailViewModel : BaseViewModel
    {
        bool validateWhileTyping;

        #region Commands

        /// <summary>
        /// Save
        /// </summary>
        public Command SaveEmailCommand => new Command(async () =>
        {
            await Save();
        });

        #endregion

        #region Properties

        string _email;
        public string Email
        {
            get => _email;
            set
            {
                // Ordinal comparison, so an edit that only changes letter case still counts as a
                // change.
                if (string.Equals(_email, value))
                    return;
                _email = value;
                RaisePropertyChanged(nameof(Email));
                if (validateWhileTyping)
                {
                    ValidateEmail();
                }
            }
        }

        bool _isInValidEmail;
        /// <summary>
        /// IsInValidEmail
        /// </summary>
        public bool IsInValidEmail
        {
            get => _isInValidEmail;
            set
            {
                if (_isInValidEmail == value)
                    return;

                _isInValidEmail = value;
                RaisePropertyChanged("IsInValidEmail");
            }
        }

        Color _validationColor = Styles.BorderColor;
        /// <summary>
        /// ValidationColor
        /// </summary>
        public Color ValidationColor
        {
            get => _validationColor;
            set
            {
                if (_validationColor == value)
                    return;

                _validationColor = value;
                RaisePropertyChanged("ValidationColor");
            }
        }

        #endregion

        #region Methods

        private async Task Save()
        {
            IsInValidEmail = false;
            ValidationColor = Styles.BorderColor;
            // A failed check leaves the field red and turns on live checking until a save passes
            // validation.
            if (!ValidateEmail())
            {
                validateWhileTyping = true;
                return;
            }
            validateWhileTyping = false;
            IsBusy = true;
            // Navigation runs whether or not the save succeeds; HasEmailAddress is set only when
            // the service returns true.
            if (await App.DataService.SaveEmailAddress(Email))
                LocalStorageHelper.HasEmailAddress = true;
            await App.Instance.ContinueToTabMenuPage();
            IsBusy = false;
            // Live checking is already off here, so clearing the field does not mark it invalid.
            Email = null;
        }

        private bool ValidateEmail()
        {
            if (!IsValidEmail())
            {
                IsInValidEmail = true;
                ValidationColor = Styles.Red;
                return false;
            }
            IsInValidEmail = false;
            ValidationColor = Styles.BorderColor;
            return true;
        }

        const string MatchEmailPattern =
                @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z";

        private bool IsValidEmail()
        {
            // Null or whitespace-only input is rejected before the regex runs, so a null value
            // never reaches Regex.IsMatch.
            if (string.IsNullOrWhiteSpace(Email))
                return false;

            return Regex.IsMatch(Email, MatchEmailPattern, RegexOptions.IgnoreCase);
        }

        #endregion
    }
}
