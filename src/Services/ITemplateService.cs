/*
 * Builds a report form from a ReportViewModel. It returns the scroll view, the regular validation,
 * the special validations and the photo galleries together as one tuple. It also adds a
 * site-equipment section.
 */
using Microsoft.Maui.Controls;
using System.Collections.Generic;
using telbevo.Models;
using telbevo.ViewModels;

namespace telbevo.Services
{
    public interface ITemplateService
    {
        (ScrollView Scroll, RegularValidationReportModel Validation, List<SpecialValidationModel> SpecialValidations, List<PhotoGalleryModel> PhotoGalleries) LoadReport(ReportViewModel _reportModel);
        void CreateSiteEquipmentSection(ReportViewModel reportModel);
    }
}
