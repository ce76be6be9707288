namespace de.selvovio.aurelio.labM.client.config.model
{
	/// <summary>
	/// Folder and file name of a file the connection writes.
	/// </summary>
	public class WriteFile : FileLocation
	{
	}
}
