using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Outlook2016AddIn.Utils
{
    static class CodeDurationCalc
    {
        const double SIGNIFICANT_MIN_MS = 0.1; // лог будет содержать только элементы со средним временем выполнения > SIGNIFICANT_MIN_MS

        class OperationsStatistic
        {
            public string Parent { get; set; }
            public long MinDuration { get; set; }
            public long MaxDuration { get; set; }
            public long SumDuration { get; set; }
            public long Counter { get; set; }

            public override string ToString()
            {
                return $"{{Parent:{ Parent ?? "[NULL]"}, Cntr:{Counter}, Min:{MinDuration}, Avg:{this.GetAverageMs()}, Max:{MaxDuration}}}";
            }
        }

        static readonly Dictionary<string, OperationsStatistic> operationsStatistics = new Dictionary<string, OperationsStatistic>();
        static string parentKey;

        #region Public
        internal static IDisposable CreateOperationCalc([CallerMemberName] string name = null)
        {
            OperationsStatistic newCalc = null;
            // Called from the UI thread and from the client manager's start on a pool thread at once.
            lock (operationsStatistics)
            {
                if (!operationsStatistics.ContainsKey(name))
                    operationsStatistics.Add(name, new OperationsStatistic() { Parent = parentKey });

                newCalc = operationsStatistics[name];
            }

            OperationsStatistic parent = null;
            if (parentKey != null)
            {
                if (!operationsStatistics.TryGetValue(parentKey, out parent))
                    throw new ArgumentException("parentKey is invalid");

                if (newCalc.Parent != parentKey && newCalc.Parent != parent.Parent)
                {
                    newCalc.Parent = null; // если новый объект уже содержит родителя и родителем новой функции является не родитель сущствующей - просто занулим родителя
                }
            }

            parentKey = name;

            return new OperationCalc((long duration) =>
            {
                newCalc.Counter++;
                newCalc.SumDuration += duration;

                if (newCalc.MinDuration == 0 || newCalc.MinDuration > duration)
                    newCalc.MinDuration = duration;

                if (newCalc.MaxDuration == 0 || newCalc.MaxDuration < duration)
                    newCalc.MaxDuration = duration;

                parentKey = newCalc.Parent;
            });
        }       

        internal static void PrintAll(ClientTypes.ILogger logger)
        {
            var keys = GetSignificantKeys();
            if (keys.Any())
            {
                logger.Trace("---------------------------- CODE DURATION STATISTIC ----------------------------------------------------");
                logger.Trace("        listened function name               | count | avg[ms] | min[ms] | max[ms] | parent function     ");
                logger.Trace("---------------------------------------------|-------|---------|---------|---------|---------------------");

                foreach (var key in keys)
                {
                    logger.Trace(GetStatistics(key));
                }

                logger.Trace("---------------------------------------------------------------------------------------------------------");
            }
        }
        #endregion

        #region Private
        static double GetAverageMs(this OperationsStatistic stat)=> (double)stat.SumDuration / stat.Counter / 10000;
        static string[] GetSignificantKeys() => operationsStatistics.Where(s => s.Value.GetAverageMs() > SIGNIFICANT_MIN_MS).OrderByDescending(o => o.Value.SumDuration / o.Value.Counter).Select(o => o.Key).ToArray();

        static string GetStatistics(string name)
        {

            if (operationsStatistics.ContainsKey(name))
            {
                var stat = operationsStatistics[name];

                double averageMs = stat.GetAverageMs();
                double minMs = stat.MinDuration / 10000.0;
                double maxMs = stat.MaxDuration / 10000.0;

                return $"{name,-45}| {stat.Counter, 5} | {fmt(averageMs)} | {fmt(minMs)} | {fmt(maxMs)} | " +  stat.Parent;
            }
            return string.Empty;
        }

        static string fmt(double val)
        {
            string str = $"{val:0.00}";
            return $"{str,7}";
        }
             
        class OperationCalc : IDisposable
        {
            Stopwatch stopwatch;
            Action<long> finalizer;

            internal OperationCalc(Action<long> finalizer)
            {
                this.finalizer = finalizer;
                stopwatch = Stopwatch.StartNew();
            }

            void IDisposable.Dispose()
            {
                stopwatch.Stop();
                long millis = stopwatch.Elapsed.Ticks;
                finalizer(millis);
            }
        }

        #endregion
    }
        
}
