/*
 * Awaits a group of already created tasks together and attaches an optional result callback and
 * error handler to each one. The static ParallelTasks.Add overloads create a
 * ParallelTaskCollection, and further Add calls chain onto it. RunAsync wraps each entry in a
 * ParallelTask that awaits it and routes any failure. A failure goes to the task's own handler if
 * it has one; otherwise it escapes into Task.WhenAll, where the handler passed to RunAsync can
 * catch it or let it propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalleRio.Application.Utilities
{
    public class ParallelTasks
    {
        public static ParallelTaskCollection Add<T>(IEnumerable<Task<T>> tasks,
            Action<T> resultAction = default,
            Action<Exception> onError = default)
        {
            var collection = new ParallelTaskCollection();
            // ToList enumerates the sequence once, so a lazily built sequence creates its tasks
            // here.
            tasks.ToList().ForEach(i => collection.Add(i, resultAction, onError));
            return collection;
        }

        public static ParallelTaskCollection Add<T>(Task<T> task,
            Action<T> resultAction = default,
            Action<Exception> onError = default)
        {
            return new ParallelTaskCollection().Add(task, resultAction, onError);
        }

        public static ParallelTaskCollection Add(IEnumerable<Task> tasks,
            Action<Exception> onError = default)
        {
            var collection = new ParallelTaskCollection();
            tasks.ToList().ForEach(i => collection.Add(i, onError));
            return collection;
        }

        public static ParallelTaskCollection Add(Task task,
            Action<Exception> onError = default)
        {
            return new ParallelTaskCollection().Add(task, onError);
        }
    }

    public class ParallelTaskCollection
    {
        /// <summary>
        /// Entries remain after RunAsync, so a second call awaits the finished tasks again and
        /// reruns every result callback.
        /// </summary>
        private readonly List<IParallelTask> _tasks;

        internal ParallelTaskCollection()
        {
            _tasks = new List<IParallelTask> { };
        }

        public ParallelTaskCollection Add<T>(IEnumerable<Task<T>> tasks,
            Action<T> resultAction = default,
            Action<Exception> onError = default)
        {
            tasks.ToList().ForEach(i => Add(i, resultAction, onError));
            return this;
        }

        public ParallelTaskCollection Add<T>(Task<T> task,
            Action<T> resultAction = default,
            Action<Exception> onError = default)
        {
            _tasks.Add(new ParallelTask<T>(task, resultAction, onError));
            return this;
        }

        public ParallelTaskCollection Add(IEnumerable<Task> tasks,
            Action<Exception> onError = default)
        {
            tasks.ToList().ForEach(i => Add(i, onError));
            return this;
        }

        public ParallelTaskCollection Add(Task task,
            Action<Exception> onError = default)
        {
            _tasks.Add(new ParallelTask(task, onError));
            return this;
        }

        public async Task RunAsync( )
        {
            await RunAsync(default);
        }

        public async Task RunAsync(Action<Exception> onError)
        {
            try
            {
                // The collection does not start tasks, it only awaits them; WhenAll waits for
                // every entry, and when several fail, await rethrows only the first exception.
                await Task.WhenAll(_tasks.Select(i => i.RunAsync()));
            }
            catch (Exception e) when (onError.IsNotNull())
            {
                // GetBaseException passes on the innermost inner exception, not the wrapper.
                onError(e.GetBaseException());
            }
        }
    }


    internal class ParallelTask<T> : IParallelTask
    {
        private readonly Task<T> _task;
        private readonly Action<T> _resultAction;
        private readonly Action<Exception> _onError;

        public ParallelTask(Task<T> task, Action<T> resultAction, Action<Exception> onError)
        {
            _task = task;
            _resultAction = resultAction;
            _onError = onError;
        }

        public async Task RunAsync()
        {
            try
            {
                var result = await _task;
                // An exception thrown by the result callback is caught by the same handler as a
                // failure of the task.
                _resultAction?.Invoke(result);
            }
            catch (Exception e) when (_onError.IsNotNull())
            {
                _onError.Invoke(e.GetBaseException());
            }
        }
    }

    internal class ParallelTask : IParallelTask
    {
        private readonly Task _task;
        private readonly Action<Exception> _onError;

        public ParallelTask(Task task, Action<Exception> onError)
        {
            _task = task;
            _onError = onError;
        }

        public async Task RunAsync()
        {
            // Without a handler the catch filter is false, and the exception propagates to the
            // WhenAll in the collection.
            try
            {
                await _task;
            }
            catch (Exception e) when (_onError.IsNotNull())
            {
                _onError(e.GetBaseException());
            }
        }
    }
}
