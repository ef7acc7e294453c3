/*
 * Implements a registration dialog page. It edits a clone of AccessControl's user data, turns
 * AccessControl's state into a status text and a set of visible buttons, and sends the data to the
 * remote side. The host calls ButtonClickedAction with the clicked button: Send returns
 * CanClose.No so the dialog stays open, and every other button returns CanClose.Yes. AccessControl
 * change notifications drive updates: a null property name reloads the clone and the state, while
 * a State change only refreshes the state. Edits to the name box toggle the SendDisabled flag on
 * top of the buttons UpdateState chose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using Microsoft.Practices.ServiceLocation;
using LanvaVo.Annotations;
using LanvaVo.MVVM;
using LanvaVo.Resources;
using LanvaVo.Services;
using Syncfusion.Windows.Shared;

namespace LanvaVo.View
{
    /// <summary>
    /// Page for welder user registration.
    /// </summary>
    public partial class RegisterUserPage : IViewChild, INotifyPropertyChanged, IFocusableElement
    {
        public string Title => Lang.RegistrationData;

        /// <summary>
        /// UpdateState looks up every state except Initialized in this table, so each such state
        /// needs an entry here.
        /// </summary>
        private readonly Dictionary<AccessControlState, string> _registrationStates = new Dictionary<AccessControlState, string>
        {
            {AccessControlState.Unknown, Lang.Unknown },
            {AccessControlState.Initializing, Lang.Checking },
            {AccessControlState.ConnectionError, Lang.ConnectionError },
        };

        /// <summary>
        /// Resolved through the service locator when the page is created, so the page shares the
        /// container's AccessControl instance.
        /// </summary>
        public AccessControl AccessControl { get; } = ServiceLocator.Current.GetInstance<AccessControl>();

        //Handling buttons visibility
        #region VisibleButtons (VisibleButtonsFlag)

        private VisibleButtonsFlag _visibleButtons;
        public VisibleButtonsFlag VisibleButtons
        {
            get => _visibleButtons;
            set
            {
                if (_visibleButtons == value) return;
                _visibleButtons = value;
                OnPropertyChanged();
            }
        }


        #endregion

        /// <summary>Delegate that is invoked when a button is clicked.</summary>
        #region ButtonClickedAction (Func<VisibleButtonsFlag, CanClose>)

        private Func<VisibleButtonsFlag, CanClose> _buttonClickedAction;
        public Func<VisibleButtonsFlag, CanClose> ButtonClickedAction
        {
            get => _buttonClickedAction;
            set
            {
                if (Equals(_buttonClickedAction, value)) return;
                _buttonClickedAction = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region FocusedElement (FrameworkElement)

        private FrameworkElement _focusedElement;

        public FrameworkElement FocusedElement
        {
            get => _focusedElement;
            set
            {
                if (Equals(_focusedElement, value)) return;
                _focusedElement = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region RegistrationData (UserData)

        private UserData _registrationData;
        public UserData RegistrationData
        {
            get => _registrationData;
            set
            {
                if (Equals(_registrationData, value)) return;
                _registrationData = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region RegistrationState (string)

        private string _registrationState;
        public string RegistrationState
        {
            get => _registrationState;
            private set
            {
                if (string.Equals(_registrationState, value, StringComparison.Ordinal)) return;
                _registrationState = value;
                OnPropertyChanged();
            }
        }

        #endregion

        public RegisterUserPage()
        {
            InitializeComponent();
            DataContext = this;
            ButtonClickedAction = OnButtonClicked;
            // Reported through IFocusableElement so the host can focus the name box when the page
            // opens.
            FocusedElement = NameTextBox;

            // Data is loaded before cloning, so the clone starts from the loaded values.
            AccessControl.LoadData();
            // Editing a clone keeps unsent changes out of AccessControl's own user data.
            RegistrationData = (UserData)AccessControl.UserData.Clone();
            UpdateState();
            AccessControl.PropertyChanged += OnAccessControlPropertyChanged;
        }

        private void OnAccessControlPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null property name signals that all properties changed; the clone is rebuilt,
            // which discards any unsent edits.
            if (e.PropertyName == null)
            {
                RegistrationData = (UserData)AccessControl.UserData.Clone();
                UpdateState();
            }

            // A change to State alone refreshes the status and buttons but keeps the user's edits.
            if (e.PropertyName == nameof(AccessControl.State))
            {
                UpdateState();
            }
        }

        private void UpdateState()
        {
            // When Initialized, a client shows Registered with Close and OK. A non-client shows
            // NotRegistered if the full name is empty, otherwise RegistrationInProgress, with
            // Close, Cancel and Send.
            if (AccessControl.State == AccessControlState.Initialized)
            {
                if (AccessControl.IsClient)
                {
                    RegistrationState = Lang.Registered;
                    VisibleButtons = VisibleButtonsFlag.CloseVisible | VisibleButtonsFlag.OkVisible;
                }
                else
                {
                    RegistrationState = string.IsNullOrEmpty(AccessControl.UserFullName)
                        ? Lang.NotRegistered
                        : Lang.RegistrationInProgress;
                    VisibleButtons = VisibleButtonsFlag.CloseVisible | VisibleButtonsFlag.CancelVisible | VisibleButtonsFlag.SendVisible;
                }
            }
            else
            {
                RegistrationState = _registrationStates[AccessControl.State];
                VisibleButtons = VisibleButtonsFlag.CloseVisible | VisibleButtonsFlag.CancelVisible;
            }
        }

        /// <summary>
        /// Send calls the remote side synchronously. A non-null reply replaces the edited data,
        /// switches to Close and OK and reports success; a null reply reports failure and keeps the
        /// buttons.
        /// </summary>
        public CanClose OnButtonClicked(VisibleButtonsFlag button)
        {
            if (button == VisibleButtonsFlag.SendVisible)
            {
                var respond = RemoteFunctions.Current.SetUserData(RegistrationData);
                if (respond != null)
                {
                    RegistrationData = respond;
                    VisibleButtons = VisibleButtonsFlag.CloseVisible | VisibleButtonsFlag.OkVisible;
                    RegistrationState = Lang.RegistrationDataSent;
                }
                else
                {
                    RegistrationState = Lang.FaliedToSendRegistrationData;
                }
                return CanClose.No;
            }
            
            return CanClose.Yes;
        }

        private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // UpdateState resets VisibleButtons without SendDisabled, so the flag is applied
            // afterwards. For example, a blank name while Initialized and not a client gives
            // Close, Cancel, Send and SendDisabled.
            UpdateState();
            if (((TextBox)sender).Text.IsNullOrWhiteSpace())
            {
                VisibleButtons |= VisibleButtonsFlag.SendDisabled;
            }
            else
            {
                // Clearing with the complement removes only the SendDisabled bit and leaves the
                // other buttons unchanged.
                VisibleButtons &= ~VisibleButtonsFlag.SendDisabled;
            }
        }

        #region PropertyChanged

        /// <summary>This event is fired when a property value is changed.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>This method implements the INotifyPropertyChanged interface.</summary>
        /// <param name="propertyName">Name of the property.</param>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The null-conditional makes notification a no-op when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }
}
