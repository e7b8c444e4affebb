/*
 * Holds a value fixed in the constructor; implicit conversion to T yields that value, or
 * default(T) for a null wrapper.
 */
namespace Lorvara
{
    public class LoadOnceProperty<T>
    {
        private T mValue;

        public LoadOnceProperty(T arg)
        {
            mValue = arg;
        }
        public static implicit operator T(LoadOnceProperty<T> arg)
        {
            if (arg != null)
                return arg.mValue;

            return default(T);
        }
    }
}
