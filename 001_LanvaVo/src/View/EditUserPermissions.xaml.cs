/*
 * Backs a dialog page for editing one user's display name and granted roles. The constructor
 * copies the user's name and permissions into bindable properties and derives the available roles
 * as every known role not already granted. Add_Click and Del_Click move the selected entries
 * between the two lists, rebuilding both collections sorted. The hosting window calls
 * ButtonClickedAction, which is wired to OnButtonClicked: Save sends the edited data to the
 * server, copies the reply back into the original user object, and keeps the dialog open if the
 * save fails.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using LanvaVo.Annotations;
using LanvaVo.MVVM;
using LanvaVo.Resources;
using LanvaVo.Services;
using Syncfusion.Data.Extensions;

namespace LanvaVo.View
{
	public partial class EditUserPermissions : UserControl, IViewChild, INotifyPropertyChanged, IFocusableElement
	{
		#region IDialogViewPage

		/// <inheritdoc />
		public string Title => "";

		/// <inheritdoc />
		public VisibleButtonsFlag VisibleButtons
		{
			get => _visibleButtons;
			set
			{
				if (_visibleButtons == value)
				{
					return;
				}

				_visibleButtons = value;
				OnPropertyChanged();
			}
		}

		/// <inheritdoc />
		public Func<VisibleButtonsFlag, CanClose> ButtonClickedAction
		{
			get => _buttonClickedAction;
			set
			{
				if (Equals(_buttonClickedAction, value))
				{
					return;
				}

				_buttonClickedAction = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region IFocusableElement

		/// <inheritdoc />
		public FrameworkElement FocusedElement
		{
			get => _focusedElement;
			set
			{
				if (Equals(_focusedElement, value))
				{
					return;
				}

				_focusedElement = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region Properties
		/// <summary>
		/// Resolved when the instance is created, before the constructor body runs, so the
		/// self-edit check in the constructor can read UserUuid.
		/// </summary>
		public AccessControl AccessControl { get; } = Microsoft.Practices.ServiceLocation.ServiceLocator.Current.GetInstance<AccessControl>(); 
		public string Identifier
		{
			get => _identifier;
			private set
			{
				// Each setter raises PropertyChanged only when the value actually differs, here by
				// ordinal comparison.
				if (string.Equals(_identifier, value, StringComparison.Ordinal))
				{
					return;
				}

				_identifier = value;
				OnPropertyChanged();
			}
		}

		public string FullName
		{
			get => _fullName;
			set
			{
				if (string.Equals(_fullName, value, StringComparison.Ordinal))
				{
					return;
				}

				_fullName = value;
				OnPropertyChanged();
			}
		}

		public ObservableCollection<string> Granted
		{
			get => _granted;
			set
			{
				// Equals on collections compares references, so edits that change the contents
				// must assign a new collection to notify the view.
				if (Equals(_granted, value))
				{
					return;
				}

				_granted = value;
				OnPropertyChanged();
			}
		}

		public ObservableCollection<string> Available
		{
			get => _available;
			set
			{
				if (Equals(_available, value))
				{
					return;
				}

				_available = value;
				OnPropertyChanged();
			}
		}

		public Visibility StateVisibility
		{
			get => _stateVisibility;
			private set
			{
				if (_stateVisibility == value)
				{
					return;
				}

				_stateVisibility = value;
				OnPropertyChanged();
			}
		}

		public string StateText
		{
			get => _stateText;
			set
			{
				if (string.Equals(_stateText, value, StringComparison.Ordinal))
				{
					return;
				}

				_stateText = value;
				OnPropertyChanged();
			}
		}
		#endregion

		#region Private

		private readonly UserData _userData;
		private readonly System.Collections.Generic.List<string> _roles;

		#endregion

		// register state 
		private readonly System.Collections.Generic.Dictionary<AccessControlState, string> _registrationStates = new System.Collections.Generic.Dictionary<AccessControlState, string>()
		{
			{AccessControlState.Unknown, Lang.Unknown},
			{AccessControlState.Initializing, Lang.Checking},
			{AccessControlState.ConnectionError, Lang.ConnectionError}
		};
		
		public EditUserPermissions(UserData userData, System.Collections.Generic.List <string> roles)
		{
			_userData = userData;
			_roles = roles;

			InitializeComponent();
			DataContext = this;
			// Assigned here so the host finds the handler in place before the dialog is shown.
			ButtonClickedAction = OnButtonClicked;
			FocusedElement = NameTextBox;

			Identifier = _userData.Uuid;
			FullName = _userData.Name;
			Granted = _userData.Permissions.ToObservableCollection();
			// Except is a set difference that also drops duplicates, e.g. roles [admin, editor,
			// viewer] with granted [editor] leaves available [admin, viewer].
			Available = _roles.Except(Granted).ToObservableCollection();

			// Запрещаем редактирование своих прав
			if (AccessControl.UserUuid.Equals(_userData.Uuid))
			{
				StateVisibility = Visibility.Visible;
				StateText = Lang.CanNotEditSelfPermissions;
				// Dropping the Save flag leaves only Close and Cancel visible for a user viewing
				// their own account.
				VisibleButtons = VisibleButtonsFlag.CloseVisible | VisibleButtonsFlag.CancelVisible;

			}
		}

		#region View events

		/// <summary>
		/// Закрытие окна редактирования пользователя с сохранением его на сервере при нажатии кнопки сохранения
		/// </summary>
		/// <param name="button">Нажатая кнопка</param>
		/// <returns><see cref="CanClose.Yes"/> - закрыть окно; <see cref="CanClose.No"/> - оставить окно открытым</returns>
		public CanClose OnButtonClicked(VisibleButtonsFlag button)
		{
			var canClose = CanClose.Yes;
			// Clears any earlier error message before each button is handled.
			StateVisibility = Visibility.Collapsed;

			// Any button other than Save closes the dialog without contacting the server.
			if (button == VisibleButtonsFlag.SaveVisible)
			{
				var userData = new UserData
				{
					Uuid = _userData.Uuid,
					Name = FullName,
					Roles = string.Join(", ", Granted)
				};
				var newData = RemoteFunctions.Current.SetUserData(userData);

				// A null reply from SetUserData is treated as a failed save.
				if (newData != null)
				{
					// Updates the caller's object in place, so whoever passed it in sees the saved
					// name and roles.
					_userData.Name = newData.Name;
					_userData.Roles = newData.Roles;
				}
				else
				{
					StateVisibility = Visibility.Visible;
					StateText = Lang.FailedToSave;
					canClose = CanClose.No;
				}
			}

			return canClose;
		}
		#endregion
		#region UI events
		private void Add_Click(object sender, RoutedEventArgs e)
		{
			var granted = Granted.ToList();
			var available = Available.ToList();
			// Each selected item is turned into a string, and Remove deletes only its first
			// matching occurrence.
			foreach (var item in AvailableList.SelectedItems)
			{
				granted.Add($"{item}");
				available.Remove($"{item}");
			}
			// Both lists are re-sorted so moved roles land in order rather than at the end.
			available.Sort();
			granted.Sort();
			// New collections are assigned instead of editing the old ones, so the setters raise
			// change notifications and the lists rebind.
			Available = available.ToObservableCollection();
			Granted = granted.ToObservableCollection();
		}

		/// <summary>
		/// Mirror of Add_Click, moving the selected granted roles back to the available list.
		/// </summary>
		private void Del_Click(object sender, RoutedEventArgs e)
		{
			var granted = Granted.ToList();
			var available = Available.ToList();
			foreach (var item in GrantedList.SelectedItems)
			{
				available.Add($"{item}");
				granted.Remove($"{item}");
			}
			available.Sort();
			granted.Sort();
			Available = available.ToObservableCollection();
			Granted = granted.ToObservableCollection();

		}
		#endregion

		#region Backing

		/// <summary>
		/// By default Save, Cancel and Close are all shown; the constructor narrows this when users
		/// edit themselves.
		/// </summary>
		private VisibleButtonsFlag _visibleButtons = VisibleButtonsFlag.SaveVisible | VisibleButtonsFlag.CancelVisible | VisibleButtonsFlag.CloseVisible;

		private Func<VisibleButtonsFlag, CanClose> _buttonClickedAction;
		private FrameworkElement _focusedElement;
		private string _identifier;
		private string _fullName;
		private ObservableCollection<string> _granted;
		private ObservableCollection<string> _available;
		/// <summary>
		/// The status line stays hidden until a save fails or the user is editing their own
		/// permissions.
		/// </summary>
		private Visibility _stateVisibility = Visibility.Collapsed;
		private string _stateText;

		#endregion

		#region INotifyPropertyChanged

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// This method is called by the Set accessor of each property.
		/// The <see cref="T:CallerMemberNameAttribute" /> that is applied to the optional <paramref name="propertyName" />
		/// parameter causes the property name of the caller to be substituted as an argument.
		/// </summary>
		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
