/*
 * Shows a list of PickerItemViewModel entries as tappable rows with check boxes, supports single
 * or multi selection and a free-text "Other" choice, and hands the chosen items back to the
 * previous page through Shell navigation. BuildContentAsync first saves a JSON snapshot of the
 * items, then builds a CollectionView whose template selector shows custom "Other" entries as
 * plain labels and every other entry as a tappable row wired to CommandTapped. Tapping changes
 * Selected flags in place and may add or remove the custom entry; in single-select mode an
 * ordinary pick returns at once. A leave request compares the current items with the snapshot and,
 * if they differ, asks whether to save them or go back with the snapshot.
 */
using CommunityToolkit.Maui.Converters;
using System.Collections.ObjectModel;
using System.Windows.Input;
using telbevo.Data;
using telbevo.Helpers;
using telbevo.Services;
using telbevo.ViewModels;

namespace telbevo.Views
{
    public class PickerPage : BasePage<PickerViewModel>
    {
        IComparerService _comparerService;
        IJsonService _jsonService;

        CollectionView PickerCV;

        /// <summary>
        /// JSON text of the items as they were when the content was built; being text, later
        /// in-place changes to Selected do not alter it, so it serves as the unchanged baseline
        /// when leaving.
        /// </summary>
        string? OriginalItems;

        public PickerPage(
            IComparerService comparerService,
            IJsonService jsonService,
            IThemeService themeService
            ) : base(themeService)
        {
            _comparerService = comparerService;
            _jsonService = jsonService;

            // Stays empty until BuildContentAsync serializes the items.
            OriginalItems = string.Empty;
        }
        /// <summary>
        /// Chooses a look per item: a PickerItemViewModel with non-empty TextOther (a custom entry
        /// added after picking "Other") gets OtherTemplate, any other PickerItemViewModel gets
        /// ItemTemplate, and any other object gets no template.
        /// </summary>
        class PickerDataTemplateSelector : DataTemplateSelector
        {
            public DataTemplate? ItemTemplate { get; set; }

            public DataTemplate? OtherTemplate { get; set; }

            protected override DataTemplate? OnSelectTemplate(
                object item,
                BindableObject container)
            {
                return item is PickerItemViewModel viewModel
                    ? (viewModel.TextOther.Length > 0
                        ? OtherTemplate
                        : ItemTemplate)
                    : null;
            }
        }
        protected override async Task BuildContentAsync()
        {
            // Taken before any tap can change the items, so it is the baseline that
            // LeaveRequestedWithoutSavingAsync compares against or restores.
            OriginalItems = _jsonService.TrySerializeModel(
                ViewModel.Items);

            // Maps Selected to a color: true gives the theme's picker selected color, false gives
            // transparent; shared by the check box color and the row border stroke.
            CompareConverter compareConverter = new()
            {
                ComparingValue = true,
                ComparisonOperator = CompareConverter.OperatorType.Equal,
                TrueObject = _themeService.GetPickerSelectedColor,
                FalseObject = Colors.Transparent,
            };

            // Custom entries are display-only labels with no gesture recognizer.
            DataTemplate other = new(() =>
            {
                Label _otherLabel = new()
                {
                    StyleClass = Constants.CLASS_OtherPicker
                };
                _otherLabel.SetBinding(Label.TextProperty,
                    nameof(PickerItemViewModel.TextOther));
                return _otherLabel;
            });
            DataTemplate item = new(() =>
            {
                Label textLBL =
                    new()
                    {
                        StyleClass = Constants.CLASS_PickerItem
                    };
                textLBL.SetBinding(Label.TextProperty,
                    nameof(PickerItemViewModel.Text));

                CheckBox checkBox =
                    new()
                    {
                        StyleClass = Constants.CLASS_PickerItem,
                    };
                checkBox.SetBinding(CheckBox.IsCheckedProperty,
                    nameof(PickerItemViewModel.Selected));
                checkBox.SetBinding(CheckBox.ColorProperty,
                    nameof(PickerItemViewModel.Selected),
                    converter: compareConverter);

                Grid gridRow =
                    new()
                    {
                        StyleClass = Constants.CLASS_PickerItem,
                        Children =
                        {
                            textLBL,
                            checkBox,
                        },
                    };

                TapGestureRecognizer tgr =
                    new()
                    {
                        Command = CommandTapped,
                    };
                // Binding to "." passes the row's own PickerItemViewModel as the command
                // parameter, which Command<PickerItemViewModel> receives.
                tgr.SetBinding(TapGestureRecognizer.CommandParameterProperty,
                    ".");

                Border border =
                    new()
                    {
                        StyleClass = Constants.CLASS_PickerItem,
                        Content = gridRow,
                        GestureRecognizers =
                        {
                            tgr
                        }
                    };
                border.SetBinding(Border.StrokeProperty,
                    nameof(PickerItemViewModel.Selected),
                    converter: compareConverter);

                return border;
            });
            PickerCV =
                new()
                {
                    StyleClass = Constants.CLASS_Default,
                    ItemsSource = ViewModel.Items,
                    ItemTemplate = new PickerDataTemplateSelector()
                    {
                        ItemTemplate = item,
                        OtherTemplate = other,
                    }
                };

            // The binding against ViewModel, set as BindingContext below, keeps the list in step
            // if the Items property is replaced; the direct assignment above fills it at once.
            PickerCV
                .SetBinding(ItemsView.ItemsSourceProperty,
                    nameof(ViewModel.Items));

            PickerCV.BindingContext = ViewModel;

            await AddContentAsync(PickerCV);
        }
        protected override async Task ExecuteTitleIconTappedAsync()
        {
            if (BusyHelper.IsBusy())
            {
                return;
            }
            // Passes a new array of the current items, with their edits and any custom entry, back
            // to the previous page.
            ViewModel.PassedItems = [.. ViewModel.Items];
            await Shell.Current.GoToAsync("..",
                CreateNavParameters(ViewModel, nameof(PickerPage)));
        }
        protected override async ValueTask<bool> LeaveRequestedWithoutSavingAsync()
        {
            if (BusyHelper.IsBusy())
            {
                return false;
            }

            (bool equalLists, PickerItemViewModel[] original) equality =
                await Task.Run(() =>
                {
                    // Deserializing and comparing run on a worker thread; the deserialized objects
                    // hold the values from the snapshot.
                    PickerItemViewModel[] original =
                        _jsonService.TryDeserializeArray<PickerItemViewModel>(
                            OriginalItems);

                    PickerItemViewModel[] input = [.. ViewModel.Items];

                    return (_comparerService
                            .AreArraysEqual(original, input), original);
                });

            // DisplayAlert returns true for "Leave" and false for "Save", so only a changed list
            // answered with "Save" is saved; an unchanged list or a "Leave" answer goes back with
            // the snapshot.
            if (!equality.equalLists
                && !await DisplayAlert(
                    "Confirm",
                    "Leave without saving changes?",
                    "Leave",
                    "Save"))
            {
                // Resets the busy state so the guard at the top of ExecuteTitleIconTappedAsync
                // does not turn the save away.
                BusyHelper.IsNotBusyImmediately();
                await ExecuteTitleIconTappedAsync();
            }
            else
            {
                // Drops the in-place edits by passing back the objects rebuilt from the snapshot.
                ViewModel.PassedItems = equality.original;
                await Shell.Current.GoToAsync("..",
                    CreateNavParameters(ViewModel, nameof(PickerPage)));
            }
            // Navigation is done above in both branches, so the result is always false.
            return false;
        }
        protected override bool OnBackButtonPressed()
        {
            // The override must answer synchronously, so the confirmation is queued on the main
            // thread while returning true stops the default back navigation.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await BackButtonLeaveConfirmAsync();
            });
            return true;
        }
        bool IsOtherSelected()
        {
            // Finds the fixed "Other" entry by its text; custom entries carry the user's text
            // instead.
            return ViewModel.Items.Any(x => x.Text == Constants.STRING_Other && x.Selected);
        }
        #region Commands
        internal ICommand CommandTapped
            => new Command<PickerItemViewModel>(async (item) =>
            {
                // Taps on custom entries do nothing.
                if (item.TextOther.Length > 0)
                {
                    return;
                }

                // Read before the selection changes so the branches below can tell whether this
                // tap switched "Other" on or off.
                bool otherIsSelected = IsOtherSelected();
                if (ViewModel.IsMultiSelect)
                {
                    item.Selected = !item.Selected;
                }
                else
                {
                    // Single-select: clear every flag, then set only the tapped one, so tapping
                    // the already selected item keeps it selected.
                    for (int i = 0; i < ViewModel.Items.Count; i++)
                    {
                        ViewModel.Items[i].Selected = false;
                    }
                    item.Selected = true;
                }

                // Example: single-select, nothing chosen, tap "Other": it becomes selected, the
                // prompt appears, and a typed "Blue" is appended as an item whose Text and
                // TextOther are both "Blue", then scrolled into view; a blank or cancelled prompt
                // adds nothing.
                if (!otherIsSelected
                    && item.Text == Constants.STRING_Other)
                {
                    string? newOther = await DisplayPromptAsync(
                        Constants.STRING_Other,
                        $"{Constants.STRING_RequestOther}{ViewModel.TitleViewTitle}");

                    if (!string.IsNullOrWhiteSpace(newOther))
                    {
                        ViewModel.Items.Add(new()
                        {
                            Text = newOther,
                            TextOther = newOther
                        });

                        PickerCV.ScrollTo(
                            ViewModel.Items.Last(),
                            animate: true);
                    }
                }
                else if (
                    otherIsSelected
                    && !IsOtherSelected())
                {
                    // "Other" was turned off, by tapping it or by a single-select pick of another
                    // entry, so its custom text goes too.
                    ObservableCollection<PickerItemViewModel> items
                        = ViewModel.Items;

                    // The custom entry is only ever appended at the end, so only the last item is
                    // checked and removed.
                    if (items[items.Count - 1].TextOther.Length > 0)
                    {
                        items.Remove(items[items.Count - 1]);
                    }
                }
                else if (!ViewModel.IsMultiSelect)
                {
                    // A plain single-select pick returns the choice at once; picking "Other" or
                    // dropping it keeps the page open.
                    await ExecuteTitleIconTappedAsync();
                }
            });
        #endregion
    }
}
