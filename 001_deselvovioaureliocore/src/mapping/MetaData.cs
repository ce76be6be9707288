namespace de.selvovio.aurelio.core.mapping{

    /// <summary>
    /// Interface that provides methods to class with metadata
    /// </summary>
    public interface MetaData{

        /// <summary>
        /// Set metadata state
        /// </summary>
        /// <param name="st">Meta data state the object was set too</param>
        void setMetaDataState(MetaDataState st);

        /// <summary>
        /// Gets the actual meta data state
        /// </summary>
        /// <returns>actual metadata state</returns>
        MetaDataState getMetaDataState();
    }
}
