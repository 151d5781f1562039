/*
 * Exposes four shared FlipImageFilter instances, one per flip option, as a fixed read-only
 * IDictionary keyed by Type. A static constructor fills a single static Dictionary, so every
 * collection object and every lookup for a given key returns the same filter object. Parameters
 * converts two flags into the matching Type for lookup, and every IDictionary member that would
 * change the contents throws NotSupportedException.
 */
namespace SolriDor.Filters
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using SolriDor.Common;
    
    public sealed class FlipImageFilterCollection :
        IDictionary 
    {
        /// Options to flip images.
        /// Kept here to maintain compatibility with old code.
        public enum Type: System.Int32 {
            NONE = 0,
            HORIZONTAL = 1,
            VERTICAL = 2,
            /// <summary>
            /// BOTH's value 3 equals HORIZONTAL | VERTICAL.
            /// </summary>
            BOTH = 3
        }

        /// Struct to help with selecting the appropriate flip option.
        public struct Parameters {
            
            /// <summary>Implicit conversion Parameters -> Type</summary>
            /// <param name="parameters">Parameters instance.</param>
            /// <returns>The Type option for the supplied parameters.</returns>
            public static implicit operator FlipImageFilterCollection.Type(Parameters parameters) {
                // Example: Horizontal true with Vertical false gives HORIZONTAL; both true gives
                // BOTH; both false falls through to NONE.
                if (parameters.Horizontal || parameters.Vertical) {
                    if (parameters.Horizontal && !parameters.Vertical) {
                        return FlipImageFilterCollection.Type.HORIZONTAL;
                    }
                    else if (!parameters.Horizontal && parameters.Vertical) {
                        return FlipImageFilterCollection.Type.VERTICAL;
                    }
                    else {
                        return FlipImageFilterCollection.Type.BOTH;
                    }
                }
                return FlipImageFilterCollection.Type.NONE;
            }
            public bool Vertical;
            public bool Horizontal;
        }
        
        /// <summary>
        /// Static, so every collection object shares these four filters; the static constructor
        /// adds all four keys, so every defined Type is found.
        /// </summary>
        private static Dictionary<Type, FlipImageFilter> filters = 
            new Dictionary<Type, FlipImageFilter>(3);

        static FlipImageFilterCollection() {
            filters.Add(Type.NONE, new FlipImageFilter(false, false));
            filters.Add(Type.HORIZONTAL, new FlipImageFilter(true, false));
            filters.Add(Type.VERTICAL, new FlipImageFilter(false, true));
            filters.Add(Type.BOTH, new FlipImageFilter(true, true));
        }

        public object this[object key] {
            get {
                // The key is unboxed to Type, so a key that cannot be unboxed to it throws
                // InvalidCastException, and a Type value without an entry throws
                // KeyNotFoundException.
                return filters[(Type) key];
            }
            set {
                throw new NotSupportedException();
            }
        }

        public FlipImageFilter this[Type key] {
            get { 
                return filters[key];
            }
            private set {
                filters[key] = value;
            }
        }
        
        public void Add(object key, object value) {
            throw new NotSupportedException();
        }

        public void Clear() {
            throw new NotSupportedException();
        }

        public bool Contains(object key) {
            return filters.ContainsKey((Type) key);
        }

        public void CopyTo(Array array, int index) {
            // Copies only the filters, not key and value pairs; array must be a FlipImageFilter
            // array, otherwise the cast throws.
            filters.Values.CopyTo((FlipImageFilter[]) array, index);
        }

        public IDictionaryEnumerator GetEnumerator() {
            // Entries come straight from the inner dictionary, with Type keys and FlipImageFilter
            // values.
            return filters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return filters.GetEnumerator();
        }

        public void Remove(object key) {
            throw new NotSupportedException();
        }

        public int  Count {
            get {
                return filters.Count;
            }
        }

        public bool IsFixedSize {
            get {
                return true;
            }
        }

        public bool IsReadOnly {
            get {
                return true;
            }
        }

        public bool IsSynchronized {
            // Only reports true; SyncRoot below is this collection object.
            get {
                return true;
            }
        }

        public ICollection Keys {
            get {
                return filters.Keys;
            }
        }

        public Object SyncRoot {
            get {
                return this;
            }
        }

        public ICollection Values {
            get {
                return filters.Values;
            }
        }
    }
}
