using System;
using de.selvovio.aurelio.labM.client.util;

namespace de.selvovio.aurelio.labM.client.config.model
{
	/// <summary>
	/// Folder and file name of a file the connection reads or writes, each falling back to the
	/// matching value of the defaults.
	/// </summary>
	public abstract class FileLocation
	{
		public string Path { get; set; }
		public string Name { get; set; }

		public FileLocation defaultValues;

		public string PathOrDefault
		{
			get
			{
				if(Path != null)
					return Path;
				if(defaultValues != null)
					return defaultValues.Path;
				return null;
			}
			set
			{
				// A value equal to the default is stored as null, so only deviations get exported.
				if(defaultValues != null && defaultValues.Path != null && defaultValues.Path.Equals(value))
					this.Path = null;
				else
					Path = value;
			}
		}

		public string NameOrDefault
		{
			get
			{
				if(Name != null)
					return Name;
				if(defaultValues != null)
					return defaultValues.Name;
				return null;
			}
			set
			{
				if(defaultValues != null && defaultValues.Name != null && defaultValues.Name.Equals(value))
					this.Name = null;
				else
					Name = value;
			}
		}

		public override string ToString()
		{
			String res = "(" + GetType().Name;
			res = res.Append(Path, "Path=");
			res = res.Append(Name, "Name=");
			return res + ")";
		}
	}
}
