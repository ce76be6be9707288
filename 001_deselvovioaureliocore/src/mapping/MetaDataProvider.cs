using System;

namespace de.selvovio.aurelio.core.mapping
{
	/// <summary>
	/// Default implementation of the MetaData-Interface (StaticMetaData)
	/// </summary>
	/// <seealso cref="de.selvovio.aurelio.core.mapping.MetaData"/>
	[Serializable]
	public class MetaDataProvider : MetaData
	{
		private const long serialVersionUID = 1L;

		/// <see cref="MetaData.getMetaDataState"/>
		public virtual MetaDataState getMetaDataState()
		{
			return metaDataState;
		}

		/// <see cref="MetaData.setMetaDataState"/>
		public virtual void setMetaDataState(MetaDataState st)
		{
			metaDataState = st;
		}

        #region Cleanup

        /// <summary>
        /// State of the attached object; it defaults to Persistent until a caller changes it.
        /// </summary>
        public virtual MetaDataState MetaDataState { get { return getMetaDataState(); } set { setMetaDataState(value); } }

        /// <summary>State of the object the StaticMetaData is attached to</summary>
		private MetaDataState metaDataState = MetaDataState.Persistent;

        #endregion Cleanup
	}
}
