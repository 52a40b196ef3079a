// Part of the stand-in for SQL Server's EF6 provider: turns the query trees that the service's LINQ
// queries produce (Scan, Filter, Project, Limit, InnerJoin and the scalars below) into SQLite SQL;
// any other kind of expression is a NotSupportedException.
using System;
using System.Collections.Generic;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Globalization;
using System.Linq;

namespace wcfProductPrice
{
    internal class SqliteSqlGenerator
    {
        #region Fields

        // What each of EF's variables stands for: a SQL alias of our own, or for a join, its sides by name.
        private readonly Dictionary<string, object> oScope = new Dictionary<string, object>();
        private int iAliasCount;

        #endregion

        #region Relations

        public string Query(DbExpression expression)
        {
            string sFrom, sWhere;
            switch (expression.ExpressionKind)
            {
                case DbExpressionKind.Project:
                    var oProject = (DbProjectExpression)expression;
                    var oRow = oProject.Projection as DbNewInstanceExpression;
                    if (oRow == null)
                    {
                        // A projection other than a new row throws here, whereas SQL Server's
                        // generator also writes SQL for other projections.
                        throw Unsupported(oProject.Projection);
                    }
                    oScope[oProject.Input.VariableName] = From(oProject.Input.Expression, out sFrom, out sWhere);
                    var oColumns = ((RowType)oRow.ResultType.EdmType).Properties;
                    return "SELECT " + string.Join(", ", oRow.Arguments.Select((oArgument, i) => Scalar(oArgument) + " AS " + Quote(oColumns[i].Name)))
                        + " FROM " + sFrom + (sWhere == null ? "" : " WHERE " + sWhere);
                case DbExpressionKind.Limit:
                    var oLimit = (DbLimitExpression)expression;
                    // The row cap becomes a LIMIT on a wrapped subquery, where SQL Server's
                    // generator writes TOP.
                    return "SELECT * FROM (" + Query(oLimit.Argument) + ") LIMIT " + Scalar(oLimit.Limit);
                default:
                    From(expression, out sFrom, out sWhere);
                    return "SELECT * FROM " + sFrom + (sWhere == null ? "" : " WHERE " + sWhere);
            }
        }

        // The FROM clause of a relation and the condition on it; a Filter or a join stays in the SELECT above it.
        private object From(DbExpression expression, out string from, out string where)
        {
            where = null;
            string sAlias = "t" + ++iAliasCount;
            switch (expression.ExpressionKind)
            {
                case DbExpressionKind.Scan:
                    var oSet = ((DbScanExpression)expression).Target;
                    from = Quote(oSet.Table ?? oSet.Name) + " AS " + sAlias;
                    return sAlias;
                case DbExpressionKind.Filter:
                    var oFilter = (DbFilterExpression)expression;
                    var oInput = oScope[oFilter.Input.VariableName] = From(oFilter.Input.Expression, out from, out where);
                    where = And(where, Scalar(oFilter.Predicate));
                    return oInput;
                case DbExpressionKind.InnerJoin:
                    var oJoin = (DbJoinExpression)expression;
                    string sRight, sLeftWhere, sRightWhere;
                    var oSides = new Dictionary<string, object>();
                    oSides[oJoin.Left.VariableName] = oScope[oJoin.Left.VariableName] = From(oJoin.Left.Expression, out from, out sLeftWhere);
                    oSides[oJoin.Right.VariableName] = oScope[oJoin.Right.VariableName] = From(oJoin.Right.Expression, out sRight, out sRightWhere);
                    from += " INNER JOIN " + sRight + " ON " + And(And(Scalar(oJoin.JoinCondition), sLeftWhere), sRightWhere);
                    return oSides;
                default:
                    from = "(" + Query(expression) + ") AS " + sAlias;
                    return sAlias;
            }
        }

        #endregion

        #region Scalars

        private string Scalar(DbExpression expression)
        {
            switch (expression.ExpressionKind)
            {
                case DbExpressionKind.Property:
                    var sColumn = Resolve(expression) as string;
                    if (sColumn == null)
                    {
                        throw Unsupported(expression);
                    }
                    return sColumn;
                case DbExpressionKind.ParameterReference:
                    return "@" + ((DbParameterReferenceExpression)expression).ParameterName;
                case DbExpressionKind.Constant:
                    var oValue = ((DbConstantExpression)expression).Value;
                    if (oValue is string)
                    {
                        // Strings become plain literals with each single quote doubled, while SQL
                        // Server's generator writes N'...' for Unicode strings.
                        return "'" + ((string)oValue).Replace("'", "''") + "'";
                    }
                    if (oValue is bool)
                    {
                        // Booleans are bare 1 or 0, where SQL Server's generator writes cast(1 as
                        // bit) or cast(0 as bit).
                        return (bool)oValue ? "1" : "0";
                    }
                    return Convert.ToString(oValue, CultureInfo.InvariantCulture);
                case DbExpressionKind.Equals:
                    return Binary(expression, " = ");
                case DbExpressionKind.And:
                    return Binary(expression, " AND ");
                case DbExpressionKind.Or:
                    return Binary(expression, " OR ");
                case DbExpressionKind.IsNull:
                    return "(" + Scalar(((DbIsNullExpression)expression).Argument) + " IS NULL)";
                default:
                    throw Unsupported(expression);
            }
        }

        // A variable is an alias or a join's sides; a property of a join is one side, of an alias a column.
        private object Resolve(DbExpression expression)
        {
            if (expression.ExpressionKind == DbExpressionKind.VariableReference)
            {
                return oScope[((DbVariableReferenceExpression)expression).VariableName];
            }
            var oProperty = expression as DbPropertyExpression;
            if (oProperty == null)
            {
                throw Unsupported(expression);
            }
            var oInstance = Resolve(oProperty.Instance);
            var oSides = oInstance as Dictionary<string, object>;
            return oSides != null ? oSides[oProperty.Property.Name] : oInstance + "." + Quote(oProperty.Property.Name);
        }

        private string Binary(DbExpression expression, string sOperator)
        {
            var oBinary = (DbBinaryExpression)expression;
            return "(" + Scalar(oBinary.Left) + sOperator + Scalar(oBinary.Right) + ")";
        }

        private static string And(string sLeft, string sRight)
        {
            return sLeft == null ? sRight : sRight == null ? sLeft : "(" + sLeft + " AND " + sRight + ")";
        }

        private static string Quote(string sName)
        {
            // Names go in double quotes with inner double quotes doubled, where SQL Server's
            // generator uses square brackets.
            return "\"" + sName.Replace("\"", "\"\"") + "\"";
        }

        private static NotSupportedException Unsupported(DbExpression expression)
        {
            return new NotSupportedException(expression.ExpressionKind.ToString());
        }

        #endregion
    }
}
