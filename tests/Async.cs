using System;
using System.Threading;
using Xunit;

namespace Tests
{
	public delegate IAsyncResult Begin(string append, AsyncCallback callback, object state);
	public delegate string End(IAsyncResult ar);

	static class Async
	{
		/// <summary>
		/// Begins a call with a real callback that reads the result with end, and waits for that
		/// callback with a timeout; an exception from end comes back as the result.
		/// </summary>
		public static (object Result, object State, Thread Thread) Call(Func<AsyncCallback, IAsyncResult> begin, Func<IAsyncResult, object> end)
		{
			object result = null, state = null;
			Thread thread = null;
			ManualResetEvent done = new ManualResetEvent(false);
			begin(ar =>
			{
				try { result = end(ar); } catch (Exception e) { result = e; }
				state = ar.AsyncState;
				thread = Thread.CurrentThread;
				done.Set();
			});
			Assert.True(done.WaitOne(30000), "the callback never ran");
			return (result, state, thread);
		}
	}
}
