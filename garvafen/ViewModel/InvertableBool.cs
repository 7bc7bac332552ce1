/*
 * A bool that a view can bind either way round: Value is the flag, Invert its negation. It
 * converts implicitly to and from bool, so view models store a plain bool and expose this type.
 */
namespace garvafen.ViewModel
{
    public class InvertableBool
    {
        private readonly bool _value;

        public InvertableBool(bool value)
        {
            _value = value;
        }

        public bool Value
        {
            get { return _value; }
        }

        public bool Invert
        {
            get { return !_value; }
        }

        public static implicit operator InvertableBool(bool value)
        {
            return new InvertableBool(value);
        }

        public static implicit operator bool(InvertableBool value)
        {
            return value._value;
        }
    }
}
