// Stand-in for Unity's UnityEngine.ResourceManagement.AsyncOperations (AsyncOperationHandle<T>,
// AsyncOperationStatus): the handle of an Addressables load or instantiation, done on the frame after it starts
// (or at once through WaitForCompletion), yieldable in a coroutine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    public struct AsyncOperationHandle<TObject> : IEnumerator, IEquatable<AsyncOperationHandle<TObject>>
    {
        private readonly AddressableOperation<TObject> operation;

        internal AsyncOperationHandle(AddressableOperation<TObject> operation)
        {
            this.operation = operation;
        }

        internal AddressableOperation<TObject> Operation => operation;

        public TObject Result => Live.result;
        public AsyncOperationStatus Status => Live.status;
        public bool IsDone => Live.done;
        public Exception OperationException => Live.exception;

        // False for a default handle and once the handle has been released.
        public bool IsValid()
        {
            return operation != null && !operation.released;
        }

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => Live.AddCompleted(value);
            remove => Live.RemoveCompleted(value);
        }

        // Finishes the operation now, if it is not done yet, and gives its result.
        public TObject WaitForCompletion()
        {
            Live.Finish();
            return operation.result;
        }

        public bool Equals(AsyncOperationHandle<TObject> other)
        {
            return ReferenceEquals(operation, other.operation);
        }

        public override bool Equals(object obj)
        {
            return obj is AsyncOperationHandle<TObject> other && Equals(other);
        }

        public override int GetHashCode()
        {
            return operation == null ? 0 : operation.GetHashCode();
        }

        private AddressableOperation<TObject> Live
        {
            get
            {
                if (!IsValid())
                    throw new Exception("Attempting to use an invalid operation handle");
                return operation;
            }
        }

        // A coroutine that yields the handle waits until it is done.
        object IEnumerator.Current => null;

        bool IEnumerator.MoveNext()
        {
            return IsValid() && !operation.done;
        }

        void IEnumerator.Reset()
        {
        }
    }

    // The work behind a handle: a factory run once on the loop's thread, then the Completed callbacks.
    internal sealed class AddressableOperation<TObject>
    {
        private readonly Func<TObject> factory;
        private readonly List<Action<AsyncOperationHandle<TObject>>> completed = new List<Action<AsyncOperationHandle<TObject>>>();

        internal TObject result;
        internal AsyncOperationStatus status = AsyncOperationStatus.None;
        internal Exception exception;
        internal bool done;
        internal bool released;

        internal AddressableOperation(Func<TObject> factory)
        {
            this.factory = factory;
            PlayerLoop.Post(Finish);
        }

        internal void Finish()
        {
            if (done || released)
                return;
            try
            {
                result = factory();
                status = AsyncOperationStatus.Succeeded;
            }
            catch (Exception e)
            {
                exception = e;
                status = AsyncOperationStatus.Failed;
                Debug.LogError(e.Message);
            }
            done = true;
            Action<AsyncOperationHandle<TObject>>[] callbacks = completed.ToArray();
            completed.Clear();
            foreach (Action<AsyncOperationHandle<TObject>> callback in callbacks)
                callback(new AsyncOperationHandle<TObject>(this));
        }

        internal void AddCompleted(Action<AsyncOperationHandle<TObject>> callback)
        {
            if (callback == null)
                return;
            if (done)
                PlayerLoop.Post(() => { if (!released) callback(new AsyncOperationHandle<TObject>(this)); });
            else
                completed.Add(callback);
        }

        internal void RemoveCompleted(Action<AsyncOperationHandle<TObject>> callback)
        {
            completed.Remove(callback);
        }
    }
}

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    // Named in a `using` only; a namespace in another assembly exists only through a type in it.
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
    // Named in a `using` only; a namespace in another assembly exists only through a type in it.
    internal static class NamespaceMarker
    {
    }
}
