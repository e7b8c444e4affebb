/*
 * Walks the current call stack to find the first frame whose declaring type does not match a given
 * type, and falls back to the outermost frame's type if none qualifies.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;

namespace Lorvara
{
    public static class Diagnostics
    {
        #region Public Static Methods
        public static Type GetCallingType(Type from)
            => GetCallingType(from, false);
        public static Type GetCallingType(Type from, Boolean matchExact)
        {
            var st = new StackTrace(false);
            // The starting frame comes from Bypass, which is given a test for frames declared by
            // Extension and the same type test the loop below uses.
            var offset = st.FrameCount.Bypass(st.FrameCount.Bypass(x => st.GetFrame(x).GetMethod().DeclaringType == typeof(Extension)),
                                               x => st.GetFrame(x).GetMethod().DeclaringType.Cast(y => matchExact || y.IsAbstract ? from != y : !from.IsAssignableFrom(y)));

            for (var i = offset; i < st.FrameCount; i++)
            {
                var declaring = st.GetFrame(i).GetMethod().DeclaringType;
                // The conditional binds more loosely than ||. When matchExact is set or the
                // frame's type is abstract, only a different type counts; otherwise any type not
                // assignable to from counts.
                if (matchExact || declaring.IsAbstract ? from != declaring : !from.IsAssignableFrom(declaring))
                    return declaring;
            }
            return st.GetFrame(st.FrameCount - 1).GetMethod().DeclaringType;
        }
        #endregion
    }
}
