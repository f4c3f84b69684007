/*
 * Runs a delegate on a thread-pool thread and reports completion through an IAsyncResult.
 * AsyncHelper fills an AsyncResult and queues a ThreadClass. Its CallDelegate invokes the delegate
 * with the stored arguments and records the return value or exception. It then runs the callback
 * and sets the event last. With QueueCallOnUIThread the callback goes to the control's thread
 * through Control.Invoke, which blocks the pool thread until the callback returns.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace myAsyncUIHelper
{

	public class AsyncHelper
	{
		public IAsyncResult QueueCall(Delegate d, object[] par, AsyncCallback cb, object st)
		{
			// The same AsyncResult is handed to the ThreadClass and returned to the caller, so the
			// worker writes its result into the object the caller holds.
			AsyncResult ar = new AsyncResult();
			ThreadClass tc = new ThreadClass(ar, d, par, cb, st);
			return InternalQueueCall(null, d, par, cb, st, tc, ar);
		}
		
		private IAsyncResult InternalQueueCall(Control ctr, Delegate d, object[] par, AsyncCallback cb, object st, ThreadClass tc,AsyncResult ar)
		{
			// These fields are filled before the work item is queued, so the pool thread always
			// sees them set.
			ar._AsyncState = st;
			ar._Params = par;
			ar._CompletedSynchronously = false; 
			ar._IsCompleted = false;
			
			// The delegate may start, and even finish, before this method returns ar.
			ThreadPool.QueueUserWorkItem(new WaitCallback(tc.CallDelegate));			
			return ar;
		}
		
		public IAsyncResult QueueCallOnUIThread(Control ctr,  Delegate d, object[] par, AsyncCallback cb, object st)
		{
			AsyncResult ar = new AsyncResult();
			ThreadClass tc = new ThreadClass(ar, d, par, cb, st,ctr);
			// Makes CallBackCaller pass the callback through the control's Invoke instead of
			// calling it on the pool thread.
			tc.OnControlThread = true;
			return InternalQueueCall(ctr, d, par, cb, st, tc,ar);
		}
	}

	public class AsyncResult : IAsyncResult
	{
		internal object _AsyncState = null;
		internal WaitHandle _AsyncWaitHandle = null;
		internal bool _CompletedSynchronously = false;
		internal bool _IsCompleted = false;
		internal ManualResetEvent _Event = new ManualResetEvent(false);
		internal object[] _Params = null;
		internal object m_ReturnValue = null; 
		internal Exception m_Exception = null;

		public object AsyncState
		{
			get{return _AsyncState;}
		}
		public WaitHandle AsyncWaitHandle
		{
			// This event is set only after the callback has run, so waiting on it also waits for
			// the callback.
			get{return  _Event;}
		}
		public bool CompletedSynchronously
		{
			get{return  _CompletedSynchronously;}
		}
		public bool IsCompleted
		{
			get
			{
				lock(this)
				{	
					return _IsCompleted;
				}
			}
		}

		/// <summary>
		/// Rethrows the exception the delegate threw, if it threw.
		/// </summary>
		public object ReturnValue
		{
			get
			{
				if(m_Exception != null)
					throw m_Exception;
				return m_ReturnValue;
			}
		}
		public object[] Params
		{
			get
			{
				return _Params;
			}
		}
	}	

	// internal class which holds the state of the call
	internal class ThreadClass
	{
		private object[] _Params;
		private Delegate _Delegate;
		internal bool OnControlThread = false;
		private AsyncResult _AsyncResult = null;
		private AsyncCallback _CallBack = null;
		private object _State = null;
		private Control _Control= null;


		public ThreadClass(AsyncResult ar, Delegate d, object[] par, AsyncCallback cb, object st)
		{
			_Params = par;
			_CallBack = cb;
			_State = st;
			_Delegate = d;
			_AsyncResult = ar;
		}

		public ThreadClass(AsyncResult ar,Delegate d, object[] par, AsyncCallback cb, object st, Control ctr)
		{
			_Params = par;
			_CallBack = cb;
			_State = st;
			_Delegate = d;
			_Control = ctr;
			_AsyncResult = ar;
		}

		private ThreadClass()
		{}

		private void CallBackCaller()
		{
			// Set before the callback runs, so a callback that reads IsCompleted sees true.
			_AsyncResult._IsCompleted=true;
			if (OnControlThread)
			{
				_Control.Invoke(_CallBack,new Object[]{_AsyncResult});
			}
			else if (_CallBack != null)
			{
				_CallBack(_AsyncResult);
			}
			// handle the waithandle
			_AsyncResult._Event.Set();
		}

		internal void CallDelegate(object state)
		{
			// An exception from the delegate comes out wrapped in TargetInvocationException; it is
			// kept for ReturnValue, and the callback and the wait handle still follow.
			try
			{
				// The stored array is the argument list, so its length and element types must
				// match the delegate's parameters.
				object retvalue = _Delegate.DynamicInvoke(_Params);
				_AsyncResult.m_ReturnValue = retvalue;
			}
			catch(Exception e)
			{
				_AsyncResult.m_Exception = e;
			}
			CallBackCaller();

		}

	 
	}

}
