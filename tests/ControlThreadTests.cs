/*
 * Checks that callbacks from the control-bound business objects run on a form's UI thread. The
 * static constructor starts one STA thread running Application.Run and publishes the form only
 * after its Load event. Each test then compares the thread recorded by Async.Call with that UI
 * thread.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using myAsyncUIBusinessLayer;
using Xunit;

namespace Tests
{
	public class ControlThreadTests
	{
		// One form, shared by every test here, running Application.Run on its own STA thread.
		static Form Form;
		static Thread UIThread;

		static ControlThreadTests()
		{
			// Locals only: the UI thread must not wait on this type's own initialisation.
			Form form = null;
			ManualResetEvent shown = new ManualResetEvent(false);
			Thread ui = new Thread(() =>
			{
				form = new Form();
				form.Load += delegate { shown.Set(); };
				Application.Run(form);
			});
			ui.SetApartmentState(ApartmentState.STA);
			// As a background thread, the message loop does not keep the test process alive once
			// the tests end.
			ui.IsBackground = true;
			ui.Start();
			// Load fires after the form's handle exists, so calls marshalled to the form can be
			// processed once this wait returns.
			Assert.True(shown.WaitOne(30000), "the form never showed");
			// The fields are set only after the wait, from the locals the UI thread filled in.
			Form = form;
			UIThread = ui;
		}

		// 0: OnControlThreadBeginMethod; 1: BusinessObject.BeginMethod(control, ...);
		// 2 to 4: BusinessObjectAsyncOnUIThread to BusinessObjectAsyncOnUIThread3.
		[Theory]
		[InlineData(0)]
		[InlineData(1)]
		[InlineData(2)]
		[InlineData(3)]
		[InlineData(4)]
		public void ResultComesBackOnTheFormsThread(int variant)
		{
			BusinessObjectAsync a = new BusinessObjectAsync();
			BusinessObject b = new BusinessObject();
			BusinessObjectAsyncOnUIThread u = new BusinessObjectAsyncOnUIThread(Form, new BusinessObjectAsync());
			BusinessObjectAsyncOnUIThread2 u2 = new BusinessObjectAsyncOnUIThread2(Form, new BusinessObjectAsync2());
			BusinessObjectAsyncOnUIThread3 u3 = new BusinessObjectAsyncOnUIThread3(Form, new BusinessObjectAsync3());
			// The lambdas adapt members whose parameter order differs, such as the control coming
			// first or last, to the Begin shape. Each index lines up with the matching End in the
			// array below.
			Begin[] begin = { (x, cb, s) => a.OnControlThreadBeginMethod(x, cb, s, Form), (x, cb, s) => b.BeginMethod(Form, x, cb, s), u.BeginMethod, u2.BeginMethod, u3.BeginMethod };
			End[] end = { a.EndMethod, b.EndMethod, u.EndMethod, u2.EndMethod, u3.EndMethod };
			var r = Async.Call(cb => begin[variant]("abc", cb, null), ar => end[variant](ar));
			Assert.Equal("asyncstring: abc", r.Result);
			// Same checks for this exact thread, which is stricter than checking that the callback
			// left the thread pool.
			Assert.Same(UIThread, r.Thread);
		}

		[Fact]
		public void ChunkComesBackOnTheFormsThread()
		{
			BusinessObject bo = new BusinessObject();
			var r = Async.Call(cb => bo.BeginGetNextChunk(Form, 3, cb, null), ar => bo.EndGetNextChunk(ar));
			// Result is typed object, so it is cast back to the chunk's array type.
			Assert.Equal(3, ((Customer[])r.Result).Length);
			Assert.Same(UIThread, r.Thread);
		}
	}
}
