using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace TELVINIA.Utils.Reflection
{
  /// <summary>
  /// Calls methods through compiled delegates instead of MethodInfo.Invoke. The delegate of each
  /// method is built once and cached. Arguments are unboxed/cast to the parameter types; a void
  /// method returns null. Exceptions of the called method come out as they are (not wrapped in a
  /// TargetInvocationException).
  /// </summary>
  public static class FastInvoker
  {
    private static readonly Dictionary<MethodInfo, FastInvokeHandler> _cache = new Dictionary<MethodInfo, FastInvokeHandler>();

    public static object InvokeMethod(MethodInfo methodInfo, object target, object[] parameters)
    {
      return GetMethodInvoker(methodInfo)(target, parameters);
    }

    public static FastInvokeHandler GetMethodInvoker(MethodInfo methodInfo)
    {
      FastInvokeHandler handler;
      lock (_cache)
      {
        if (_cache.TryGetValue(methodInfo, out handler)) return handler;
      }
      ParameterExpression target = Expression.Parameter(typeof(object), "target");
      ParameterExpression args = Expression.Parameter(typeof(object[]), "paramters");
      ParameterInfo[] pis = methodInfo.GetParameters();
      Expression[] callArgs = new Expression[pis.Length];
      // ref/out arguments go through locals whose values are written back into the array, as MethodInfo.Invoke does
      List<ParameterExpression> locals = new List<ParameterExpression>();
      List<Expression> before = new List<Expression>(), after = new List<Expression>();
      for (int i = 0; i < pis.Length; i++)
      {
        Type pt = pis[i].ParameterType;
        if (pt.IsByRef) pt = pt.GetElementType();
        callArgs[i] = Expression.Convert(Expression.ArrayIndex(args, Expression.Constant(i)), pt);
        if (pis[i].ParameterType.IsByRef)
        {
          ParameterExpression local = Expression.Variable(pt);
          locals.Add(local);
          before.Add(Expression.Assign(local, callArgs[i]));
          after.Add(Expression.Assign(Expression.ArrayAccess(args, Expression.Constant(i)), Expression.Convert(local, typeof(object))));
          callArgs[i] = local;
        }
      }
      Expression instance = methodInfo.IsStatic ? null : Expression.Convert(target, methodInfo.DeclaringType);
      Expression call = Expression.Call(instance, methodInfo, callArgs);
      ParameterExpression result = Expression.Variable(typeof(object));
      locals.Add(result);
      before.Add(methodInfo.ReturnType == typeof(void)
        ? (Expression)Expression.Block(call, Expression.Assign(result, Expression.Constant(null)))
        : Expression.Assign(result, Expression.Convert(call, typeof(object))));
      before.AddRange(after);
      before.Add(result);
      Expression body = Expression.Block(typeof(object), locals, before);
      handler = Expression.Lambda<FastInvokeHandler>(body, target, args).Compile();
      lock (_cache)
      {
        _cache[methodInfo] = handler;
      }
      return handler;
    }
  }
}
