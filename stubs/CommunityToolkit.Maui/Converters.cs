// Stand-in for CommunityToolkit.Maui's converters: the ones the app uses.
using System.Globalization;

namespace CommunityToolkit.Maui.Converters
{
    /// <summary>Typed one-way base converter: values that are not a TFrom give the default.</summary>
    public abstract class BaseConverter<TFrom, TTo> : IValueConverter
    {
        public abstract TTo DefaultConvertReturnValue { get; set; }
        public abstract TFrom DefaultConvertBackReturnValue { get; set; }

        public abstract TTo ConvertFrom(TFrom value, CultureInfo? culture = null);

        public virtual TFrom ConvertBackTo(TTo value, CultureInfo? culture = null) => DefaultConvertBackReturnValue;

        /// <summary>
        /// Here, a value that is not a TFrom quietly gives DefaultConvertReturnValue. The toolkit's
        /// BaseConverter throws for such a value unless exceptions in converters are suppressed
        /// through the toolkit's options.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is TFrom from ? ConvertFrom(from, culture) : DefaultConvertReturnValue;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is TTo to ? ConvertBackTo(to, culture) : DefaultConvertBackReturnValue;
    }

    /// <summary>True/FalseObject for a bool value.</summary>
    public class BoolToObjectConverter : IValueConverter
    {
        public object? TrueObject { get; set; }
        public object? FalseObject { get; set; }

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is true ? TrueObject : FalseObject;

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => Equals(value, TrueObject);
    }

    /// <summary>Compares the value with ComparingValue; gives a bool, or True/FalseObject when set.</summary>
    public class CompareConverter : IValueConverter
    {
        public enum OperatorType { NotEqual, Smaller, SmallerOrEqual, Equal, Greater, GreaterOrEqual }

        public object? ComparingValue { get; set; }
        public OperatorType ComparisonOperator { get; set; }
        public object? TrueObject { get; set; }
        public object? FalseObject { get; set; }

        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            // A value that is not IComparable, or not of ComparingValue's type, is only tested
            // with Equals here. When it differs, Smaller, SmallerOrEqual, Greater and
            // GreaterOrEqual all give false and NotEqual gives true. The toolkit's
            // CompareConverter throws for a value that is not IComparable.
            var order = value is IComparable comparable && ComparingValue != null && value.GetType() == ComparingValue.GetType()
                ? comparable.CompareTo(ComparingValue)
                : Equals(value, ComparingValue) ? 0 : int.MinValue;
            var result = ComparisonOperator switch
            {
                OperatorType.Equal => order == 0,
                OperatorType.NotEqual => order != 0,
                OperatorType.Smaller => order != int.MinValue && order < 0,
                OperatorType.SmallerOrEqual => order != int.MinValue && order <= 0,
                OperatorType.Greater => order > 0,
                _ => order >= 0,
            };
            if (TrueObject == null && FalseObject == null)
                return result;
            var chosen = result ? TrueObject : FalseObject;
            // A colour given for a Brush target is painted as a solid brush.
            return chosen is Color color && typeof(Brush).IsAssignableFrom(targetType) ? new SolidColorBrush(color) : chosen;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

    /// <summary>True when the value equals the converter parameter.</summary>
    public class IsEqualConverter : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => Equals(value, parameter);

        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
