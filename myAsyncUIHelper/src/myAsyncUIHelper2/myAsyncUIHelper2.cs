using System;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;

namespace myAsyncUIHelper2
{
	/// <summary>
	/// Serializable is only an attribute here; the event and delegate fields still go with any
	/// serialized copy.
	/// </summary>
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

		public AsynchronizerResult(object AsyncState ,Delegate method, object[] args)
		{
			m_AsyncState = AsyncState; 
			m_Method = method;
			m_Args = args;
			m_Event = new ManualResetEvent(false);
			m_Completed = false;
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


		public void CallBack(object state)
		{
			
			// The return value, or the exception the method threw, is stored before the event is
			// set, so EndInvoke always reads the finished value.
			try
			{
				m_ReturnValue  = m_Method.DynamicInvoke(m_Args);
			}
			catch(Exception e)
			{
				m_Exception = e;
			}
			lock(this)
			{	
				m_Completed = true;
			}
			m_Event.Set();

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

	}	
	/// <summary>
	/// InvokeRequired is always false; BeginInvoke runs work on the thread pool and Invoke runs it
	/// on the caller's thread.
	/// </summary>
	public class Asynchronizer : ISynchronizeInvoke
	{
		public bool InvokeRequired
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// the AsyncState of the returned result is always null, 
		/// args can be null or whatever you want to pass to the method
		/// </summary>
		public IAsyncResult BeginInvoke(Delegate method, object[] args)
		{
			AsynchronizerResult ar = new AsynchronizerResult(null, method, args);
			//create the callback
			WaitCallback wc = new WaitCallback(ar.CallBack);
			//use the thread pool
			ThreadPool.QueueUserWorkItem(wc);
			// return the object, useful only if you want to call EndInvoke
			return ar;
		}
		/// <summary>
		/// returns the result of the delegate (method), EVEN if asynchronous
		/// </summary>
		/// <param name="result">the result returned by BeginInvoke</param>
		public object EndInvoke(IAsyncResult result )
		{
			// Takes only results from this class; any other IAsyncResult throws
			// InvalidCastException.
			AsynchronizerResult ar = (AsynchronizerResult)result;
			// Blocks with no timeout; if the method threw, reading the result rethrows it.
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
