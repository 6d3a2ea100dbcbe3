/*
 * Messenger message types. Each sealed class wraps one value (a string, an int, a Border or a
 * media item view model) through ValueChangedMessage. Recipients register by message type, so two
 * messages carrying the same string type still reach different handlers.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;
using Microsoft.Maui.Controls;
using telbevo.ViewModels;
namespace telbevo.Models;

public sealed class CheckDownloadableReportsMessage(string value) : ValueChangedMessage<string>(value) { }

public sealed class ReportSubmitMessage(string value) : ValueChangedMessage<string>(value) { }

public sealed class FocusedOnEditorMessage(Border value) : ValueChangedMessage<Border>(value) {}

public sealed class MenuMessage(int value) : ValueChangedMessage<int>(value) {}

public sealed class OnResumeMessage(string value) : ValueChangedMessage<string>(value) { }

public sealed class ReportMediaAddMessage(MediaItemViewModel value) : ValueChangedMessage<MediaItemViewModel>(value) { }
