/*
 * Checks the business objects of myAsyncUIBusinessLayer: the synchronous object's direct results,
 * and each Begin/End pair finished either through a real callback via Async.Call or by calling End
 * straight after Begin. In each case both the Begin and the End come from the same object, because
 * an End handed a result from another helper is expected to throw.
 */
using System;
using myAsyncUIBusinessLayer;
using Xunit;

namespace Tests
{
	public class BusinessObjectTests
	{
		[Fact]
		public void SyncCallsGiveTheirResults()
		{
			BusinessObjectSync bo = new BusinessObjectSync();
			// Method is expected to prefix its argument with "asyncstring: ", and Method2 is
			// expected to return its int unchanged.
			Assert.Equal("asyncstring: a", bo.Method("a"));
			Assert.Equal(7, bo.Method2("a", 7));
			Customer[] chunk = bo.GetNextChunk(5);
			Assert.Equal(5, chunk.Length);
			// int.Parse throws on a FirstName that is not a number, so this also fails the test
			// for non-numeric names.
			foreach (Customer c in chunk)
				Assert.InRange(int.Parse(c.FirstName), 0, 2999);
		}

		[Fact]
		public void GetNextChunkOfZeroIsEmpty()
		{
			Assert.Empty(new BusinessObjectSync().GetNextChunk(0));
		}

		[Fact]
		public void EndMethodRejectsAResultFromAnotherHelper()
		{
			// The results come from other helper namespaces: one is built with all-null arguments
			// and one with its default constructor.
			Assert.Throws<InvalidCastException>(() => new BusinessObjectAsync().EndMethod(new myAsyncUIHelper3.AsynchronizerResult(null, null, null, null, null, null)));
			Assert.Throws<InvalidCastException>(() => new BusinessObjectAsync2().EndMethod(new myAsyncUIHelper.AsyncResult()));
		}

		// 0 to 3: BusinessObjectAsync to BusinessObjectAsync4; 4: BusinessObject.
		[Theory]
		[InlineData(0)]
		[InlineData(1)]
		[InlineData(2)]
		[InlineData(3)]
		[InlineData(4)]
		public void BeginMethodCallsBackOnAWorkerWithResultAndState(int variant)
		{
			BusinessObjectAsyncBase[] bos = { new BusinessObjectAsync(), new BusinessObjectAsync2(), new BusinessObjectAsync3(), new BusinessObjectAsync4() };
			BusinessObject b = new BusinessObject();
			// The cast gives the conditional a delegate type, since a method group alone has none
			// and both branches must share one.
			Begin begin = variant < 4 ? bos[variant].BeginMethod : (Begin)b.BeginMethod;
			End end = variant < 4 ? bos[variant].EndMethod : (End)b.EndMethod;
			object state = new object();
			// End runs inside the callback, so an exception it throws comes back as Result and
			// fails the Equal below.
			var r = Async.Call(cb => begin("a", cb, state), ar => end(ar));
			Assert.Equal("asyncstring: a", r.Result);
			Assert.Same(state, r.State);
			Assert.True(r.Thread.IsThreadPoolThread);
		}

		[Fact]
		public void BeginMethod2GivesTheInt()
		{
			BusinessObjectAsync bo = new BusinessObjectAsync();
			var r = Async.Call(cb => bo.BeginMethod2("x", 42, cb, null), ar => bo.EndMethod2(ar));
			Assert.Equal(42, r.Result);
		}

		[Fact]
		public void EndWaitsForACallStillRunning()
		{
			BusinessObjectAsync bo = new BusinessObjectAsync();
			// The callback does nothing, so each End is reached while its call may still be
			// running and must block until that call's own result is ready.
			AsyncCallback cb = delegate { };
			IAsyncResult m = bo.BeginMethod("a", cb, null), m2 = bo.BeginMethod2("a", 7, cb, null), c = bo.BeginGetNextChunk(2, cb, null);
			Assert.Equal("asyncstring: a", bo.EndMethod(m));
			Assert.Equal(7, bo.EndMethod2(m2));
			Assert.Equal(2, bo.EndGetNextChunk(c).Length);
		}
	}
}
