/*
 * Names three injection modes, in declaration order, starting at zero.
 */
#nullable enable
using DorneBex.Mvvm;

using System.Collections.Concurrent;
using System.Linq.Expressions;

namespace DorneBex.Core;

internal enum InjectAs
{
    Transient,
    Singleton,
    ForwardSingleton,
}
