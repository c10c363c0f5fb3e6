/*
 * Tells whether a failure, possibly wrapped in other exceptions, carries one of the license error
 * HRESULTs. licenseException walks the exceptions that flatten yields and stops at the first
 * match.
 */
using System;
using System.Collections.Generic;

namespace EngineCommon
{
    internal static class StartupUtils
    {
        // https://github.com/microsoft/microsoft-ui-xaml/discussions/2554
        const int E_LICENSE_EXPIRED = -2144927139; // 0x8027025D

        const int STORE_ERROR_UNLICENSED = 15861;

        const int E_LICENSE = -2147009035;

        public static bool
        licenseException(Exception ex)
        {
            foreach(Exception e in flatten(ex))
            {
                int hr = e.HResult;
                if(hr == E_LICENSE || hr == E_LICENSE_EXPIRED)
                    return true;
            }
            return false;
        }

        // Helper for AggregateExceptions, maybe other cases.
        private static IEnumerable<Exception>
        flatten(Exception ex)
        {
            // Fast path: a lone exception with nothing nested needs no set or stack.
            if(ex.InnerException == null && !(ex is AggregateException))
            {
                yield return ex;
                yield break;
            }

            // The set limits each exception instance to one visit, so a shared or cyclic inner
            // chain cannot loop forever.
            HashSet<Exception> seen = new HashSet<Exception>();
            Stack<Exception> stack = new Stack<Exception>();
            stack.Push(ex);

            while(stack.Count > 0)
            {
                Exception current = stack.Pop();
                if(seen.Add(current))
                {
                    yield return current;
                    // All of an aggregate's children are pushed, and the stack pops them in
                    // reverse order; other exceptions follow only their single InnerException.
                    if(current is AggregateException a)
                    {
                        foreach(Exception e in a.InnerExceptions)
                            if(e != null)
                                stack.Push(e);
                    }
                    else
                    {
                        if(current.InnerException != null)
                            stack.Push(current.InnerException);
                    }
                }
            }
        }
    }
}
