// Stand-in for UniRx: the one-shot timer on game time that the game subscribes to.
using System;
using UnityEngine;

namespace UniRx
{
    public static class Observable
    {
        public static TimerObservable Timer(TimeSpan dueTime) => new TimerObservable((float)dueTime.TotalSeconds);
    }

    public class TimerObservable
    {
        readonly float dueTime;
        internal TimerObservable(float dueTime) => this.dueTime = dueTime;
        public IDisposable Subscribe(Action<long> onNext) => new Subscription(dueTime, onNext);
    }

    class Subscription : IDisposable
    {
        internal Component owner;
        bool disposed;

        internal Subscription(float left, Action<long> onNext)
        {
            Engine.tickers.Add(() => {
                // Gone with its owner's object.
                if(disposed || !(owner is null) && owner == null){
                    return false;
                }
                left -= Time.deltaTime;
                if(left > 0.0001f){
                    return true;
                }
                onNext(0L);
                return false;
            });
        }

        public void Dispose() => disposed = true;
    }

    public static class DisposableExtensions
    {
        public static IDisposable AddTo(this IDisposable disposable, Component gameObjectComponent)
        {
            ((Subscription)disposable).owner = gameObjectComponent;
            return disposable;
        }
    }
}
