/*
 * Counts overlapping async operations so that a loading indicator starts when the first one begins
 * and stops only after the last one ends, even if an operation throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace Common.Xamarin.Utils
{
    public class IncrementingLoadingContext
    {
        private int _numLoading;

        public async Task ShowLoadingAsync(Action startedLoadingAction, Action stoppedLoadingAction, Func<Task> func)
        {
            if (Interlocked.Increment(ref _numLoading) == 1)
            {
                global::Xamarin.Forms.Device.BeginInvokeOnMainThread(startedLoadingAction);
            }

            try
            {
                await func.Invoke();
            }
            finally
            {
                // The finally block makes the count drop on failure too, so a thrown error cannot
                // leave the indicator stuck on.
                if (Interlocked.Decrement(ref _numLoading) == 0)
                {
                    global::Xamarin.Forms.Device.BeginInvokeOnMainThread(stoppedLoadingAction);
                }
            }
        }
    }
}
