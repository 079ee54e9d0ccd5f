/*
 * Stand-in for the phone platform's main (UI) thread: one thread that runs queued actions in
 * order, with a SynchronizationContext so that awaits in UI code come back to it. After each action
 * the AfterEach hook runs (the host uses it to send page appearing and disappearing events).
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Host
{
    public class MainThreadDispatcher : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private readonly Thread _thread;
        private long _lastActivity = Stopwatch.GetTimestamp();
        private int _running;

        public MainThreadDispatcher()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = "Host main thread" };
            _thread.Start();
        }

        /// <summary>Runs after each queued action, on the main thread.</summary>
        public Action AfterEach { get; set; }

        /// <summary>Exceptions thrown by queued actions, which a phone would report as crashes.</summary>
        public List<Exception> Errors { get; } = new List<Exception>();

        public bool IsMainThread => Thread.CurrentThread == _thread;

        public void BeginInvoke(Action action)
        {
            Interlocked.Exchange(ref _lastActivity, Stopwatch.GetTimestamp());
            _queue.Add(action);
        }

        public override void Post(SendOrPostCallback d, object state) => BeginInvoke(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the function on the main thread and returns its result or rethrows its error.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
            {
                return func();
            }
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                BeginInvoke(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
            if (error != null)
            {
                throw new InvalidOperationException(error.Message, error);
            }
            return result;
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>
        /// Waits until nothing has been queued or run for the quiet time (or the timeout passes).
        /// </summary>
        public void WaitIdle(TimeSpan quiet, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed < timeout)
            {
                var idleFor = Stopwatch.GetElapsedTime(Interlocked.Read(ref _lastActivity));
                if (_queue.Count == 0 && _running == 0 && idleFor >= quiet)
                {
                    return;
                }
                Thread.Sleep(20);
            }
        }

        private void Run()
        {
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref _running, 1);
                try
                {
                    action();
                    AfterEach?.Invoke();
                }
                catch (Exception e)
                {
                    lock (Errors)
                    {
                        Errors.Add(e);
                    }
                    Console.Error.WriteLine("Unhandled on the main thread: " + e);
                }
                finally
                {
                    Interlocked.Exchange(ref _running, 0);
                    Interlocked.Exchange(ref _lastActivity, Stopwatch.GetTimestamp());
                }
            }
        }
    }
}
