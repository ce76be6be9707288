namespace de.selvovio.aurelio.labM.client.config.model
{
	/// <summary>
	/// Base of the devices a connection talks through (file, socket, serial). Each kind may take
	/// its unset values from a device of the same kind that the protocol supplies as defaults.
	/// </summary>
	public abstract class ConnectionDevice
	{
		/// <summary>
		/// Public and without arguments, because the configuration page creates devices with
		/// Activator.CreateInstance.
		/// </summary>
		public ConnectionDevice()
		{
		}

		/// <summary>
		/// The device element name used in the XML files: "file", "socket" or "serial".
		/// </summary>
		public abstract string Kind { get; }

		/// <summary>
		/// A device of the same kind whose values stand in for the unset values of this one.
		/// </summary>
		public abstract ConnectionDevice DefaultValues { get; set; }

		/// <summary>
		/// Translated short text for display.
		/// </summary>
		public abstract string Description { get; }
	}
}
