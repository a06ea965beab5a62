using System;
using System.Data.Common;
using System.Threading;

namespace Tdo.Common
{
	/// <summary>
	/// TdoAsyncResult
	/// Class that represets an IAsyncResult of a Tdo async method
	/// </summary>
	internal class TdoAsyncResult
		: IAsyncResult
	{
		#region constructor
		internal TdoAsyncResult()
		{
		}
		#endregion

		#region properties

		#region AsyncState
		/// An object, supplied when the asynchronous operation was initiated, 
		/// that contains or communicates the user-defined information about an asynchronous operation
		internal object pAsyncState;
		public object AsyncState
		{
			get { return pAsyncState; }
		}
		#endregion

		#region AsyncWaitHandle
		internal WaitHandle pAsyncWaitHandle;
		public WaitHandle AsyncWaitHandle
		{
			get { return pAsyncWaitHandle; }
		}
		#endregion

		#region CompletedSynchronously
		/// A bool value indicating whether the asynchronous operation completed synchronously
		internal bool pCompletedSynchronously;
		public bool CompletedSynchronously
		{
			get { return pCompletedSynchronously; }
		}
		#endregion

		#region IsCompleted
		// A bool value indicating whether the asynchronous operation has completed
		internal bool pIsCompleted;
		public bool IsCompleted 
		{ 
			get { return pIsCompleted; }	
			set {pIsCompleted = value; }
		}
		#endregion

		#region InnerAsyncResult
		// The result SqlClient returned from Begin, which End methods are finished with
		internal IAsyncResult pInnerAsyncResult;
		#endregion

		#endregion properties
	}
}
