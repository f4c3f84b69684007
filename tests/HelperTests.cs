using System;
using System.ComponentModel;
using System.Threading;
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
			AsyncResult ar = (AsyncResult)new AsyncHelper().QueueCall(add, par, delegate { }, state);
			Assert.True(ar.AsyncWaitHandle.WaitOne(10000), "the wait handle was never set");
			Assert.Equal(5, ar.ReturnValue);
			Assert.Same(par, ar.Params);
			Assert.Same(state, ar.AsyncState);
			Assert.True(ar.IsCompleted);
		}

		// 0: myAsyncUIHelper2.Asynchronizer; 1: myAsyncUIHelper3.Asynchronizer; 2: AsynchronizerSimple,
		// whose EndInvoke takes the delegate's result that its BeginInvoke returns.
		[Theory]
		[InlineData(0)]
		[InlineData(1)]
		[InlineData(2)]
		public void SynchronizersRunOnThePoolOrAtOnce(int variant)
		{
			AsyncCallback cb = delegate { };
			ISynchronizeInvoke[] s = { new myAsyncUIHelper2.Asynchronizer(), new myAsyncUIHelper3.Asynchronizer(cb, null), new myAsyncUIHelper3.AsynchronizerSimple(cb, null) };
			Func<Thread> who = () => Thread.CurrentThread;
			IAsyncResult ar = s[variant].BeginInvoke(who, null);
			Assert.True(((Thread)s[variant].EndInvoke(ar)).IsThreadPoolThread);
			Assert.Same(Thread.CurrentThread, s[variant].Invoke(who, null));
		}
	}
}
