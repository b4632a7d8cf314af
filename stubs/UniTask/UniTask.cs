// Stands in for Cysharp's UniTask: task-likes and their builders, awaited on the engine stand-in's frame loop.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        Update = 8
    }

    /// <summary>The state that a UniTask shares with whoever completes it.</summary>
    public class UniTaskPromise
    {
        List<Action> continuations = new List<Action>();
        Exception error;
        internal object result;
        public bool IsCompleted { get; private set; }

        public void SetResult(object value = null) => Complete(value, null);

        public void SetException(Exception exception) => Complete(null, exception);

        void Complete(object value, Exception exception)
        {
            if (IsCompleted) return;
            result = value;
            error = exception;
            IsCompleted = true;
            var waiting = continuations;
            continuations = null;
            if (exception != null && waiting.Count == 0 && !(exception is OperationCanceledException)) Debug.LogException(exception);
            foreach (var continuation in waiting) continuation();
        }

        /// <summary>
        /// One promise accepts any number of continuations, and its result can be read again,
        /// unlike UniTask, where a task may be awaited only once.
        /// </summary>
        internal void OnCompleted(Action continuation)
        {
            if (IsCompleted) continuation();
            else continuations.Add(continuation);
        }

        internal object GetResult()
        {
            if (!IsCompleted) throw new InvalidOperationException("UniTask is not completed.");
            if (error != null) ExceptionRethrow(error);
            return result;
        }

        static void ExceptionRethrow(Exception e) => System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        internal readonly UniTaskPromise promise;

        internal UniTask(UniTaskPromise promise)
        {
            this.promise = promise;
        }

        public Awaiter GetAwaiter() => new Awaiter(promise);

        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var promise = new UniTaskPromise();
            Poll(promise, predicate, cancellationToken);
            return new UniTask(promise);
        }

        public static YieldAwaitable Yield() => new YieldAwaitable();

        /// <summary>Completes the promise on the frame loop once the predicate holds, or cancels it.</summary>
        internal static void Poll(UniTaskPromise promise, Func<bool> predicate, CancellationToken cancellationToken)
        {
            bool Step()
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    promise.SetException(new OperationCanceledException(cancellationToken));
                    return false;
                }
                bool done;
                try
                {
                    done = predicate();
                }
                catch (Exception e)
                {
                    promise.SetException(e);
                    return false;
                }
                if (done) promise.SetResult();
                return !done;
            }

            if (Step()) Engine.AddUpdater(Step);
        }

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTaskPromise promise;
            internal Awaiter(UniTaskPromise promise) { this.promise = promise; }
            public bool IsCompleted => promise == null || promise.IsCompleted;
            public void GetResult() => promise?.GetResult();
            public void OnCompleted(Action continuation) => promise.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => promise.OnCompleted(continuation);
        }

        public readonly struct YieldAwaitable
        {
            public Awaiter GetAwaiter() => new Awaiter();

            public readonly struct Awaiter : ICriticalNotifyCompletion
            {
                public bool IsCompleted => false;
                public void GetResult() { }
                public void OnCompleted(Action continuation) => Engine.AddUpdater(() => { continuation(); return false; });
                public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
            }
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        internal readonly UniTaskPromise promise;
        readonly T value;

        internal UniTask(UniTaskPromise promise, T value)
        {
            this.promise = promise;
            this.value = value;
        }

        public Awaiter GetAwaiter() => new Awaiter(promise, value);

        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly UniTaskPromise promise;
            readonly T value;
            internal Awaiter(UniTaskPromise promise, T value) { this.promise = promise; this.value = value; }
            public bool IsCompleted => promise == null || promise.IsCompleted;
            public T GetResult() => promise == null ? value : promise.GetResult() is T result ? result : default;
            public void OnCompleted(Action continuation) => promise.OnCompleted(continuation);
            public void UnsafeOnCompleted(Action continuation) => promise.OnCompleted(continuation);
        }
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget() { }
    }

    public static class UniTaskExtensions
    {
        public static void Forget(this UniTask task)
        {
            task.promise?.OnCompleted(() =>
            {
                try
                {
                    task.promise.GetResult();
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            });
        }
    }

    public static class UniTaskCancellationExtensions
    {
        public static CancellationToken GetCancellationTokenOnDestroy(this MonoBehaviour monoBehaviour)
        {
            if (monoBehaviour.destroyCancellation == null)
            {
                monoBehaviour.destroyCancellation = new CancellationTokenSource();
                if (monoBehaviour.destroyed) monoBehaviour.destroyCancellation.Cancel();
            }
            return monoBehaviour.destroyCancellation.Token;
        }
    }

    public static class UnityAsyncExtensions
    {
        public static AsyncOperationAwaiter GetAwaiter(this AsyncOperation asyncOperation) => new AsyncOperationAwaiter(asyncOperation);

        public readonly struct AsyncOperationAwaiter : ICriticalNotifyCompletion
        {
            readonly AsyncOperation operation;
            internal AsyncOperationAwaiter(AsyncOperation operation) { this.operation = operation; }
            public bool IsCompleted => operation.isDone;
            public void GetResult() { }
            public void OnCompleted(Action continuation)
            {
                var operation = this.operation;
                Engine.AddUpdater(() =>
                {
                    if (!operation.isDone) return true;
                    continuation();
                    return false;
                });
            }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    /// <summary>Shared by the three builders: boxes the state machine once and resumes it from awaiters.</summary>
    internal struct BuilderCore
    {
        internal UniTaskPromise promise;
        IAsyncStateMachine box;
        internal bool completedSynchronously;
        internal Exception syncError;
        internal object syncResult;

        internal void Await<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine, bool withPromise)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine
        {
            if (box == null)
            {
                if (withPromise && promise == null) promise = new UniTaskPromise();
                box = stateMachine;
                box.SetStateMachine(box);
            }
            awaiter.OnCompleted(box.MoveNext);
        }

        internal void SetStateMachine(IAsyncStateMachine stateMachine) => box = stateMachine;

        internal void Finish(object result, Exception error)
        {
            if (promise == null)
            {
                completedSynchronously = true;
                syncError = error;
                syncResult = result;
                return;
            }
            if (error != null) promise.SetException(error);
            else promise.SetResult(result);
        }

        internal UniTaskPromise Promise()
        {
            if (promise != null) return promise;
            if (completedSynchronously && syncError == null) return null;
            promise = new UniTaskPromise();
            if (completedSynchronously) promise.SetException(syncError);
            return promise;
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        BuilderCore core;
        public static AsyncUniTaskMethodBuilder Create() => default;
        public UniTask Task => new UniTask(core.Promise());
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) => core.SetStateMachine(stateMachine);
        public void SetResult() => core.Finish(null, null);
        public void SetException(Exception exception) => core.Finish(null, exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => core.Await(ref awaiter, ref stateMachine, true);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => core.Await(ref awaiter, ref stateMachine, true);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        BuilderCore core;
        public static AsyncUniTaskMethodBuilder<T> Create() => default;
        public UniTask<T> Task
        {
            get
            {
                var promise = core.Promise();
                return new UniTask<T>(promise, promise == null ? (T)core.syncResult : default);
            }
        }
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) => core.SetStateMachine(stateMachine);
        public void SetResult(T result) => core.Finish(result, null);
        public void SetException(Exception exception) => core.Finish(null, exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => core.Await(ref awaiter, ref stateMachine, true);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => core.Await(ref awaiter, ref stateMachine, true);
    }

    public struct AsyncUniTaskVoidMethodBuilder
    {
        BuilderCore core;
        public static AsyncUniTaskVoidMethodBuilder Create() => default;
        public UniTaskVoid Task => default;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => stateMachine.MoveNext();
        public void SetStateMachine(IAsyncStateMachine stateMachine) => core.SetStateMachine(stateMachine);
        public void SetResult() { }
        public void SetException(Exception exception)
        {
            if (!(exception is OperationCanceledException)) Debug.LogException(exception);
        }
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => core.Await(ref awaiter, ref stateMachine, false);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => core.Await(ref awaiter, ref stateMachine, false);
    }
}
