/*
 * Turns lambdas such as x => x.Name or x => new object[] { x.Id, x.Name } into the reflection
 * members they reference. The generic entry points cast to Expression and hand off to
 * GetMemberInfos, which walks the lambda body. GetMemberExpression strips the boxing conversion
 * that Func<T, Object> puts around value-type members, and GetMemberInfo resolves one expression
 * to its MemberInfo or MethodInfo. Shapes it does not support raise exceptions rather than
 * returning null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq.Expressions;

namespace Quarelix.Core.DB
{
    public static class ExpressionEx
    {
        /// <summary>
        /// Returns only the first member; for x =&gt; x.Id the body is a single member access, so
        /// the list holds one entry.
        /// </summary>
        public static MemberInfo GetMemberInfo<T>(Expression<Func<T, Object>> ex)
        {
            return GetMemberInfos((Expression)ex)[0];
        }

        public static List<MemberInfo> GetMemberInfos<T>(Expression<Func<T, Object[]>> ex)
        {
            return GetMemberInfos((Expression)ex);
        }

        /// <summary>
        /// Accepts a lambda or a bare body. For x =&gt; x.Count with an int Count, the body is
        /// Convert(x.Count), a UnaryExpression, so its operand is returned. Only one unary level is
        /// removed, and any other shape, such as a constant, throws.
        /// </summary>
        public static Expression GetMemberExpression(this Expression ex)
        {
            if (ex is LambdaExpression)
            {
                LambdaExpression le = (LambdaExpression)ex;
                ex = le.Body;
            }
            if (ex is MemberExpression || ex is MethodCallExpression)
                return ex;
            if (ex is UnaryExpression)
            {
                UnaryExpression ue = (UnaryExpression)ex;
                Expression orig = ue.Operand;
                if ((orig is MemberExpression) || orig is MethodCallExpression)
                    return orig;
                throw new Exception("Unknown Unary Expression Operand: " + ue.Operand.NodeType);
            }
            throw new Exception("Unrecognized expression type: " + ex.NodeType);
        }

        public static MemberInfo GetMemberInfo(this Expression ex)
        {
            ex = GetMemberExpression(ex);
            if (ex is MemberExpression)
                return ((MemberExpression)ex).Member;
            if (ex is MethodCallExpression)
                return ((MethodCallExpression)ex).Method;
            throw new Exception("Unknown expression: " + ex);
        }


        public static List<MemberInfo> GetMemberInfos(Expression ex)
        {
            LambdaExpression lambda = ex as LambdaExpression;
            if (lambda == null)
                throw new ArgumentException("Expression must be a lamda expression: " + ex);
            Expression exb = lambda.Body;

            ArrayList subExprs = new ArrayList();
            // An array body yields one entry per element, in element order; any other body yields
            // a single entry.
            if (exb is NewArrayExpression)
            {
                NewArrayExpression naEx = (NewArrayExpression)exb;
                foreach (Expression suborig in naEx.Expressions)
                {
                    subExprs.Add(GetMemberExpression(suborig));
                }
            }
            else
            {
                subExprs.Add(exb);
            }

            // Members are resolved again against the first parameter's type, so the lambda needs
            // at least one parameter.
            Type t = lambda.Parameters[0].Type;

            List<MemberInfo> list = new List<MemberInfo>();

            foreach (Expression subOrig in subExprs)
            {
                Expression subEx = GetMemberExpression(subOrig);
                MemberInfo mi = null;
                if (subEx is MemberExpression)
                {
                    MemberExpression meOr = (MemberExpression)subEx;
                    mi = meOr.Member;
                    // A member declared on a base type is fetched again from t by name, so the
                    // result is looked up through t; when several members share the name, the
                    // first one GetMember returns is taken.
                    if (mi.DeclaringType != t)
                    {
                        MemberInfo[] mis = t.GetMember(mi.Name);
                        if (mis.Length > 0)
                            mi = mis[0];
                    }
                }
                else if (subEx is MethodCallExpression)
                {
                    MethodCallExpression me = (MethodCallExpression)subEx;
                    mi = me.Method;
                    // Static methods, such as extension methods, keep their original MethodInfo.
                    // An instance method declared elsewhere is looked up on t by name and exact
                    // parameter types, and GetMethod gives null when t has no public match.
                    if (!((MethodInfo)mi).IsStatic && mi.DeclaringType != t)
                    {
                        MethodInfo mic = (MethodInfo)mi;
                        ParameterInfo[] pis = mic.GetParameters();
                        Type[] tt = new Type[pis.Length];
                        for (int i = 0; i < pis.Length; i++)
                            tt[i] = pis[i].ParameterType;
                        mi = t.GetMethod(mi.Name, tt);
                    }
                }
                else
                    throw new Exception("Unknown Expression object: " + subEx);

                list.Add(mi);

            }
            return list;
        }
    }
}
