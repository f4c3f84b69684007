using System;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;


namespace myAsyncUIHelper3
{
	[Serializable]
	public class AsynchronizerResult : IAsyncResult
	{
		protected object[] m_Args;
		protected object m_AsyncState;
		protected bool m_Completed;
		protected Delegate m_Method;
		protected ManualResetEvent m_Event;
		protected object m_ReturnValue; 
		protected Exception m_Exception;


		/// <summary>
		/// Set in the constructor whenever a control is passed, so the callback is marshalled only
		/// then.
		/// </summary>
		protected bool OnControlThread=false;
		protected Control m_Control;

		
		protected AsyncCallback m_AsyncCallBack = null;
		protected ISynchronizeInvoke m_Asynchronizer = null;


		public AsynchronizerResult(Delegate method, object[] args, AsyncCallback cb, object AsyncState, ISynchronizeInvoke async, Control ctr)
		{
			m_AsyncState = AsyncState; 
			m_Method = method;
			m_Args = args;
			m_Event = new ManualResetEvent(false);
			m_Completed = false;
			m_AsyncCallBack = cb;
			m_Asynchronizer = async;
			m_Control = ctr;

			if(m_Control!= null) 
			{
				OnControlThread = true;
			}
		}

		public object AsyncState
		{
			get{return m_AsyncState;}
		}
		public WaitHandle AsyncWaitHandle
		{
			get{return  m_Event;}
		}
		public bool CompletedSynchronously
		{
			get{return  false;}
		}
		public bool IsCompleted
		{
			get
			{
				lock(this)
				{	
					return m_Completed;
				}
			}
		}

		/// <summary>
		/// Matches the WaitCallback shape for the thread pool; the state argument is ignored.
		/// </summary>
		public void DoInvoke(object state)
		{
			DoInvoke(m_Method, m_Args);
		}

		public void DoInvoke(Delegate m, object[] a)
		{
			try
			{
				m_ReturnValue  = m.DynamicInvoke(a);
			}
			catch(Exception e)
			{
				// Kept for EndInvoke to rethrow, rather than left to end the process.
				m_Exception = e;
			}
			// Waiters wake before the callback runs; with a control, a UI thread blocked in
			// EndInvoke then lets Control.Invoke go ahead instead of deadlocking.
			lock(this)
			{	
				m_Completed = true;
			}
			m_Event.Set();

			CallBackCaller();
		}

		private void CallBackCaller()
		{
			// Here the callback runs after the event is set, unlike the first helper, so callers
			// must not rely on it having run when EndInvoke returns.
			if (OnControlThread)
			{
				m_Control.Invoke(m_AsyncCallBack,new Object[]{this});
			}
			else if (m_AsyncCallBack != null)
			{
				m_AsyncCallBack(this);	
			}
		}
	
		public object MethodReturnedValue
		{
			get
			{
				if(m_Exception != null)
					throw m_Exception;
				return m_ReturnValue;
			}
		}

		public ISynchronizeInvoke myISynchronizeInvoke
		{
			get
			{
				return m_Asynchronizer;
			}
		
		}

	}	
	public class Asynchronizer : ISynchronizeInvoke
	{
		protected object m_AsyncState;
		protected AsyncCallback m_AsyncCallBack;

		public bool InvokeRequired
		{
			get{return false;}
		}

		#region TRICK
		/// <summary>
		/// Always null here, so results from this class never marshal to a control.
		/// </summary>
		protected Control m_Control = null;
		private Asynchronizer()
		{}

		#endregion
		public Asynchronizer(AsyncCallback cb, object AsyncState)
		{
			m_AsyncCallBack = cb;
			m_AsyncState = AsyncState; 
		}



		/// <summary>
		/// Each call gets its own result object, so several calls can be in flight at once.
		/// </summary>
		public IAsyncResult BeginInvoke(Delegate method, object[] args)
		{
			AsynchronizerResult myAsyncResult = new AsynchronizerResult(method, args, m_AsyncCallBack, m_AsyncState, this, m_Control);
			WaitCallback wc = new WaitCallback(myAsyncResult.DoInvoke);
			//use the thread pool
			ThreadPool.QueueUserWorkItem(wc);
				// return the object, useful only if you want to call EndInvoke
			return myAsyncResult;
		}
		/// <summary>
		/// returns the result of the delegate (method), EVEN if asynchronous
		/// </summary>
		/// <param name="result">the result returned by BeginInvoke</param>
		public object EndInvoke(IAsyncResult result )
		{
			AsynchronizerResult ar = (AsynchronizerResult)result;
			ar.AsyncWaitHandle.WaitOne();
				// at this point the result is Available
			return ar.MethodReturnedValue;
		}
		/// <summary>
		/// invoke is always synchronous
		/// </summary>
		/// <param name="method">the method to invoke</param>
		/// <param name="args">the args to pass to the method</param>
		public object Invoke(Delegate method, object[] args)
		{
			//just that: invoke
			return method.DynamicInvoke(args);
		}

	}

	public class AsynchronizerSimple : ISynchronizeInvoke
	{
		public bool InvokeRequired
		{
			get{return false;}
		}
		private delegate void Invoker(Delegate m, object[] a);
		private Invoker inv;
		protected AsyncCallback m_AsyncCallBack;
		protected object m_AsyncState;


		#region trick
		protected Control m_Control = null;
		private AsynchronizerSimple()
		{}

		protected AsynchronizerResult m_SimpleSyncInvokeResult = null;
		#endregion
		public AsynchronizerSimple(AsyncCallback cb, object AsyncState)
		{
			m_AsyncCallBack = cb;
			m_AsyncState = AsyncState; 
		}

		public AsynchronizerSimple(Control control, AsyncCallback cb, object AsyncState)
		{
			m_AsyncCallBack = cb;
			m_AsyncState = AsyncState;
			m_Control = control;
		}
		public IAsyncResult BeginInvoke(Delegate method, object[] args)
		{
			m_SimpleSyncInvokeResult = new AsynchronizerResult(method, args, m_AsyncCallBack, m_AsyncState, this, m_Control);
			inv= new Invoker(m_SimpleSyncInvokeResult.DoInvoke);
			// Runs DoInvoke through the delegate's own BeginInvoke, so the caller receives that
			// delegate's result and not an AsynchronizerResult.
			return inv.BeginInvoke (method, args, null,m_AsyncState);
		}
		/// <summary>
		/// returns the result of the delegate (method), EVEN if asynchronous
		/// </summary>
		/// <param name="result">the result returned by BeginInvoke</param>
		public object EndInvoke(IAsyncResult result )
		{
			// The result from BeginInvoke is never an AsynchronizerResult, so this takes the one
			// its Invoker was made on; overlapping calls then each get their own.
			AsynchronizerResult ar = result as AsynchronizerResult;
			if (ar == null)
				ar = (AsynchronizerResult)((Delegate)((System.Runtime.Remoting.Messaging.AsyncResult)result).AsyncDelegate).Target;
			ar.AsyncWaitHandle.WaitOne();
			// at this point the result is Available
			return ar.MethodReturnedValue;
		}
		/// <summary>
		/// invoke is always synchronous
		/// </summary>
		/// <param name="method">the method to invoke</param>
		/// <param name="args">the args to pass to the method</param>
		public object Invoke(Delegate method, object[] args)
		{
			//just that: invoke
			return method.DynamicInvoke(args);
		}

	}


}
