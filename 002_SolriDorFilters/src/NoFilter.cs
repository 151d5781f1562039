namespace SolriDor.Filters {
    /// <summary>
    /// Description of the NoFilter class.
    /// </summary>
    public sealed class NoFilter : BaseFilter {
        /// <summary>Xml filter name.</summary>
        public new const string XmlFilterName = "NoFilter";

        /// <summary>
        /// Primary constructor.
        /// </summary>
        public NoFilter() : base() {
        }//eo Primary constructor
    }//eo NoFilter class
}//eo SolriDor.Filters namespace
