/*
 * Reads properties, writes properties and calls methods on late-bound objects by name through
 * reflection's InvokeMember. Get and Call each have an untyped overload that defers to the generic
 * one, and Get also converts database nulls and enum results.
 */
using System;

namespace Quarelix.Core.Interop
{
    public class Interop
    {
        internal object Get(object obj, String property, params object[] args)
        {
            return Get<object>(obj, property, args);
        }

        internal T Get<T>(object obj, String property, params object[] args)
        {
            // A null target is treated as a disposed wrapper, since the wrappers null their
            // reference on Dispose.
            if (obj == null)
                throw new ObjectDisposedException(property);

            // Null arguments are replaced with Type.Missing inside the caller's own array, so an
            // omitted optional argument is passed as missing.
            if (args != null)
            {
                for (int i = 0; i < args.Length; i++)
                    if (args[i] == null)
                        args[i] = Type.Missing;
            }
            Object ret = obj.GetType().InvokeMember(property, System.Reflection.BindingFlags.Instance |
                                                              System.Reflection.BindingFlags.Public |
                                                              System.Reflection.BindingFlags.GetProperty,
                                                              null, obj, args);
            // DBNull maps to default(T): null for reference and nullable types, 0 for int.
            if (ret == DBNull.Value)
                return default(T);

            // For an enum T the raw value is first converted to Int32, so a returned double such
            // as 3.0 becomes 3 before the cast.
            Type et = typeof(T);
            if (et.IsEnum)
                ret = Convert.ToInt32(ret);
            return (T)ret;
        }

        internal void Set(object obj, String property, params object[] values)
        {
            if (obj == null)
                throw new ObjectDisposedException(property);

            // Unlike Get and Call, Set passes null values through unchanged.
            obj.GetType().InvokeMember(property, System.Reflection.BindingFlags.Instance |
                                                 System.Reflection.BindingFlags.Public |
                                                 System.Reflection.BindingFlags.SetProperty,
                                              null, obj, values);
        }

        internal object Call(object obj, String methodName, params object[] args)
        {
            return Call<object>(obj, methodName, args);
        }

        internal T Call<T>(object obj, String methodName, params object[] args)
        {
            if (obj == null)
                throw new ObjectDisposedException(methodName);

            for (int i = 0; i < args.Length; i++)
                if (args[i] == null)
                    args[i] = Type.Missing;
            return (T)obj.GetType().InvokeMember(methodName, System.Reflection.BindingFlags.Instance |
                                                             System.Reflection.BindingFlags.Public |
                                                             System.Reflection.BindingFlags.InvokeMethod,
                                                             null, obj, args);
        }
    }
}
