// Stand-in for Xbox LIVE's asynchronous calls (Begin/End pairs): each finishes at the next GamerServicesComponent update, or at its End call.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices
{
    internal sealed class AsyncOperation : IAsyncResult
    {
        private static readonly List<AsyncOperation> _pending = new List<AsyncOperation>();

        private readonly Func<object> _work;
        private readonly AsyncCallback _callback;
        private object _result;
        private Exception _error;

        internal AsyncOperation(Func<object> work, AsyncCallback callback, object asyncState)
        {
            _work = work;
            _callback = callback;
            AsyncState = asyncState;
            _pending.Add(this);
        }

        public object AsyncState { get; private set; }

        public WaitHandle AsyncWaitHandle
        {
            // Each get gives a new handle, set only if the operation had already completed;
            // completion later does not set it.
            get { return new ManualResetEvent(IsCompleted); }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted { get; private set; }

        /// <summary>
        /// Finishes every operation begun before this call, in order, and runs its callback.
        /// </summary>
        internal static void UpdateAll()
        {
            foreach (AsyncOperation operation in _pending.ToArray())
            {
                operation.Complete();
            }
        }

        /// <summary>
        /// Runs the work on the calling thread if no update has yet; XNA's End calls wait for the
        /// operation instead.
        /// </summary>
        internal static object End(IAsyncResult result)
        {
            AsyncOperation operation = (AsyncOperation)result;
            operation.Complete();
            if (operation._error != null)
            {
                throw operation._error;
            }
            return operation._result;
        }

        private void Complete()
        {
            if (IsCompleted)
            {
                return;
            }
            _pending.Remove(this);
            try
            {
                _result = _work();
            }
            catch (Exception e)
            {
                _error = e;
            }
            IsCompleted = true;
            if (_callback != null)
            {
                _callback(this);
            }
        }
    }
}
