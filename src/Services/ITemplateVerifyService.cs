/*
 * Builds a report's verify view, returning only the ScrollView.
 */
using Microsoft.Maui.Controls;
using telbevo.ViewModels;

namespace telbevo.Services
{
    public interface ITemplateVerifyService
    {
        ScrollView LoadReport(ReportViewModel _reportModel);
    }
}
