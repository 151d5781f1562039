using System;
using System.Collections;
using System.Collections.Generic;

namespace SolriDor.Filters {
    /// <summary>
    /// Generic filter.
    /// </summary>
    public sealed class FilterSequence : BaseFilter, IEnumerable {
        /// <summary>Xml filter name.</summary>
        new public const string XmlFilterName = "FilterSequence";
        /// <summary>
        /// A predefined filter sequence without any filtering.
        /// </summary>
        public static FilterSequence NoFilterSequence {
            get {
                return _noFilterSequence;
            }
        }//eo NoFilterSequence static property
        /// <summary>
        /// This single shared instance is handed to every caller, so everyone sees the same
        /// sequence.
        /// </summary>
        private static readonly FilterSequence _noFilterSequence = new FilterSequence(new BaseFilter[] {
            BaseFilter.NoFilter
        });

        /// <summary>
        /// Accesses the filters within this sequence by zero-based index.
        /// </summary>
        /// <param name="i">The zero-based index.</param>
        public BaseFilter this[int i] { get { return _filters[i]; } }
        /// <summary>
        /// Accesses the filters within this sequence searching for the given key.
        /// </summary>
        /// <param name="name"> The key to look for.</param>
        public BaseFilter this[string name] {
            get {
                if (name == null) {
                    throw new ArgumentNullException("name");
                }

                // The search uses ordinal string equality and returns the first match, so a
                // duplicate name hides any later filters with that name. A missing name returns
                // null instead of throwing.
                int index = Array.FindIndex(_names, delegate(string currName) {return currName == name;});

                return index < 0 ? null : _filters[index];
            }
        }
        /// <summary>
        /// Accesses the filters within this sequence searching by type.
        /// </summary>
        /// <param name="type">The type to look for.</param>
        public BaseFilter this[Type type] {
            get {
                if (type == null) {
                    throw new ArgumentNullException("type");
                }

                // The match is on the exact runtime type's full name, so subclasses of the
                // requested type are not matched. The first filter of that type wins. A null entry
                // in _filters throws here.
                return Array.Find(_filters, delegate(BaseFilter currFilter) {return currFilter.GetType().FullName == type.FullName;});
            }
        }

        /// <summary>List of sorted filters.</summary>
        BaseFilter[] _filters = new BaseFilter[] {BaseFilter._noFilter};
        /// <summary>List of names attached to the set of sorted filters.</summary>
        string[] _names = new string[] {"NoFilter"};

        /// <summary>
        /// Primary constructor.
        /// </summary>
        /// <param name="filters">Sorted set of filters.</param>
        public FilterSequence(BaseFilter[] filters) : base() {
            if (filters == null) {
                throw new ArgumentNullException("filters");
            }
            if (filters.Length < 1) {
                throw new ArgumentOutOfRangeException("filters", filters.Length, "At least one filter must be specified.");
            }

            // The caller's array is stored without copying, so later changes the caller makes to
            // it show through this sequence.
            this._filters = filters;
            // Each name comes from the filter's ToString, so name lookups depend on how each
            // filter type overrides it.
            this._names = Array.ConvertAll<BaseFilter, string>(filters, delegate(BaseFilter currFilter) {return currFilter.ToString();});
        }//eo Primary constructor

        /// <summary>
        /// Secondary constructor which accepts sorted objects with the name of each filter and the actualy filter.
        /// </summary>
        /// <param name="filters">Sorted set of filters with the corresponding names.</param>
        public FilterSequence(params KeyValuePair<string, BaseFilter>[] filters) : base() {
            if (filters == null) {
                throw new ArgumentNullException("filters");
            }
            if (filters.Length < 1) {
                throw new ArgumentOutOfRangeException("filters", filters.Length, "At least one filter must be specified.");
            }

            // Filters and names are split into two parallel arrays at the same indices. That
            // alignment is required by the name lookup and by replacement.
            this._filters = Array.ConvertAll<KeyValuePair<string, BaseFilter>, BaseFilter>(filters, delegate(KeyValuePair<string, BaseFilter> currFilter) {return currFilter.Value;});
            this._names = Array.ConvertAll<KeyValuePair<string, BaseFilter>, string>(filters, delegate(KeyValuePair<string, BaseFilter> currFilter) {return currFilter.Key;});
        }//eo Secondary constructor

        /// <summary>
        /// A specialized constructor that clones the input filter sequence, optionally copying its content using the provided
        /// replacements.
        /// </summary>
        /// <param name="oldFilterSequence">Filter sequence to be cloned.</param>
        /// <param name="namesToReplace">List of names of which filters to replace.</param>
        /// <param name="newFilters">List of new filters.</param>
        /// <param name="newNames">List of key names of the new filters, respectively.</param>
        public FilterSequence(
            FilterSequence oldFilterSequence,
            string[] namesToReplace,
            BaseFilter[] newFilters,
            string[] newNames
        )
            :
            this(oldFilterSequence, namesToReplace, newFilters, newNames, false, true) {
        }//eo Primary constructor

        /// <summary>
        /// A specialized constructor that clones the input filter sequence, optionally copying its content using the provided
        /// replacements.
        /// </summary>
        /// <param name="oldFilterSequence">Filter sequence to be cloned.</param>
        /// <param name="namesToReplace">List of names of which filters to replace.</param>
        /// <param name="newFilters">List of new filters.</param>
        /// <param name="newNames">List of key names of the new filters, respectively.</param>
        /// <param name="skipNotFound">Do not assert an error if an index is not found.</param>
        public FilterSequence(
            FilterSequence oldFilterSequence,
            string[] namesToReplace,
            BaseFilter[] newFilters,
            string[] newNames,
            bool skipNotFound
        )
            :
            this(oldFilterSequence, namesToReplace, newFilters, newNames, skipNotFound, true) {
        }//eo Primary constructor

        /// <summary>
        /// A specialized constructor that clones the input filter sequence, optionally copying its content using the provided
        /// replacements.
        /// </summary>
        /// <param name="oldFilterSequence">Filter sequence to be cloned.</param>
        /// <param name="namesToReplace">List of names of which filters to replace.</param>
        /// <param name="newFilters">List of new filters.</param>
        /// <param name="newNames">List of key names of the new filters, respectively.</param>
        /// <param name="skipNotFound">Do not assert an error if an index is not found.</param>
        /// <param name="clone">Copies the content of the input sequence.</param>
        public FilterSequence(
            FilterSequence oldFilterSequence,
            string[] namesToReplace,
            BaseFilter[] newFilters,
            string[] newNames,
            bool skipNotFound,
            bool clone
        )
            :
            base() {
            // These are reset before validation, so the fields are never left null when the
            // constructor throws.
            _filters = new BaseFilter[] {BaseFilter._noFilter};
            _names = new string[] {"NoFilter"};

            if (oldFilterSequence == null) {
                throw new ArgumentNullException("oldFilterSequence");
            }
            if (namesToReplace == null) {
                throw new ArgumentNullException("namesToReplace");
            }
            if (newFilters == null) {
                throw new ArgumentNullException("newFilters");
            }
            if (newNames == null) {
                throw new ArgumentNullException("newNames");
            }

            int numNamesToReplace = namesToReplace.Length;

            if (newFilters.Length != numNamesToReplace) {
                throw new ArgumentOutOfRangeException("newFilters",
                                                      "The number of replacement filters must match the number of filters to be replaced");
            }
            if (newNames.Length != numNamesToReplace) {
                throw new ArgumentOutOfRangeException("newNames",
                                                      "The number of replacement names must match the number of filters to be replaced");
            }

            if (clone || Object.ReferenceEquals(oldFilterSequence, _noFilterSequence)) {
                // Clone copies only the arrays, so both sequences still share the same filter
                // instances. Only slot replacements are independent.
                this._filters = (BaseFilter[])oldFilterSequence._filters.Clone();
                this._names = (string[])oldFilterSequence._names.Clone();
            } else {
                // Without cloning, the arrays are moved over and the old sequence is left with
                // null arrays. Any later lookup, apply or enumeration on the old sequence then
                // throws NullReferenceException.
                this._filters = oldFilterSequence._filters;
                this._names = oldFilterSequence._names;
                oldFilterSequence._filters = null;
                oldFilterSequence._names = null;
            }

            for (int i = 0 ; i < numNamesToReplace ; i++) {
                // Only the first slot with the name is replaced. Because replacement names are
                // written back as they go, a later entry in namesToReplace can match a slot
                // renamed by an earlier one.
                int indx = Array.FindIndex(_names, delegate(string currName) {return currName == namesToReplace[i];});
                if (indx < 0) {
                    if (skipNotFound) {
                        continue;
                    }
                    // If this throws after earlier replacements in the non-clone path, the old
                    // sequence has already given up its arrays.
                    throw new ArgumentOutOfRangeException("namesToReplace", namesToReplace[i], "Record not found.");
                }

                this._filters[indx] = newFilters[i];
                this._names[indx] = newNames[i];
            }//eo loop for each name provided
        }//eo Primary constructor
#region Filter virtual method
        /// <summary>
        /// Applyes the filter to the <para>image</para>
        /// </summary>
        /// <param name="image">The image to be modified</param>
        public override void ApplyFilter(PFImage image) {
            this.CheckApplyFilterInput(image);

            for (int i = 0 ; i < _filters.Length ; i++) {
                // Filters run in array order, and each one changes the same image in place, so
                // order matters.
                _filters[i].ApplyFilter(image);
            }
        }//eo virtual ApplyFilter method
#endregion

#region Implementation of the IEnumerable interface
        /// <summary>
        /// Supports iteration of this object. This associates with the
        /// for-each statement.
        /// </summary>
        public IEnumerator GetEnumerator() {
            // The enumeration is lazy and reads _filters each time it advances.
            for (int i = 0 ; i < _filters.Length ; i++) {
                yield return _filters[i];
            }
        }//eo GetEnumerator method
#endregion
    }//eo FilterSequence class
}//eo SolriDor.Filters namespace
