/*
 * Builds the .NET MAUI view cells for form pages. Each public Create method assembles labels,
 * entries, pickers or tappable borders, wires their bindings and commands, and usually stacks them
 * under a question label through GetBorderWithQuestionAndViews. Required elements register that
 * outer border as a RegularValidationModel in one of three validation lists. The list is chosen by
 * ValidationListType at the moment of each call, so callers set that property before building a
 * page. Media elements also record their thumbnail row in PhotoGalleries. Date ranges are measured
 * from the moment the service was constructed, and focusing most inputs defaults to resetting that
 * element's validation through the validation service.
 */
using System.Windows.Input;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics.Text;
using telbevo.Converters;
using telbevo.Data;
using telbevo.Models;
using telbevo.ViewModels;
using static telbevo.Data.Constants;

namespace telbevo.Services
{
    /// <summary>
    /// A production ready implementation of a service for creating telbevo .NET MAUI view cells.
    /// </summary>
    public class ElementService : IElementService
    {
        /// <summary>
        /// Used only to turn a thumbnail file name into a full path for the media previews.
        /// </summary>
        private readonly IFileService _fileService;
        /// <summary>
        /// Read only when CreateMultipleButtonTextWithIconsQuestion gets no icon colors, to supply
        /// the default icon-button color.
        /// </summary>
        private readonly IThemeService _themeService;
        /// <summary>
        /// Its ResetValidationOnView backs CommandResetValidation, the default focus command for
        /// entries, date pickers and date ranges.
        /// </summary>
        private readonly IValidationService _validationService;

        /// <summary>
        /// Set once in the constructor. Every date picker's minimum and maximum are computed from
        /// it, so a service that stays alive for a long time keeps its ranges anchored to when it
        /// was created, not to the current day.
        /// </summary>
        private readonly DateTime today;
        /// <summary>
        /// Style class lists assigned to the elements' StyleClass. Most hold a single class name;
        /// CLASS_PickerHolder holds both Entry and PickerHolder, so the picker placeholder label
        /// takes both styles.
        /// </summary>
        private static readonly string[] CLASS_ButtonSingle = ["ButtonSingle"];
        private static readonly string[] CLASS_ButtonText = ["ButtonText"];
        private static readonly string[] CLASS_ButtonYesNo = ["ButtonYesNo"];
        private static readonly string[] CLASS_ButtonMedia = ["ButtonMedia"];
        private static readonly string[] CLASS_ButtonMediaTitle = ["ButtonMediaTitle"];
        private static readonly string[] CLASS_SeperatorVertical = ["SeperatorVertical"];
        private static readonly string[] CLASS_Entry = ["Entry"];
        private static readonly string[] CLASS_Question = ["Question"];
        private static readonly string[] CLASS_ImageInFlexbox = ["ImageInFlexbox"];
        private static readonly string[] CLASS_Warning = ["Warning"];
        private static readonly string[] CLASS_ButtonWithIcon = ["ButtonWithIcon"];
        private static readonly string[] CLASS_Submit = ["Submit"];
        private static readonly string[] CLASS_SignaturePreview = ["SignaturePreview"];
        private static readonly string[] CLASS_Reminder = ["Reminder"];
        private static readonly string[] CLASS_Summary = ["Summary"];
        private static readonly string[] CLASS_DateRange = ["DateRange"];
        private static readonly string[] CLASS_DateTimeRange = ["DateTimeRange"];
        private static readonly string[] CLASS_SectionChevron = ["SectionChevron"];
        private static readonly string[] CLASS_SectionButton = ["SectionButton"];
        private static readonly string[] CLASS_PickerHolder = ["Entry", "PickerHolder"];
        /// <summary>
        /// Default option labels for the yes/no question. Index 0 is No and index 1 is Yes.
        /// </summary>
        private static readonly string[] OPTIONS_StringNoYes = ["No", "Yes"];
        /// <summary>
        /// Parallel to OPTIONS_StringNoYes. The button at index i passes OPTIONS_IntNoYes[i] as its
        /// converter parameter, so the No button's converters get BtnIntNo and the Yes button's get
        /// BtnIntYes.
        /// </summary>
        private static readonly int[] OPTIONS_IntNoYes = [BtnIntNo, BtnIntYes];
        /// <summary>
        /// Event names given to EventToCommandBehavior, which hooks the control event with that
        /// exact name and runs the command when it fires.
        /// </summary>
        private const string EVENT_Focused = "Focused";
        private const string EVENT_Unfocused = "Unfocused";
        private const string EVENT_SelectedIndexChanged = "SelectedIndexChanged";
        private const string EVENT_CheckedChanged = "CheckedChanged";
        private const string STRING_Gallery = "Gallery";
        private const string STRING_Recorder = "Recorder";
        private const string STRING_Camera = "Camera";
        private const string STRING_TapToSign = "Tap to Sign";
        /// <summary>
        /// GetMediaButtonLabel sizes its leading span with FONTSIZE_ButtonIcon when useIcon is true
        /// and FONTSIZE_ButtonText when it is false. FONTSIZE_Large is the converter parameter for
        /// large-text entries and text pickers.
        /// </summary>
        private const double FONTSIZE_ButtonIcon = 16;
        private const double FONTSIZE_ButtonText = 20;
        private const double FONTSIZE_Large= 28;
        /// <summary>
        /// Chevron texts chosen by the section header's BoolToObjectConverter: ICON_ChevronDown
        /// when the bound value is true, ICON_ChevronRight when it is false.
        /// </summary>
        private const string ICON_ChevronDown = "\ue929";
        private const string ICON_ChevronRight = "\ue925";

        /// <summary>
        /// Chooses which list AddToProperValidationList appends to, and it is read on every call.
        /// Changing it partway through a page splits that page's entries across lists. A value that
        /// matches none of the switch cases stores no entry at all.
        /// </summary>
        public int ValidationListType { get; set; } = 0;
        /// <summary>
        /// These three models only ever have entries appended by this class; nothing here clears
        /// them. Building the same page a second time therefore adds a second set of entries,
        /// pointing at the new borders.
        /// </summary>
        public RegularValidationReportModel ValidationListReport { get; } = new();
        public RegularValidationCalendarAddEventModel ValidationListCalendarAddEvent { get; } = new();
        public RegularValidationSiteEquipmentModel ValidationListSiteEquipment { get; } = new();
        /// <summary>
        /// Gets one entry per CreateMediaButton call, holding the thumbnail FlexLayout with its
        /// media type and group index. Building the same media element twice leaves two entries
        /// with the same keys.
        /// </summary>
        public List<PhotoGalleryModel> PhotoGalleries { get; } = [];

        /// <summary>
        /// Constructor that includes all required services as well as initializing 'today' DateTime object.
        /// </summary>
        public ElementService(IFileService fileService, IThemeService themeService, IValidationService validationService)
        {
            _fileService = fileService;
            _themeService = themeService;
            _validationService = validationService;
            // Local time, captured once. All picker ranges derive from this value.
            today = DateTime.Now;
        }

        /// <summary>
        /// Creates a view cell containing a question for a multiple button text representation of answers.
        /// Validation: a visible status of any button is enough to determine completeness.
        /// </summary>
        /// <param name="groupIndex">Used with Regular Equipment data</param>
        /// <param name="isRequired">Searches for value if true otherwise, doesn't add entry to validation array.</param>
        /// <returns>Produces a view cell with a question followed by multiple button answers.</returns>
        public Border CreateMultipleButtonTextQuestion(string question, string[] textArr, ICommand command, int groupIndex = -1, bool isRequired = true, string bindVisibilityTo = "")
        {
            // Holds one bordered label per answer. The same layout is passed as View in every tap
            // parameter, so the command can reach all sibling answers and not just the one that
            // was tapped.
            FlexLayout fl = new()
            {
                StyleClass = CLASS_ButtonText
            };

            Border b;
            // Creates one tappable border per entry of textArr, in array order. An empty array
            // yields the question label over an empty button row.
            for (int i = 0; i < textArr.Length; i++)
            {
                Label label = new()
                {
                    StyleClass = CLASS_ButtonText,
                    Text = textArr[i]
                };
                Border border = new()
                {
                    StyleClass = CLASS_ButtonText,
                    Content = label
                };

                // Without a command, the answers are drawn but cannot be tapped. Each parameter
                // carries the tapped text as Value and the group index as JobIndex, which is -1
                // unless the caller passes one.
                if (command != null) border.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = command,
                    CommandParameter = new CommandButtonModel()
                    {
                        View = fl,
                        JobIndex = groupIndex,
                        Value = textArr[i]
                    }
                });

                fl.Add(border);
            }

            // The validation entry and the visibility binding below apply to the outer border
            // returned here, not to the button row.
            b = GetBorderWithQuestionAndView(question, fl);

            if (isRequired) AddToProperValidationList(new RegularValidationModel()
            {
                View = b,
                RegularValidation = EnumRegularValidations.MultipleButtons
            });

            // The path is bound against the inherited binding context with no converter. An empty
            // path leaves the border's visibility unbound.
            if (bindVisibilityTo.Length > 0) b.SetBinding(VisualElement.IsVisibleProperty, bindVisibilityTo);

            return b;
        }

        /// <summary>
        /// Creates a view cell containing a question for a multiple button text representation of answers, each with an icon.
        /// Validation: a visible status of any button is enough to determine completeness.
        /// </summary>
        /// <param name="groupIndex">Used with Regular Equipment data</param>
        /// <param name="isRequired">Searches for value if true otherwise, doesn't add entry to validation array.</param>
        /// <returns>Produces a view cell with a question followed by multiple button answers.</returns>
        public Border CreateMultipleButtonTextWithIconsQuestion(string question, string[] textArr, ICommand command, string[] iconArr, Color[] iconColorsArr = null, 
            int groupIndex = -1, bool isRequired = true, string bindVisibilityTo = "")
        {
            FlexLayout fl = new()
            {
                StyleClass = CLASS_ButtonText
            };

            Border b;

            // When no colors are given, every icon takes the theme's icon-button color, read once.
            // For example, three answers produce a three-element array filled with that one color.
            if (iconColorsArr == null)
            {
                Color c = _themeService.GetIconButtonColor;
                iconColorsArr = new Color[textArr.Length];
                for (int i = 0; i < textArr.Length; i++) iconColorsArr[i] = c;
            }

            // iconArr, and iconColorsArr when the caller supplies it, must have at least as many
            // entries as textArr, because all three are indexed by the same i.
            for (int i = 0; i < textArr.Length; i++)
            {
                // Each label has two spans: the icon glyph plus a space, in the icon font and the
                // chosen color, and then the answer text in the label's own style.
                FormattedString fs = new();
                fs.Spans.Add(new Span()
                {
                    Text = iconArr[i] + " ",
                    FontFamily = "FontIcons",
                    TextColor = iconColorsArr[i]
                });
                fs.Spans.Add(new Span() { Text = textArr[i] });

                Label label = new()
                {
                    StyleClass = CLASS_ButtonText,
                    FormattedText = fs
                };

                // Each tap carries the shared FlexLayout, the group index and the answer text, the
                // same parameter shape as the plain text variant.
                TapGestureRecognizer tgr = new()
                {
                    Command = command,
                    CommandParameter = new CommandButtonModel()
                    {
                        View = fl,
                        JobIndex = groupIndex,
                        Value = textArr[i]
                    }
                };

                // These answer borders use the ButtonYesNo style, while their labels keep
                // ButtonText.
                Border border = new()
                {
                    StyleClass = CLASS_ButtonYesNo,
                    Content = label,
                    GestureRecognizers = { tgr }
                };

                fl.Add(border);
            }

            b = GetBorderWithQuestionAndView(question, fl);

            if (isRequired) AddToProperValidationList(new RegularValidationModel()
            {
                View = b,
                RegularValidation = EnumRegularValidations.MultipleButtons
            });

            if (bindVisibilityTo.Length > 0) b.SetBinding(VisualElement.IsVisibleProperty, bindVisibilityTo);

            return b;
        }

        /// <summary>
        /// Creates a view cell containing a question for a Yes or No (boolean) answer.
        /// Validation: a visible status of any button is enough to determine completeness.
        /// </summary>
        /// <param name="bindingColorTo">Current value to determine colorization of button.</param>
        /// <param name="isRequired">Searches for value is true otherwise, doesn't add entry to validation array.</param>
        /// <returns>Produces a view cell with a question followed by 'No' or 'Yes' button answers.</returns>
        public Border CreateYesNoButtonQuestion(string question, ICommand command, string bindingColorTo, 
            string[] optionsText, int groupIndex = -1, bool isRequired = true, string bindVisibilityTo = "", 
            IValueConverter converterVisibility = null)
        {
            FlexLayout fl = new()
            {
                StyleClass = CLASS_ButtonText
            };

            // A null optionsText falls back to No/Yes. The converter parameters below come from
            // OPTIONS_IntNoYes by the same index, so custom options are matched to BtnIntNo and
            // BtnIntYes by position: the first option gets BtnIntNo and the second gets BtnIntYes.
            if (optionsText == null) optionsText = OPTIONS_StringNoYes;

            Border b;
            for (int i = 0; i < optionsText.Length; i++)
            {
                // Span 0 is an icon slot in the white icon font with no text of its own, and span
                // 1 is the option text. The bindings below refer to the spans by these indexes.
                FormattedString fs = new();
                fs.Spans.Add(new Span() { FontFamily = "FontIcons", TextColor = Colors.White });
                fs.Spans.Add(new Span() { Text = optionsText[i] });

                Label label = new()
                {
                    StyleClass = CLASS_ButtonText,
                    FormattedText = fs
                };
                Border border = new()
                {
                    StyleClass = CLASS_ButtonYesNo,
                    Content = label
                };

                // Unlike the multi-answer variants, the parameter also names the bound property in
                // PropertyName, so the command receives both the tapped Value and the property it
                // belongs to.
                if (command != null) border.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = command,
                    CommandParameter = new CommandButtonModel()
                    {
                        Value = optionsText[i],
                        PropertyName = bindingColorTo,
                        JobIndex = groupIndex,
                        View = fl
                    }
                });

                // bindingColorTo must not be null, since its Length is read. When it is empty, the
                // buttons keep their style colors and the icon span stays empty.
                if (bindingColorTo.Length > 0)
                {
                    // All three bindings read the same property one way, each with this button's
                    // int as the converter parameter. The No and Yes buttons therefore receive the
                    // same value but different parameters, which is what lets their text color,
                    // icon and background differ.
                    label.FormattedText.Spans[1].SetBinding(Span.TextColorProperty, new Binding(bindingColorTo)
                    {
                        Mode = BindingMode.OneWay,
                        Converter = new ButtonYesNoTextColorConverter(),
                        ConverterParameter = OPTIONS_IntNoYes[i]
                    });
                    label.FormattedText.Spans[0].SetBinding(Span.TextProperty, new Binding(bindingColorTo)
                    {
                        Mode = BindingMode.OneWay,
                        Converter = new ButtonYesNoLabelIconShowConverter(),
                        ConverterParameter = OPTIONS_IntNoYes[i]
                    });

                    border.SetBinding(VisualElement.BackgroundColorProperty, new Binding(bindingColorTo)
                    {
                        Mode = BindingMode.OneWay,
                        Converter = new ButtonYesNoBgColorConverter(),
                        ConverterParameter = OPTIONS_IntNoYes[i]
                    });
                }

                fl.Add(border);
            }

            b = GetBorderWithQuestionAndView(question, fl);

            // Besides the visibility path, the entry stores the ComparingValue of a
            // CompareConverter used for visibility, or an empty string for any other converter or
            // none. That ComparingValue must be a string or null, or the explicit cast throws.
            if (isRequired) AddToProperValidationList(new RegularValidationModel()
            {
                View = b,
                RegularValidation = EnumRegularValidations.MultipleButtons,
                RequiredBtnYesProperty = bindVisibilityTo,
                CompareValue = converterVisibility is CompareConverter compareConverter
                    ? (string)compareConverter.ComparingValue
                    : string.Empty
            });

            // Visibility uses the same converter whose comparing value was stored in the
            // validation entry.
            if (bindVisibilityTo.Length > 0) b.SetBinding(VisualElement.IsVisibleProperty, bindVisibilityTo, 
                converter: converterVisibility);

            return b;
        }

        /// <summary>
        /// Creates a media element consisting of where to obtain said media [gallery|camera|video], and a upload requirement [label]
        /// </summary>
        /// <param name="commandAdd">Tapped gesture for the gallery and capture buttons</param>
        /// <param name="photoItems">Items currently in uploaded media</param>
        /// <param name="titleIconCode">UTF8 code with respect to the Fonts folder in the project.</param>
        /// <returns>Media border</returns>
        public Border CreateMediaButton(string question, string titleIconCode, string titleText, ICommand commandAdd, ICommand commandMediaEditTapped, 
            int mediaType, int csoNumber, IList<MediaItemViewModel> photoItems, bool isRequired, int groupIndex = -1, string bindVisibilityTo = "", 
            IValueConverter bindVisibilityToConverter = null, int minimumItemsRequired = 1)
        {
            Border parent = new()
            {
                StyleClass = CLASS_ButtonMedia
            };

            // Keeps only the items of this element's media type and job. The result is an array, so the
            // caller's list is neither changed nor tracked; items added later never show up in
            // this element.
            photoItems = photoItems.Where(x => x.MediaType == mediaType && x.MediaIndex == groupIndex).ToArray();

            // With neither command set, the element only displays media: there is no
            // gallery/capture row, and the title label gets a 10-unit margin instead.
            bool isReportOverviewOnly = commandAdd == null && commandMediaEditTapped == null;

            // An empty style class list leaves the display-only grid unstyled.
            Grid gridButtons = new()
            {
                StyleClass = isReportOverviewOnly ? [] : CLASS_ButtonMedia
            };

            Label innerLabel = GetMediaButtonLabel(titleIconCode, titleText, CLASS_ButtonMediaTitle);

            if (!isReportOverviewOnly)
            {
                // Two separate parameter objects let the add command tell gallery from camera by
                // MediaSource. Both point back at the outer media border and carry the media type
                // and group index.
                MediaItemViewModel galleryItem = new()
                {
                    MediaType = mediaType,
                    BorderMedia = parent,
                    MediaSource = EnumMediaSources.Gallery,
                    MediaIndex = groupIndex
                };
                MediaItemViewModel captureItem = new()
                {
                    MediaType = mediaType,
                    BorderMedia = parent,
                    MediaSource = EnumMediaSources.Camera,
                    MediaIndex = groupIndex
                };

                // For video elements, the capture button shows the video icon and Recorder. For
                // every other media type it shows the camera icon and Camera.
                Label buttonGallery = GetMediaButtonLabel("\ue90e", STRING_Gallery, CLASS_ButtonMedia);
                BoxView line = new()
                {
                    StyleClass = CLASS_SeperatorVertical
                };
                Label buttonCapture = GetMediaButtonLabel(mediaType == EnumReportMediaTypes.Video 
                    ? FONT_ICON_Video 
                    : "\ue910", 
                    mediaType == EnumReportMediaTypes.Video 
                    ? STRING_Recorder 
                    : STRING_Camera, 
                    CLASS_ButtonMedia);

                // If only commandMediaEditTapped is set, the gallery and capture buttons are shown
                // but do nothing when tapped.
                if (commandAdd != null)
                {
                    TapGestureRecognizer tgrMediaItemsSource = new()
                    {
                        Command = commandAdd,
                        CommandParameter = galleryItem
                    };

                    buttonGallery.GestureRecognizers.Add(tgrMediaItemsSource);

                    TapGestureRecognizer tgrCaptureItemSource = new()
                    {
                        Command = commandAdd,
                        CommandParameter = captureItem
                    };

                    buttonCapture.GestureRecognizers.Add(tgrCaptureItemSource);
                }

                // Lays the row out in three columns of row 0: gallery in column 0, the separator
                // in column 1 and capture in column 2.
                gridButtons.Add(buttonGallery);
                gridButtons.Add(line, 1, 0);
                gridButtons.Add(buttonCapture, 2, 0);
            }
            else
            {
                innerLabel.Margin = new(10);
            }

            parent.Content = new VerticalStackLayout()
            {
                Children = { innerLabel, gridButtons }
            };

            // The thumbnail row only holds items that are in the filtered array at build time.
            FlexLayout fl = new()
            {
                StyleClass = CLASS_ButtonMedia
            };

            // Each thumbnail taps with its own MediaItemViewModel as parameter. Its image source
            // is the full path the file service builds from the item's thumbnail file name.
            for (int i = 0; i < photoItems.Count; i++)
            {
                TapGestureRecognizer tgrMediaItemTap = new()
                {
                    Command = commandMediaEditTapped,
                    CommandParameter = photoItems[i]
                };

                Image image = new()
                {
                    StyleClass = CLASS_ImageInFlexbox,
                    Source = _fileService.GetFullPath(photoItems[i].FilenameThumb)
                };
                image.GestureRecognizers.Add(tgrMediaItemTap);

                fl.Children.Add(image);
            }

            // Records the thumbnail row under the same media type and group index that were used
            // for filtering.
            PhotoGalleries.Add(new()
            {
                MediaType = mediaType,
                MediaIndex = groupIndex,
                FlexLayout = fl
            });

            // The question label sits above the button border, which sits above the thumbnail row.
            Border b = GetBorderWithQuestionAndViews(question, [parent, fl]);

            // MinimumItemRequired defaults to 1. The visibility path is stored as well, but its
            // converter is used only by the binding below.
            if (isRequired) AddToProperValidationList(new RegularValidationModel()
            {
                View = b,
                RegularValidation = EnumRegularValidations.Media,
                MinimumItemRequired = minimumItemsRequired,
                RequiredBtnYesProperty = bindVisibilityTo
            });

            if (bindVisibilityTo.Length > 0) b.SetBinding(VisualElement.IsVisibleProperty,
                new Binding(bindVisibilityTo, converter: bindVisibilityToConverter));

            return b;
        }

        /// <summary>
        /// Supports the count and text button that increases count when tapped.
        /// </summary>
        public Border CreateSingleButtonCountWithText(string question, string bindingCount, string buttonText, 
            ICommand command, bool isRequired = true, string bindVisibilityTo = "", IValueConverter bindVisibilityToConverter = null)
        {
            // The first span starts out with the binding path as its text and is then bound to the
            // count. This relies on bindingCount being non-empty, because GetMediaButtonLabel adds
            // that span only then. Passing useIcon false gives the span FONTSIZE_ButtonText (20).
            Label label = GetMediaButtonLabel(bindingCount, buttonText, CLASS_ButtonMedia, false);
            label.FormattedText.Spans[0].SetBinding(Span.TextProperty, bindingCount);
            Border border = new()
            {
                StyleClass = CLASS_ButtonSingle,
                Content = label
            };

            // The tap parameter carries only the inner button border as View; there is no group
            // index or value.
            if (command != null) border.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = command,
                CommandParameter = new CommandButtonModel()
                {
                    View = border
                }
            });

            Border b = GetBorderWithQuestionAndView(question, border);

            // Registered under ButtonCount, the same kind CreateSingleButtonText uses.
            if (isRequired) AddToProperValidationList(new RegularValidationModel()
            {
                View = b,
                RegularValidation = EnumRegularValidations.ButtonCount
            });

            if (bindVisibilityTo.Length > 0) b.SetBinding(VisualElement.IsVisibleProperty, new Binding(bindVisibilityTo, converter: bindVisibilityToConverter));

            return b;
        }

        /// <summary>
        /// Supports the single button text with no count attribute.
        /// </summary>
        public Border CreateSingleButtonText(string question, int buttonCount, string buttonText, ICommand command, 
            bool isRequired = true, string bindVisibilityTo = "", IValueConverter bindVisibilityToConverter = null)
        {
            // The count here is fixed text converted once. For example, 3 gives a first span of "3
            // " at FONTSIZE_ButtonIcon, and no binding updates it afterwards. An int's text is
            // never empty, so the count span is always present.
            Label label = GetMediaButtonLabel(buttonCount.ToString(), buttonText, CLASS_ButtonMedia);
            Border border = new()
            {
                StyleClass = CLASS_ButtonSingle,
                Content = label
            };

            TapGestureRecognizer tgr = new()
            {
                Command = command,
                CommandParameter = new CommandButtonModel()
                {
                    View = border
                }
            };

            border.GestureRecognizers.Add(tgr);

            // Here the visibility binding is set before the validation entry is registered; unlike
            // the entry and editor methods, the entry does not store the visibility path.
            Border b = GetBorderWithQuestionAndView(question, border);

            if (bindVisibilityTo.Length > 0) b.SetBinding(VisualElement.IsVisibleProperty, 
                new Binding(bindVisibilityTo, converter: bindVisibilityToConverter));
            if (isRequired) AddToProperValidationList(new RegularValidationModel()
            {
                View = b,
                RegularValidation = EnumRegularValidations.ButtonCount
            });

            return b;
        }

        /// <summary>
        /// Supports a signature required validation object.
        /// </summary>
        /// <param name="mediaList">The media list for the binding as well as the model to send over to the signature page.</param>
        /// <param name="signatureType">Used to determine whether or not it's the tech or customer signature.</param>
        /// <returns>Signature request border</returns>
        public Border CreateSignatureRequest(string label, int signatureType, List<MediaItemViewModel> mediaList, ICommand commandSignature, bool isRequired = true)
        {
            // Reuses the first item with this signature type. If there is none, a new empty item
            // is appended to the caller's list, so after this call the list always holds one.
            MediaItemViewModel signature = mediaList.FirstOrDefault(x => x.MediaType == signatureType);
            if (signature == null)
            {
                signature = new()
                {
                    MediaType = signatureType
                };

                mediaList.Add(signature);
            }

            // An index path into ReportData.MediaList of the binding context. It reaches this item
            // only if that list is the one passed in and keeps the same order afterwards. For
            // example, an item appended to a list of 2 gives "ReportData.MediaList[2].Filename".
            string bindingFull = $"ReportData.MediaList"
                + $"[{mediaList.IndexOf(signature)}].Filename";

            Border request = new()
            {
                StyleClass = CLASS_ButtonWithIcon,
                Content = GetMediaButtonLabel("\ue90d", STRING_TapToSign, CLASS_ButtonMedia)
            };

            // Filename and JsonLines are read once, when the element is built, into a new view
            // model. BorderMedia points at the request border.
            if (commandSignature != null) request.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = commandSignature,
                CommandParameter = new MediaItemViewModel()
                {
                    Filename = signature.Filename,
                    BorderMedia = request,
                    MediaType = signatureType,
                    JsonLines = signature.JsonLines
                }
            });

            // The request and preview visibilities use the opposite converters on the same path:
            // the request shows on an empty file name, and the preview on a non-empty one.
            request.SetBinding(VisualElement.IsVisibleProperty, new Binding(bindingFull, 
                converter: new TrueIfStringIsEmptyConverter()));

            // The initial Source is replaced by the binding set on the next line.
            Image preview = new()
            {
                StyleClass = CLASS_SignaturePreview,
                Source = signature.Filename
            };

            preview.SetBinding(Image.SourceProperty, bindingFull);

            Border previewBorder = new()
            {
                StyleClass = CLASS_SignaturePreview,
                Content = preview
            };
            
            // The preview taps with its own parameter of the same shape, and it still names the
            // request border as BorderMedia.
            if (commandSignature != null) previewBorder.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = commandSignature,
                CommandParameter = new MediaItemViewModel()
                {
                    Filename = signature.Filename,
                    BorderMedia = request,
                    MediaType = signatureType,
                    JsonLines = signature.JsonLines
                }
            });

            previewBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding(bindingFull, 
                converter: new TrueIfStringIsNotEmptyConverter()));

            // Both views sit under the label, and validation targets the outer border rather than
            // either view.
            Border b = GetBorderWithQuestionAndViews(label, [request, previewBorder]);

            if (isRequired) AddToProperValidationList(new RegularValidationModel()
            {
                View = b,
                RegularValidation = EnumRegularValidations.Signature
            });

            return b;
        }

        /// <summary>
        /// Creates a border with a submit button, usually on the report overview page.
        /// </summary>
        public Border CreateVerifyReportButton(string bindingText, ICommand command)
        {
            // The label's text comes only from the binding. The tap passes no parameter, and this
            // button has no question label and no validation entry.
            Label label = new()
            {
                StyleClass = CLASS_Submit
            };
            label.SetBinding(Label.TextProperty, bindingText);

            Border border = new()
            {
                StyleClass = CLASS_Submit,
                Content = label
            };
            border.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = command
            });

            return border;
        }

        /// <summary>
        /// Entry element valid for strings and numbers.
        /// </summary>
        /// <param name="commandOnFocused">If not null sets value to false on validation array</param>
        /// <param name="isRequired">Searches for value is true otherwise, doesn't add entry to validation array.</param>
        /// <returns>QuestionBorderwith'Entry' wrapped in it</returns>
        public Border CreateQuestionEntry(string question, string entryTextBinding, bool isRequired = true, 
            ICommand commandOnFocused = null, string placeholder = "", TextAlignment horizontalTextAlignment = TextAlignment.Start, 
            Keyboard keyboard = null, string bindingVisibility = "", bool isVisible = true, bool isLargeText = false, 
            bool isReadOnly = false, IValueConverter convertVisibilty = null, int maxLength = 3900, bool isPassword = false,
            IValueConverter convertEntryText = null)
        {
            // Keyboard falls back to Keyboard.Default, and MaxLength defaults to 3900 characters.
            // isVisible hides only the entry; the question label stays visible.
            Entry entry = new()
            {
                StyleClass = CLASS_Entry,
                Placeholder = placeholder,
                HorizontalTextAlignment = horizontalTextAlignment,
                Keyboard = keyboard ?? Keyboard.Default,
                IsVisible = isVisible,
                IsReadOnly = isReadOnly,
                IsPassword = isPassword,
                MaxLength = maxLength
            };

            // With isLargeText, the font size follows the same text path through
            // FontSizeOnEmptyStringConverter, with 28 as the parameter.
            if (isLargeText) entry.SetBinding(Entry.FontSizeProperty, new Binding(entryTextBinding,
                    converter: new FontSizeOnEmptyStringConverter(), converterParameter: FONTSIZE_Large));

            // GetQuestionBorder does the text binding, validation entry, focus behavior and
            // visibility binding for the entry.
            return GetQuestionBorder(entry, entryTextBinding, bindingVisibility, question, commandOnFocused, 
                isRequired, convertVisibilty, convertEntryText);
        }

        /// <summary>
        /// Editor element valid for strings and numbers.
        /// </summary>
        /// <param name="commandOnFocused">If not null sets value to false on validation array</param>
        /// <param name="isRequired">Searches for value is true otherwise, doesn't add entry to validation array.</param>
        /// <returns>QuestionBorder with 'Editor' wrapped in it</returns>
        public Border CreateQuestionEditor(string question, string entryTextBinding, bool isRequired = true, 
            ICommand commandOnFocused = null, object bindingContext = null, string bindingVisibility = "", bool isVisible = true,
            IValueConverter convertVisibilty = null)
        {
            // Shows the bound text in a label. It can only be changed through commandOnFocused,
            // which receives the binding path, the given binding context, the outer border and the
            // question as the title. Without that command the label is not tappable.
            Label label = new()
            {
                StyleClass = CLASS_Entry,
                IsVisible = isVisible
            };
            label.SetBinding(Label.TextProperty, entryTextBinding);

            Border border = GetBorderWithQuestionAndView(question, label);

            if (commandOnFocused != null)
            {
                label.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = commandOnFocused,
                    CommandParameter = new FullEditorViewModel()
                    {
                        ReportBindingText = entryTextBinding,
                        BindingContext = bindingContext,
                        View = border,
                        TitleViewTitle = question
                    }
                });
            }

            // Stores the visibility path, as the entry does; the visibility converter is used only
            // by the binding below.
            if (isRequired) AddToProperValidationList(new RegularValidationModel()
            {
                View = border,
                RegularValidation = EnumRegularValidations.Editor,
                RequiredBtnYesProperty = bindingVisibility
            });

            if (bindingVisibility.Length > 0) border.SetBinding(VisualElement.IsVisibleProperty, bindingVisibility, converter: convertVisibilty);

            return border;
        }

        /// <summary>
        /// Editor element valid for strings and numbers.
        /// </summary>
        /// <returns>Information with a clickable title</returns>
        public Border CreateInfoEditorWithClickableTitle<T>(string title, string info, bool isReadOnly, string buttonText, string buttonIcon, ICommand command, T commandParameter)
        {
            #region title
            // The title is the given text followed by two spaces and an icon-font glyph. The whole
            // label is tappable with the given command and parameter.
            FormattedString fs = new();
            fs.Spans.Add(new Span()
            {
                Text = title
            });
            fs.Spans.Add(new Span()
            {
                Text = "  \ue92d",
                FontFamily = "FontIcons"
            });

            Label lbl = new()
            {
                StyleClass = CLASS_Summary,
                FormattedText = fs,
                GestureRecognizers = { new TapGestureRecognizer() { Command = command, CommandParameter = commandParameter } }
            };
            #endregion

            // The editor's text is set once from info with no binding. This element has no
            // question label and no validation entry.
            Editor edit = new()
            {
                StyleClass = CLASS_Entry,
                Text = info,
                IsReadOnly = isReadOnly
            };

            Border border = new()
            {
                StyleClass = CLASS_Entry,
                Content = new VerticalStackLayout()
                {
                    Children = { lbl, edit }
                }
            };

            return border;
        }

        /// <summary>
        /// Create a Border cell which hosts an entry field.
        /// </summary>
        /// <param name="entry">Actual element</param>
        /// <param name="entryTextBinding">Where to store response</param>
        /// <param name="question">Text explaining response</param>
        /// <param name="commandOnFocused">What to do when the Entry has focused</param>
        /// <param name="isRequired">Should or should not validate</param>
        /// <param name="bindingVisibility">Regulates element's visibility</param>
        /// <returns>Border with entry element inside</returns>
        Border GetQuestionBorder(InputView entry, string entryTextBinding, string bindingVisibility, string question, ICommand commandOnFocused,
            bool isRequired, IValueConverter convertVisibility, IValueConverter convertEntryText)
        {
            // Uses the converter when one is given and the plain path otherwise; both use
            // InputView.Text's default binding mode.
            if (convertEntryText != null) entry.SetBinding(InputView.TextProperty, new Binding(entryTextBinding, converter: convertEntryText));
            else entry.SetBinding(InputView.TextProperty, entryTextBinding);

            Border border = GetBorderWithQuestionAndView(question, entry);

            if (isRequired) AddToProperValidationList(new RegularValidationModel()
            {
                View = border,
                RegularValidation = EnumRegularValidations.Entry,
                RequiredBtnYesProperty = bindingVisibility
            });

            // Focusing the input sends the whole outer border to the command. By default that
            // command is ResetValidationOnView, so the view it receives is the same border that
            // was registered for validation.
            commandOnFocused ??= CommandResetValidation;

            entry.Behaviors.Add(new EventToCommandBehavior()
            {
                EventName = EVENT_Focused,
                Command = commandOnFocused,
                CommandParameter = border
            });

            // Binds visibility on the border, using the same path the validation entry already
            // stored.
            if (bindingVisibility.Length > 0) border.SetBinding(VisualElement.IsVisibleProperty, bindingVisibility, converter: convertVisibility);

            return border;
        }

        /// <summary>
        /// Warning Label
        /// </summary>
        public Label CreateWarningLabel(string text)
        {
            // Always visible, with no bindings.
            return GetBasicLabel(text, CLASS_Warning, true);
        }

        /// <summary>
        /// Reminder Label
        /// </summary>
        public Label CreateReminderLabel(string text, string bindingToVisibility = "", IValueConverter converterVisibleProperty = null, string bindingToText = "")
        {
            // text is only the starting text; a non-empty bindingToText replaces it through a
            // binding.
            Label label = GetBasicLabel(text, CLASS_Reminder, true);

            if (bindingToVisibility.Length > 0) label.SetBinding(VisualElement.IsVisibleProperty, new Binding(bindingToVisibility,
                converter: converterVisibleProperty));

            if (bindingToText.Length > 0) label.SetBinding(Label.TextProperty, bindingToText);

            return label;
        }

        /// <summary>
        /// DatePicker element valid for dates only.
        /// </summary>
        /// <param name="commandOnFocused">If not null sets value to false on validation array</param>
        /// <param name="isRequired">Searches for value is true otherwise, doesn't add entry to validation array.</param>
        /// <returns>QuestionBorder with 'DatePicker' wrapped in it</returns>
        public Border CreateDatePicker(string question, string bindTo, bool isRequired = true, ICommand commandOnFocused = null)
        {
            // The selectable range is one year either side of the service's creation moment.
            DatePicker datePicker = new()
            {
                MinimumDate = today.AddYears(-1),
                MaximumDate = today.AddYears(1),
            };
            datePicker.SetBinding(DatePicker.DateProperty, bindTo);

            Border border = GetBorderWithQuestionAndView(question, datePicker);

            // Uses the same default as entries: focusing resets validation on the outer border.
            commandOnFocused ??= CommandResetValidation;

            datePicker.Behaviors.Add(new EventToCommandBehavior()
            {
                EventName = EVENT_Focused,
                Command = commandOnFocused,
                CommandParameter = border
            });

            if (isRequired) AddToProperValidationList(new RegularValidationModel()
            {
                View = border,
                RegularValidation = EnumRegularValidations.StackLayoutDatePicker
            });

            return border;
        }

        /// <summary>
        /// DatePicker for a range of Dates, valid dates only.
        /// </summary>
        /// <param name="commandFocused">If not null sets value to false on validation array</param>
        /// <param name="commandUnfocused">If not null sets value to true on validation array</param>
        /// <param name="isRequired">Searches for value is true otherwise, doesn't add entry to validation array.</param>
        /// <returns>QuestionBorder with 'DatePicker' wrapped in it</returns>
        public Border CreateDatePickerRange(string question, string dtStartText, string dtEndText, string bindingDateStart, 
            string bindingDateEnd, ICommand commandFocused, ICommand commandUnfocused, bool isRequired = true)
        {
            #region elements
            // Both pickers use the one-year range of CreateDatePicker and are bound to separate
            // paths.
            DatePicker datePickerStart = new()
            {
                StyleClass = CLASS_DateRange,
                MinimumDate = today.AddYears(-1),
                MaximumDate = today.AddYears(1)
            };
            Label labelStart = new() // TextStart
            {
                StyleClass = CLASS_Question,
                Text = dtStartText
            };

            DatePicker datePickerEnd = new()
            {
                StyleClass = CLASS_DateRange,
                MinimumDate = today.AddYears(-1),
                MaximumDate = today.AddYears(1)
            };
            Label labelEnd = new() // TextEnd
            {
                StyleClass = CLASS_Question,
                Text = dtEndText
            };
            #endregion elements

            datePickerStart.SetBinding(DatePicker.DateProperty, bindingDateStart);
            datePickerEnd.SetBinding(DatePicker.DateProperty, bindingDateEnd);
            // Stack order under the question is start label, start picker, end label, end picker.
            Border border = GetBorderWithQuestionAndViews(question, [labelStart, datePickerStart, labelEnd, datePickerEnd]);

            commandFocused ??= CommandResetValidation;

            // Each picker gets its own behavior instance, and both send the outer border as the
            // parameter.
            datePickerStart.Behaviors.Add(CreateDateTimePickerFocusedEvent(commandFocused, border));
            datePickerEnd.Behaviors.Add(CreateDateTimePickerFocusedEvent(commandFocused, border));

            // Unlike the focus command, no default is applied: without commandUnfocused nothing
            // runs when a picker loses focus. The parameter is true for the start picker and false
            // for the end picker.
            if (commandUnfocused != null)
            {
                datePickerStart.Behaviors.Add(CreateDateTimePickerUnfocusedEvent(commandUnfocused, true));
                datePickerEnd.Behaviors.Add(CreateDateTimePickerUnfocusedEvent(commandUnfocused, false));
            }

            if (isRequired) AddToProperValidationList(new RegularValidationModel()
            {
                View = border,
                RegularValidation = EnumRegularValidations.DateRange
            });

            return border;
        }

        /// <summary>
        /// DatePicker element valid for Time of Day.
        /// </summary>
        /// <param name="isRequired">Searches for value is true otherwise, doesn't add entry to validation array.</param>
        /// <returns>QuestionBorder with 'DatePickerRange' wrapped in it</returns>
        public Border CreateDateTimePickerRange(string question, string bindingDateStart, string bindingTimeStart, bool isRequired = true)
        {
            // A narrower range than the other date pickers: three months either side of the
            // service's creation.
            DatePicker dtPicker = new()
            {
                // Range
                StyleClass = CLASS_DateTimeRange,
                MinimumDate = today.AddMonths(-3),
                MaximumDate = today.AddMonths(3),
            };
            dtPicker.SetBinding(DatePicker.DateProperty, bindingDateStart);

            // The time picker sets no limits and shares the DateTimeRange style.
            TimePicker tmPicker = new()
            {
                // Clock Time
                StyleClass = CLASS_DateTimeRange
            };
            tmPicker.SetBinding(TimePicker.TimeProperty, bindingTimeStart);

            Grid grid = new()
            {
                StyleClass = CLASS_DateTimeRange,
                Children = { dtPicker, tmPicker }
            };
            // Date goes in column 0 and time in column 1.
            grid.SetColumn(tmPicker, 1);

            Border border = GetBorderWithQuestionAndView(question, grid);

            // No focus behaviors are attached here, so focusing these pickers does not reset
            // validation.
            if (isRequired) AddToProperValidationList(new RegularValidationModel()
            {
                View = border,
                RegularValidation = EnumRegularValidations.DateTimeRange
            });

            return border;
        }

        /// <summary>
        /// Links a picker's Focused event to the command, with the question border as the
        /// parameter. The date range uses it for both of its pickers.
        /// </summary>
        static EventToCommandBehavior CreateDateTimePickerFocusedEvent(ICommand commandFocused, Border borderQ)
        {
            return new EventToCommandBehavior()
            {
                EventName = EVENT_Focused,
                Command = commandFocused,
                CommandParameter = borderQ
            };
        }

        /// <summary>
        /// Counterpart for Unfocused. The parameter is a bool that tells the command which end of
        /// the range lost focus.
        /// </summary>
        static EventToCommandBehavior CreateDateTimePickerUnfocusedEvent(ICommand commandUnfocused, bool isStart)
        {
            return new EventToCommandBehavior()
            {
                EventName = EVENT_Unfocused,
                Command = commandUnfocused,
                CommandParameter = isStart
            };
        }

        /// <summary>
        /// Akin to a dropdown but lower functionality. Select via text element rather than a tiny box.
        /// </summary>
        /// <param name="commandOnFocused">Handle on box focus</param>
        /// <param name="groupIndex">Which group index are we caring about here</param>
        /// <param name="isMultiSelect">Can or cannot be multi</param>
        /// <param name="placeholder">Placeholder message</param>
        /// <param name="isRequired">Searches for value is true otherwise, doesn't add entry to validation array.</param>
        /// <returns>QuestionBorder with two elements inside:
        /// 1. A label that shows the selected value when there is one.
        /// 2. A placeholder label that is shown while nothing is selected.</returns>
        public Border CreateTextPickerRequest(string question, string bindingTo, int pickerType, ICommand commandOnFocused, 
            int groupIndex = -1, bool isRequired = true, bool isMultiSelect = false, string placeholder = "Make a selection...", bool isLargeText = false)
        {
            // Shown through TrueIfStringIsNotEmptyConverter on the bound text. The placeholder
            // below uses TrueIfStringIsEmptyConverter on the same path.
            Label labelFilled = new()
            {
                StyleClass = CLASS_Entry
            };
            labelFilled.SetBinding(VisualElement.IsVisibleProperty, bindingTo, converter: new TrueIfStringIsNotEmptyConverter());

            if (isLargeText)
            {
                labelFilled.SetBinding(Label.FontSizeProperty, new Binding(bindingTo,
                    converter: new FontSizeOnEmptyStringConverter(), converterParameter: FONTSIZE_Large));
            }

            labelFilled.SetBinding(Label.TextProperty, bindingTo);
            if (commandOnFocused != null)
            {
                // The parameter carries the group index, picker type, multi-select flag and the
                // question as title, plus labelFilled as View.
                labelFilled.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = commandOnFocused,
                    CommandParameter = new CommandPickerModel()
                    {
                        Index = groupIndex,
                        View = labelFilled,
                        PickerType = pickerType,
                        Title = question,
                        IsMultiselect = isMultiSelect
                    }
                });
            }

            Label labelPlaceholder = new()
            {
                StyleClass = CLASS_PickerHolder,
                Text = placeholder
            };
            labelPlaceholder.SetBinding(VisualElement.IsVisibleProperty, bindingTo, converter: new TrueIfStringIsEmptyConverter());

            if (commandOnFocused != null)
            {
                // The placeholder's tap also passes labelFilled as View, not the placeholder, so
                // both taps name the same target. Each tap still gets its own CommandPickerModel
                // instance.
                labelPlaceholder.GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = commandOnFocused,
                    CommandParameter = new CommandPickerModel()
                    {
                        Index = groupIndex,
                        View = labelFilled,
                        PickerType = pickerType,
                        Title = question,
                        IsMultiselect = isMultiSelect
                    }
                });
            }

            Border border = GetBorderWithQuestionAndViews(question, [labelFilled, labelPlaceholder]);

            // IsPickerEquipmentType is true only when pickerType equals
            // EnumPickerTypes.EquipmentType.
            if (isRequired) AddToProperValidationList(new RegularValidationModel()
            {
                View = border,
                RegularValidation = EnumRegularValidations.EntryPicker,
                IsPickerEquipmentType = pickerType == EnumPickerTypes.EquipmentType
            });

            return border;
        }

        /// <summary>
        /// Native Picker element valid for String ONLY.
        /// </summary>
        /// <param name="isRequired">Searches for value is true otherwise, doesn't add entry to validation array.</param>
        /// <returns>QuestionBorder with 'Picker' wrapped in it</returns>
        public Border CreateNativeTextOnlyPicker(string question, string bindingTo, string[] itemsSource, 
            ICommand commandSelected = null, bool isRequired = true)
        {
            Picker picker = new()
            {
                ItemsSource = itemsSource
            };

            // The selection is bound to the path. itemsSource is assigned as given, as plain
            // strings.
            picker.SetBinding(Picker.SelectedItemProperty, bindingTo);

            // The behavior sets no CommandParameter, unlike the other focus and checkbox behaviors
            // in this class.
            if (commandSelected != null) picker.Behaviors.Add(new EventToCommandBehavior()
            {
                EventName = EVENT_SelectedIndexChanged,
                Command = commandSelected
            });

            Border border = GetBorderWithQuestionAndView(question, picker);

            if (isRequired) AddToProperValidationList(new RegularValidationModel()
            {
                View = border,
                RegularValidation = EnumRegularValidations.NativePicker
            });

            return border;
        }

        #region SECTIONS
        public Grid CreateSectionHeader(string text, bool isToggle = false, string bindVisibility = "", 
            int toggleType = EnumSectionTypeToggles.ShowHide, ICommand commandGroupVisibility = null, 
            string checkboxBinding = "", ICommand commandCheckbox = null)
        {
            Label labelTitle = GetBasicLabel(text, CLASS_Section);
            Grid grid = new()
            {
                StyleClass = CLASS_Section,
                Children = { labelTitle }
            };

            // Only toggle headers get a chevron, a shared tap and an optional checkbox. Otherwise
            // the grid holds just the title.
            if (isToggle)
            {
                #region tap events
                // One recognizer is added to both the chevron and the title, so tapping either one
                // sends the visibility path string itself to commandGroupVisibility.
                TapGestureRecognizer tap = new()
                {
                    Command = commandGroupVisibility,
                    CommandParameter = bindVisibility
                };

                Label chevron = new()
                {
                    StyleClass = CLASS_SectionChevron,
                    GestureRecognizers = { tap }
                };
                // The chevron's text follows the same bool path that the tap sends: true shows
                // ICON_ChevronDown and false shows ICON_ChevronRight.
                chevron.SetBinding(Label.TextProperty, bindVisibility, converter: new BoolToObjectConverter()
                {
                    TrueObject = ICON_ChevronDown,
                    FalseObject = ICON_ChevronRight
                });
                #endregion tap events

                labelTitle.GestureRecognizers.Add(tap);
                grid.Add(chevron);

                // The checkbox requires both the Checkbox toggle type and a non-empty binding
                // path. On CheckedChanged it sends that path string to commandCheckbox.
                if (toggleType == EnumSectionTypeToggles.Checkbox && checkboxBinding.Length > 0)
                {
                    CheckBox checkbox = new()
                    {
                        StyleClass = CLASS_Section
                    };
                    checkbox.SetBinding(CheckBox.IsCheckedProperty, checkboxBinding);

                    if (commandCheckbox != null) checkbox.Behaviors.Add(new EventToCommandBehavior()
                    {
                        EventName = EVENT_CheckedChanged,
                        Command = commandCheckbox,
                        CommandParameter = checkboxBinding
                    });

                    grid.Add(checkbox);
                }
            }

            return grid;
        }

        public Grid CreateSectionSubHeaderWithButton<T>(string text, string buttonText, string buttonIcon, 
            ICommand command, T commandParameter)
        {
            // The title stays in column 0 and the action button is moved to column 1.
            Label labelTitle = GetBasicLabel(text, CLASS_SectionButton);
            Border menuButton = CreateButtonWithIcon(buttonText, buttonIcon, command, commandParameter);
            Grid grid = new()
            {
                StyleClass = CLASS_SectionButton,
                Children = { labelTitle, menuButton }
            };
            grid.SetColumn(menuButton, 1);
            return grid;
        }

        public VerticalStackLayout CreateGroupStack(string bindSectionVisibility = "")
        {
            // An empty stack for a section's items. A non-empty path binds its visibility; an
            // empty one leaves it visible.
            VerticalStackLayout verticalStackLayout = new()
            {
                StyleClass = CLASS_Section
            };

            if (bindSectionVisibility.Length > 0) verticalStackLayout.SetBinding(VisualElement.IsVisibleProperty, 
                bindSectionVisibility);

            return verticalStackLayout;
        }
        #endregion SECTIONS

        /// <summary>
        /// Utlizes static string from Constants class to generate uniwue border
        /// and have validation service access the data and contents within.
        /// </summary>
        public Border GetBorderWithQuestionAndView(string question, View view)
        {
            // Single-view shorthand that wraps the view in a one-element array.
            return GetBorderWithQuestionAndViews(question, [view]);
        }

        #region SUPPORTING
        static Label GetBasicLabel(string text, string[] styleClass, bool isVisible = true)
        {
            return new Label()
            {
                Text = text,
                StyleClass = styleClass,
                IsVisible = isVisible
            };
        }

        /// <summary>
        /// An empty buttonCode yields only the text span. Otherwise the code plus a space comes
        /// first, in the icon font. For example, ("3", "Photos") gives the spans "3 " and "Photos",
        /// with the first at 16 when useIcon is true and at 20 otherwise.
        /// </summary>
        static Label GetMediaButtonLabel(string buttonCode, string buttonText, string[] styleClass, bool useIcon = true)
        {
            FormattedString fs = new();

            if (buttonCode.Length > 0) fs.Spans.Add(new Span()
            {
                Text = $"{buttonCode} ",
                FontSize = useIcon ? FONTSIZE_ButtonIcon : FONTSIZE_ButtonText,
                FontFamily = "FontIcons"
            });

            fs.Spans.Add(new Span()
            {
                Text = buttonText
            });

            return new Label()
            {
                FormattedText = fs,
                StyleClass = styleClass
            };
        }

        /// <summary>
        /// Utlizes static string from Constants class to generate uniwue border
        /// and have validation service access the data and contents within.
        /// </summary>
        static Border GetBorderWithQuestionAndViews(string question, View[] views)
        {
            // The question label always comes first, followed by the views in array order. The
            // stack is wrapped in an Entry-styled border, which the Create methods register for
            // validation.
            Label label = new() // Question
            {
                StyleClass = CLASS_Question,
                Text = question
            };
            VerticalStackLayout stack = new()
            {
                Children = { label }
            };

            for (int i = 0; i < views.Length; i++)
            {
                stack.Add(views[i]);
            }

            return new()
            {
                StyleClass = CLASS_Entry,
                Content = stack
            };
        }

        /// <summary>
        /// This button is for page level actions only.
        /// </summary>
        static Border CreateButtonWithIcon<T>(string buttonText, string buttonIcon, ICommand command, T commandParameter)
        {
            // Text label, then icon label, side by side. The whole border is tappable with a
            // parameter of caller-chosen type T.
            Label lbl = new()
            {
                StyleClass = CLASS_ActionButtonText,
                Text = buttonText
            };

            Label icon = new()
            {
                StyleClass = CLASS_ActionButtonIcon,
                Text = buttonIcon
            };

            Border border = new()
            {
                StyleClass = CLASS_ActionButton,
                Content = new HorizontalStackLayout()
                {
                    StyleClass = CLASS_ActionButton,
                    Children = { lbl, icon }
                }
            };
            border.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = command,
                CommandParameter = commandParameter
            });

            return border;
        }
        #endregion SUPPORTING

        /// <summary>
        /// Determines where to add Validation Model to.
        /// </summary>
        /// <param name="model">Model to add</param>
        void AddToProperValidationList(RegularValidationModel model)
        {
            // Compares the int property against the EnumValidationListTypes constants. There is no
            // default branch, so any other value adds nothing.
            switch (ValidationListType)
            {
                case EnumValidationListTypes.Report:
                    ValidationListReport.Validations.Add(model);
                    break;
                case EnumValidationListTypes.CalendarAddEvent:
                    ValidationListCalendarAddEvent.Validations.Add(model);
                    break;
                case EnumValidationListTypes.SiteEquipment:
                    ValidationListSiteEquipment.Validations.Add(model);
                    break;
            }
        }

        /// <summary>
        /// Builds a new Command on every read, wrapping ResetValidationOnView. It takes a View
        /// parameter, which the focus behaviors supply as the question border.
        /// </summary>
        ICommand CommandResetValidation => new Command<View>(_validationService.ResetValidationOnView);
    }
}
