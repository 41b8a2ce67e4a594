/*
 * Checks that ExecuteThreadedAction runs its first delegate on a thread other than the test's, and
 * its second back on the test's own thread once frames are pumped.
 */
using System.Threading;
using DraroZo.Services.Utils;
using UnityEngine;
using Xunit;

namespace DraroZo.Tests
{
    // The game hands worker-thread results back to the main thread through ThreadDispatcher (the session request does).
    [Collection("Game")]
    public class ThreadDispatcherTests
    {
        [Fact]
        public void ThreadedActionCallbackRunsOnTheMainThreadInTheFrameLoop()
        {
            ThreadDispatcher.AttachToGameObject(new GameObject("Dispatcher"));
            int mainThread = Thread.CurrentThread.ManagedThreadId;
            // -1 is never a managed thread id, so it marks a delegate that has not run yet.
            int workerThread = -1, callbackThread = -1;

            ThreadDispatcher.ExecuteThreadedAction(() => workerThread = Thread.CurrentThread.ManagedThreadId,
                                                   () => callbackThread = Thread.CurrentThread.ManagedThreadId);

            // RunUntil pumps frames until the callback has recorded its thread, and returns false
            // if that takes more than its limit of 300.
            Assert.True(PlayerLoop.RunUntil(() => callbackThread != -1, 300));
            Assert.NotEqual(mainThread, workerThread);
            Assert.Equal(mainThread, callbackThread);
        }
    }
}
