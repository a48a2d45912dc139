/*
 * Abstract base for pools of reference-type items, each subclass defining how items are added and
 * looked up.
 */
using Elravo.Utils;

namespace Elravo.Reporting.XmlContentExport.Aggregators
{
    public abstract class Aggregator<T> where T : class
    {
        protected Aggregator()
        {
        }

        public abstract void Add(T aTrait);

        public abstract bool Contains(T aValue);

    }
}
