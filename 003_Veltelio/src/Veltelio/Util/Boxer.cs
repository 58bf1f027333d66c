/*
 * Holds a value of T behind two transforms: the setter delegate runs on each assignment before the
 * value is stored, and the getter delegate runs on each read of the stored value.
 */
namespace Veltelio.Util
{
    public class Boxer<T>
    {
        public delegate T Transform(T input);

        private T _value;
        private readonly Transform _getter;
        private readonly Transform _setter;

        public Boxer(Transform getter, Transform setter)
        {
            _getter = getter;
            _setter = setter;
        }

        public Boxer(T value, Transform getter, Transform setter) : this(getter, setter)
        {
            _value = value;
        }

        public T Value
        {
            get => _getter(_value);
            set => _value = _setter(value);
        }
    }
}
