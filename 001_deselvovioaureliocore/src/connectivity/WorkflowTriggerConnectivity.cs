/*
 * Holds a BaseConnection together with a Record so the two can be passed around as one value. Both
 * are set by the constructor and can be replaced later through the setters or properties.
 */
namespace de.selvovio.aurelio.core.connectivity
{
	/// <summary> WorkflowTriggerConnectivity
	/// </summary>
	public class WorkflowTriggerConnectivity
	{
		public WorkflowTriggerConnectivity(BaseConnection connection, Record record)
		{
			this.connection = connection;
			this.record = record;
		}
		
		public Record getRecord()
		{
			return record;
		}
		public void  setRecord(Record record)
		{
			this.record = record;
		}
		
		public BaseConnection getConnection()
		{
			return connection;
		}
		
		public void  setConnection(BaseConnection connection)
		{
			this.connection = connection;
		}

        public BaseConnection Connection { get { return getConnection(); } set { setConnection(value); } }
        public Record Record { get { return getRecord(); } set { setRecord(value); } }

		private Record record;
		private BaseConnection connection;

    }
}
