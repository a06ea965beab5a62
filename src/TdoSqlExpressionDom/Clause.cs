using System;

namespace Tdo.Common.TdoSqlExpressionDom
{
    /// <summary>
    /// Provides a set of static methods used to generate SQL WHERE clauses.
    /// </summary>
    [Serializable, CLSCompliant(true)]
    public sealed class Clause
    {
        /// <summary>
        /// The Clause class provides static methods and members and therefore cannot be inherited.
        /// </summary>
        private Clause()
        {
        }

        internal static string Where(string clauses)
        {
            if (String.IsNullOrEmpty(clauses))
                return String.Empty;

            return (" WHERE " + clauses + " ");
        }

        /// <summary>
        /// Creates a WHERE clause from the given expression.
        /// </summary>
        /// <param name="clauses"></param>
        /// <returns></returns>
        public static string Where(TdoSqlExpression clauses)
        {
            if (Object.ReferenceEquals(clauses, TdoSqlExpression.Empty))
                return " ";

            return Where(clauses.ToStringExpression());
        }

        /// <summary>
        /// Creates an ASC, ASC order by statement with all fields provided
        /// </summary>
        /// <param name="fields"></param>
        public static string OrderBy(params Tdo.Common.TdoTypes.ITdoColumn[] fields)
        {
            Object[] fieldsAndSorts = new Object[fields.Length * 2];
            int j = 0;
            for (int i = 0; i < fields.Length; i++)
            {
                fieldsAndSorts[j++] = fields[i];
                fieldsAndSorts[j++] = OrderByOperator.Asc;
            }
            return Clause.OrderBy(fieldsAndSorts);
        }

        /// <summary>
        /// Creates an order by statement with one column and the desired direction.
        /// </summary>
        /// <param name="column1"></param>
        /// <param name="order1"></param>
        /// <returns></returns>
        public static string OrderBy(Tdo.Common.TdoTypes.ITdoColumn column1, OrderByOperator order1)
        {
            Object[] fieldsAndSorts = new Object[2];
            fieldsAndSorts[0] = column1;
            fieldsAndSorts[1] = order1;
            return Clause.OrderBy(fieldsAndSorts);
            
        }

        /// <summary>
        /// Creates an order by statement with two columns and the desired directions.
        /// </summary>
        /// <param name="column1"></param>
        /// <param name="order1"></param>
        /// <param name="column2"></param>
        /// <param name="order2"></param>
        public static string OrderBy(Tdo.Common.TdoTypes.ITdoColumn column1, OrderByOperator order1, Tdo.Common.TdoTypes.ITdoColumn column2, OrderByOperator order2)
        {
            Object[] fieldsAndSorts = new Object[4];
            fieldsAndSorts[0] = column1;
            fieldsAndSorts[1] = order1;
            fieldsAndSorts[2] = column2;
            fieldsAndSorts[3] = order2;
            return Clause.OrderBy(fieldsAndSorts);
        }

        /// <summary>
        /// Creates an order by statement with three columns and the desired directions.
        /// </summary>
        /// <param name="column1"></param>
        /// <param name="order1"></param>
        /// <param name="column2"></param>
        /// <param name="order2"></param>
        /// <param name="column3"></param>
        /// <param name="order3"></param>
        public static string OrderBy(Tdo.Common.TdoTypes.ITdoColumn column1, OrderByOperator order1, Tdo.Common.TdoTypes.ITdoColumn column2, OrderByOperator order2, Tdo.Common.TdoTypes.ITdoColumn column3, OrderByOperator order3)
        {
            Object[] fieldsAndSorts = new Object[6];
            fieldsAndSorts[0] = column1;
            fieldsAndSorts[1] = order1;
            fieldsAndSorts[2] = column2;
            fieldsAndSorts[3] = order2;
            fieldsAndSorts[4] = column3;
            fieldsAndSorts[5] = order3;
            return Clause.OrderBy(fieldsAndSorts);
        }         

        /// <summary>
        /// Creates an order by statement of N ColumnOrder objects.
        /// </summary>
        /// <param name="fieldsAndSorts"></param>
        public static string OrderBy(params object[] fieldsAndSorts)
        {
            String orderBy = " ORDER BY ";

            //is this even #?
            if (fieldsAndSorts.Length % 2 != 0)
            {
                throw new ArgumentException("Error in the Order by clause:the number of parameters given is incorrect. Always give  two parameters such as: field1,Clause.Asc obj Clause.Desc");
            }

            for (int i = 0; i < fieldsAndSorts.Length; i += 2)
            {
                if(fieldsAndSorts[i] as Tdo.Common.TdoTypes.ITdoColumn != null)
                {
                    if(!String.IsNullOrEmpty(((Tdo.Common.TdoTypes.ITdoColumn)fieldsAndSorts[i]).TdoEntity.EntityName))
                    {
                        orderBy += ((Tdo.Common.TdoTypes.ITdoColumn)fieldsAndSorts[i]).TdoEntity.EntityName + "." + ((Tdo.Common.TdoTypes.ITdoColumn)fieldsAndSorts[i]).ColumnName + " " + fieldsAndSorts[i + 1].ToString() + ",";
                    }
                    else
                    {
                        orderBy += ((Tdo.Common.TdoTypes.ITdoColumn)fieldsAndSorts[i]).ColumnName + " " + fieldsAndSorts[i + 1].ToString() + ",";
                    }
                }
                else
                {
                    orderBy += fieldsAndSorts[i].ToString() + " " + fieldsAndSorts[i + 1].ToString() + ",";
                }

                //is there a second field? if so it must be either ASC or DESC 
                if (fieldsAndSorts[i + 1].ToString().ToUpper().Trim() != "ASC" &&
                    fieldsAndSorts[i + 1].ToString().ToUpper().Trim() != "DESC")
                {
                    throw new ArgumentException("Error in the Order by clause: the " + i +
                    " parameter must be 'ASC' obj 'DESC'.");
                }
            }
            //remove the last ","
            orderBy = orderBy.Substring(0, orderBy.Length - 1);
            orderBy += " ";

            return orderBy;
        }
        

        /// <summary>
        /// Creates a group by statement with all fields provided.
        /// </summary>
        /// <param name="firstField"></param>
        /// <param name="otherFields"></param>
        /// <returns></returns>
        public static string GroupBy(Tdo.Common.TdoTypes.ITdoColumn firstField, params Tdo.Common.TdoTypes.ITdoColumn[] otherFields)
        {
            string groupByClause = " GROUP BY ";
            if (!String.IsNullOrEmpty(firstField.TdoEntity.EntityName))
                groupByClause += firstField.TdoEntity.EntityName + ".";
            groupByClause += firstField.ColumnName + ",";
            for (int i=0; i < otherFields.Length; i++)
            {
                if (!String.IsNullOrEmpty(otherFields[i].TdoEntity.EntityName))
                    groupByClause += otherFields[i].TdoEntity.EntityName + "." + otherFields[i].ColumnName + ",";
                else
                    groupByClause += otherFields[i].ColumnName + ",";
            }

            //remove the last ","
            groupByClause = groupByClause.Substring(0, groupByClause.Length - 1);

            return groupByClause;
        }
    }
}
