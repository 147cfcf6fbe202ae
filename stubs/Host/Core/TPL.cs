// Stand-in for the Atlas host's task helpers: an ordered task queue (CALBEREL.Atlas.TPL) and a swappable list.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CALBEREL.Atlas.TPL
{
    // Runs the queued work one after the other, in order; an async item ends before the next one starts.
    public class ATTaskQueueEx
    {
        private readonly object m_lock = new object();
        private Task m_tail = Task.CompletedTask;

        public ATTaskQueueEx(string a_name = null)
        {
            Name = a_name;
        }

        public string Name { get; }

        public Task<T> EnqueueFunc2<T>(Func<Task<T>> a_func)
        {
            lock (m_lock)
            {
                Task<T> task = m_tail.ContinueWith(t => a_func(), CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default).Unwrap();
                m_tail = task.ContinueWith(t => { }, TaskScheduler.Default);
                return task;
            }
        }

        public Task EnqueueFunc(Func<Task> a_func)
        {
            return EnqueueFunc2(async () =>
            {
                await a_func().ConfigureAwait(false);
                return true;
            });
        }

        public Task EnqueueAction(Action a_action)
        {
            return EnqueueFunc2(() =>
            {
                a_action();
                return Task.FromResult(true);
            });
        }
    }
}

namespace CALBEREL.Atlas
{
    // In namespace CALBEREL.Atlas: CallInfoService uses it without importing .TPL.
    public class ATThreadSafeList<T>
    {
        private List<T> m_list = new List<T>();

        public int Count
        {
            get { lock (this) return m_list.Count; }
        }

        public void Add(T a_item)
        {
            lock (this)
            {
                m_list.Add(a_item);
            }
        }

        public bool Remove(T a_item)
        {
            lock (this) return m_list.Remove(a_item);
        }

        // Puts a_new (or an empty list) in place and returns the items held so far.
        public List<T> Swap(List<T> a_new = null)
        {
            lock (this)
            {
                List<T> old = m_list;
                m_list = a_new ?? new List<T>();
                return old;
            }
        }
    }
}
