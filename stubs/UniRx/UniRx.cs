// Stand-in for UniRx, a small working one: ReactiveProperty<T> (and IntReactiveProperty) tells each
// subscriber its current value at once, then every change of it; disposing the subscription stops
// that. Subscribe(Action<T>) is the extension the scripts call.
using System;
using System.Collections.Generic;

namespace UniRx
{
    /// <summary>
    /// Unlike UniRx, this class has no Dispose, so no subscriber is ever sent OnCompleted.
    /// </summary>
    public class ReactiveProperty<T> : IObservable<T>
    {
        /// <summary>
        /// This field is private without [SerializeField], so Unity does not save it; UniRx
        /// serializes the value, so an IntReactiveProperty keeps it in the Inspector.
        /// </summary>
        T value;
        [NonSerialized]
        readonly List<IObserver<T>> observers = new List<IObserver<T>>();

        public ReactiveProperty()
        {
        }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
        }

        public T Value
        {
            get { return value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                foreach (var o in observers.ToArray()) o.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            observers.Add(observer);
            observer.OnNext(value);
            return new Subscription(() => observers.Remove(observer));
        }

        sealed class Subscription : IDisposable
        {
            Action dispose;

            public Subscription(Action dispose)
            {
                this.dispose = dispose;
            }

            public void Dispose()
            {
                dispose?.Invoke();
                dispose = null;
            }
        }
    }

    [Serializable]
    public class IntReactiveProperty : ReactiveProperty<int>
    {
        public IntReactiveProperty()
        {
        }

        public IntReactiveProperty(int initialValue) : base(initialValue)
        {
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return source.Subscribe(new ActionObserver<T>(onNext));
        }

        sealed class ActionObserver<T> : IObserver<T>
        {
            readonly Action<T> onNext;

            public ActionObserver(Action<T> onNext)
            {
                this.onNext = onNext;
            }

            public void OnNext(T value)
            {
                onNext(value);
            }

            public void OnError(Exception error)
            {
                throw error;
            }

            public void OnCompleted()
            {
            }
        }
    }
}
