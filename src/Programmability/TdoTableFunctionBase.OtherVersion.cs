using System;
using Tdo.Common.Entities.Views;
using Tdo.Common.TdoTypes;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.ComponentModel;


namespace Tdo.Common.Programmability
{
    /// <summary>
    /// Base class for Table function objects
    /// </summary>
    [Serializable()]
    [System.CLSCompliant(true)]
    [Browsable(false)]
    public class TdoTableFunctionBase
        : TdoViewBase, ITdoTableFunction
    {
        /// <summary>
        /// Holds the TableParameters collection
        /// </summary>
        [NonSerialized()]
        protected internal SqlParameter[] pTableParameters;


        /// <summary>
        /// Creates a basic table function object
        /// </summary>
        public TdoTableFunctionBase()
            : base()
        {
            this.pTableParameters = new SqlParameter[0];
        }

        /// <summary>
        /// Returns the collection of table paramets that the table function takes as parameters
        /// </summary>
        SqlParameter[] ITdoTableFunction.TableParameters
        {
            get { return pTableParameters; }
        }


        /// <summary>
        /// Assigns the values for the table parameters all at once
        /// </summary>
        /// <param name="tableParameters"></param>
        void ITdoTableFunction.AssignTableParameters(params INullable[] tableParameters)
        {
            if (pTableParameters.Length != tableParameters.Length) throw new ArgumentException("tableParameters array length does not match TableParameters array length.");
            for (int i = 0; i < pTableParameters.Length; i++)
            {
                this.pTableParameters[i].Value = tableParameters[i];
            }
        }

        protected internal override string FullSelectEntityName()
        {
            string parameters = string.Empty;
            foreach (SqlParameter par in pTableParameters)
            {
                this.pTdoParameterCollection.ParameterCollection.Add(((ICloneable)par).Clone());
                parameters += par.ParameterName + ",";
            }
            parameters = parameters.TrimEnd(',');
            return string.Format("{0}({1}) {2}", this.FullEntityName, parameters, this.EntityName);
        }
    }
}
