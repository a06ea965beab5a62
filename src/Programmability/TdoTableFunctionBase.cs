/*
 * Base class for table-valued function entities. It keeps an array of SqlParameter objects for the
 * function's arguments and lets callers fill their values by position through ITdoTableFunction.
 * It also renders the function call text used as the entity in a select. Rendering clones each
 * parameter into the entity's query parameter collection, so values must be assigned before the
 * select text is built.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Tdo.Common.Entities.Views;
using Tdo.Common.TdoSqlExpressionDom;
using Tdo.Common.TdoTypes;

namespace Tdo.Common.Programmability
{
    /// <summary>
    /// Base class for TDO user defined table valued functions.
    /// </summary>
    [Serializable()]
    [System.ComponentModel.Browsable(false)]
    [System.CLSCompliant(true)]
    public class TdoTableFunctionBase : TdoViewBase, ITdoTableFunction
    {
		#region Protected internal fields
		/// <summary>
        /// Reference to the table parameters used by a TDO user defined table valued function.
        /// </summary>
        [NonSerialized()]
		protected internal SqlParameter[] pTableParameters;
        
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor. Needed by derived types.
        /// </summary>
        public TdoTableFunctionBase()
        {
            // Initialize to empty array, as we assume mots UDTVF not to have any table parameterss.
            pTableParameters = new SqlParameter[0];
        }
        #endregion

        #region ITdoTableFunction Members
        SqlParameter[] ITdoTableFunction.TableParameters
        {
            get
            {
                return pTableParameters;
            }
        }

        void ITdoTableFunction.AssignTableParameters(params System.Data.SqlTypes.INullable[] tableParameters)
        {
            // Values are matched to parameters by position and the counts must be equal; with no
            // table parameters only an empty argument list passes.
            if (pTableParameters.Length != tableParameters.Length)
            {
                throw new ArgumentException("tableParameters array length does not match TableParameters array length.");
            }
            for (int i = 0; i < pTableParameters.Length; i++)
            {
                pTableParameters[i].Value = tableParameters[i];
            }
        }

		#endregion
			#region TDO entity implementation
        /// <summary>
        /// Used by autorized TdoSqlQuery selects. Will generate a new TdoSqlquery; that will be returned as a derived table when used in query. 
        /// Will add all of the TdoParameters deriving from the contained table parameters resources.
        /// Implements ITdoEntity.
        /// </summary>
        protected internal override string FullSelectEntityName()
		{
			// Append internal generated parameter names.

			string parameterText = string.Empty;
			foreach (SqlParameter sqlParameter in this.pTableParameters)
			{
				// A SqlParameter can belong to only one SqlParameterCollection at a time, so a
				// clone is added; it carries the value assigned at this moment.
				this.pTdoParameterCollection.ParameterCollection.Add(((ICloneable)sqlParameter).Clone());
				parameterText += sqlParameter.ParameterName + ",";
			}
			parameterText = parameterText.TrimEnd(",".ToCharArray());

			// Example: parameters @a and @b, FullEntityName X and EntityName Y give "X(@a,@b) Y";
			// with no parameters the text is "X() Y".
			return string.Format("{0}({1}) {2}", this.FullEntityName, parameterText, this.EntityName);
		}
		#endregion
    }
}
