namespace De.Lantavo.Common.Model
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// The counters of an OpenApi printer: the total counter and the counters A to G, of which the
    /// printer names the ones it supports.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiCounters : LantavoCommonCounter
    {
        private LantavoOpenApiCapableCounter _supportedCounters;

        /// <summary>
        /// Creates the counters with counters A and B, which every OpenApi printer has.
        /// </summary>
        public LantavoOpenApiCounters()
        {
            CounterA = new LantavoOpenApiCounter();
            CounterB = new LantavoOpenApiCounter();
        }

        /// <summary>
        /// The counters the printer supports.
        /// </summary>
        [DataMember]
        public LantavoOpenApiCapableCounter SupportedCounters
        {
            get { return _supportedCounters; }
            set
            {
                if (_supportedCounters != value)
                {
                    _supportedCounters = value;
                    OnPropertyChanged(nameof(SupportedCounters));
                }
            }
        }

        /// <summary>Counter A.</summary>
        [DataMember]
        public LantavoOpenApiCounter CounterA { get; set; }

        /// <summary>Counter B.</summary>
        [DataMember]
        public LantavoOpenApiCounter CounterB { get; set; }

        /// <summary>Counter C; null when the printer has none.</summary>
        [DataMember]
        public LantavoOpenApiCounter CounterC { get; set; }

        /// <summary>Counter D; null when the printer has none.</summary>
        [DataMember]
        public LantavoOpenApiCounter CounterD { get; set; }

        /// <summary>Counter E; null when the printer has none.</summary>
        [DataMember]
        public LantavoOpenApiCounter CounterE { get; set; }

        /// <summary>Counter F; null when the printer has none.</summary>
        [DataMember]
        public LantavoOpenApiCounter CounterF { get; set; }

        /// <summary>Counter G; null when the printer has none.</summary>
        [DataMember]
        public LantavoOpenApiCounter CounterG { get; set; }

        /// <summary>The preventive maintenance counters.</summary>
        [DataMember]
        public List<LantavoOpenApiPmCounter> PreventiveMaintenance { get; set; } = new List<LantavoOpenApiPmCounter>();

        /// <summary>
        /// Gives the letter that names a counter.
        /// </summary>
        /// <param name="counter">One counter.</param>
        public static char CounterName(LantavoOpenApiCapableCounter counter)
        {
            switch (counter)
            {
                case LantavoOpenApiCapableCounter.CounterA: return 'A';
                case LantavoOpenApiCapableCounter.CounterB: return 'B';
                case LantavoOpenApiCapableCounter.CounterC: return 'C';
                case LantavoOpenApiCapableCounter.CounterD: return 'D';
                case LantavoOpenApiCapableCounter.CounterE: return 'E';
                case LantavoOpenApiCapableCounter.CounterF: return 'F';
                case LantavoOpenApiCapableCounter.CounterG: return 'G';
                default: throw new ArgumentOutOfRangeException(nameof(counter), counter, null);
            }
        }

        /// <summary>
        /// Gives one of the counters A to G.
        /// </summary>
        /// <param name="counter">Which counter.</param>
        /// <returns>The counter; null when the printer has none.</returns>
        public LantavoOpenApiCounter CounterByName(LantavoOpenApiCapableCounter counter)
        {
            switch (counter)
            {
                case LantavoOpenApiCapableCounter.CounterA: return CounterA;
                case LantavoOpenApiCapableCounter.CounterB: return CounterB;
                case LantavoOpenApiCapableCounter.CounterC: return CounterC;
                case LantavoOpenApiCapableCounter.CounterD: return CounterD;
                case LantavoOpenApiCapableCounter.CounterE: return CounterE;
                case LantavoOpenApiCapableCounter.CounterF: return CounterF;
                case LantavoOpenApiCapableCounter.CounterG: return CounterG;
                default: throw new ArgumentOutOfRangeException(nameof(counter), counter, null);
            }
        }

        /// <summary>
        /// Tells whether the other counters hold the same values: the total counter, the supported
        /// counters and the value of each counter A to G.
        /// </summary>
        /// <param name="other">The counters to compare with; null is never equal.</param>
        public bool ValueEquals(LantavoOpenApiCounters other)
        {
            return other != null
                && TotalCounter == other.TotalCounter
                && SupportedCounters == other.SupportedCounters
                && ValueEquals(CounterA, other.CounterA) && ValueEquals(CounterB, other.CounterB)
                && ValueEquals(CounterC, other.CounterC) && ValueEquals(CounterD, other.CounterD)
                && ValueEquals(CounterE, other.CounterE) && ValueEquals(CounterF, other.CounterF)
                && ValueEquals(CounterG, other.CounterG);
        }

        /// <summary>
        /// Takes over the values of the source: the total counter, the supported counters and the
        /// counters A to G with their units. The counters are taken over whole in every update mode.
        /// </summary>
        /// <param name="source">The counters to take the values from; null changes nothing.</param>
        /// <param name="updateMode">How the values are taken over.</param>
        public void Merge(LantavoOpenApiCounters source, LantavoUpdateMode updateMode)
        {
            if (source == null)
            {
                return;
            }

            CounterA = Merge(CounterA, source.CounterA);
            CounterB = Merge(CounterB, source.CounterB);
            CounterC = Merge(CounterC, source.CounterC);
            CounterD = Merge(CounterD, source.CounterD);
            CounterE = Merge(CounterE, source.CounterE);
            CounterF = Merge(CounterF, source.CounterF);
            CounterG = Merge(CounterG, source.CounterG);
            SupportedCounters = source.SupportedCounters;
            TotalCounter = source.TotalCounter;
        }

        private static bool ValueEquals(LantavoOpenApiCounter first, LantavoOpenApiCounter second)
        {
            return first == null ? second == null : second != null && first.Value == second.Value;
        }

        /// <summary>
        /// Keeps the own counter object, so that its subscribers stay, and gives it the source's values.
        /// </summary>
        private static LantavoOpenApiCounter Merge(LantavoOpenApiCounter target, LantavoOpenApiCounter source)
        {
            if (source == null)
            {
                return null;
            }

            target = target ?? new LantavoOpenApiCounter();
            target.Value = source.Value;
            target.UnitInfo = new LantavoOpenApiCounterUnitInfo { AccountingLogString = source.UnitInfo?.AccountingLogString };
            return target;
        }
    }
}
