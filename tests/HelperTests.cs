/*
 * Tests myAsyncUIHelper's AsyncHelper.QueueCall and three ISynchronizeInvoke implementations. The
 * QueueCall test waits on AsyncWaitHandle. In the synchronizer test the caller waits in EndInvoke
 * for the value or the failure.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using myAsyncUIHelper;
using Xunit;

namespace Tests
{
	public class HelperTests
	{
		[Fact]
		public void QueueCallRunsOnThePoolAndFillsItsResult()
		{
			Func<int, int, int> add = (x, y) => x + y;
			object[] par = { 2, 3 };
			object state = new object();
			// The callback does nothing, so completion is observed only through AsyncWaitHandle.
			AsyncResult ar = (AsyncResult)new AsyncHelper().QueueCall(add, par, delegate { }, state);
			Assert.True(ar.AsyncWaitHandle.WaitOne(10000), "the wait handle was never set");
			Assert.Equal(5, ar.ReturnValue);
			// Same expects the very array passed in, not a copy.
			Assert.Same(par, ar.Params);
			Assert.Same(state, ar.AsyncState);
			Assert.True(ar.IsCompleted);
			Func<int> fail = () => { throw new InvalidOperationException(); };
			ar = (AsyncResult)new AsyncHelper().QueueCall(fail, null, delegate { }, null);
			Assert.True(ar.AsyncWaitHandle.WaitOne(10000), "the wait handle was never set after a throw");
			// The delegate's exception is expected to surface, wrapped, when ReturnValue is read.
			Assert.Throws<TargetInvocationException>(() => ar.ReturnValue);
		}

		// 0: myAsyncUIHelper2.Asynchronizer; 1: myAsyncUIHelper3.Asynchronizer; 2: AsynchronizerSimple,
		// whose EndInvoke takes the delegate's result that its BeginInvoke returns. No callback: the
		// caller waits in EndInvoke, which gives each of two overlapping calls its own value, and a
		// method's exception.
		[Theory]
		[InlineData(0)]
		[InlineData(1)]
		[InlineData(2)]
		public void SynchronizersRunOnThePoolOrAtOnce(int variant)
		{
			ISynchronizeInvoke[] s = { new myAsyncUIHelper2.Asynchronizer(), new myAsyncUIHelper3.Asynchronizer(null, null), new myAsyncUIHelper3.AsynchronizerSimple(null, null) };
			Func<Thread> who = () => Thread.CurrentThread;
			IAsyncResult ar = s[variant].BeginInvoke(who, null);
			// BeginInvoke must run the delegate on a pool thread, while Invoke below must run it
			// at once on the caller's thread.
			Assert.True(((Thread)s[variant].EndInvoke(ar)).IsThreadPoolThread);
			Assert.Same(Thread.CurrentThread, s[variant].Invoke(who, null));
			Func<int, int> slow = x => { Thread.Sleep(x); return x; };
			// The second call sleeps 1 ms and the first 300 ms, so the second usually finishes
			// first. If the two calls shared one result slot, EndInvoke(first) would see 1.
			IAsyncResult first = s[variant].BeginInvoke(slow, new object[] { 300 }), second = s[variant].BeginInvoke(slow, new object[] { 1 });
			Assert.Equal(300, s[variant].EndInvoke(first));
			Assert.Equal(1, s[variant].EndInvoke(second));
			Func<int> fail = () => { throw new InvalidOperationException(); };
			IAsyncResult failed = s[variant].BeginInvoke(fail, null);
			// EndInvoke runs on a task so that a hang is bounded by the 10-second Wait. Wait wraps
			// the thrown exception in an AggregateException, whose inner exception is checked
			// next.
			Task<object> end = Task.Run(() => s[variant].EndInvoke(failed));
			Assert.Throws<AggregateException>(() => end.Wait(10000));
			Assert.IsType<TargetInvocationException>(end.Exception.InnerException);
		}
	}
}
