/*
 * Marks views as failed or resets them, and checks a list of regular validations against a view
 * model. It also highlights the selected text in a FlexLayout, validates email views, and resolves
 * a property name to its owning object and PropertyInfo.
 */
using Microsoft.Maui.Controls;
using System.Collections.Generic;
using System.Reflection;
using telbevo.Models;
using telbevo.ViewModels;

namespace telbevo.Services
{
    public interface IValidationService
    {
        void ApplyFailedValidationOnView(View view, string message = "");
        void ResetValidationOnView(View view);
        bool CheckRegularValidation(List<RegularValidationModel> validationViewList, BaseViewModel viewModel);
        void ApplyMultipleButtonsSelectedVisual(FlexLayout flex, string selectedText);
        bool ValidateEmail(View view);
        (object, PropertyInfo) GetCurrentObjectAndPropertyInfo(string propertyName, BaseViewModel viewModel);
    }
}
