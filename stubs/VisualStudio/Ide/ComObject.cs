// Stand-in for the IDE (Visual Studio): how its COM objects reach the package. A plain handler
// class plays an IDE interface through a transparent proxy, so it needs only the members the
// package calls instead of every member of the interface.
using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VisualStudio.Ide
{
    /// <summary>
    /// Plays the given interfaces and hands each call to the handler's public method of the same
    /// name and parameter types. A member the handler lacks throws NotImplementedException.
    /// Marshal.GetIUnknownForObject and GetObjectForIUnknown round-trip the proxy under Mono, so
    /// it can also travel through QueryService.
    /// </summary>
    class ComObject : RealProxy, IRemotingTypeInfo
    {
        public static object Create(object handler, params Type[] interfaces)
        {
            return new ComObject(handler, interfaces).GetTransparentProxy();
        }

        ComObject(object handler, Type[] interfaces)
            : base(interfaces[0])
        {
            mHandler = handler;
            mInterfaces = interfaces;
            mHashCode = ++mLastHashCode;
        }

        public string TypeName
        {
            get { return mInterfaces[0].FullName; }
            set { }
        }

        // Only the interfaces played may answer, so "as IVsSccProject2" on the solution is null,
        // as in the IDE.
        public bool CanCastTo(Type fromType, object o)
        {
            foreach (Type type in mInterfaces)
            {
                if (fromType.IsAssignableFrom(type))
                    return true;
            }
            return false;
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            MethodInfo method = (MethodInfo)call.MethodBase;
            object[] args = call.Args;
            try
            {
                object result = method.DeclaringType == typeof(object)
                    ? InvokeObjectMethod(method.Name, args)
                    : InvokeHandler(method, args);
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException ex)
            {
                return new ReturnMessage(ex.InnerException, call);
            }
            catch (Exception ex)
            {
                return new ReturnMessage(ex, call);
            }
        }

        object InvokeHandler(MethodInfo method, object[] args)
        {
            ParameterInfo[] parameters = method.GetParameters();
            Type[] types = new Type[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
                types[i] = parameters[i].ParameterType;

            MethodInfo target = mHandler.GetType().GetMethod(method.Name, types);
            if (target == null)
                throw new NotImplementedException(method.DeclaringType.Name + "." + method.Name);
            return target.Invoke(mHandler, args);
        }

        // The package keeps hierarchies as hashtable keys and compares them with ==, so identity
        // is the proxy's own. Hash codes count up, so a hashtable lists its keys in the same
        // order on every run (the package shows projects in that order).
        object InvokeObjectMethod(string name, object[] args)
        {
            switch (name)
            {
                case "Equals":
                    return ReferenceEquals(args[0], GetTransparentProxy());
                case "GetHashCode":
                    return mHashCode;
                case "ToString":
                    return mHandler.ToString();
                default:
                    throw new NotImplementedException("Object." + name);
            }
        }

        static int mLastHashCode;

        object mHandler;
        Type[] mInterfaces;
        int mHashCode;
    }
}
