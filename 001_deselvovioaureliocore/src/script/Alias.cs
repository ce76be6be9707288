namespace de.selvovio.aurelio.core.script
{
    /// <summary>
    /// Handle for a name resolved by an AliasScope. AliasScope only passes it from resolveAlias to
    /// getAliasValue and setAliasValue; what an alias refers to is up to the subclass that creates it.
    /// </summary>
    public abstract class Alias
    {
    }
}
