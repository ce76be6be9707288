namespace de.selvovio.aurelio.core.util.reflection{
    /// <summary>
    /// Defines relations in a class based on the structure of the class itself (calling setRelationsForClass for each mapped class)
    /// This policy only predefines relations, you still have to call processLinks to set the real relation objects 
    /// </summary>
    public interface RelationPolicy{

        /// <summary>
        /// Set relations for the class defined in class info
        /// </summary>
        /// <param name="classInfo">class info of the class to set the relations for</param>
        void setRelationsForClass(ClassInfo classInfo);
    }
}
