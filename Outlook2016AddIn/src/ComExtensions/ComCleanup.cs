/*
 * Extension methods and two wrappers that release Outlook COM objects deterministically.
 * WithComCleanup wraps one object in a disposable ComObjectWrapper that traces its lifetime and
 * releases it on Dispose. ComLinq wraps a COM collection in a ComCleanupWrapper that releases each
 * item after the loop leaves it and releases the enumerator when the loop ends. Both routes end in
 * ReleaseComObject. Type names for logging come from GetOutlookType, which queries the object for
 * each interface in the Outlook interop assembly, and the assembly's type list is cached in a
 * static field shared with GetOutlookPropertyValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using ClientTypes;
using Microsoft.Office.Interop.Outlook;
using Outlook2016AddIn.Utils;
using _Application = Microsoft.Office.Interop.Outlook._Application;

namespace Outlook2016AddIn.ComExtensions
{
    public static class ComCleanupExtensions
    {
        static int counter;

        /// <summary>
        /// Returns the new value, so the first call yields 1 and the first wrapper's logger is
        /// named ComCleanup_1.
        /// </summary>
        internal static int IncrementObjectCounter()
        {
            return counter = counter + 1;
        }

        public static ComObjectWrapper<T> WithComCleanup<T>(this T resource)
            where T : class =>
            new ComObjectWrapper<T>(resource);

        public static IEnumerable<T> ComLinq<T>(this IEnumerable comCollection)
            where T : class
        {
            // The wrapper passes a null logger to both release callbacks, so releases made through
            // this path are not logged.
            return new ComCleanupWrapper<T>(comCollection, ReleaseComObject<T>,
                                            ReleaseComObject<IEnumerator>);
        }

        /// <summary>
        /// Releases one reference only when the resource is a non-null COM object and then returns
        /// true; null and plain .NET objects return false. Logging is skipped when logger is null.
        /// </summary>
        public static bool ReleaseComObject<T>(this T resource, ILogger logger)
            where T : class
        {
            if (resource != null && Marshal.IsComObject(resource))
            {
                if (logger != null)
                {
                    string outlookType = resource.OutlookTypeName();
                    // When no Outlook interface matches, the bracketed prefix is left out and only
                    // the object itself is logged.
                    if (outlookType != null)
                    {
                        outlookType = "[" + outlookType + "], ";
                    }
                    logger.Debug($"ReleaseComObject({outlookType}{resource})");
                }
                Marshal.ReleaseComObject(resource);
                return true;
            }
            return false;
        }

        internal static string OutlookTypeName<T>(this T comObject)
            where T : class
        {
            if (comObject == null)
            {
                return null;
            }
            else
            {
                Type outlookType = GetOutlookType(comObject);
                if (outlookType != null)
                {
                    return outlookType.FullName;
                }
                else
                {
                    return null;
                }
            }
        }

        //https://msdn.microsoft.com/en-us/library/office/ff864903.aspx#odc_ol16_ta_VBOTALanguageReference_Outlook
        internal static Type GetOutlookType(object comObject)
        {
            // GetIUnknownForObject adds a reference, so each exit path below releases unknown.
            IntPtr unknown = Marshal.GetIUnknownForObject(comObject);
            if (OutlookTypes == null)
            {
                // Filled on first use and then reused by later calls and by
                // GetOutlookPropertyValue.
                OutlookTypes = typeof(Application).Assembly.GetTypes();
            }
            foreach (Type type in OutlookTypes)
            {
                var typeGuid = type.GUID;
                // Only interop interfaces with a real GUID can be queried, so classes and
                // GUID-less types are skipped.
                if (type.IsInterface && typeGuid != Guid.Empty)
                {
                    IntPtr interfacePointer;
                    Marshal.QueryInterface(unknown, ref typeGuid, out interfacePointer);
                    if (interfacePointer != IntPtr.Zero)
                    {
                        // The successful QueryInterface added a reference that is not kept, so it
                        // is dropped at once.
                        Marshal.Release(interfacePointer);
                        Marshal.Release(unknown);
                        // Returns the first interface, in the assembly's type order, that the
                        // object answers to.
                        return type;
                    }
                }
            }
            Marshal.Release(unknown);
            return null;
        }

        internal static V GetOutlookPropertyValue<T, V>(this T comObject, string propertyName,
                                                        params object[] args)
            where T : class
        {
            V value = default(V);
            IntPtr unknown = Marshal.GetIUnknownForObject(comObject);
            if (OutlookTypes == null)
            {
                OutlookTypes = typeof(Application).Assembly.GetTypes();
            }
            // Unlike GetOutlookType, this loop does not stop at a match: every supported interface
            // is tried, so a later interface exposing the property overwrites a value read from an
            // earlier one, and default(V) is returned if none exposes it.
            foreach (Type type in OutlookTypes)
            {
                var typeGuid = type.GUID;
                if (type.IsInterface && typeGuid != Guid.Empty)
                {
                    IntPtr interfacePointer;
                    Marshal.QueryInterface(unknown, ref typeGuid, out interfacePointer);
                    if (interfacePointer != IntPtr.Zero)
                    {
                        Marshal.Release(interfacePointer);
                        // Matches only a property whose return type is exactly V.
                        var info = type.GetProperty(propertyName, typeof(V));
                        if (info != null)
                        {
                            // A params array is an empty array when no arguments are given, so
                            // this is null only when the caller passes null explicitly.
                            if (args != null)
                            {
                                value = (V)info.GetValue(comObject, args);
                            }
                            else
                            {
                                value = (V)info.GetValue(comObject);
                            }
                        }
                    }
                }
            }
            Marshal.Release(unknown);
            return value;
        }

        static Type[] OutlookTypes = null;
    }

    public class ComObjectWrapper<T> : IDisposable
        where T : class
    {
        public T Resource { get; private set; }

        private readonly string typeName;
        private readonly IDisposable tracer;

        public ComObjectWrapper(T resource)
        {
            typeName = resource.OutlookTypeName();
            // Starts a trace scope named after the interface type; the scope is ended in Dispose.
            tracer = Logger.EnterFunction(".ctor(" + typeName + ")");
            Resource = resource;
        }

        private ILogger logger;
        /// <summary>
        /// Created on first use with a counter-based name so that each wrapper logs under its own
        /// logger; the constructor's trace call is what first creates it.
        /// </summary>
        private ILogger Logger => logger ?? (logger = 
            new LoggerWrap(NLog.LogManager.GetLogger(
                $"ComCleanup_{ComCleanupExtensions.IncrementObjectCounter()}")));

        public void Dispose()
        {
            // Releases the COM reference before closing the trace scope, so the release is logged
            // inside that scope.
            Resource.ReleaseComObject(Logger);
            tracer.Dispose();
        }
    }

    /// <summary>
    /// Enumerates a COM collection as T. Each item is released once the loop has moved past it, and the
    /// enumerator when the loop ends.
    /// </summary>
    internal class ComCleanupWrapper<T> : IEnumerable<T>
        where T : class
    {
        private readonly IEnumerable collection;
        private readonly Func<T, ILogger, bool> releaseItem;
        private readonly Func<IEnumerator, ILogger, bool> releaseEnumerator;

        public ComCleanupWrapper(IEnumerable collection, Func<T, ILogger, bool> releaseItem, Func<IEnumerator, ILogger, bool> releaseEnumerator)
        {
            this.collection = collection;
            this.releaseItem = releaseItem;
            this.releaseEnumerator = releaseEnumerator;
        }

        public IEnumerator<T> GetEnumerator()
        {
            var enumerator = collection.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    // Items that are not T become null and are yielded as null; with the
                    // ReleaseComObject callback from ComLinq, releasing null then does nothing.
                    var item = enumerator.Current as T;
                    try
                    {
                        yield return item;
                    }
                    finally
                    {
                        // Runs when the consumer moves to the next item or stops early, so an item
                        // must not be used after the loop has advanced past it.
                        releaseItem(item, null);
                    }
                }
            }
            finally
            {
                // Runs when the loop finishes, breaks or the iterator is disposed, and releases
                // the collection's enumerator.
                releaseEnumerator(enumerator, null);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
