/*
 * Shows the tills checked in a Brabera inspection report and sends edits through
 * ReportBraberaInspectionEditPage. Before the content is built, the list either comes back from
 * the edit page, merged with that page's photo, or is made from the view model's ReportList.
 * Either way it is sorted by till number. Each row uses one of two templates, chosen by whether
 * the deactivation test passed, and sits in a swipe view whose delete removes the row and its
 * photo. Tapping a row or the title icon opens the edit page with a copy of the list, and leaving
 * hands the view model back to the previous page.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Messaging;
using telbevo.Converters;
using telbevo.Data;
using telbevo.Models;
using telbevo.Services;
using telbevo.ViewModels;
using System.Windows.Input;
using telbevo.Helpers;

namespace telbevo.Views;

public class ReportBraberaInspectionPage : BasePage<ReportBraberaInspectionViewModel>
{
	readonly IDataService _dataService;
	readonly IFileService _fileService;
	readonly IJsonService _jsonService;
	readonly ISwipeViewService _swipeViewService;
	readonly IValidationService _validationService;

	/// <summary>
	/// Rows for tills numbered TillCSD or above show this label instead of their number.
	/// </summary>
	const string BraberaTillCSDName		= "Till CSD";
	const string BraberaTillCSDFirstPart	= "Till ";
	const string STRING_Passed			= "Passed";
	const string STRING_Failed			= "Failed";
	const string STRING_ListEmpty		= "Start by adding a till";

	const string IMAGE_SampleScanner	= "sample_scanner.jpg";
	/// <summary>
	/// Splits numbered tills from the CSD row: TillNumber 49 shows as "Till 49", while 50 or any
	/// higher number shows as "Till CSD".
	/// </summary>
	const int TillCSD					= 50;

	public ReportBraberaInspectionPage(
		IDataService dataService,
		IFileService fileService,
		IJsonService jsonService,
		ISwipeViewService swipeViewService,
		IThemeService themeService,
		IValidationService validationService) : base(themeService)
	{
		_dataService	= dataService;
		_fileService	= fileService;
		_jsonService	= jsonService;
		_swipeViewService = swipeViewService;
		_validationService = validationService;
	}

	protected override Task PreContentBuiltAsync(IDictionary<string, object> query)
	{
		ViewModel.StatusMessage = "Loading...";

		// A return from the edit page arrives keyed by the edit page's name. Any other arrival
		// rebuilds the rows from the saved report.
		if (query.TryGetValue(nameof(ReportBraberaInspectionEditPage), out object? value) && 
			value is ReportBraberaInspectionEditViewModel viewModel)
		{
			// When an edited item replaced or dropped an earlier photo, the old media entry is dropped
			// first, by filename or as the entry the edit page changed in place, so the list never
			// keeps both, nor an entry with no file.
			if (viewModel.MediaItemOriginal != null)
			{
				var existMedia = ViewModel.MediaList.FirstOrDefault(x => x == viewModel.MediaItem || x.Filename == viewModel.MediaItemOriginal.Filename);
				if (existMedia != null)
					ViewModel.MediaList.Remove(existMedia);
			}
			// A photo joins MediaList only if it has a filename, and a filename already in the
			// list is not added a second time.
			if (viewModel.MediaItem.Filename.Length > 0 && !ViewModel.MediaList.Any(x => x.Filename == viewModel.MediaItem.Filename))
			{
				ViewModel.MediaList.Add(viewModel.MediaItem);
			}
			// The edit page's list replaces the current one outright. Sorting keeps tills
			// ascending, so 12, 3, 50 becomes 3, 12, 50.
			ViewModel.List = new ObservableCollection<BraberaListViewModel>(viewModel.List.OrderBy(x => x.TillNumber));
		}
		else
		{
			var list = new List<BraberaListViewModel>();
			// Each saved report entry becomes one row. DeactivationTestPassed maps to
			// Constants.BtnIntYes or BtnIntNo, so the bindings and the template selector compare a
			// single int.
			for (var i = 0; i < ViewModel.ReportList.Count; i++)
			{
				list.Add(new BraberaListViewModel
				{
					DeactivationTestPassedInt = ViewModel.ReportList[i].DeactivationTestPassed ? Constants.BtnIntYes : Constants.BtnIntNo,
					TillNumber = ViewModel.ReportList[i].TillNumber,
					TillNumberText = ViewModel.ReportList[i].TillNumber < TillCSD ? $"{BraberaTillCSDFirstPart}{ViewModel.ReportList[i].TillNumber}" : BraberaTillCSDName,
					ThumbnailSource = _fileService.GetFullPath(ViewModel.ReportList[i].Thumbnail),
					FilenameSource = ViewModel.ReportList[i].Filename
				});
			}
			ViewModel.List = new ObservableCollection<BraberaListViewModel>(list.OrderBy(x => x.TillNumber));
		}
		return Task.CompletedTask;
	}

	protected override async Task BuildContentAsync()
	{
		// Both templates wrap the row grid in a swipe view whose single action runs CommandDelete
		// on the row item.
		var photoTemplate = new DataTemplate(() => { return _swipeViewService.CreateSingleDeleteSwipeView(GetGridDataTemplate(withImage: true), CommandDelete); });
		var noPhotoTemplate = new DataTemplate(() => { return _swipeViewService.CreateSingleDeleteSwipeView(GetGridDataTemplate(withImage: false), CommandDelete); });

		var collectionView = new CollectionView
		{
			StyleClass = Constants.CLASS_Default,
			ItemsSource = ViewModel.List,
			ItemTemplate = new TillDataTemplateSelector { NoPhotoTemplate = noPhotoTemplate, PhotoTemplate = photoTemplate }
		};
		// Binding ItemsSource to List, rather than only assigning it, lets a later replacement of
		// ViewModel.List reach the view.
		collectionView.SetBinding(ItemsView.ItemsSourceProperty, nameof(ReportBraberaInspectionViewModel.List), BindingMode.Default);
		collectionView.BindingContext = ViewModel;

		await AddContentAsync(
			collectionView
			);
		// An empty list prompts the user to add a till; otherwise the status popup gets an empty
		// message.
		await UpdateStatusPopupForDismisalAsync(ViewModel.List.Count == 0 ? STRING_ListEmpty : string.Empty);
	}

	protected override async Task ExecuteTitleIconTappedAsync()
	{
		if (BusyHelper.IsBusy())
			return;

		// Opens the edit page to add a till. It passes a copy of the rows and the CSO number, but
		// no MediaItem or BraberaItem, unlike a row tap.
		await Shell.Current.GoToAsync($"//ReportPage/{nameof(ReportBraberaInspectionPage)}/{nameof(ReportBraberaInspectionEditPage)}", CreateNavParameters(new ReportBraberaInspectionEditViewModel(_validationService)
		{
			List = [.. ViewModel.List],
			CsoNumber = ViewModel.CsoNumber
		}, "model"));
	}

	protected override async ValueTask<bool> LeaveRequestedWithoutSavingAsync()
	{
		if (BusyHelper.IsBusy())
			return false;

		// Hands the view model back to the previous page under this page's name; the method
		// returns false on every path, including when busy.
		await Shell.Current.GoToAsync("..", CreateNavParameters(ViewModel, nameof(ReportBraberaInspectionPage)));

		return false;
	}
	
	Grid GetGridDataTemplate(bool withImage)
	{
		// Pass and fail colours are the brighter shades on the dark theme and the darker shades on
		// the light one.
		var colorGreen = _themeService.IsDarkTheme ? Colors.Green : Colors.DarkGreen;
		var colorRed = _themeService.IsDarkTheme ? Colors.Red : Colors.DarkRed;
		
		var labelTill = new Label();
		labelTill.StyleClass = CLASS_TillReport;
		labelTill.SetBinding(Label.TextProperty, nameof(BraberaListViewModel.TillNumberText));

		var iconSpan = new Span { FontFamily = Constants.FONT_FontIcons };
		var textSpan = new Span();

		// All three bindings read DeactivationTestPassedInt. Only Constants.BtnIntYes gives the
		// pass icon, green colour and Passed text; any other value gives the fail ones.
		iconSpan.SetBinding(Span.TextProperty, new Binding(nameof(BraberaListViewModel.DeactivationTestPassedInt), converter: new IntToObjectConverter { TrueValue = Constants.BtnIntYes, TrueObject = "\uE914 ", FalseObject = "\uE90C " }));
		iconSpan.SetBinding(Span.TextColorProperty, new Binding(nameof(BraberaListViewModel.DeactivationTestPassedInt), converter: new IntToObjectConverter { TrueValue = Constants.BtnIntYes, TrueObject = colorGreen, FalseObject = colorRed}));

		textSpan.SetBinding(Span.TextProperty, new Binding(nameof(BraberaListViewModel.DeactivationTestPassedInt), converter: new IntToObjectConverter { TrueValue = Constants.BtnIntYes, TrueObject = STRING_Passed, FalseObject = STRING_Failed }));
		
		var labelTest = new Label();
		labelTest.StyleClass = CLASS_TillReport;
		labelTest.FormattedText = new FormattedString
		{
			Spans =
				{
					iconSpan,
					textSpan
				}
		};

		var line = new BoxView();
		line.StyleClass = Constants.CLASS_Default;

		// The photo layout stacks both labels in one cell beside the thumbnail. The layout without
		// a photo places the test label in column 1 instead.
		if (withImage)
		{
			var verticalStackLayout = new VerticalStackLayout
			{
				Children =
				{
					labelTill,
					labelTest
				}
			};

			var image = new Image { StyleClass = CLASS_TillReport };
			image.SetBinding(Image.SourceProperty, nameof(BraberaListViewModel.ThumbnailSource));

			var gridContent = new Grid
			{
				StyleClass = CLASS_TillReport,

				Children =
					{
						verticalStackLayout,
						image,
						line
					}
			};

			var gestureRecognizer = new TapGestureRecognizer()
			{
				Command = SelectionChangedCommand,
			};
			// Binding to "." passes the row's own BraberaListViewModel to SelectionChangedCommand
			// as its parameter.
			gestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
			gridContent.GestureRecognizers.Add(gestureRecognizer);

			// The separator spans both columns so it runs under the whole row.
			gridContent.SetColumnSpan(line, 2);

			return gridContent;
		}
		else
		{
			var gestureRecognizer = new TapGestureRecognizer()
			{
				Command = SelectionChangedCommand,
			};
			gestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

			var grid = new Grid
			{
				StyleClass = CLASS_TillReport,
				GestureRecognizers = { gestureRecognizer },
				Children =
				{
					labelTill,
					labelTest,
					line
				}
			};

			grid.SetColumn(labelTest, 1);
			grid.SetColumnSpan(line, 2);

			return grid;
		}
	}

	/// <summary>
	/// Passed tills get the template without a photo and failed tills the one with a thumbnail. An
	/// item that is not a BraberaListViewModel gets no template.
	/// </summary>
	class TillDataTemplateSelector : DataTemplateSelector
	{
		public DataTemplate PhotoTemplate { get; set; } = null!;
		public DataTemplate NoPhotoTemplate { get; set; } = null!;

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			var model = item as BraberaListViewModel;
			if (model == null)
				return null!;

			return model.DeactivationTestPassedInt == Constants.BtnIntYes ? NoPhotoTemplate : PhotoTemplate;
		}
	}
	/// <summary>
	/// A new command is created on each get. The delete removes the row and its till's photo.
	/// </summary>
	private ICommand CommandDelete
	{
		get
		{
			return new Command<BraberaListViewModel>((itemTapped) =>
			{
				ViewModel.List.Remove(itemTapped);
				// The Length check stops a row with no photo from also removing media entries
				// whose filename is empty.
				ViewModel.MediaList.RemoveAll(x => x.Filename.Length > 0 && x.Filename == itemTapped.FilenameSource);
			});
		}
	}
	private ICommand SelectionChangedCommand
	{
		get
		{
			return new Command<BraberaListViewModel>(async (itemTapped) =>
			{
				if (BusyHelper.IsBusy())
					return;

				// A till with no matching media gets an empty scanner gun photo item, so the edit page
				// always receives a non-null MediaItem.
				var media = ViewModel.MediaList.FirstOrDefault(y => y.Filename == itemTapped.FilenameSource)
					?? new MediaItemViewModel { MediaType = EnumReportMediaTypes.PhotoBraberaScannerGun };

				// Unlike the title icon, this passes the tapped row and its media, so the edit
				// page opens on that till.
				await Shell.Current.GoToAsync($"//ReportPage/{nameof(ReportBraberaInspectionPage)}/{nameof(ReportBraberaInspectionEditPage)}", CreateNavParameters(new ReportBraberaInspectionEditViewModel(_validationService)
				{
					List = [.. ViewModel.List],
					CsoNumber = ViewModel.CsoNumber,
					MediaItem = media,
					BraberaItem = itemTapped
				}, "model"));
			});
		}
	}
	/// <summary>
	/// Style class list shared by the labels, the image and the grid of every row.
	/// </summary>
	static readonly string[] CLASS_TillReport = ["TillReport"];
}
