using System;
using System.Collections;

namespace Tdo.Common.TdoSqlExpressionDom
{
	/// <summary>
	/// Class TdoParameterCollection encapsulates a collection of IDataParameter instance.
	/// It is in TdoSqlExpressionDom when it is created in the TDOSQLGen tool
	/// not as a complement of a TDO instance.
	/// </summary>
	[Serializable()]
	[CLSCompliant(true)]
	public sealed class TdoParameterCollection
	{
        #region Private members
        private static Random randomGenerator = new Random();

        private const string prefix = "_p";

		/// <summary>
		/// A SYNCHRONIZED ARRAYLIST
		/// </summary>
		private volatile System.Collections.ArrayList parametercollection;

		/// <summary>
		/// It is used for distinguish the unique positional order of each IDataParameter instance 
        /// in the collection.
		/// </summary>
		private volatile int paramnumber;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor of TdoParameterCollection instance.
		/// </summary>
		internal TdoParameterCollection()
		{
			parametercollection = new ArrayList();
            parametercollection = ArrayList.Synchronized(parametercollection);
			paramnumber = 0;
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Generate the next consecutive unique ParameterName for a IDataParameter that is in the collection.
		/// </summary>
		internal string NextParamName()
		{
			return string.Format("@{0}{1}{2}", prefix, 
                randomGenerator.Next(int.MaxValue).ToString(), ++paramnumber);
		}

		/// <summary>
		/// Cleanup the collection
		/// </summary>
		internal void Reset()
		{
			lock(parametercollection.SyncRoot)
			{
				paramnumber = 0;
				parametercollection.Clear();
			}
		}
		#endregion

		#region Internal properties
		/// <summary>
		/// Read/Write property (Position,based) that represent the actual collection of IDataParamteter used for SQL statement.
		/// </summary>
		internal ArrayList ParameterCollection
		{
			get {return parametercollection;}
			set {parametercollection = value;}
		}
		#endregion
	}
}
