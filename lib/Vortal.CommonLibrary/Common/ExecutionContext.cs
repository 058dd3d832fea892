using System;

namespace Vortal.CommonLibrary.Common
{
    /// <summary>
    /// The unit of execution (an MVC request, a service call) that every log written inside it shares.
    /// One context at most per thread.
    /// </summary>
    public sealed class ExecutionContext : IDisposable
    {
        [ThreadStatic]
        private static ExecutionContext _current;

        public ExecutionContext() : this(Guid.NewGuid())
        {
        }

        public ExecutionContext(Guid uniqueId)
        {
            if (uniqueId == Guid.Empty)
                throw new ArgumentException("An execution context needs a unique id.", nameof(uniqueId));
            if (_current != null)
                throw new InvalidOperationException("This thread already runs in an execution context.");
            UniqueId = uniqueId;
            _current = this;
        }

        public static ExecutionContext CurrentContext
        {
            get { return _current; }
        }

        public static bool HasContext
        {
            get { return _current != null; }
        }

        public Guid UniqueId { get; }

        public void Dispose()
        {
            if (_current == this)
                _current = null;
        }
    }
}
