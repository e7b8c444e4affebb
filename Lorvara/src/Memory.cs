/*
 * Exchanges two value-type variables in place through their references.
 */
using System;

namespace Lorvara
{
    public static class Memory
    {
        public static void Swap<T>(ref T a, ref T b) where T: struct {
            var tmp = a;
            a = b;
            b = tmp;
        }
    }
}
