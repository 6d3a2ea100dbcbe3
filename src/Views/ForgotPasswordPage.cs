/*
 * Lets a user request a password-reset email. BuildContentAsync places an email entry above an
 * info label bound to LabelInfo. Tapping the title icon runs ExecuteTitleIconTappedAsync, which
 * validates the entry, posts the trimmed email as JSON to the reset endpoint on a worker thread
 * and, on a 200 reply, replaces the info text with success guidance and hides the title icon.
 * PreContentBuiltAsync resets the email, icon and status flags each time the page is shown.
 */
using System.Net;
using System.Text;
using telbevo.Data;
using telbevo.Helpers;
using telbevo.Models;
using telbevo.Services;
using telbevo.ViewModels;

#nullable disable
namespace telbevo.Views;

public class ForgotPasswordPage : BasePage<ForgotPasswordViewModel>
{
  private readonly IElementService _elementService;
  private readonly IJsonService _jsonService;
  private readonly IRestService _restService;
  private readonly IValidationService _validationService;
  private const string STRING_Success = "Success!";
  private const string STRING_CheckEmail = "Please check your email and follow the instructions.";
  private const string STRING_NoEmail = "If you do not get an email, please ensure you have been registered.";
  private const string STRING_EnterEmail = "Enter your email for password reset";
  private const string STRING_Authenticating = "Authenticating...";
  private const string API_PasswordReset = "Common/ForgotPassword/";
  private const string TITLEVIEW_Title = "Please insert your email above, then click [Submit].\n\nAn email with a link to create a new password will be sent to your registered email address.";

  public ForgotPasswordPage(
    IElementService elementService,
    IJsonService jsonService,
    IRestService restService,
    IThemeService themeService,
    IValidationService validationService)
    : base(themeService)
  {
    this._elementService = elementService;
    this._jsonService = jsonService;
    this._restService = restService;
    this._validationService = validationService;
  }

  protected override Task PreContentBuiltAsync(IDictionary<string, object> query)
  {
    this.ViewModel.Email = string.Empty;
    this.ViewModel.TitleViewIconVisible = true;
    this.ViewModel.StatusActivityVisible = false;
    this.ViewModel.StatusMessageVisible = false;
    // Restored each time the page is shown, replacing the success text.
    this.ViewModel.LabelInfo = TITLEVIEW_Title;
    return Task.CompletedTask;
  }

  protected override async Task BuildContentAsync()
  {
    Label labelInfo = new Label();
    labelInfo.SetBinding(Label.TextProperty, "LabelInfo");
    VerticalStackLayout stackLayout = new VerticalStackLayout() { Spacing = 20.0 };
    stackLayout.Children.Add(this._elementService.CreateQuestionEntry(STRING_EnterEmail, "Email", horizontalTextAlignment: TextAlignment.Center));
    stackLayout.Children.Add(labelInfo);
    await this.AddContentAsync(new ScrollView()
    {
      StyleClass = Constants.CLASS_Default,
      Content = stackLayout
    });
  }

  protected override async Task ExecuteTitleIconTappedAsync()
  {
    // Reaches the email Border through the visual tree: the page Content is a Grid whose third
    // child is the ScrollView added in BuildContentAsync, and the entry is the first child of its
    // stack layout. Changing either layout breaks these casts.
    Border borderEmail = (Border) ((VerticalStackLayout) ((ScrollView) ((Grid) this.Content).Children[2]).Content).Children[0];
    if (!BusyHelper.IsBusy())
    {
      // An email under four characters or one that fails validation marks the entry invalid and
      // sends nothing.
      if (this.ViewModel.Email.Length < 4 || !this._validationService.ValidateEmail(borderEmail))
        this._validationService.ApplyFailedValidationOnView(borderEmail, "Invalid Email Entered");
      else if (this._validationService.ValidateEmail(borderEmail))
      {
        await this.ShowStatusAsync(STRING_Authenticating);
        bool success = false;
        CommonValModel model = new CommonValModel { Val = ViewModel.Email.Trim() };
        await Task.Run(async () =>
        {
          try
          {
            string json = this._jsonService.TrySerializeModel<CommonValModel>(model);
            HttpResponseMessage response = await this._restService.PostResponseAsync(API_PasswordReset, json, false);
            // Only a 200 reply counts; any other status or an exception leaves success false, so
            // the connection error message below is shown.
            if (response.StatusCode == HttpStatusCode.OK)
            {
              success = response.IsSuccessStatusCode;
              // This runs inside Task.Run, so the alert goes through the main-thread helper.
              this.CallDisplayAlertFromMainThread(STRING_Success, STRING_CheckEmail, "Ok");
              StringBuilder stringBuilder = new StringBuilder();
              stringBuilder.Append(STRING_Success);
              stringBuilder.Append(Environment.NewLine);
              stringBuilder.Append(STRING_CheckEmail);
              stringBuilder.Append(Environment.NewLine);
              stringBuilder.Append(Environment.NewLine);
              stringBuilder.Append(STRING_NoEmail);
              this.ViewModel.LabelInfo = stringBuilder.ToString();
              // success is true here, so the title icon is hidden and the request cannot be sent
              // again until the page is shown anew.
              this.ViewModel.TitleViewIconVisible = !success;
              await this.UpdateStatusPopupForDismisalAsync("Success");
            }
          }
          catch
          {
          }
        });
        if (!success)
          await this.UpdateStatusPopupForDismisalAsync("Unable to connect to server. Save your work, and try again.");
      }
      // Only the tap that set busy clears it; a tap while a request runs leaves it set.
      BusyHelper.IsNotBusyNow();
    }
    ((VerticalStackLayout) borderEmail.Content).Children[1].Unfocus();
  }
}
