namespace de.selvovio.aurelio.core.mapping{

    /// <summary>
    /// State of the meta data of a mapped object
    /// </summary>
    public enum MetaDataState{
        /// <summary>
        /// No state has been assigned yet.
        /// </summary>
        Undefined,
        New,
        Modified,
        Persistent
    }
}
