// Stand-in for UniRx: ObserveOnMainThread on the real System.Reactive.
using System;
using System.Reactive.Linq;
using UnityEngine;

namespace UniRx
{
    public static class ObservableExtensions
    {
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) => source.ObserveOn(MainThreadContext.Instance);
    }
}
