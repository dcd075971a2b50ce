/*
 * A no-argument Func in System; any use is a compile-time error.
 */
using System;

namespace System
{
    [Obsolete("Use Privobex.Func", true)]
    public delegate TResult Func<TResult>();
}
