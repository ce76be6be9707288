/*
 * Mapping filter that accepts every object except those added to its blacklist.
 */
namespace de.selvovio.aurelio.core.mapping {

	using System;
	using System.Collections.Generic;
	using de.selvovio.compatibility.collections;

	public class BlackListFiter : MappingFilter {
		private readonly ISetCollection<Object> blackList = new HashSetCollection<Object>();

		public ISetCollection<Object> BlackList {
			get {
				return getBlackList();
			}
		}

		public ISetCollection<Object> getBlackList() {
			return blackList;
		}

		/// <summary>
		/// True unless the object is in the blacklist.
		/// </summary>
		public Boolean shouldProcessObject(Object _object_) {
			return ! blackList.Contains(_object_);
		}

		public void addToBlackList(Object o) {
			blackList.Add(o);
		}

		/// <summary>
		/// No-op; being virtual, subclasses can override it to order the filtered children.
		/// </summary>
		virtual public void sortChildren(List<Object> filteredSubObjects, Type recordObjectClass) {}
	}

}
