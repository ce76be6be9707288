/*
 * Reads and writes script Values by string name or by Value index, each within a Context; setValue
 * also returns a Value.
 */
using System;

namespace de.selvovio.aurelio.core.script{
    public interface Scope{

        Value getValue(String name, Context context);

        Value getValue(Value index, Context context);

        Value setValue(String name, Value val, Context context);

        Value setValue(Value index, Value val, Context context);
    }
}
