/*
 * Holds the state of a multi-step login screen: which step is shown, plus the inputs for the
 * company/username/password path and the one-time-code path (date of birth, last SSN digits,
 * chosen employee option, code). Setting Mode raises ModeChanged with the new step, so a listener
 * can switch what is visible. Each Clear method resets one group of inputs. Options holds the
 * employee choices offered for selection.
 */
using CommunityToolkit.Maui.Core;
using Maui.BindableProperty.Generator.Core;
using System;
using ObsaLia.Models;
using ObsaLia.Utility;

namespace ObsaLia.ViewModels
{
	public partial class LoginViewModel : BindableObject
    {
        public enum ViewMode
        {
            Loading,
            Welcome,
            CredentialsCompany,
            CredentialsUsernamePassword,
            OneTimeCodeEmployeeDetails,
            OneTimeCodeFacilities,
            OneTimeCodeToken
        }

        /// <summary>
        /// Each enum value is also exposed as a constant, so it can be referenced through the view
        /// model type itself.
        /// </summary>
        public const ViewMode LoginPageLoading = ViewMode.Loading;
        public const ViewMode LoginPageWelcome = ViewMode.Welcome;
        public const ViewMode LoginPageCredentialsCompany = ViewMode.CredentialsCompany;
        public const ViewMode LoginPageCredentialsUsernamePassword = ViewMode.CredentialsUsernamePassword;
        public const ViewMode LoginPageOneTimeCodeEmployeeDetails = ViewMode.OneTimeCodeEmployeeDetails;
        public const ViewMode LoginPageOneTimeCodeFacilities = ViewMode.OneTimeCodeFacilities;
        public const ViewMode LoginPageOneTimeCodeToken = ViewMode.OneTimeCodeToken;

        /// <summary>
        /// Mode starts at Loading, and every change runs OnModeChanged.
        /// </summary>
        [AutoBindable(DefaultValue = "ViewMode.Loading", OnChanged = nameof(OnModeChanged))]
        private readonly ViewMode _mode;
        [AutoBindable]
        private readonly string _companyName;
        [AutoBindable]
        private readonly string _username;
        [AutoBindable]
        private readonly string _password;
        [AutoBindable]
        private readonly DateTime? _dateOfBirth;
        [AutoBindable]
        private readonly string _lastDigitsOfSsn;
        [AutoBindable]
        private readonly OneTimeLoginEmployeeOption _currentOption;
        [AutoBindable]
        private readonly string _oneTimeCode;

        public class ModeChangedEvent
        {
            public readonly ViewMode viewMode;
            public ModeChangedEvent(ViewMode viewMode)
            {
                this.viewMode = viewMode;
            }
        }

        public delegate void ModeChangedEventHandler(object sender, ModeChangedEvent e);

        public event ModeChangedEventHandler ModeChanged;

        public void ClearCredentials()
        {
            Username = "";
            Password = "";
        }

        public void ClearPhoneLogin()
        {
            // Date of birth resets to 1 January 2000 rather than to null, unlike the SSN digits.
            DateOfBirth = new DateTime(2000, 1, 1);
            LastDigitsOfSsn = null;
        }

        public void ClearOtcTokenScreen()
        {
            CurrentOption = null;
            OneTimeCode = "";
        }

        /// <summary>
        /// If nothing has subscribed, the change is not reported anywhere.
        /// </summary>
        private void OnModeChanged(ViewMode viewMode)
        {
            ModeChanged?.Invoke(this,
                new ModeChangedEvent(viewMode));
        }

        public ObservableRangeCollection<OneTimeLoginEmployeeOption> Options { get; } =
            new ObservableRangeCollection<OneTimeLoginEmployeeOption>();
	}
}
