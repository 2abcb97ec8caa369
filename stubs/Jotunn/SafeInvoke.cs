// Stand-in helper for Jotunn's event raising (Jotunn): every handler runs even when one throws;
// the failure is logged as Jotunn does.
using System;

namespace Jotunn
{
    internal static class SafeInvoke
    {
        internal static void Each(Delegate handlers, string eventName, params object[] args)
        {
            if (handlers == null) return;
            foreach (Delegate handler in handlers.GetInvocationList())
            {
                try
                {
                    handler.DynamicInvoke(args);
                }
                catch (Exception e)
                {
                    Exception inner = e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    Main.Logger.LogError("Exception in " + eventName + " handler " + handler.Method.DeclaringType?.Name + "." + handler.Method.Name + ": " + inner);
                }
            }
        }
    }
}
