/*
 * Contract for building report and form input views in code. Most builders return a Border that
 * holds a question and its input. Labels serve notes, grids serve section headers, and a
 * VerticalStackLayout serves grouping. Data and visibility bindings are passed as property-path
 * strings that default to empty. ValidationListType is an int code next to three typed validation
 * lists.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Collections.Generic;
using System.Windows.Input;
using telbevo.Models;
using telbevo.ViewModels;

namespace telbevo.Services
{
    public interface IElementService
    {
        /// <summary>
        /// Its three values in EnumValidationListTypes share their names with the three list
        /// properties below.
        /// </summary>
        int ValidationListType { get; set; }
        RegularValidationReportModel ValidationListReport { get; }
        RegularValidationCalendarAddEventModel ValidationListCalendarAddEvent { get; }
        RegularValidationSiteEquipmentModel ValidationListSiteEquipment { get; }

        List<PhotoGalleryModel> PhotoGalleries { get; }

        Border CreateMultipleButtonTextQuestion(string question, string[] textArr, ICommand command = null, int groupIndex = -1, bool isRequired = true, string bindVisibilityTo = "");
        /// <summary>
        /// Unlike the plain text variant, this method has no default for command, so one must be
        /// passed; the same applies to the yes/no builder below.
        /// </summary>
        Border CreateMultipleButtonTextWithIconsQuestion(string question, string[] textArr, ICommand command, string[] iconArr, Color[] iconColorsArr = null, int groupIndex = -1, bool isRequired = true, string bindVisibilityTo = "");
        Border CreateYesNoButtonQuestion(string question, ICommand command, string bindingColorTo, string[] optionsText = null, int groupIndex = -1, bool isRequired = true, string bindVisibilityTo = "", IValueConverter converterVisibility = null);
        /// <summary>
        /// This is the only builder whose isRequired defaults to false. minimumItemsRequired
        /// defaults to 1. mediaType is an int code, and EnumReportMediaTypes holds such codes.
        /// </summary>
        Border CreateMediaButton(string question, string titleIconCode, string titleText, ICommand commandAdd, ICommand commandMediaEditTapped, int mediaType, int csoNumber, IList<MediaItemViewModel> photoItems, bool isRequired = false, int groupIndex = -1, string bindVisibilityTo = "", IValueConverter bindVisibilityToConverter = null, int minimumItemsRequired = 1);
        Border CreateSingleButtonCountWithText(string question, string bindingCount, string buttonText, ICommand command = null, bool isRequired = true, string bindVisibilityTo = "", IValueConverter bindVisibilityToConverter = null);
        /// <summary>
        /// signatureType is an int; EnumReportMediaTypes has SignatureEngineer 8 and
        /// SignatureCustomer 9.
        /// </summary>
        Border CreateSignatureRequest(string label, int signatureType, List<MediaItemViewModel> mediaList, ICommand commandSignature = null, bool isRequired = true);
        Border CreateVerifyReportButton(string bindingText, ICommand command);
        /// <summary>
        /// maxLength defaults to 3900. convertEntryText lets a converter such as
        /// StringToIntConverter sit between the text and its source.
        /// </summary>
        Border CreateQuestionEntry(string question, string entryTextBinding,bool isRequired = true, ICommand commandOnFocused = null,
            string placeholder = "", TextAlignment horizontalTextAlignment = TextAlignment.Start,  Keyboard keyboard = null,
            string bindingVisibility = "", bool isVisible = true, bool isLargeText = false, bool isReadOnly = false, IValueConverter convertVisibilty = null, int maxLength = 3900,
            bool isPassword = false, IValueConverter convertEntryText = null);
        Border CreateQuestionEditor(string question, string entryTextBinding, bool isRequired = true, ICommand commandOnFocused = null, object bindingContext = null, 
            string bindingVisibility = "", bool isVisible = true, IValueConverter convertVisibilty = null);
        /// <summary>
        /// command and commandParameter come as a pair, and T fixes the parameter's type.
        /// CreateSectionSubHeaderWithButton uses the same pairing.
        /// </summary>
        Border CreateInfoEditorWithClickableTitle<T>(string title, string info, bool isReadOnly, string buttonText, string buttonIcon, ICommand command, T commandParameter);
        Label CreateWarningLabel(string text);
        Label CreateReminderLabel(string text, string bindingToVisibility = "", IValueConverter converterVisibleProperty = null, string bindingToText = "");
        Border CreateDatePicker(string question, string bindTo, bool isRequired = true, ICommand commandOnFocused = null);
        /// <summary>
        /// Takes separate binding paths for the start and end dates, plus focus and unfocus
        /// commands. The time variant below binds only a start date and a start time.
        /// </summary>
        Border CreateDatePickerRange(string question, string dtStartText, string dtEndText, string bindingDateStart, string bindingDateEnd, ICommand commandFocused = null, ICommand commandUnfocused = null, bool isRequired = true);
        Border CreateDateTimePickerRange(string question, string bindingDateStart, string bindingTimeStart, bool isRequired = true);
        /// <summary>
        /// pickerType is an int code, as in EnumPickerTypes. isMultiSelect defaults to false.
        /// </summary>
        Border CreateTextPickerRequest(string question, string bindingTo, int pickerType, ICommand commandOnFocused = null, int groupIndex = -1, bool isRequired = true, bool isMultiSelect = false, string placeholder = "Make a selection...", bool isLargeText = false);
        /// <summary>
        /// Unlike the text picker, this one takes its choices directly as itemsSource.
        /// </summary>
        Border CreateNativeTextOnlyPicker(string question, string bindingTo, string[] itemsSource, ICommand commandSelected = null, bool isRequired = true);
        /// <summary>
        /// toggleType defaults to EnumSectionTypeToggles.ShowHide (1), and isToggle defaults to
        /// false.
        /// </summary>
        Grid CreateSectionHeader(string text, bool isToggle = false, string bindVisibility = "", int toggleType = Data.EnumSectionTypeToggles.ShowHide, ICommand commandGroupVisibility = null, string checkboxBinding = "", ICommand commandCheckbox = null);
        Grid CreateSectionSubHeaderWithButton<T>(string text, string buttonText, string buttonIcon, ICommand command, T commandParameter);        
        VerticalStackLayout CreateGroupStack(string bindSectionVisibility = "");
        Border GetBorderWithQuestionAndView(string question, View view);
    }
}
