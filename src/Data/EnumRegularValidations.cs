/*
 * Integer codes, from 0 to 11, for the kind of input view a regular validation checks. They range
 * from entries and editors to media, date ranges, button groups, signatures and native pickers.
 */
namespace telbevo.Data
{
    internal static class EnumRegularValidations
    {
        internal const int Entry = 0;
        internal const int EntryPicker = 1;
        internal const int Editor = 2;
        internal const int Media = 3;
        internal const int StackLayoutDatePicker = 4;
        internal const int DateRange = 5;
        internal const int DateTimeRange = 6;
        internal const int MultipleButtons = 7;
        internal const int Signature = 8;
        internal const int ButtonCount = 9;
        internal const int EntryEmail = 10;
        internal const int NativePicker = 11;
    }
}
