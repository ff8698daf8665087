/*
 * Presents the plots of a map, or of one sub map, as a list of data proxies ordered by a given
 * navigation order. The constructor asks storage for the sequence numbers and creates one proxy
 * per number through the supplied generator. It also records each number's position, so IndexOf,
 * Contains and FindProxy answer by dictionary lookup instead of scanning. Apart from reads, only
 * Add is supported; it appends a proxy and raises CollectionChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;
using JS.Common.Caching;

namespace ELBELIA.Alta.ViewModels
{
    public class PlotDataProxyList : IList, INotifyCollectionChanged
    {
        /// <summary>
        /// Maps a plot's sequence number to its position in _proxies; for example, sub map numbers
        /// 4, 7 and 9 map to positions 0, 1 and 2.
        /// </summary>
        private readonly Dictionary<int, int> _indexes;
        /// <summary>
        /// Plot-key cache that loads through GetPlotKeyFromStorage and holds up to 10000 entries;
        /// it is also returned as SyncRoot.
        /// </summary>
        private readonly ConcurrentLruCache<int, PlotKey> _plotKeyCache;
        private readonly List<PlotDataProxy> _proxies;
        private readonly Func<int, Func<int, PlotKey>, PlotDataProxy> _proxyGenerator;
        private readonly NavigationOrder _navigationOrder;
        private readonly IMapStorage _storage;

        public PlotDataProxyList(IMapStorage storage, Func<int, Func<int, PlotKey>, PlotDataProxy> proxyGenerator, SubMapInfo subMapInfo, NavigationOrder navigationOrder)
        {
            if (storage == null)
                throw new ArgumentNullException("storage");
            if (proxyGenerator == null)
                throw new ArgumentNullException("proxyGenerator");

            _storage = storage;
            _proxyGenerator = proxyGenerator;
            _navigationOrder = navigationOrder;
            const int cacheSize = 10000;
            _plotKeyCache = new ConcurrentLruCache<int, PlotKey>(GetPlotKeyFromStorage, cacheSize);
            _proxies = new List<PlotDataProxy>();
            _indexes = new Dictionary<int, int>();

            var position = 0;
            if (subMapInfo == null)
            {
                // Without a sub map, the whole map is taken as sequence numbers 1 through the last
                // one with no gaps, so number i lands at position i - 1.
                Count = _storage.GetLastSequenceNumber(_navigationOrder);
                // ReSharper disable once ForCanBeConvertedToForeach
                for (var i = 1; i <= Count; i++)
                {
                    _proxies.Add(GetProxy(i));
                    _indexes.Add(i, position++);
                }
            }
            else
            {
                // Positions follow the order in which storage returns the numbers; a repeated
                // sequence number makes Dictionary.Add throw.
                var seqNumbers = _storage.GetSequenceNumbersForSubMap(subMapInfo, _navigationOrder);
                Count = seqNumbers.Count;
                foreach (var num in seqNumbers)
                {
                    _proxies.Add(GetProxy(num));
                    _indexes.Add(num, position++);
                }
            }

            IsReadOnly = false;
            IsFixedSize = false;
            IsSynchronized = false;
        }

        public IEnumerator<PlotDataProxy> GetEnumerator()
        {
            for (var index = 0; index < Count; index++)
            {
                yield return _proxies[index];
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count { get; private set; }
        public object SyncRoot
        {
            get { return _plotKeyCache; }
        }
        public bool IsSynchronized { get; private set; }
        public bool IsReadOnly { get; private set; }
        public bool IsFixedSize { get; private set; }

        public object this[int index]
        {
            get { return _proxies[index]; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Appends at the end and returns the new item's position, which is also what its sequence
        /// number maps to; a sequence number already present makes Dictionary.Add throw.
        /// </summary>
        public int Add(object item)
        {
            var proxy = (PlotDataProxy)item;
            var sequenceNumber = Count;
            _plotKeyCache.Override(sequenceNumber, proxy.PlotKey);
            _proxies.Add(proxy);
            _indexes.Add(proxy.SequenceNumber, Count);

            _plotKeyCache.Invalidate(sequenceNumber);

            Count++;
            NotifyCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
            return sequenceNumber;
        }

        /// <summary>
        /// Every mutation other than Add throws NotSupportedException, so positions never shift
        /// once assigned.
        /// </summary>
        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(object item)
        {
            var proxy = item as PlotDataProxy;
            return proxy != null && _indexes.ContainsKey(proxy.SequenceNumber);
        }

        public void CopyTo(Array array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Null gives -1, while an item that is not a PlotDataProxy throws InvalidCastException;
        /// Contains returns false in that case instead.
        /// </summary>
        public int IndexOf(object item)
        {
            if (item == null)
                return -1;
            var sequenceNumber = ((PlotDataProxy)item).SequenceNumber;
            return _indexes.ContainsKey(sequenceNumber)
                ? _indexes[sequenceNumber] : -1;
        }

        public void Insert(int index, object item)
        {
            throw new NotSupportedException();
        }

        public void Remove(object item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private PlotKey GetPlotKeyFromStorage(int sequenceNumber)
        {
            return _storage.GetPlotKey(sequenceNumber, _navigationOrder);
        }

        private PlotDataProxy GetProxy(int sequenceNumber)
        {
            // Each proxy receives GetPlotKeyFromStorage, which looks up the key in storage for
            // this navigation order.
            return _proxyGenerator(sequenceNumber, GetPlotKeyFromStorage);
        }

        private void NotifyCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a null invocation.
            var handler = CollectionChanged;
            if (handler != null)
                handler(this, args);
        }

        /// <summary>
        /// Storage maps the key to a sequence number for this navigation order; a key with no
        /// number, or one that is not in this list, gives null.
        /// </summary>
        public PlotDataProxy FindProxy(PlotKey plotKey)
        {
            var sequenceNumber = _storage.GetSequenceNumber(plotKey, _navigationOrder);
            if (sequenceNumber == null || !_indexes.ContainsKey(sequenceNumber.Value))
                return null;

            var resultIndex = _indexes[sequenceNumber.Value];
            if (resultIndex >= 0 && resultIndex < Count)
                return _proxies[resultIndex];
            return null;
        }
    }
}
