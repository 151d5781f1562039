using System;
using System.Collections;

namespace SolriDor.Filters {
    /// <summary>
    /// Helper and utility class to ease up setting up, replacing, and managing a FilterSequence.
    /// </summary>
    public class FilterSequenceManager {
        /// <summary>
        /// _updateNames and _newFilters are parallel lists. Entries at the same index form one
        /// scheduled replacement.
        /// </summary>
        private readonly ArrayList _updateNames = new ArrayList();
        private readonly ArrayList _newFilters = new ArrayList();
        private FilterSequence _filterSequence;

        /// <summary>
        /// Guarantees that there will be no default instances of this class.
        /// </summary>
        private FilterSequenceManager() : base() {
        }//eo Primary constructor

        /// <summary>
        /// Primary constructor.
        /// </summary>
        /// <param name="filterSequence">Instance of the filter sequence to be managed.</param>
        public FilterSequenceManager(FilterSequence filterSequence) : base() {
            if (filterSequence == null) {
                throw new ArgumentNullException("filterSequence");
            }

            this._filterSequence = filterSequence;
        }//eo Primary constructor

        /// <summary>
        /// Accesses the filters within this sequence by zero-based index.
        /// </summary>
        /// <param name="index">The zero-based index.</param>
        public BaseFilter this[int index] { get { return this._filterSequence[index]; } }
        /// <summary>
        /// Accesses the filters within this sequence searching for the given key.
        /// </summary>
        /// <param name="name"> The key to look for.</param>
        public BaseFilter this[string name] { get { return this._filterSequence[name]; } }
        /// <summary>
        /// Accesses the filters within this sequence searching by type.
        /// </summary>
        /// <param name="filterType">The type to look for.</param>
        public BaseFilter this[Type filterType] { get { return this._filterSequence[filterType]; } }

        /// <summary>
        /// Clears not finalized updates. This method does not work after the FinishUpdate method is
        /// called.
        /// </summary>
        public void ClearScheduledUpdates() {
            // The early return relies on both lists always having the same count.
            if (_updateNames.Count == 0) {
                return;
            }

            _updateNames.Clear();
            _newFilters.Clear();
        }//eo ClearScheduledUpdates method

        /// <summary>
        /// Stages required updates to build a new composition of different filters without actiavting it.
        /// This method does not work after the FinishUpdate method is called.
        /// </summary>
        /// <param name="name">Key of the existing filter to be updated.</param>
        /// <param name="filter">Tehe new filter.</param>
        public void ScheduleUpdate(string name, BaseFilter filter) {
            // Neither the name nor the filter is checked here. A null name fails when FinishUpdate
            // casts the list, or is simply never matched.
            _updateNames.Add(name);
            _newFilters.Add(filter);
        }//eo ScheduleUpdate method

        /// <summary>
        /// Finishes updates created by the ScheduleUpdate method.
        /// </summary>
        public void FinishUpdate() {
            if (_updateNames.Count == 0) {
                return;
            }

            string[] names = (string[])this._updateNames.ToArray(typeof(string));
            BaseFilter[] filters = (BaseFilter[])this._newFilters.ToArray(typeof(BaseFilter));
            // The same array is passed as both the old and the new names, so the keys stay
            // unchanged. Unknown names are skipped. Passing clone = false moves the arrays out of
            // the previous sequence, leaving that instance unusable, which matters to any caller
            // still holding a reference to it.
            this._filterSequence = new FilterSequence(this._filterSequence, names, filters, names, true, false);
            ClearScheduledUpdates();
        }//eo FinishUpdates method

        /// <summary>
        /// Applies all filters of this sequence to the given image.
        /// </summary>
        /// <param name="image">Image to be filtered.</param>
        public void ApplyFilters(PFImage image) {
            this._filterSequence.ApplyFilter(image);
        }//eo ApplyFilters method
    }//eo FilterSequenceManager
}//eo SolriDor.Filters namespace
