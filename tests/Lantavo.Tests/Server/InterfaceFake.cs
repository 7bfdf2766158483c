namespace Lantavo.Tests.Server
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;

    /// <summary>
    /// Stands in for a manager interface the test does not build: records every call and answers the
    /// methods it is given an answer for (by name), every other call with the default of its return type.
    /// </summary>
    internal sealed class InterfaceFake<T> : RealProxy
        where T : class
    {
        private readonly Dictionary<string, Func<object[], object>> _answers = new Dictionary<string, Func<object[], object>>();

        public InterfaceFake()
            : base(typeof(T))
        {
            Object = (T)GetTransparentProxy();
        }

        public T Object { get; }

        public BlockingCollection<(string name, object[] args)> Calls { get; } = new BlockingCollection<(string, object[])>();

        public InterfaceFake<T> Answer(string methodName, Func<object[], object> answer)
        {
            _answers[methodName] = answer;
            return this;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            Calls.Add((call.MethodName, call.Args));
            var returnType = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
            object result = _answers.TryGetValue(call.MethodName, out var answer)
                ? answer(call.Args)
                : returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
