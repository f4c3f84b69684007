/*
 * Simulates slow business calls by sleeping, then offers them through several Begin/End styles: a
 * synchronous base, variants that go through AsyncHelper, Asynchronizer, AsynchronizerSimple or a
 * delegate's own BeginInvoke, and wrappers that move the completion callback onto a control's
 * thread with Control.Invoke. Each Begin packs its arguments into an object array in the same
 * order as the target delegate's parameters. The matching End must receive the IAsyncResult from
 * the same object's Begin, because it casts that result to a specific type. The wrappers keep the
 * callback in a field, so each wrapper serves one outstanding call at a time.
 */
using System;
using System.Threading;
using System.Collections;
using System.Windows.Forms;

using myAsyncUIHelper;
using myAsyncUIHelper3;

namespace myAsyncUIBusinessLayer{

	/// <summary>
	/// A value type, so writing FirstName through an array element changes the stored element
	/// itself.
	/// </summary>
	public struct Customer {
		private string _FirstName;
		public string FirstName {get {return _FirstName;} set{_FirstName = value;}}
	}

	public class BusinessObjectSync{
		
		public BusinessObjectSync(){}
		
		/// <summary>
		/// Blocks the calling thread for 4 seconds, then prefixes the argument; for example, "x"
		/// gives "asyncstring: x".
		/// </summary>
		public string Method(string append){
			Thread.Sleep(4000);
			return "asyncstring: " + append;}
			
		/// <summary>
		/// The string argument is not read; after 4 seconds this returns iInt unchanged.
		/// </summary>
		public int Method2(string append, int iInt){
			Thread.Sleep(4000);
			return iInt;}
			
		/// <summary>
		/// Builds chunksize customers whose names are random numbers from 0 to 2999, pausing 200 ms
		/// for each one, so a chunk of 10 takes about 2 seconds. A size of 0 returns an empty array
		/// at once, and a negative size throws OverflowException when the array is created.
		/// </summary>
		public Customer[] GetNextChunk(int chunksize){
		
			Random r = new Random();
			Customer[] chunk = new Customer[chunksize];
			for(int i = 0; i < chunksize; i++){
				chunk[i].FirstName = r.Next(3000).ToString();
				Thread.Sleep(200);
				}
			return(chunk);}
		
	}
	
	/// <summary>
	/// Gives the async variants a shared Begin/End contract so BusinessObjectAsyncOnUIThread can
	/// wrap any one of them.
	/// </summary>
	public abstract class BusinessObjectAsyncBase:BusinessObjectSync{
		
		public abstract IAsyncResult BeginMethod(string append, AsyncCallback callback, object state);
		public abstract string EndMethod(IAsyncResult ar);
		}
	
							
	public class BusinessObjectAsync: BusinessObjectAsyncBase{
	
		public BusinessObjectAsync():base(){Initialize();}
		/// <summary>
		/// The delegates bind to this class's private overloads, which forward to the base methods;
		/// GetNextChunk's overload also raises StillWorkingOnRequest.
		/// </summary>
		private void Initialize(){
			CallMethod = new delMethod(Method);
			CallMethod2 = new delMethod2(Method2);
			CallGetNextChunk = new delGetNextChunk(GetNextChunk);}
			
		/// <summary>
		/// Identical to BeginMethod except that the control is also handed to
		/// AsyncHelper.QueueCallOnUIThread.
		/// </summary>
		public IAsyncResult OnControlThreadBeginMethod(string append, AsyncCallback callback, object state, Control ctr){
			object[] args = new object[]{append};
			AsyncHelper smo = new AsyncHelper();
			return smo.QueueCallOnUIThread(ctr, CallMethod, args, callback, state);}	
			
		
		private delegate string delMethod(string append);
		private delMethod CallMethod;		
		private string Method(string append){
			return base.Method(append);}
		
		/// <summary>
		/// A new AsyncHelper is created for each call, so no helper state is shared between calls.
		/// </summary>
		public override IAsyncResult BeginMethod(string append, AsyncCallback callback, object state){
			object[] args = new object[]{append};
			AsyncHelper smo = new AsyncHelper();
			return smo.QueueCall(CallMethod, args, callback, state);}
							

		public override string EndMethod(IAsyncResult ar){
			AsyncResult m = (AsyncResult)ar;
			// Only results from this class's Begin calls can be passed in; any other IAsyncResult
			// throws InvalidCastException at the cast. Before the call completes this waits for it.
			if(!m.IsCompleted) m.AsyncWaitHandle.WaitOne();
			return (string)m.ReturnValue;}
			
		private delegate int delMethod2(string append, int iInt);
		private delMethod2 CallMethod2;
		private ArrayList CallState = new ArrayList();
		private ArrayList Args = new ArrayList();
		private int Method2(string append, int iInt){
			return base.Method2(append, iInt);}
			
		public IAsyncResult BeginMethod2(string append, int iInt, AsyncCallback callback, object state){
			object[] args = new object[]{append, iInt};
			AsyncHelper smo = new AsyncHelper();
			return smo.QueueCall(CallMethod2, args, callback, state);}
		
		/// <summary>
		/// The unboxing cast needs ReturnValue to be a boxed int, which Method2 produces.
		/// </summary>
		public int EndMethod2(IAsyncResult ar){
			AsyncResult m = (AsyncResult)ar;
			if(!m.IsCompleted) m.AsyncWaitHandle.WaitOne();
			return (int)m.ReturnValue;}
			
		/// <summary>
		/// Raised once for each completed GetNextChunk call, with this object as sender and empty
		/// arguments.
		/// </summary>
		public event EventHandler StillWorkingOnRequest;
		private delegate Customer[] delGetNextChunk(int chunksize);
		private delGetNextChunk CallGetNextChunk;
		private Customer[] GetNextChunk(int chunksize){
			Customer[] chunk = base.GetNextChunk(chunksize);
			// Raised on the worker before the callback hands the chunk on; raised before the
			// fetch it would race the caller's own output after BeginGetNextChunk returns.
			if(StillWorkingOnRequest != null)
				StillWorkingOnRequest(this, EventArgs.Empty);
			return chunk;}
			
		public IAsyncResult BeginGetNextChunk(int chunksize, AsyncCallback callback, object state){
			object[] args = new object[]{chunksize};
			AsyncHelper smo = new AsyncHelper();
			return smo.QueueCall(CallGetNextChunk, args, callback, state);}
		
		/// <summary>
		/// Blocks until the chunk is ready, then returns the array that GetNextChunk produced.
		/// </summary>
		public Customer[] EndGetNextChunk(IAsyncResult ar){
			AsyncResult m = (AsyncResult)ar;
			if(!m.IsCompleted) m.AsyncWaitHandle.WaitOne();
			return (Customer[])m.ReturnValue;}
			
	}
	
	/// <summary>
	/// Each BeginMethod creates a new Asynchronizer and passes the caller's callback and state to
	/// its constructor.
	/// </summary>
	public class BusinessObjectAsync2: BusinessObjectAsyncBase{
	
		public BusinessObjectAsync2():base(){
			CallMethod = new delMethod(Method);}
			
		private System.Collections.ArrayList CallState = new System.Collections.ArrayList();
		private System.Collections.ArrayList Args = new System.Collections.ArrayList();		
		private Asynchronizer sync;
		
		private delegate string delMethod(string append);
		private delMethod CallMethod;
		
		public override IAsyncResult BeginMethod(string append, AsyncCallback callback, object state)
		{
			// A later call replaces this field, and EndMethod does not read it.
			sync = new Asynchronizer(callback, state);
			return sync.BeginInvoke(CallMethod, new object[] {append});}
		
		
		public override string EndMethod(IAsyncResult ar)
		{
			AsynchronizerResult asr = (AsynchronizerResult)ar;
			// The invoker is reached through the result, so ending an earlier call still works
			// after sync has been replaced.
			return (string)asr.myISynchronizeInvoke.EndInvoke(ar);}
	}

	/// <summary>
	/// Follows the same pattern as BusinessObjectAsync2, but each call builds an
	/// AsynchronizerSimple instead.
	/// </summary>
	public class BusinessObjectAsync3: BusinessObjectAsyncBase{
	
		public BusinessObjectAsync3():base(){
			CallMethod = new delMethod(Method);}
			
		private System.Collections.ArrayList CallState = new System.Collections.ArrayList();
		private System.Collections.ArrayList Args = new System.Collections.ArrayList();	
		private AsynchronizerSimple ssi;
		
		private delegate string delMethod(string append);
		private delMethod CallMethod;
		
		public override IAsyncResult BeginMethod(string append, AsyncCallback callback, object state)
		{
			ssi = new AsynchronizerSimple(callback, state);
			return ssi.BeginInvoke(CallMethod, new object[] {append});}
		
		
		public override string EndMethod(IAsyncResult ar)
		{
			AsynchronizerResult asr = (AsynchronizerResult)ar;
			return (string)asr.myISynchronizeInvoke.EndInvoke(ar);}
	}

	/// <summary>
	/// Uses the delegate's built-in BeginInvoke and EndInvoke, so Method runs on a thread-pool
	/// thread and the callback runs there as well.
	/// </summary>
	public class BusinessObjectAsync4: BusinessObjectAsyncBase{
	
		public BusinessObjectAsync4():base(){
			CallMethod = new delMethod(Method);}
			
		private System.Collections.ArrayList CallState = new System.Collections.ArrayList();
		private System.Collections.ArrayList Args = new System.Collections.ArrayList();		
		
		private delegate string delMethod(string append);
		private delMethod CallMethod;
		
		public override System.IAsyncResult BeginMethod(string append, AsyncCallback callback, object state){
			return this.CallMethod.BeginInvoke(append, callback, state);}
		
		/// <summary>
		/// EndInvoke waits for completion and rethrows any exception that Method threw.
		/// </summary>
		public override string EndMethod(IAsyncResult ar){
			return this.CallMethod.EndInvoke(ar);
			}
	}


	/// <summary>
	/// Unlike the async variants, this class does not derive from BusinessObjectAsyncBase and
	/// offers separate control-aware Begin overloads.
	/// </summary>
	public class BusinessObject: BusinessObjectSync{
	
			private delegate string delMethod(string append);
			private delMethod CallMethod;
			
			private delegate Customer[] delGetNextChunk(int chunksize);
			private delGetNextChunk CallGetNextChunk;

			public BusinessObject():base(){
				// Binds directly to the inherited public methods, so no completion event is raised
				// here.
				CallMethod = new delMethod(this.Method);
				CallGetNextChunk = new delGetNextChunk(this.GetNextChunk);}
				
			/// <summary>
			/// These fields hold a single pending call; a second control-based BeginMethod before
			/// the first completes replaces both fields.
			/// </summary>
			private Control _control;
			private AsyncCallback _callback;
			private void CallBackUI(IAsyncResult ar){
				// Control.Invoke blocks the calling thread until the caller's callback has
				// finished on the control's thread.
				this._control.Invoke(this._callback, new object[] {ar});}
			
			public IAsyncResult BeginMethod(Control control, string append, AsyncCallback callback, object state){

				this._callback = callback;
				this._control = control;

				AsynchronizerSimple smo = new AsynchronizerSimple(new AsyncCallback(CallBackUI), state);
				// Method runs in the background; CallBackUI then forwards the result to the
				// caller's callback on the control's thread.
				return smo.BeginInvoke(CallMethod, new object[] {append});
				}
				
				
				
			/// <summary>
			/// No control is involved, so the callback runs wherever AsynchronizerSimple raises it.
			/// </summary>
			public IAsyncResult BeginMethod(string append, AsyncCallback callback, object state){

				AsynchronizerSimple smo = new AsynchronizerSimple(callback, state);
				return smo.BeginInvoke(CallMethod, new object[] {append});
				}
			
			
			public string EndMethod(IAsyncResult ar){

				AsynchronizerResult asr = (AsynchronizerResult)ar;
				return (string)asr.myISynchronizeInvoke.EndInvoke(ar);
				}

			/// <summary>
			/// The control goes to AsynchronizerSimple's constructor instead of through CallBackUI,
			/// so this overload leaves _control and _callback untouched.
			/// </summary>
			public IAsyncResult BeginGetNextChunk(Control control, int chunksize, AsyncCallback callback, object state){

				AsynchronizerSimple smo = new AsynchronizerSimple(control, callback, state);
				return smo.BeginInvoke(CallGetNextChunk, new object[] {chunksize});
				}
				
				
				
			/// <summary>
			/// Works only with results from this class's Begin methods, because the cast to
			/// AsynchronizerResult requires one.
			/// </summary>
			public Customer[] EndGetNextChunk(IAsyncResult ar){

				AsynchronizerResult asr = (AsynchronizerResult)ar;
				return (Customer[])asr.myISynchronizeInvoke.EndInvoke(ar);
				}
			
			}
	
	/// <summary>
	/// Substitutes its own CallBack for the caller's, then hands the same IAsyncResult to the
	/// stored callback on the control's thread, so the caller can pass it to EndMethod.
	/// </summary>
	public class BusinessObjectAsyncOnUIThread{
		private Control _Control;
		private BusinessObjectAsyncBase _bo;

		public BusinessObjectAsyncOnUIThread(Control ctr, BusinessObjectAsyncBase bo){
			_bo = bo;
			_Control = ctr;}
			
		private AsyncCallback _CallBack;
		private object _AsyncState;
		public void CallBack(IAsyncResult ar){_Control.Invoke(_CallBack, new object[]{ar});}
		
		public IAsyncResult BeginMethod(string append, AsyncCallback callback, object state){
			_AsyncState = state;
			// Replaced on every call; a completion that arrives after a newer BeginMethod goes to
			// the newer callback.
			_CallBack = callback;
			return _bo.BeginMethod(append, new AsyncCallback(CallBack), state);}
									
		public string EndMethod(IAsyncResult ar){
			// Forwards the call because the result came from the wrapped object's own Begin.
			return _bo.EndMethod(ar);}
		}	
		
	/// <summary>
	/// A copy of BusinessObjectAsyncOnUIThread that is typed to BusinessObjectAsync2.
	/// </summary>
	public class BusinessObjectAsyncOnUIThread2{
		private Control _Control;
		private BusinessObjectAsync2 _bo;

		public BusinessObjectAsyncOnUIThread2(Control ctr, BusinessObjectAsync2 bo){
			_bo = bo;
			_Control = ctr;}
		/// <summary>
		/// Being private, this constructor blocks building the wrapper without a control and a
		/// business object.
		/// </summary>
		private BusinessObjectAsyncOnUIThread2(){}
		
		private AsyncCallback _CallBack;
		private object _AsyncState;
		public void CallBack(IAsyncResult ar){_Control.Invoke(_CallBack, new object[]{ar});}
		
		public IAsyncResult BeginMethod(string append, AsyncCallback callback, object state){
			_AsyncState = state;
			_CallBack = callback;
			return _bo.BeginMethod(append, new AsyncCallback(CallBack), state);}
									
		public string EndMethod(IAsyncResult ar){
			return _bo.EndMethod(ar);}
		}	
		

		
	/// <summary>
	/// A copy of BusinessObjectAsyncOnUIThread that is typed to BusinessObjectAsync3.
	/// </summary>
	public class BusinessObjectAsyncOnUIThread3{
		private Control _Control;
		private BusinessObjectAsync3 _bo;
		private BusinessObjectAsyncOnUIThread3(){}

		public BusinessObjectAsyncOnUIThread3(Control ctr, BusinessObjectAsync3 bo){
			_bo = bo;
			_Control = ctr;}
			
		private AsyncCallback _CallBack;
		private object _AsyncState;
		/// <summary>
		/// Runs on the thread that completed the call, and blocks it while the caller's callback
		/// executes on the control's thread.
		/// </summary>
		public void CallBack(IAsyncResult ar){
			_Control.Invoke(_CallBack, new object[]{ar});}
		
		public IAsyncResult BeginMethod(string append, AsyncCallback callback, object state){
			_AsyncState = state;
			_CallBack = callback;
			return _bo.BeginMethod(append, new AsyncCallback(CallBack), state);}
									
		public string EndMethod(IAsyncResult ar){
			return _bo.EndMethod(ar);}

		private delegate object Invoker(Delegate m, object[] a);
		}	

}
