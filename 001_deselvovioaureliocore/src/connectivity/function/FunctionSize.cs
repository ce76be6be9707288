/*
 * Script function "size" works while a high-level message part is being written, and returns the
 * length of the text that a named child of the current part's parent writes. It looks that child
 * up under the parent and writes it into a buffer. The text is then stored as a sub-result of the
 * "parent" scope value, under a "$written$"-prefixed key, so later calls reuse it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using de.selvovio.aurelio.core.script;
using de.selvovio.aurelio.core.script.datatypes;
using de.selvovio.aurelio.core.script.functions;
using de.selvovio.aurelio.core.connectivity.highlevel.freeform;

namespace de.selvovio.aurelio.core.connectivity.function
{
    public class FunctionSize : Function
    {

        public FunctionSize():base("size", new FunctionSignature("messagepart", (Type)null)) {
        }

        public override Value apply(IList<Value> args, Scope scope, Context context)
        {
            // Outside a WriteContext there is no current message part to resolve the child from,
            // so an invalid value is returned.
            if (!(context is WriteContext))
            {
                return new ValueInvalid("function size can only be called from within highlevel message parts");
            }

            WriteContext ctx = (WriteContext)context;
            MessagePart mp = ctx.getCurrentMessagePart().getParent();

            string childMPName = args[0].ToString();

            string buffKey = "$written$" + childMPName;

            MessagePart childMP = mp.getSubMessagePart(childMPName);

            if (childMP == null)
            {
                return new ValueInvalid((Location)null, ValueInvalid.SEV_ERROR, "no such messagepart {0}", childMPName);
            }

            ResultItem parent = (ResultItem)scope.getValue("parent", ctx);

            ResultItem result = null;
            List<Value> childs = null;
            parent.getSubItems().TryGetValue(buffKey, out childs);
            // A stored write for this child means its length is returned without writing it again.
            if ( childs!=null && childs.Count>0) {
                result = (ResultItem) childs[0];
            }

            if (result!=null) {
                return new ValueNumeric (result.getVal().Length);
            }


            StringBuilder buffer = new StringBuilder();
            mp.writeSubMessagePart(mp, childMP, parent, ctx, scope, scope, buffer);

            //need to add sub result just in case that this function was called
            //multiple times. after the first call the position are not valid anymore
            parent.addSubResult(buffKey, new ResultItem(parent, buffKey, new SubString(buffer.ToString()), false, childMP));

            return new ValueNumeric(buffer.Length);
        }
    }
}
