/*
 * Runs a delegate on a dedicated named thread with cooperative cancellation. Cancellation uses a
 * volatile cancel flag, a one-slot semaphore that Wait blocks on and that cancelling releases, and
 * WaitForTermination, which spins until the worker reports it has stopped. When an owner form is
 * given, closing it cancels and waits for the thread, then disposes the helper. An exception
 * escaping the delegate ends quietly if a cancel was requested; otherwise, with ExitOnError set,
 * it shows an error box and exits the application. Cancellation works only if the delegate checks
 * Cancel or uses Wait, because the code never aborts the thread.
 */
using System;
using System.Windows.Forms;
using System.Threading;

namespace VELRINIX
{
	class VALMEMEXThread : IDisposable
	{
		protected ConnMgr				mConnMgr		= null;

		protected Form					mOwnerForm			= null;
		/// <summary>
		/// Set true and false only on the worker thread inside RunThread. It is volatile so other
		/// threads see the change without locks.
		/// </summary>
		protected volatile bool			mRunning			= false;
		/// <summary>
		/// Cooperative cancel request, read through Cancel and by RunThread's catch block.
		/// </summary>
		protected volatile bool			mCancelThread		= false;

		protected ThreadStart					mThreadStart		= null;
		protected ParameterizedThreadStart		mParamThreadStart	= null;
		protected FormClosedEventHandler		mFormClosedProc		= null;
		protected Thread						mThread				= null;
		
		/// <summary>
		/// Created lazily by Wait; it is null until then and set back to null by Dispose.
		/// </summary>
		protected Semaphore						mSemaphore			= null;

		//Allow user to specify to terminate the system if thread enters the "catch'
		public Boolean							ExitOnError			{ get; set; }

		/// <summary>
		/// Records whether Start passed an argument. RunThreadParam also sets it when a non-null
		/// argument arrives.
		/// </summary>
		protected bool					mUseObject			= false;
		protected Object				mObject				= null;

		//========================================================================================
		//========================================================================================
		protected VALMEMEXThread() { }

		//========================================================================================
		//========================================================================================
		public VALMEMEXThread( ThreadStart inTS, String inName, ConnMgr inConnMgr )
		{
			mThreadStart = inTS;
			// Every constructor wraps the delegate in RunThread or RunThreadParam rather than
			// running it directly, so the running flag and error handling always apply.
			mThread = new Thread( RunThread );
			Setup( inConnMgr, inName, null );
		}

		//========================================================================================
		//========================================================================================
		public VALMEMEXThread( ThreadStart inTS, String inName, ConnMgr inConnMgr, Form inOwnerForm )
		{
			mThreadStart = inTS;
			mThread = new Thread( RunThread );
			Setup( inConnMgr, inName, inOwnerForm );
		}

		//========================================================================================
		//========================================================================================
		public VALMEMEXThread( ThreadStart inTS, String inName, ConnMgr inConnMgr, Control inOwner )
		{
			mThreadStart = inTS;
			mThread = new Thread( RunThread );
			// FindForm may return null for a control not yet placed on a form. The thread is then
			// created with no owner form and no close hook.
			Setup( inConnMgr, inName, inOwner.FindForm() );
		}

		//========================================================================================
		//========================================================================================
		public VALMEMEXThread( ParameterizedThreadStart inTS, String inName, ConnMgr inConnMgr )
		{
			mParamThreadStart = inTS;
			mThread = new Thread( RunThreadParam );
			Setup( inConnMgr, inName, null );
		}

		//========================================================================================
		//========================================================================================
		public VALMEMEXThread( ParameterizedThreadStart inTS, String inName, ConnMgr inConnMgr, Form inOwnerForm )
		{
			mParamThreadStart = inTS;
			mThread = new Thread( RunThreadParam );
			Setup( inConnMgr, inName, inOwnerForm );
		}

		//========================================================================================
		//========================================================================================
		public VALMEMEXThread( ParameterizedThreadStart inTS, String inName, ConnMgr inConnMgr, Control inOwner )
		{
			mParamThreadStart = inTS;
			mThread = new Thread( RunThreadParam );
			Setup( inConnMgr, inName, inOwner.FindForm() );
		}

		//========================================================================================
		//========================================================================================
		protected void Setup( ThreadStart inTS, ConnMgr inConnMgr, String inName, Form inOwnerForm )
		{
			// Lets a subclass built with the parameterless constructor create its thread; this
			// must happen before Start.
			mThreadStart = inTS;
			mThread = new Thread( RunThread );
			Setup( inConnMgr, inName, inOwnerForm );
		}

		//========================================================================================
		//========================================================================================
		protected void Setup( ConnMgr inConnMgr, String inName, Form inOwnerForm )
		{
			mConnMgr = inConnMgr;
			// ExitOnError defaults to true, so an unhandled error in a thread that was not
			// cancelled ends the application unless the caller turns this off.
			ExitOnError = true;
			mThread.Name = inName;
			mOwnerForm = inOwnerForm;
			if( mOwnerForm != null )
			{
				mFormClosedProc = mOwnerForm_FormClosed;
				// The handler is kept in a field so that Dispose can unsubscribe the same
				// delegate.
				mOwnerForm.FormClosed += mFormClosedProc;
			}
		}

		//========================================================================================
		//========================================================================================
		public void Dispose()
		{
			// Only the semaphore and the form hook are released here; a worker that is still
			// running keeps running.
			if( mSemaphore != null )
			{
				mSemaphore.Close();
				mSemaphore = null;
			}
			if( mOwnerForm != null )
				mOwnerForm.FormClosed -= mFormClosedProc;
		}

		//========================================================================================
		//========================================================================================
		public Thread Thread
		{
			get{ return mThread; }
		}

		//========================================================================================
		//========================================================================================
		public bool IsRunning
		{
			get{ return mRunning; }
		}

		//========================================================================================
		//========================================================================================
		public virtual void Start()
		{
			Start( false, null );
		}

		//========================================================================================
		//========================================================================================
		public virtual void Start( Object inObject )
		{
			Start( true, inObject );
		}

		//========================================================================================
		//========================================================================================
		protected virtual void Start( bool inUseObject, Object inObject )
		{
			mUseObject = inUseObject;
			mObject = inObject;
			// Start(Object) needs an instance built with a ParameterizedThreadStart, because
			// Thread.Start(object) on a thread made from a plain ThreadStart throws
			// InvalidOperationException. A Thread can also be started only once.
			if( mUseObject )
				mThread.Start( mObject );
			else
				mThread.Start();
		}

		//========================================================================================
		//========================================================================================
		protected virtual void RunThreadParam( Object inObject )
		{
			// mObject is overwritten with the argument the thread actually received.
			mUseObject = mUseObject || (inObject != null);
			mObject = inObject;
			RunThread();
		}

		//========================================================================================
		//========================================================================================
		protected virtual void RunThread()
		{
			// This is set on the worker thread itself, so IsRunning stays false briefly after
			// Start returns. A WaitForTermination made right away may see false and return early.
			mRunning = true;
			try
			{
				if( mParamThreadStart != null )
				{
					mParamThreadStart( mObject );
				}
				else
				{
					mThreadStart();
				}
			}
			catch( Exception ex )
			{
				// After a cancel request, an exception is treated as the normal way out of the
				// thread, with no message and no exit.
				if( mCancelThread )
				{
					//If we exit through an exception then clear out the running
					//flag as the main thread may be waiting for it to go away
					mRunning = false;
					return;
				}

				if( ExitOnError )
				{
					MessageBox.Show( null,
									CTranslator.TranslateInternal( "s_AppTermThread", "An unrecoverable error has occurred.  HQ will now quit." ) + "\n\n"
									+ ex.Message
									+ "\n\n" + ex.StackTrace,
									CTranslator.TranslateInternal( "s_AppTermThreadTitle", "HQ - Fatal Error" ),
									MessageBoxButtons.OK, MessageBoxIcon.Error );

					// Application.Exit is called from the worker thread after the modal box is
					// closed; mRunning is then cleared below.
					Application.Exit();
				}
			}

			mRunning = false;
		}

		//========================================================================================
		//========================================================================================
		private void mOwnerForm_FormClosed( object sender, FormClosedEventArgs e )
		{
			// Cancels and waits up to ten seconds for the worker before unhooking, so closing the
			// form can block the UI thread for that long.
			SafeThreadCancel( this );
			Dispose();
		}

		//========================================================================================
		//========================================================================================
		private void MainForm_TerminationNotification()
		{
			// With no owner form, only the flag is set and nothing waits. Otherwise it cancels and
			// waits as a form close does.
			if( mOwnerForm == null )
			{
				Cancel = true;
				return;
			}
			SafeThreadCancel( this );
		}

		//========================================================================================
		//========================================================================================
		public bool Wait( int inMSTimeout )
		{
			// The semaphore is created on first wait with a maximum of one, already released when
			// the thread was cancelled before; otherwise a wait blocks until a cancel or
			// CancelWait releases it.
			if( mSemaphore == null )
				mSemaphore = new Semaphore( mCancelThread ? 1 : 0, 1 );

			// Returns true when a release arrived within the timeout and false when it expired; a
			// successful wait consumes the count.
			return mSemaphore.WaitOne( inMSTimeout, false );
		}

		//========================================================================================
		public void CancelWait()
		{
			if( mSemaphore == null )
				return;

			try
			{
				// Releasing when the count is already one throws SemaphoreFullException, and a
				// closed semaphore throws as well. Both are swallowed, so extra calls do nothing.
				mSemaphore.Release( 1 );
			}
			catch
			{
			}
		}

		//========================================================================================
		//========================================================================================
		public Boolean Cancel
		{
			get{ return mCancelThread; }
			set
			{
				// Only a change acts, and setting true releases any waiter once. Setting false
				// does not take back an earlier release, so a later Wait may still return at once.
				if( mCancelThread == value )
					return;

				mCancelThread = value;
				if( mCancelThread && mSemaphore != null )
					try
					{ mSemaphore.Release( 1 ); }
					catch { }
			}
		}

		//========================================================================================
		//========================================================================================
		public void WaitForTermination()
		{
			// Gives the worker ten seconds from now. The loop ends early once IsRunning turns
			// false; otherwise it returns with the thread possibly still running.
			DateTime eventTime = DateTime.Now.AddSeconds( 10 );

			Cancel = true;
			while( IsRunning && (DateTime.Now < eventTime) )
				Thread.Yield();
		}

		//========================================================================================
		//========================================================================================
		public static void SafeThreadCancel( params VALMEMEXThread[] inThreads )
		{
			// Flags every thread first and only then waits on each, so they wind down together; in
			// the worst case the total wait can still reach ten seconds per thread. Null entries
			// are skipped.
			if( inThreads == null || inThreads.Length == 0 )
				return;

			foreach( VALMEMEXThread t in inThreads )
			{
				if( t != null )
					t.Cancel = true;
			}
			foreach( VALMEMEXThread t in inThreads )
			{
				if( t != null )
					t.WaitForTermination();
			}
		}
	}
}
