using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using Tdo.Common.Entities;
using y = Tdo.Common.TdoSqlExpressionDom;

/// <summary>
/// Double value that has an internal precision of 15 digits after decimal sign
/// </summary>
namespace Tdo.Common.TdoTypes
{
    /// <summary>
    /// Double value class. SqlType DOUBLE, Value is a <see cref="SqlDouble"/>
    /// has a precision of 15 digits after decimal sign
    /// </summary>
    [CLSCompliant(true)]
    [Serializable]
    public sealed partial class TdoDouble : TdoTypeBase<SqlDouble>, ITdoApproximatelNumericColumn
    {
        /// <summary>
        /// Default C'tor that inisializes the data type's <see cref="Value"/> to <see cref="SqlDouble.Null"/>
        /// </summary>
        /// <example>
        /// <code language="C#">
        /// <![CDATA[
        /// TdoDouble myDouble = new TdoDouble();
        /// ]]>
        /// </code>
        /// </example>
        public TdoDouble()
        {
            actualValue = SqlDouble.Null;
        }

        /// <summary>
        /// C'tor, that takes a constant double number for the pseudo entity and column.
        /// This C'tor is used internally and in the expressions DOM to create constant columns
        /// </summary>
        /// <param name="value"></param>
        /// <param name="columnAlias"></param>
        /// <example>
        /// <code language="C#">
        /// <![CDATA[
        /// TdoDouble myDouble = new TdoDouble(123.456, "myDouble");
        /// //or implicitly
        /// TdoExpression fieldForLineType = 1 + myDouble;
        /// ]]>
        /// </code>
        /// </example>
        public TdoDouble(SqlDouble value, string columnAlias)
        {
            Caption =
                ColumnName = columnAlias;
            actualValue = ClonedValue(value);
            IsConstant = true;
        }

        /// <summary>
        /// Overloaded C'tor that sets all attributes of the dataType
        /// </summary>
        /// <param name="allowDBNull">Boolean that indicates whether the <see cref="TdoTypeBase<SqlDouble>"/> can contain a <see cref="System.DBNull"/> value</param>
        /// <param name="autoIncrement">Boolean that indicates whether the <see cref="TdoTypeBase<SqlDouble>"/> is an identity column</param>
        /// <param name="autoIncrementSeed">Seed that is the initial value for the first row touched from the insert</param>
        /// <param name="autoIncrementStep">Step by which the identity is increasing with every new row touched from the insert</param>
        /// <param name="caption">The <see cref="TdoTypeBase<SqlDouble>"/>'s alias</param>
        /// <param name="columnName">The original column name of the data type</param>
        /// <param name="maxLength">Max length of the value</param>
        /// <param name="readOnly">Boolean that indicates whether the column is read only</param>
        /// <param name="unique">boolean that indicates whether the column is unique</param>
        /// <param name="tdoEntity">the parent <see cref="Tdo.Common.Entities.ITdoEntity"/></param>
        /// <example>
        /// <code language="C#">
        /// <![CDATA[
        /// TdoDouble myDouble = new TdoDouble(
        ///		false /*allowDBNull*/,
        ///		false /*autoIncrement*/,
        ///		0 /*seed*/,
        ///		1 /*step*/, 
        ///		"" /*caption*/, //not used here, so leave it empty
        ///		"myDouble" /*columnName*/, 
        ///		-1 /*unlimited lenght*/, 
        ///		false /*not read only*/, 
        ///		false /*not unique*/, 
        ///		new TdoEntity("person") /*the corresponding entity type*/
        ///		);
        /// ]]>
        /// </code>
        /// </example>
        public TdoDouble(bool allowDBNull, bool autoIncrement, long autoIncrementSeed, long autoIncrementStep, string caption, string columnName, int maxLength, bool readOnly, bool unique, ITdoEntity tdoEntity)
            : base(allowDBNull, autoIncrement, autoIncrementSeed, autoIncrementStep, caption, columnName, maxLength, readOnly, unique, tdoEntity)
        {
            actualValue = SqlDouble.Null;
        }

        /// <summary>
        /// Gets or sets the actual double value of the column. Should be accessed by <see cref="TdoDouble.Value"/> instead, because <see cref="TdoDouble.Value"/> is typesafe.
        /// </summary>
        [XmlIgnore]
        public override object ObjectValue
        {
            get { return actualValue; }
            set
            {
                // A SqlDouble, as the getter gives, is taken as its value.
                if (value is SqlDouble) value = ((SqlDouble)value).IsNull ? null : (object)((SqlDouble)value).Value;
                if (value != null && value != Convert.DBNull)
                    actualValue = new SqlDouble((double)value);
                else
                    actualValue = SqlDouble.Null;
                pModified = !ReadOnly;
            }
        }

        /// <summary>
        /// Gets the SQL database type of the associated value.
        /// </summary>
        /// <value>The SQL db type.</value>
        [XmlAttribute]
        public override SqlDbType SqlDbType
        {
            get { return SqlDbType.Float; }
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/>, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        ///	</returns>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Clones the value that've been just set. This value can be changed and the original value is stored separately.
        /// This is NOT same as cloning (aka creating a new but equal object) of the entire object. Only cloning the values.
        /// </summary>
        /// <returns></returns>
        internal override SqlDouble ClonedValue(bool actualValue)
        {
            return actualValue ? ClonedValue(this.actualValue) : ClonedValue(oldValue);
        }

        /// <summary>
        /// This would be a use/less static counterpart of <see cref="ClonedValue()"/>. It actually does the same, just returns some <code>SqlDouble</code> rather then <code>TdoDouble</code> as <see cref="ClonedValue()"/> does 
        /// </summary>
        /// <param name="toClone">To clone.</param>
        /// <returns></returns>
        public static SqlDouble ClonedValue(SqlDouble toClone)
        {
            SqlDouble newClone;
            if (toClone.IsNull)
            {
                newClone = SqlDouble.Null;
            }
            else
            {
                newClone = new SqlDouble(toClone.Value);
            }
            return newClone;
        }

        /// <summary>
        /// Clones this instance with its setting (caption, name, alias, max length, readonly, nullable, identity, identity seed, identity step, etc.).
        /// </summary>
        /// <returns></returns>
        public override ITdoType<SqlDouble> Clone()
        {
            TdoDouble val = new TdoDouble(pAllowDBNull, pAutoIncrement, pAutoIncrementSeed, pAutoIncrementStep, pCaption, pColumnName, pMaxLength, pReadOnly, pUnique, pTdoEntity);
            val.Value = ClonedValue();
            return val;
        }

        /// <summary>
        /// Returns a <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.String"/> that represents the current <see cref="T:System.Object"/>.
        ///	</returns>
        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
