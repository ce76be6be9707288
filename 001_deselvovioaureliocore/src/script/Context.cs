/*
 * Base script context that keeps its own set of objects passed to addModifiedObject.
 * getModifiedObjects and ModifiedObjects return that live set, and WriteContext extends this
 * class.
 */
using de.selvovio.compatibility.collections;

namespace de.selvovio.aurelio.core.script
{
	public class Context
	{
		private ISetCollection<object> modifiedObjects;

		public Context() : base()
		{
			modifiedObjects = new HashSetCollection<object>();
		}

        public void addModifiedObject(object obj)
        {
            modifiedObjects.Add(obj);
        }

		public ISetCollection<object> getModifiedObjects()
		{
			return this.modifiedObjects;
		}

		public ISetCollection<object> ModifiedObjects
		{
			get { return getModifiedObjects();}
		}
	}
}
