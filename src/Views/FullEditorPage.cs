/*
 * Shows a full-screen text editor bound to the view model's BindingContext at the path in
 * ReportBindingText. The editor is capped at 3900 characters, grows with its text inside a
 * ScrollView and takes focus once added to the page.
 */
using telbevo.Services;
using telbevo.ViewModels;

#nullable disable
namespace telbevo.Views;

public class FullEditorPage : BasePage<FullEditorViewModel>
{
  public FullEditorPage(IThemeService themeService) : base(themeService)
  {
  }

  protected override async Task BuildContentAsync()
  {
    Editor editor = new Editor()
    {
      FontSize = 18.0,
      MinimumHeightRequest = 200.0,
      MaxLength = 3900,
      Margin = new Thickness(20.0, 10.0, 20.0, 20.0),
      AutoSize = EditorAutoSizeOption.TextChanges,
      BindingContext = this.ViewModel.BindingContext
    };
    editor.SetBinding(Editor.TextProperty, this.ViewModel.ReportBindingText);
    await this.AddContentAsync(new ScrollView()
    {
      Content = editor
    });
    editor.Focus();
  }
}
