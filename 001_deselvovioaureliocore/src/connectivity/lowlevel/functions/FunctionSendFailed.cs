/*
 * Script function sendfailed(), which takes no arguments, tells the state machine to report the
 * record currently being sent as failed, and returns a null value.
 */
using System.Collections.Generic;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;

namespace de.selvovio.aurelio.core.connectivity.lowlevel.functions
{
    public class FunctionSendFailed : Function
    {
        private LowLevelProtocolStateMachine lowLevelProtocolStateMachine;

        public FunctionSendFailed(LowLevelProtocolStateMachine lowLevelProtocolStateMachine)
            : base("sendfailed", new FunctionSignature())
        {
            this.lowLevelProtocolStateMachine = lowLevelProtocolStateMachine;
        }

        public override Value apply(IList<Value> args, Scope scope, Context context)
        {
            lowLevelProtocolStateMachine.reportCurrentRecordAsSentFailed();
            // Returns a null value, since there is no argument to hand back.
            return new ValueNull();
        }
    }
}
