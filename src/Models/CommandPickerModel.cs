/*
 * Plain data holder for one picker entry, holding a type number, multiselect flag, title, optional
 * MAUI view and index, with no logic.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;

namespace telbevo.Models
{
    public class CommandPickerModel
    {
        public CommandPickerModel() { }
        /// <summary>
        /// Picker Type
        /// </summary>
        public int PickerType { get; set; }
        /// <summary>
        /// Allow Multiselect
        /// </summary>
        public bool IsMultiselect { get; set; }
        public string Title { get; set; } = string.Empty;
        /// <summary>
        /// Null until a view is assigned.
        /// </summary>
        public View? View { get; set; }
        public int Index { get; set; }

    }

}
