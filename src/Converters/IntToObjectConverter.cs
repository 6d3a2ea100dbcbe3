/*
 * Maps an int to one of two objects: a value equal to TrueValue gives TrueObject and any other
 * value gives FalseObject. For example, TrueValue 1 with input 2 gives FalseObject. The
 * non-generic class uses object as the type.
 */
using CommunityToolkit.Maui.Converters;
using System.Globalization;

namespace telbevo.Converters
{
    public class IntToObjectConverter : IntToObjectConverter<object>
    {
    }

    public class IntToObjectConverter<TObject> : BaseConverter<int, TObject>
    {
        public override TObject DefaultConvertReturnValue { get; set; }
        public override int DefaultConvertBackReturnValue { get; set; }
        public TObject TrueObject { get; set; }
        public TObject FalseObject { get; set; }
        public int TrueValue { get; set; }

        public override TObject ConvertFrom(int value, CultureInfo culture = null)
            => value == TrueValue ? TrueObject : FalseObject;
    }
}
